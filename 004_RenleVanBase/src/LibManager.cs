/*
 * Prepares native library loading by pointing the Windows DLL search path at a bitness-specific
 * lib folder beside the executable, and sets PROJ_LIB and GDAL_DATA for this process to its
 * proj_lib folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenleVan.Base
{
  public class LibManager
  {
    [DllImport("kernel32.dll")]
    public static extern bool SetDllDirectory(string pathName);

    public static string LibPath
    {
      get
      {
        string path = Path.GetDirectoryName(Application.ExecutablePath);
        // IntPtr.Size is 8 in a 64-bit process, giving "lib64", and 4 in a 32-bit process, giving
        // "lib32".
        var cpu = IntPtr.Size * 8;
        path = $@"{path}\lib{cpu}";
        return path;


      }

    }
    public static void SetupPlatform()
    {
      

      LibManager.SetDllDirectory(LibPath);

      string path = Path.GetDirectoryName(Application.ExecutablePath);
      Environment.SetEnvironmentVariable("PROJ_LIB", $@"{path}\proj_lib", EnvironmentVariableTarget.Process);
      Environment.SetEnvironmentVariable("GDAL_DATA", $@"{path}\proj_lib", EnvironmentVariableTarget.Process);
    }
  }
}
