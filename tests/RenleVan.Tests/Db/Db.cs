using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Npgsql;
using OSGeo.OGR;
using OSGeo.OSR;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;
using SharpMap.Data;
using Xunit;

// The DB tests answer and close the dialogs of the whole process (one X display), so no other test may show one meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenleVan.Tests.Db
{
    /// <summary>
    /// A test database on the server named by RENLEVAN_PG or RENLEVAN_MYSQL (admin connection strings, see README),
    /// made anew with its own user and two tables: pontos (points a, b, c) and linhas (empty), both SRID 3763.
    /// </summary>
    public sealed class Servidor
    {
        // RENLEVAN_TEST_DB names it when two runs share the servers.
        static readonly string Nome = Environment.GetEnvironmentVariable("RENLEVAN_TEST_DB") ?? "renlevan_test";
        public string ConStr;          // the test user's connection string
        public string Tipo;            // layer info type, for VSDBFactory
        public IExportador Exportador;
        public string[] Destino;       // the export dialog's server, port, database, user and password

        internal static Servidor Novo(string nome)
        {
            return nome == "PostGIS" ? PostGIS() : MySQL();
        }

        static Servidor PostGIS()
        {
            NpgsqlConnection.ClearAllPools();
            var b = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("RENLEVAN_PG")
                ?? "Host=localhost;Port=5432;Username=renlevan;Password=renlevan;Database=postgres");
            int versao = Convert.ToInt32(Exec(new NpgsqlConnection(b.ConnectionString), "drop database if exists " + Nome + " with (force)",
                "drop role if exists " + Nome, "create role " + Nome + " login password '" + Nome + "'",
                "create database " + Nome + " owner " + Nome, "show server_version_num")) / 10000;
            string legacy = Directory.GetFiles("/usr/share/postgresql/" + versao + "/contrib", "legacy.sql", SearchOption.AllDirectories)
                .Single(f => f.Contains("/postgis-"));
            b.Database = Nome;
            Exec(new NpgsqlConnection(b.ConnectionString), "create extension postgis", File.ReadAllText(legacy),
                "grant all on spatial_ref_sys to " + Nome);
            b.Username = b.Password = Nome;
            NpgsqlConnection con = new NpgsqlConnection(b.ConnectionString);
            con.Open();
            con.ReloadTypes();   // the types Npgsql keeps for this connection string were the dropped database's
            Exec(con,
                "create table pontos (gid serial primary key, nome varchar(20), valor int, geom geometry(Point, 3763))",
                "create table linhas (gid serial primary key, nome varchar(20), geom geometry(LineString, 3763))",
                "insert into pontos (nome, valor, geom) values ('a', 1, 'SRID=3763;POINT(10 10)'), ('b', 2, 'SRID=3763;POINT(20 20)'), ('c', 3, 'SRID=3763;POINT(30 30)')");
            return new Servidor { ConStr = b.ConnectionString, Tipo = typeof(VSPostGISLayerInfo).FullName, Exportador = new ExportadorPostGIS(),
                Destino = new[] { b.Host, b.Port.ToString(), b.Database, b.Username, b.Password } };
        }

        static Servidor MySQL()
        {
            MySqlConnection.ClearAllPools();
            var b = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("RENLEVAN_MYSQL")
                ?? "Server=localhost;Port=3306;User Id=renlevan;Password=renlevan;Database=mysql");
            Exec(new MySqlConnection(b.ConnectionString), "drop database if exists " + Nome, "drop user if exists " + Nome,
                "create database " + Nome, "create user " + Nome + " identified by '" + Nome + "'",
                "grant all on " + Nome + ".* to " + Nome);
            b.Database = b.UserID = b.Password = Nome;
            using (MySqlConnection con = new MySqlConnection(b.ConnectionString))
            {
                con.Open();
                ExportadorMySQL.CriaTabelaGeometryColumns(con.CreateCommand());
            }
            Exec(new MySqlConnection(b.ConnectionString),
                "create table pontos (gid int auto_increment primary key, nome varchar(20), valor int, geom geometry not null)",
                "create table linhas (gid int auto_increment primary key, nome varchar(20), geom geometry not null)",
                "insert into pontos (nome, valor, geom) values ('a', 1, GeomFromText('POINT(10 10)', 3763)), ('b', 2, GeomFromText('POINT(20 20)', 3763)), ('c', 3, GeomFromText('POINT(30 30)', 3763))",
                "insert into geometry_columns values ('" + Nome + "', 'pontos', 'geom', 3763, 'POINT'), ('" + Nome + "', 'linhas', 'geom', 3763, 'LINE')");
            return new Servidor { ConStr = b.ConnectionString, Tipo = typeof(VSMySQLLayerInfo).FullName, Exportador = new ExportadorMySQL(),
                Destino = new[] { b.Server, b.Port.ToString(), b.Database, b.UserID, b.Password } };
        }

        /// <summary>Runs each statement on the (closed) connection and returns the last one's first value.</summary>
        public static object Exec(IDbConnection con, params string[] sql)
        {
            object r = null;
            using (con)
            {
                if (con.State != ConnectionState.Open)
                    con.Open();
                foreach (string s in sql)
                    using (IDbCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = s;
                        r = cmd.ExecuteScalar();
                    }
            }
            return r;
        }

        /// <summary>
        /// Makes the server's test database and runs job on it, with a timer on this thread that closes any dialog (an
        /// error shown by the core), which then fails the test instead of hanging it.
        /// </summary>
        public static void Teste(string nome, Action<Servidor> job)
        {
            List<string> fechados = new List<string>();
            // disposed at the end: Mono's finalizer hangs on a dialog left undisposed with an owner
            HashSet<Form> vistos = new HashSet<Form>();
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    fechados.Add(f.GetType().Name + ": " + Textos(f));
                    f.Close();
                    vistos.Add(f);
                }
            };
            Exception erro = null;
            t.Start();
            try
            {
                job(Novo(nome));
            }
            catch (Exception ex)
            {
                erro = ex;
            }
            finally
            {
                t.Dispose();
                foreach (Form f in vistos)
                    f.Dispose();
            }
            if (fechados.Count > 0)
                throw new Xunit.Sdk.XunitException("Dialogs opened: " + string.Join(" | ", fechados) + (erro != null ? "\n" + erro : ""));
            if (erro != null)
                ExceptionDispatchInfo.Capture(erro).Throw();
        }

        static string Textos(Control c)
        {
            string s = c.Text;
            if (c is ListView)
                foreach (ListViewItem i in ((ListView)c).Items)
                    s += " " + string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
            foreach (Control f in c.Controls)
                s += " " + Textos(f);
            return s.Trim();
        }

        /// <summary>Rows as "nome=valor@x,y" (lower-left of the geometry's box), sorted, joined by ';'.</summary>
        public static string Texto(FeatureDataTable t)
        {
            return string.Join(";", t.Rows.Cast<FeatureDataRow>().Select(r => r["nome"] + "=" + r["valor"] + "@"
                + (r.Geometry == null ? "null" : r.Geometry.GetBoundingBox().Min.X + "," + r.Geometry.GetBoundingBox().Min.Y)).OrderBy(x => x));
        }

        /// <summary>Makes nome.shp (fields nome, valor, data; points d@40,40 and e@50,50; EPSG:3763) in a new temp folder.</summary>
        public static string Shapefile(string nome)
        {
            string dir = Path.Combine(Path.GetTempPath(), "renlevan_db_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Ogr.RegisterAll();
            using (DataSource ds = Ogr.GetDriverByName("ESRI Shapefile").CreateDataSource(dir, null))
            using (SpatialReference srs = new SpatialReference(Core.CoreTest.EpsgWkt(3763)))
            {
                OSGeo.OGR.Layer l = ds.CreateLayer(nome, srs, wkbGeometryType.wkbPoint, null);
                l.CreateField(new FieldDefn("nome", FieldType.OFTString), 1);
                l.CreateField(new FieldDefn("valor", FieldType.OFTInteger), 1);
                l.CreateField(new FieldDefn("data", FieldType.OFTDate), 1);
                foreach (int i in new[] { 4, 5 })
                {
                    Feature f = new Feature(l.GetLayerDefn());
                    f.SetField(0, ((char)('a' + i - 1)).ToString());
                    f.SetField(1, i);
                    f.SetField(2, "2020-01-0" + i);
                    f.SetGeometry(Core.CoreTest.OgrGeometry("POINT (" + i * 10 + " " + i * 10 + ")"));
                    l.CreateFeature(f);
                }
            }
            return Path.Combine(dir, nome + ".shp");
        }
    }
}
