using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using OSGeo.OGR;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;

namespace RenleVan.Tests.Core
{
    /// <summary>
    /// Base of the core's tests: a temp folder per test (deleted after it), test data written
    /// through OGR, and a guard that turns a modal dialog left open by a catch block into a failure
    /// instead of a hang.
    /// </summary>
    public abstract class CoreTest : IDisposable
    {
        protected readonly string Dir = NewDir(Path.Combine(Path.GetTempPath(), "rvcore_" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        protected static string NewDir(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// dir/name.shp with fields NOME ("f0", "f1", ...), POP (0, 10, 20, ..., as N(10,0)) and DATA,
        /// one feature per WKT; a null WKT gives a record without geometry (a null shape).
        /// </summary>
        public static string Shapefile(string dir, string name, wkbGeometryType type, params string[] wkts)
        {
            using (DataSource ds = Ogr.GetDriverByName("ESRI Shapefile").CreateDataSource(dir, new string[0]))
            using (Layer l = ds.CreateLayer(name, null, type, new string[0]))
            {
                l.CreateField(new FieldDefn("NOME", FieldType.OFTString), 1);
                FieldDefn pop = new FieldDefn("POP", FieldType.OFTInteger);
                pop.SetWidth(10);
                l.CreateField(pop, 1);
                l.CreateField(new FieldDefn("DATA", FieldType.OFTDate), 1);
                for (int i = 0; i < wkts.Length; i++)
                {
                    using (Feature f = new Feature(l.GetLayerDefn()))
                    {
                        f.SetField(0, "f" + i);
                        f.SetField(1, i * 10);
                        f.SetField(2, "2020/01/0" + (i + 1));
                        if (wkts[i] != null)
                            f.SetGeometry(OgrGeometry(wkts[i]));
                        l.CreateFeature(f);
                    }
                }
            }
            return Path.Combine(dir, name + ".shp");
        }

        /// <summary>An OGR geometry from WKT, handed over as WKB as the exporters do.</summary>
        public static Geometry OgrGeometry(string wkt)
        {
            return Geometry.CreateFromWkb(SharpMap.Converters.WellKnownBinary.GeometryToWKB.Write(SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse(wkt)));
        }

        /// <summary>The WKT of an OGR geometry, read back as WKB as the OGR provider does, with OGR's commas.</summary>
        public static string OgrWkt(Geometry g)
        {
            byte[] wkb = new byte[g.WkbSize()];
            g.ExportToWkb(wkb);
            return SharpMap.Converters.WellKnownText.GeometryToWKT.Write(SharpMap.Converters.WellKnownBinary.GeometryFromWKB.Parse(wkb)).Replace(", ", ",");
        }

        /// <summary>The WKT of an EPSG coordinate system, from the program's SRID table.</summary>
        public static string EpsgWkt(int epsg)
        {
            return RenleVan.Core.SRID.SRID.GetCoordinateSystem(epsg).WKT;
        }

        /// <summary>The number of rows a provider reads with no filter.</summary>
        public static int Count(IVSProvider p)
        {
            return p.ExecuteSelect("", "").Tables[0].Rows.Count;
        }

        /// <summary>Three 10x10 squares side by side, at x = 0, 20 and 40.</summary>
        public static string Squares(string dir)
        {
            return Shapefile(dir, "quadrados", wkbGeometryType.wkbPolygon,
                "POLYGON((0 0,0 10,10 10,10 0,0 0))", "POLYGON((20 0,20 10,30 10,30 0,20 0))", "POLYGON((40 0,40 10,50 10,50 0,40 0))");
        }

        /// <summary>The shapefile as the program opens it from a path (LayerFactory, no application object).</summary>
        public static IVSVectorLayer Open(string shp)
        {
            IVSVectorLayer layer = (IVSVectorLayer)LayerFactory.GetLayerFromFile(shp, null);
            layer.DataSource.Open();
            return layer;
        }

        /// <summary>
        /// Runs the job on a worker thread; a job still running after the timeout (a dialog waiting
        /// for a click) fails the test.
        /// </summary>
        public static T Run<T>(Func<T> job, int seconds = 60)
        {
            T result = default(T);
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try { result = job(); }
                catch (Exception ex) { error = ex; }
            });
            t.IsBackground = true;
            t.Start();
            if (!t.Join(seconds * 1000))
                throw new TimeoutException("The job did not end: a dialog is probably waiting for a click.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }
    }
}
