// Replacement for the proj.4 .NET wrapper ProjApi, written from this project's calls: the PROJ 9 C functions it uses (libproj.so.25).
using System;
using System.Runtime.InteropServices;

namespace ProjApi
{
    internal static class NativeMethods
    {
        private const string Lib = "libproj.so.25";

        // PJ_DIRECTION
        internal const int PJ_FWD = 1;

        // PJ_LOG_LEVEL
        internal const int PJ_LOG_NONE = 0;

        // PJ_PROJ_STRING_TYPE
        internal const int PJ_PROJ_4 = 1;

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_context_create();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_context_destroy(IntPtr ctx);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void proj_context_use_proj4_init_rules(IntPtr ctx, int enable);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int proj_log_level(IntPtr ctx, int level);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int proj_context_errno(IntPtr ctx);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_context_errno_string(IntPtr ctx, int err);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_create(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string definition);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int proj_is_crs(IntPtr pj);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_as_proj_string(IntPtr ctx, IntPtr pj, int type, IntPtr options);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_create_crs_to_crs_from_pj(IntPtr ctx, IntPtr sourceCrs, IntPtr targetCrs, IntPtr area, IntPtr options);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_normalize_for_visualization(IntPtr ctx, IntPtr pj);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_trans_generic(IntPtr pj, int direction,
            [In, Out] double[] x, IntPtr sx, IntPtr nx,
            [In, Out] double[] y, IntPtr sy, IntPtr ny,
            IntPtr z, IntPtr sz, IntPtr nz,
            IntPtr t, IntPtr st, IntPtr nt);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int proj_errno(IntPtr pj);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int proj_errno_reset(IntPtr pj);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr proj_destroy(IntPtr pj);

        internal static string ErrorText(IntPtr ctx, int err)
        {
            IntPtr text = proj_context_errno_string(ctx, err);
            return text == IntPtr.Zero ? "PROJ error " + err : Marshal.PtrToStringAnsi(text);
        }
    }
}
