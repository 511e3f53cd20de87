// Replacement for the GDAL/OGR C# bindings, written from this project's calls: DataSource (an opened or created vector dataset).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>
    /// A vector dataset. It owns its layers; Dispose (or the finalizer) closes it with GDALClose, which
    /// writes pending changes to disk.
    /// </summary>
    public class DataSource : IDisposable, INativeOwner
    {
        IntPtr handle;

        internal DataSource(IntPtr handle)
        {
            this.handle = handle;
        }

        ~DataSource()
        {
            Close();
        }

        bool INativeOwner.Alive
        {
            get { return handle != IntPtr.Zero; }
        }

        internal HandleRef Ref
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("DataSource");
                }
                return new HandleRef(this, handle);
            }
        }

        public int GetLayerCount()
        {
            return Native.GDALDatasetGetLayerCount(Ref);
        }

        public Layer GetLayerByIndex(int i)
        {
            IntPtr h = Native.GDALDatasetGetLayer(Ref, i);
            return h == IntPtr.Zero ? null : new Layer(h, this);
        }

        public Layer GetLayerByName(string name)
        {
            IntPtr h = Native.GDALDatasetGetLayerByName(Ref, Native.Utf8(name));
            return h == IntPtr.Zero ? null : new Layer(h, this);
        }

        /// <summary>Creates a layer (srs may be null); null on failure.</summary>
        public Layer CreateLayer(string name, OSGeo.OSR.SpatialReference srs, wkbGeometryType geomType, string[] options)
        {
            HandleRef srsRef = srs == null ? new HandleRef(null, IntPtr.Zero) : srs.Ref;
            using (NativeStringList opts = new NativeStringList(options))
            {
                IntPtr h = Native.GDALDatasetCreateLayer(Ref, Native.Utf8(name), srsRef, (int)geomType, opts.Pointer);
                GC.KeepAlive(srs);
                return h == IntPtr.Zero ? null : new Layer(h, this);
            }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        void Close()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr h = handle;
                handle = IntPtr.Zero;
                Native.GDALClose(h);
            }
        }
    }

    /// <summary>The extent of a layer or geometry.</summary>
    public class Envelope
    {
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }

        /// <summary>OGREnvelope order: MinX, MaxX, MinY, MaxY.</summary>
        internal void Set(double[] e)
        {
            MinX = e[0];
            MaxX = e[1];
            MinY = e[2];
            MaxY = e[3];
        }
    }
}
