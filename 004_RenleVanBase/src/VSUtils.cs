/*
 * Paints a solid border over a control's whole window area through its window device context. It
 * also saves a Font as a "Fonte" XML element and rebuilds one from that element, using the Utils
 * parsers so that missing or bad attributes fall back to defaults.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System;
using RenleVan.Base;
using System.Runtime.InteropServices;

namespace RenleVan.Base
{
  public class VSUtils
  {
    public static Color BackColor = Color.FromArgb(140, 178, 255);

    [DllImport("user32.dll")]
    private static extern IntPtr GetWindowDC(IntPtr hwnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
    
    public static void DrawBorder(Control c)
    {
      // GetWindowDC covers the title bar and borders, not just the client area. The Graphics is
      // disposed before the DC is released.
      var wdc = GetWindowDC(c.Handle);
      var g = Graphics.FromHdc(wdc);
      ControlPaint.DrawBorder(g, new Rectangle(0, 0, c.Width, c.Height), BackColor, ButtonBorderStyle.Solid);
      g.Dispose();
      ReleaseDC(c.Handle, wdc);
    }

    

    public static void GravaFonte(XmlWriter wr, Font f)
    {
      wr.WriteStartElement("Fonte");
      // The size is written in the current culture and read back by LeNoDouble in the same
      // culture. The flags are written as "True"/"False", which bool.Parse accepts.
      wr.WriteAttributeString("Tamanho", f.Size.ToString());
      wr.WriteAttributeString("Nome", f.Name);
      wr.WriteAttributeString("StrikeOut", f.Strikeout.ToString());
      wr.WriteAttributeString("Underline", f.Underline.ToString());
      wr.WriteAttributeString("Bold", f.Bold.ToString());
      wr.WriteAttributeString("Italic", f.Italic.ToString());
      wr.WriteEndElement();
    }

    public static Font CarregaFonte(XmlNode no)
    {
      // A null node or a node with another name gives 10-point generic sans serif. Missing
      // attributes default to false, size 10 and an empty name.
      if (no != null && no.Name == "Fonte")
      {
        bool bold = no.Attributes["Bold"] != null ? Utils.LeNoBoolean(no.Attributes["Bold"].Value) : false;
        bool strike = no.Attributes["StrikeOut"] != null ? Utils.LeNoBoolean(no.Attributes["StrikeOut"].Value) : false;
        bool underline = no.Attributes["Underline"] != null ? Utils.LeNoBoolean(no.Attributes["Underline"].Value) : false;
        bool italic = no.Attributes["Italic"] != null ? Utils.LeNoBoolean(no.Attributes["Italic"].Value) : false;
        float size = no.Attributes["Tamanho"] != null ? (float)Utils.LeNoDouble(no.Attributes["Tamanho"].Value) : 10;
        string name = no.Attributes["Nome"] != null ? no.Attributes["Nome"].Value : "";

        FontStyle fs = FontStyle.Regular;
        if (bold)
          fs |= FontStyle.Bold;

        if (strike)
          fs |= FontStyle.Strikeout;

        if (underline)
          fs |= FontStyle.Underline;

        if (italic)
          fs |= FontStyle.Italic;

        // Each true flag adds its style bit, e.g. bold and italic give Bold|Italic.
        return new Font(name, size, fs);
      }
      return new Font(FontFamily.GenericSansSerif, 10.0f);
    }

    public static bool ModoWEB = false;
  }
}
