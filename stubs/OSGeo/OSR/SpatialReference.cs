// Replacement for the GDAL/OSR C# bindings, written from this project's calls: SpatialReference (WKT, proj4 and EPSG in and out).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OSR
{
    /// <summary>A coordinate reference system (OGRSpatialReference), owned by this wrapper.</summary>
    public class SpatialReference : IDisposable
    {
        IntPtr handle;

        /// <summary>From WKT; an empty or null string gives an empty reference. Throws when the WKT cannot be read.</summary>
        public SpatialReference(string wkt)
        {
            handle = Native.OSRNewSpatialReference(string.IsNullOrEmpty(wkt) ? null : Native.Utf8(wkt));
            if (handle == IntPtr.Zero)
            {
                throw Native.LastError("OSR: cannot read WKT");
            }
        }

        internal SpatialReference(IntPtr handle)
        {
            this.handle = handle;
        }

        ~SpatialReference()
        {
            Release();
        }

        internal HandleRef Ref
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("SpatialReference");
                }
                return new HandleRef(this, handle);
            }
        }

        /// <summary>Replaces the definition with a proj4 string; 0 on success.</summary>
        public int ImportFromProj4(string proj4)
        {
            return Native.OSRImportFromProj4(Ref, Native.Utf8(proj4 ?? ""));
        }

        /// <summary>The definition as WKT; on failure argout is null and the result is not 0.</summary>
        public int ExportToWkt(out string argout)
        {
            IntPtr p;
            int err = Native.OSRExportToWkt(Ref, out p);
            argout = Native.TakeUtf8(p);
            if (err != 0)
            {
                argout = null;
            }
            return err;
        }

        /// <summary>The definition as a proj4 string; on failure argout is null and the result is not 0.</summary>
        public int ExportToProj4(out string argout)
        {
            IntPtr p;
            int err = Native.OSRExportToProj4(Ref, out p);
            argout = Native.TakeUtf8(p);
            if (err != 0)
            {
                argout = null;
            }
            return err;
        }

        /// <summary>Value of the child-th child of the named WKT node (e.g. "PROJCS", 0 or "AUTHORITY", 1), or null.</summary>
        public string GetAttrValue(string name, int child)
        {
            return Native.FromUtf8(Native.OSRGetAttrValue(Ref, Native.Utf8(name), child));
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        void Release()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr h = handle;
                handle = IntPtr.Zero;
                Native.OSRRelease(h);
            }
        }
    }
}
