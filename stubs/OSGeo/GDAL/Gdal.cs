// Replacement for the GDAL C# bindings, written from this project's calls: Gdal (registration, opening rasters, contour lines, last error), Dataset and Driver.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    /// <summary>Static entry points of GDAL.</summary>
    public class Gdal
    {
        /// <summary>Opens a raster dataset; null when it cannot be opened (see GetLastErrorMsg).</summary>
        public static Dataset Open(string path, Access access)
        {
            Native.EnsureRegistered();
            uint flags = Native.GDAL_OF_RASTER | Native.GDAL_OF_VERBOSE_ERROR | (access == Access.GA_Update ? Native.GDAL_OF_UPDATE : 0);
            IntPtr h = Native.GDALOpenEx(Native.Utf8(path), flags, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return h == IntPtr.Zero ? null : new Dataset(h);
        }

        /// <summary>
        /// Writes the contour lines of the band to dstLayer (at every contourInterval from contourBase, or at the
        /// fixed levels), the id in field idField and the level in field elevField (-1 for none); 0 on success.
        /// </summary>
        public static int ContourGenerate(Band srcBand, double contourInterval, double contourBase, int fixedLevelCount, double[] fixedLevels,
            int useNoData, double noDataValue, OSGeo.OGR.Layer dstLayer, int idField, int elevField)
        {
            return Native.GDALContourGenerate(srcBand.Ref, contourInterval, contourBase, fixedLevelCount, fixedLevels, useNoData, noDataValue,
                dstLayer.Ref, idField, elevField, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>The message of the last error GDAL reported in this thread ("" when none).</summary>
        public static string GetLastErrorMsg()
        {
            return Native.FromUtf8(Native.CPLGetLastErrorMsg()) ?? "";
        }
    }

    /// <summary>A raster driver (belongs to GDAL's driver manager).</summary>
    public class Driver
    {
        readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        public string LongName
        {
            get { return Native.FromUtf8(Native.GDALGetDriverLongName(handle)); }
        }
    }

    /// <summary>A raster dataset, owned: Dispose (or the finalizer) closes it. Its bands live as long as it is open.</summary>
    public class Dataset : IDisposable, INativeOwner
    {
        IntPtr handle;

        internal Dataset(IntPtr handle)
        {
            this.handle = handle;
        }

        ~Dataset()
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
                    throw new ObjectDisposedException("Dataset");
                }
                return new HandleRef(this, handle);
            }
        }

        public int RasterXSize
        {
            get { return Native.GDALGetRasterXSize(Ref); }
        }

        public int RasterYSize
        {
            get { return Native.GDALGetRasterYSize(Ref); }
        }

        public int RasterCount
        {
            get { return Native.GDALGetRasterCount(Ref); }
        }

        /// <summary>
        /// Fills argout (6 values: origin x, pixel width, rotation, origin y, rotation, pixel height).
        /// Without a georeference GDAL gives 0,1,0,0,0,1.
        /// </summary>
        public void GetGeoTransform(double[] argout)
        {
            if (argout == null || argout.Length < 6)
            {
                throw new ArgumentException("GetGeoTransform needs an array of 6", "argout");
            }
            Native.GDALGetGeoTransform(Ref, argout);
        }

        /// <summary>The coordinate system as WKT ("" when none).</summary>
        public string GetProjectionRef()
        {
            return Native.FromUtf8(Native.GDALGetProjectionRef(Ref)) ?? "";
        }

        public Driver GetDriver()
        {
            IntPtr h = Native.GDALGetDatasetDriver(Ref);
            return h == IntPtr.Zero ? null : new Driver(h);
        }

        /// <summary>Band i, counted from 1; null when there is none.</summary>
        public Band GetRasterBand(int i)
        {
            IntPtr h = Native.GDALGetRasterBand(Ref, i);
            return h == IntPtr.Zero ? null : new Band(h, this);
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
}
