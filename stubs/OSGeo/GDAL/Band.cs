// Replacement for the GDAL C# bindings, written from this project's calls: Band (size, type, statistics, nodata, colours, pixel reading) and ColorTable/ColorEntry.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    /// <summary>A raster band; it belongs to its Dataset and is valid while that is open.</summary>
    public class Band : INativeOwner
    {
        readonly IntPtr handle;
        readonly INativeOwner owner;

        internal Band(IntPtr handle, INativeOwner owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        bool INativeOwner.Alive
        {
            get { return owner.Alive; }
        }

        internal HandleRef Ref
        {
            get
            {
                if (!owner.Alive)
                {
                    throw new ObjectDisposedException("Band");
                }
                return new HandleRef(this, handle);
            }
        }

        public DataType DataType
        {
            get { return (DataType)Native.GDALGetRasterDataType(Ref); }
        }

        /// <summary>
        /// Band statistics; approx_ok != 0 allows an estimate from overviews or a sample, force != 0 computes
        /// them when the file has none stored.
        /// </summary>
        public CPLErr GetStatistics(int approx_ok, int force, out double min, out double max, out double mean, out double stddev)
        {
            return (CPLErr)Native.GDALGetRasterStatistics(Ref, approx_ok, force, out min, out max, out mean, out stddev);
        }

        /// <summary>argout[0] = minimum, argout[1] = maximum.</summary>
        public void ComputeRasterMinMax(double[] argout, int approx_ok)
        {
            if (argout == null || argout.Length < 2)
            {
                throw new ArgumentException("ComputeRasterMinMax needs an array of 2", "argout");
            }
            double[] mm = new double[2];
            Native.GDALComputeRasterMinMax(Ref, approx_ok, mm);
            argout[0] = mm[0];
            argout[1] = mm[1];
        }

        /// <summary>The nodata value; hasval is 0 when the band has none.</summary>
        public void GetNoDataValue(out double val, out int hasval)
        {
            val = Native.GDALGetRasterNoDataValue(Ref, out hasval);
        }

        public ColorInterp GetRasterColorInterpretation()
        {
            return (ColorInterp)Native.GDALGetRasterColorInterpretation(Ref);
        }

        /// <summary>The palette of the band (belongs to the band), or null.</summary>
        public ColorTable GetRasterColorTable()
        {
            IntPtr h = Native.GDALGetRasterColorTable(Ref);
            return h == IntPtr.Zero ? null : new ColorTable(h, this);
        }

        /// <summary>
        /// Reads the window (xOff, yOff, xSize, ySize) resampled to bufXSize x bufYSize bytes; pixelSpace and
        /// lineSpace are in bytes (0 = packed).
        /// </summary>
        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, byte[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return Read(xOff, yOff, xSize, ySize, buffer, buffer == null ? 0 : buffer.Length, 1, DataType.GDT_Byte, bufXSize, bufYSize, pixelSpace, lineSpace);
        }

        /// <summary>As the byte[] overload, as 8-byte doubles (pixelSpace and lineSpace still in bytes).</summary>
        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, double[] buffer, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            return Read(xOff, yOff, xSize, ySize, buffer, buffer == null ? 0 : buffer.Length * 8, 8, DataType.GDT_Float64, bufXSize, bufYSize, pixelSpace, lineSpace);
        }

        CPLErr Read(int xOff, int yOff, int xSize, int ySize, Array buffer, long bufferBytes, int elementSize, DataType type, int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (bufXSize <= 0 || bufYSize <= 0)
            {
                throw new ArgumentException("Buffer size must be positive");
            }
            long ps = pixelSpace == 0 ? elementSize : pixelSpace;
            long ls = lineSpace == 0 ? ps * bufXSize : lineSpace;
            long needed = (bufYSize - 1) * ls + (bufXSize - 1) * ps + elementSize;
            if (ps < 0 || ls < 0 || needed > bufferBytes)
            {
                throw new ArgumentException("The buffer is too small for the requested size", "buffer");
            }
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (CPLErr)Native.GDALRasterIO(Ref, 0, xOff, yOff, xSize, ySize, pin.AddrOfPinnedObject(),
                    bufXSize, bufYSize, (int)type, pixelSpace, lineSpace);
            }
            finally
            {
                pin.Free();
            }
        }
    }

    /// <summary>A band's palette; it belongs to the band.</summary>
    public class ColorTable
    {
        readonly IntPtr handle;
        readonly INativeOwner owner;

        internal ColorTable(IntPtr handle, INativeOwner owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        HandleRef Ref
        {
            get
            {
                if (!owner.Alive)
                {
                    throw new ObjectDisposedException("ColorTable");
                }
                return new HandleRef(this, handle);
            }
        }

        public int GetCount()
        {
            return Native.GDALGetColorEntryCount(Ref);
        }

        /// <summary>A copy of entry i, or null when out of range.</summary>
        public ColorEntry GetColorEntry(int i)
        {
            IntPtr p = Native.GDALGetColorEntry(Ref, i);
            if (p == IntPtr.Zero)
            {
                return null;
            }
            ColorEntry e = new ColorEntry();
            e.c1 = Marshal.ReadInt16(p, 0);
            e.c2 = Marshal.ReadInt16(p, 2);
            e.c3 = Marshal.ReadInt16(p, 4);
            e.c4 = Marshal.ReadInt16(p, 6);
            return e;
        }
    }

    /// <summary>A palette entry: for RGB palettes c1 = red, c2 = green, c3 = blue, c4 = alpha (0-255).</summary>
    public class ColorEntry
    {
        public short c1;
        public short c2;
        public short c3;
        public short c4;
    }
}
