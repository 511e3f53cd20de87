/*
 * Converts colors, booleans, numbers and float arrays to and from comma- or colon-separated
 * setting strings. Bad text yields a default value instead of an exception.
 */
using System;
using System.Drawing;
using RenleVan.Base;


namespace RenleVan.Base
{
  public class Utils
  {
    public static Color StringToColor(string s)
    {
      try
      {
        if (s == "")
          return Color.Empty;

        string[] vals = s.Split(',');

        // "255,10,20,30" gives alpha 255 with RGB 10,20,30, and "10,20,30" gives an opaque color.
        // Parts that fail to parse become 0.
        if (vals.Length == 4)
        {
          int alpha, r, g, b = 0;
          int.TryParse(vals[0], out alpha);
          int.TryParse(vals[1], out r);
          int.TryParse(vals[2], out g);
          int.TryParse(vals[3], out b);
          return Color.FromArgb(alpha, r, g, b);
        }
        else
        {
          int r, g, b = 0;
          int.TryParse(vals[0], out r);
          int.TryParse(vals[1], out g);
          int.TryParse(vals[2], out b);
          return Color.FromArgb(r, g, b);
        }
      }
      catch (Exception)
      {
        // Reached for null input, fewer than three parts, or components outside 0–255 such as 300.
        return Color.FromKnownColor(System.Drawing.KnownColor.White);
      }

    }

    /// <summary>
    /// When true, the alpha is dropped, e.g. "10,20,30", and StringToColor reads that back as
    /// opaque.
    /// </summary>
    public static bool ColorToStringSemAlfa = false;

    public static string ColorToString(Color c)
    {
      if (!c.IsEmpty)
      {
        if (ColorToStringSemAlfa)
          return c.R + "," + c.G + "," + c.B;
        else
          return c.A + "," + c.R + "," + c.G + "," + c.B;
      }
      return "";
    }

    public static bool LeNoBoolean(string val)
    {
      try
      {
        return bool.Parse(val);
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static double LeNoDouble(string val)
    {
      try
      {
        return double.Parse(val);
      }
      catch (OverflowException)
      {
        return double.MaxValue;
      }
      catch (Exception)
      {
        return 0.0;
      }
    }

    public static int LeNoInt(string val)
    {
      try
      {
        return int.Parse(val);
      }
      catch (Exception)
      {
        return 0;
      }
    }

    public static string FloatArrayToString(float[] DashPattern)
    {
      string s = "";
      if (DashPattern != null)
        foreach (float item in DashPattern)
          s += (s.Length > 0 ? ":" : "") + item;
      return s;
    }

    public static float[] StringToFloatArray(string s)
    {
      if (s == null || s == "")
        return new float[0];

      string[] vals = s.Split(':');
      float[] arr = new float[vals.Length];
      for (int i = 0; i < arr.Length; i++)
        float.TryParse(vals[i], out arr[i]);

      return arr;
    }
  }
}
