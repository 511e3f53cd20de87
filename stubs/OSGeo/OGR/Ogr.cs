// Replacement for the GDAL/OGR C# bindings, written from this project's calls: Ogr (driver registry, opening data sources) and the OGR Driver.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>Static entry points of OGR.</summary>
    public class Ogr
    {
        /// <summary>Registers all the drivers GDAL was built with.</summary>
        public static void RegisterAll()
        {
            Native.GDALAllRegister();
        }

        /// <summary>
        /// Applies GDAL's generic options (--config KEY VALUE, --debug, ...) found in args and returns the
        /// remaining arguments (args[0] is the program name).
        /// </summary>
        public static string[] GeneralCmdLineProcessor(string[] args, int options)
        {
            if (args == null)
            {
                return null;
            }
            using (NativeStringList list = new NativeStringList(args))
            {
                IntPtr argv = list.Pointer;
                int n = Native.GDALGeneralCmdLineProcessor(args.Length, ref argv, options);
                if (argv == list.Pointer)
                {
                    // Not replaced (error): nothing was consumed.
                    return n < 0 ? null : (string[])args.Clone();
                }
                string[] res = Native.FromList(argv);
                Native.CSLDestroy(argv);
                return res;
            }
        }

        /// <summary>A vector driver by short name ("ESRI Shapefile", "DXF", "OpenFileGDB", ...), or null.</summary>
        public static Driver GetDriverByName(string name)
        {
            Native.EnsureRegistered();
            IntPtr h = Native.OGRGetDriverByName(Native.Utf8(name));
            return h == IntPtr.Zero ? null : new Driver(h);
        }

        /// <summary>Opens a vector data source (update != 0 for writing); null when it cannot be opened.</summary>
        public static DataSource Open(string path, int update)
        {
            Native.EnsureRegistered();
            uint flags = Native.GDAL_OF_VECTOR | Native.GDAL_OF_VERBOSE_ERROR | (update != 0 ? Native.GDAL_OF_UPDATE : 0);
            IntPtr h = Native.GDALOpenEx(Native.Utf8(path), flags, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return h == IntPtr.Zero ? null : new DataSource(h);
        }
    }

    /// <summary>A vector driver. Drivers belong to GDAL's driver manager and are never freed.</summary>
    public class Driver
    {
        readonly IntPtr handle;

        internal Driver(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>Creates a new data source (for shapefiles a folder or a .shp path); null on failure.</summary>
        public DataSource CreateDataSource(string name, string[] options)
        {
            using (NativeStringList opts = new NativeStringList(options))
            {
                IntPtr h = Native.GDALCreate(handle, Native.Utf8(name), 0, 0, 0, 0, opts.Pointer);
                return h == IntPtr.Zero ? null : new DataSource(h);
            }
        }
    }
}
