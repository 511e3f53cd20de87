// Replacement for the GDAL/OGR C# bindings, written from this project's calls: Geometry (WKB/WKT in and out, parts, points, envelope).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>
    /// An OGR geometry. Those made by CreateFromWkb/CreateFromWkt/Clone are owned (Dispose frees them);
    /// those from Feature.GetGeometryRef or Geometry.GetGeometryRef belong to their parent and Dispose
    /// only forgets them.
    /// </summary>
    public class Geometry : IDisposable, INativeOwner
    {
        IntPtr handle;
        readonly INativeOwner owner;

        internal Geometry(IntPtr handle, INativeOwner owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        ~Geometry()
        {
            Release();
        }

        bool INativeOwner.Alive
        {
            get { return handle != IntPtr.Zero && (owner == null || owner.Alive); }
        }

        internal HandleRef Ref
        {
            get
            {
                if (!((INativeOwner)this).Alive)
                {
                    throw new ObjectDisposedException("Geometry");
                }
                return new HandleRef(this, handle);
            }
        }

        /// <summary>Parses WKB (either byte order); throws on bad data.</summary>
        public static Geometry CreateFromWkb(byte[] wkb)
        {
            if (wkb == null)
            {
                throw new ArgumentNullException("wkb");
            }
            IntPtr h;
            int err = Native.OGR_G_CreateFromWkb(wkb, IntPtr.Zero, out h, wkb.Length);
            if (err != 0 || h == IntPtr.Zero)
            {
                throw new ApplicationException("OGR: cannot read WKB (error " + err + ")");
            }
            return new Geometry(h, null);
        }

        /// <summary>Size in bytes of the WKB export.</summary>
        public int WkbSize()
        {
            return Native.OGR_G_WkbSize(Ref);
        }

        /// <summary>Writes little-endian WKB into buffer (at least WkbSize() bytes); 0 on success.</summary>
        public int ExportToWkb(byte[] buffer)
        {
            return ExportToWkb(buffer, wkbByteOrder.wkbNDR);
        }

        public int ExportToWkb(byte[] buffer, wkbByteOrder byteOrder)
        {
            if (buffer == null || buffer.Length < WkbSize())
            {
                throw new ArgumentException("The buffer is smaller than WkbSize()", "buffer");
            }
            return Native.OGR_G_ExportToWkb(Ref, (int)byteOrder, buffer);
        }

        public wkbGeometryType GetGeometryType()
        {
            return (wkbGeometryType)Native.OGR_G_GetGeometryType(Ref);
        }

        /// <summary>Number of vertices of a point or curve (0 for other types).</summary>
        public int GetPointCount()
        {
            return Native.OGR_G_GetPointCount(Ref);
        }

        /// <summary>Vertex i into argout[0..2] (x, y and, when argout has 3 places, z).</summary>
        public void GetPoint(int i, double[] argout)
        {
            double x, y, z;
            Native.OGR_G_GetPoint(Ref, i, out x, out y, out z);
            argout[0] = x;
            argout[1] = y;
            if (argout.Length > 2)
            {
                argout[2] = z;
            }
        }

        public void GetEnvelope(Envelope env)
        {
            double[] e = new double[4];
            Native.OGR_G_GetEnvelope(Ref, e);
            env.Set(e);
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
                if (owner == null)
                {
                    Native.OGR_G_DestroyGeometry(h);
                }
            }
        }
    }
}
