/*
 * Finds the UI language code, preferring a value saved under a per-user registry key and otherwise
 * using the current thread's UI culture; CultureInfo builds a culture from that code.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Resources;
using Microsoft.Win32;

namespace RenleVan.Base
{
  public class LanguageManager
  {
    public static string SystemLanguage
    {
      // Keeps the first two letters of the tag, e.g. "pt-BR" becomes "pt".
      get { return Thread.CurrentThread.CurrentUICulture.IetfLanguageTag.Substring(0, 2); }
    }

    public static string CurrentLanguage
    {
      get
      {
        string lan = null;
        try
        {
          // CreateSubKey opens the key or creates it; on any error the exception is shown and the
          // system language is used.
          RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralnotix\\RenleVan");
          lan = (string)rk.GetValue("UILanguage");
        }
        catch (Exception ex)
        {
          FrmException.Show(ex);
        }


        if (lan == null)
          lan = SystemLanguage;
        
        return lan;

      }
      set
      {
        RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralnotix\\RenleVan");
        rk.SetValue("UILanguage", value);
      }
    }

    public static CultureInfo CultureInfo
    {
      get
      {
        return new CultureInfo(CurrentLanguage);
      }

    }
  }
}
