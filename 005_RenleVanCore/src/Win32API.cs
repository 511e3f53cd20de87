/*
 * Declares user32 and gdi32 entry points for taking a window's device context, reading its device
 * capabilities and releasing it, plus GetDeviceCaps index constants and the mouse-wheel message
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace RenleVan.Core
{
    /// <summary>
    /// Each device context obtained with GetDC is to be returned through ReleaseDC with the same
    /// window handle.
    /// </summary>
    class Win32API
    {
        // http://msdn2.microsoft.com/library/ms533927.aspx
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        // http://msdn2.microsoft.com/library/ms533823.aspx
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        // http://msdn2.microsoft.com/library/ms533980.aspx
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        public static extern Int32 GetDeviceCaps(IntPtr hDC, Int32 nIndex);

        // iGetDeviceCaps Flags
        public const Int32 HORZSIZE = 4; //  Width in millimeters
        public const Int32 VERTSIZE = 6; // Height in millimeters
        /// <summary>
        /// Pixel counts pair with the millimetre sizes to give pixels per millimetre.
        /// </summary>
        public const Int32 HORZRES = 8; // Width in pixels
        public const Int32 VERTRES = 10; // Height in pixels

        public const int WM_MOUSEWHEEL = 0x020A;
    }
}
