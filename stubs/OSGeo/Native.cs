// Replacement for the GDAL/OGR/OSR C# bindings, written from this project's calls: P/Invoke declarations of the GDAL C API and string helpers.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OSGeo
{
    /// <summary>
    /// A wrapper whose native object belongs to another one (a layer of a data source, a geometry of a
    /// feature); it is usable while the owner chain is not disposed.
    /// </summary>
    internal interface INativeOwner
    {
        bool Alive { get; }
    }

    internal static class Native
    {
        /// <summary>
        /// The stub binds straight to the GDAL C library under this fixed file name, so it loads
        /// only where a library of exactly that name can be found; the official bindings instead
        /// call through their own SWIG wrapper library.
        /// </summary>
        internal const string Lib = "libgdal.so.32";

        static readonly object registerLock = new object();

        /// <summary>Registers every driver once when nobody has done it yet.</summary>
        internal static void EnsureRegistered()
        {
            lock (registerLock)
            {
                // A driver count of 0 is taken to mean that nothing is registered yet, so
                // Gdal.Open registers every driver itself on first use. With the official
                // bindings, the caller has to call Gdal.AllRegister first. The lock keeps two
                // concurrent first calls from both registering.
                if (GDALGetDriverCount() == 0)
                {
                    GDALAllRegister();
                }
            }
        }

        /// <summary>String to a NUL-terminated UTF-8 buffer (null stays null).</summary>
        internal static byte[] Utf8(string s)
        {
            if (s == null)
            {
                return null;
            }
            byte[] b = new byte[Encoding.UTF8.GetByteCount(s) + 1];
            Encoding.UTF8.GetBytes(s, 0, s.Length, b, 0);
            return b;
        }

        /// <summary>Copies a NUL-terminated UTF-8 string that GDAL keeps.</summary>
        internal static string FromUtf8(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return null;
            }
            int len = 0;
            while (Marshal.ReadByte(p, len) != 0)
            {
                len++;
            }
            byte[] b = new byte[len];
            Marshal.Copy(p, b, 0, len);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>Copies a string that GDAL gave to the caller, and frees it.</summary>
        internal static string TakeUtf8(IntPtr p)
        {
            string s = FromUtf8(p);
            if (p != IntPtr.Zero)
            {
                VSIFree(p);
            }
            return s;
        }

        /// <summary>Reads a NULL-terminated char** list.</summary>
        internal static string[] FromList(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return new string[0];
            }
            System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();
            for (int i = 0; ; i++)
            {
                IntPtr p = Marshal.ReadIntPtr(list, i * IntPtr.Size);
                if (p == IntPtr.Zero)
                {
                    break;
                }
                res.Add(FromUtf8(p));
            }
            return res.ToArray();
        }

        internal static Exception LastError(string what)
        {
            string msg = FromUtf8(CPLGetLastErrorMsg());
            return new ApplicationException(string.IsNullOrEmpty(msg) ? what : what + ": " + msg);
        }

        // ---- CPL ----
        [DllImport(Lib)] internal static extern void VSIFree(IntPtr p);
        [DllImport(Lib)] internal static extern void CSLDestroy(IntPtr list);
        [DllImport(Lib)] internal static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Lib)] internal static extern int GDALGeneralCmdLineProcessor(int argc, ref IntPtr argv, int options);

        // ---- drivers and datasets ----
        [DllImport(Lib)] internal static extern void GDALAllRegister();
        [DllImport(Lib)] internal static extern int GDALGetDriverCount();
        [DllImport(Lib)] internal static extern IntPtr GDALGetDriverLongName(IntPtr driver);
        [DllImport(Lib)] internal static extern IntPtr OGRGetDriverByName(byte[] name);
        [DllImport(Lib)] internal static extern IntPtr GDALOpenEx(byte[] path, uint flags, IntPtr allowedDrivers, IntPtr openOptions, IntPtr siblingFiles);
        [DllImport(Lib)] internal static extern IntPtr GDALCreate(IntPtr driver, byte[] path, int xSize, int ySize, int bands, int dataType, IntPtr options);
        [DllImport(Lib)] internal static extern void GDALClose(IntPtr ds);
        [DllImport(Lib)] internal static extern int GDALDatasetGetLayerCount(HandleRef ds);
        [DllImport(Lib)] internal static extern IntPtr GDALDatasetGetLayer(HandleRef ds, int i);
        [DllImport(Lib)] internal static extern IntPtr GDALDatasetGetLayerByName(HandleRef ds, byte[] name);
        [DllImport(Lib)] internal static extern IntPtr GDALDatasetCreateLayer(HandleRef ds, byte[] name, HandleRef srs, int geomType, IntPtr options);

        internal const uint GDAL_OF_UPDATE = 0x01;
        internal const uint GDAL_OF_RASTER = 0x02;
        internal const uint GDAL_OF_VECTOR = 0x04;
        internal const uint GDAL_OF_VERBOSE_ERROR = 0x40;

        // ---- OGR layers ----
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetName(HandleRef layer);
        [DllImport(Lib)] internal static extern int OGR_L_GetGeomType(HandleRef layer);
        [DllImport(Lib)] internal static extern long OGR_L_GetFeatureCount(HandleRef layer, int force);
        [DllImport(Lib)] internal static extern int OGR_L_GetExtent(HandleRef layer, [Out] double[] envelope, int force);
        [DllImport(Lib)] internal static extern void OGR_L_ResetReading(HandleRef layer);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetNextFeature(HandleRef layer);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetFeature(HandleRef layer, long fid);
        [DllImport(Lib)] internal static extern void OGR_L_SetSpatialFilterRect(HandleRef layer, double minX, double minY, double maxX, double maxY);
        [DllImport(Lib)] internal static extern void OGR_L_SetSpatialFilter(HandleRef layer, HandleRef geom);
        [DllImport(Lib)] internal static extern int OGR_L_SetAttributeFilter(HandleRef layer, byte[] query);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetLayerDefn(HandleRef layer);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetSpatialRef(HandleRef layer);
        [DllImport(Lib)] internal static extern int OGR_L_CreateField(HandleRef layer, HandleRef field, int approxOK);
        [DllImport(Lib)] internal static extern int OGR_L_CreateFeature(HandleRef layer, HandleRef feature);

        // ---- OGR feature and field definitions ----
        [DllImport(Lib)] internal static extern int OGR_FD_GetFieldCount(HandleRef defn);
        [DllImport(Lib)] internal static extern IntPtr OGR_FD_GetFieldDefn(HandleRef defn, int i);
        [DllImport(Lib)] internal static extern IntPtr OGR_Fld_Create(byte[] name, int type);
        [DllImport(Lib)] internal static extern void OGR_Fld_Destroy(IntPtr field);
        [DllImport(Lib)] internal static extern IntPtr OGR_Fld_GetNameRef(HandleRef field);
        [DllImport(Lib)] internal static extern int OGR_Fld_GetType(HandleRef field);
        [DllImport(Lib)] internal static extern int OGR_Fld_GetType(IntPtr field);
        [DllImport(Lib)] internal static extern void OGR_Fld_SetWidth(HandleRef field, int width);
        [DllImport(Lib)] internal static extern void OGR_Fld_SetPrecision(HandleRef field, int precision);

        // ---- OGR features ----
        [DllImport(Lib)] internal static extern IntPtr OGR_F_Create(HandleRef defn);
        [DllImport(Lib)] internal static extern void OGR_F_Destroy(IntPtr feature);
        [DllImport(Lib)] internal static extern long OGR_F_GetFID(HandleRef feature);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldCount(HandleRef feature);
        [DllImport(Lib)] internal static extern IntPtr OGR_F_GetFieldDefnRef(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern int OGR_F_IsFieldSetAndNotNull(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern IntPtr OGR_F_GetFieldAsString(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldAsInteger(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern long OGR_F_GetFieldAsInteger64(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern double OGR_F_GetFieldAsDouble(HandleRef feature, int i);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldAsDateTimeEx(HandleRef feature, int i, out int year, out int month, out int day, out int hour, out int minute, out float second, out int tzFlag);
        [DllImport(Lib)] internal static extern IntPtr OGR_F_GetGeometryRef(HandleRef feature);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldIndex(HandleRef feature, byte[] name);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldInteger(HandleRef feature, int i, int value);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldDouble(HandleRef feature, int i, double value);
        [DllImport(Lib)] internal static extern void OGR_F_SetFieldString(HandleRef feature, int i, byte[] value);
        [DllImport(Lib)] internal static extern int OGR_F_SetGeometry(HandleRef feature, HandleRef geom);

        // ---- OGR geometries ----
        [DllImport(Lib)] internal static extern int OGR_G_CreateFromWkb(byte[] wkb, IntPtr srs, out IntPtr geom, int bytes);
        [DllImport(Lib)] internal static extern int OGR_G_ExportToWkb(HandleRef geom, int byteOrder, [Out] byte[] buffer);
        [DllImport(Lib)] internal static extern int OGR_G_WkbSize(HandleRef geom);
        [DllImport(Lib)] internal static extern int OGR_G_GetGeometryType(HandleRef geom);
        [DllImport(Lib)] internal static extern int OGR_G_GetPointCount(HandleRef geom);
        [DllImport(Lib)] internal static extern void OGR_G_GetPoint(HandleRef geom, int i, out double x, out double y, out double z);
        [DllImport(Lib)] internal static extern void OGR_G_GetEnvelope(HandleRef geom, [Out] double[] envelope);
        [DllImport(Lib)] internal static extern void OGR_G_DestroyGeometry(IntPtr geom);

        // ---- OSR ----
        [DllImport(Lib)] internal static extern IntPtr OSRNewSpatialReference(byte[] wkt);
        [DllImport(Lib)] internal static extern void OSRRelease(IntPtr srs);
        [DllImport(Lib)] internal static extern IntPtr OSRClone(IntPtr srs);
        [DllImport(Lib)] internal static extern int OSRImportFromProj4(HandleRef srs, byte[] proj4);
        [DllImport(Lib)] internal static extern int OSRExportToWkt(HandleRef srs, out IntPtr wkt);
        [DllImport(Lib)] internal static extern int OSRExportToProj4(HandleRef srs, out IntPtr proj4);
        [DllImport(Lib)] internal static extern IntPtr OSRGetAttrValue(HandleRef srs, byte[] name, int child);

        // ---- GDAL rasters ----
        [DllImport(Lib)] internal static extern int GDALGetRasterXSize(HandleRef ds);
        [DllImport(Lib)] internal static extern int GDALGetRasterYSize(HandleRef ds);
        [DllImport(Lib)] internal static extern int GDALGetRasterCount(HandleRef ds);
        [DllImport(Lib)] internal static extern int GDALGetGeoTransform(HandleRef ds, [Out] double[] transform);
        [DllImport(Lib)] internal static extern IntPtr GDALGetProjectionRef(HandleRef ds);
        [DllImport(Lib)] internal static extern IntPtr GDALGetDatasetDriver(HandleRef ds);
        [DllImport(Lib)] internal static extern IntPtr GDALGetRasterBand(HandleRef ds, int i);
        [DllImport(Lib)] internal static extern int GDALGetRasterDataType(HandleRef band);
        [DllImport(Lib)] internal static extern int GDALGetRasterStatistics(HandleRef band, int approxOK, int force, out double min, out double max, out double mean, out double stdDev);
        [DllImport(Lib)] internal static extern void GDALComputeRasterMinMax(HandleRef band, int approxOK, [Out] double[] minMax);
        [DllImport(Lib)] internal static extern double GDALGetRasterNoDataValue(HandleRef band, out int success);
        [DllImport(Lib)] internal static extern int GDALGetRasterColorInterpretation(HandleRef band);
        [DllImport(Lib)] internal static extern IntPtr GDALGetRasterColorTable(HandleRef band);
        [DllImport(Lib)] internal static extern int GDALRasterIO(HandleRef band, int rwFlag, int xOff, int yOff, int xSize, int ySize, IntPtr buffer, int bufXSize, int bufYSize, int bufType, int pixelSpace, int lineSpace);
        [DllImport(Lib)] internal static extern int GDALGetColorEntryCount(HandleRef table);
        [DllImport(Lib)] internal static extern IntPtr GDALGetColorEntry(HandleRef table, int i);
        [DllImport(Lib)] internal static extern int GDALContourGenerate(HandleRef band, double interval, double baseLevel, int fixedLevelCount, double[] fixedLevels, int useNoData, double noDataValue, HandleRef layer, int idField, int elevField, IntPtr progress, IntPtr progressArg);
    }

    /// <summary>A NULL-terminated char** list in unmanaged memory, for GDAL option arguments.</summary>
    internal sealed class NativeStringList : IDisposable
    {
        IntPtr list;
        IntPtr[] items;

        public NativeStringList(string[] strings)
        {
            if (strings == null)
            {
                return;
            }
            items = new IntPtr[strings.Length];
            list = Marshal.AllocHGlobal(IntPtr.Size * (strings.Length + 1));
            for (int i = 0; i < strings.Length; i++)
            {
                byte[] b = Native.Utf8(strings[i] ?? "");
                items[i] = Marshal.AllocHGlobal(b.Length);
                Marshal.Copy(b, 0, items[i], b.Length);
                Marshal.WriteIntPtr(list, i * IntPtr.Size, items[i]);
            }
            Marshal.WriteIntPtr(list, strings.Length * IntPtr.Size, IntPtr.Zero);
        }

        /// <summary>The char** (IntPtr.Zero for a null array).</summary>
        public IntPtr Pointer
        {
            get { return list; }
        }

        public void Dispose()
        {
            if (items != null)
            {
                foreach (IntPtr p in items)
                {
                    Marshal.FreeHGlobal(p);
                }
                items = null;
            }
            if (list != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(list);
                list = IntPtr.Zero;
            }
        }
    }
}
