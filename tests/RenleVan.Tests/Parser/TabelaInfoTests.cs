/*
 * Tests the Parser's table definitions: TabelaInfo and CampoInfo read from an XML configuration
 * file, saved to and reloaded from a project element, written from a data reader, validated
 * against a connection, turned into a web grid, and used by TabelaHTML's update and insert pages.
 * ConfigParser.parse takes a path, so Config is written to a unique temporary file first. Database
 * cases use in-memory SQLite or a TabelaInfo with Access ODBC settings, so no server is needed.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Mono.Data.Sqlite;
using Parser;
using Xunit;

namespace RenleVan.Tests.Parser
{
    public class TabelaInfoTests
    {
        /// <summary>
        /// The tabela attributes feed the flags checked below; the campo bad has a non-numeric
        /// tipoShow, and tipo carries a lookup of two items.
        /// </summary>
        const string Config = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<tabela nome=""clientes"" descricao=""Clientes"" identificavel=""0"" editavel=""1"">
  <campo nome=""id"" descricao=""Codigo"" tipoShow=""0"" tipoDados=""1"" pk=""1"" formato=""#,##0.000""/>
  <campo nome=""nome"" descricao=""Nome"" tipoShow=""1"" desc=""1""/>
  <campo nome=""data"" descricao=""Data"" tipoShow=""1"" tipoDados=""2"" formato=""dd-MM-yyyy""/>
  <campo nome=""bad"" tipoShow=""x""/>
  <campo nome=""tipo"" descricao=""Tipo"" tipoShow=""3"" tipoDados=""1"">
    <lookup>
      <lookitem nome=""1"" valor=""Particular""/>
      <lookitem nome=""2"" valor=""Empresa""/>
    </lookup>
  </campo>
</tabela>";

        static TabelaInfo ReadConfig()
        {
            // A GUID in the name keeps concurrent runs from sharing the file.
            string path = Path.Combine(Path.GetTempPath(), "clientes_" + System.Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, Config, Encoding.UTF8);
            CacheTabelaInfo cti = new CacheTabelaInfo();
            // The TabelaInfo uses the cache's connection pool, and the same cache is passed to
            // parse.
            TabelaInfo ti = new TabelaInfo(cti.connectionPool);
            ConfigParser.parse(path, ti, cti);
            File.Delete(path);
            return ti;
        }

        [Fact]
        public void ConfigFileGivesFieldsTypesKeyAndLookups()
        {
            TabelaInfo ti = ReadConfig();

            Assert.Equal("clientes", ti.nome);
            Assert.False(ti.identificavel);
            Assert.True(ti.editavel);
            // The update statement is built from the table name, ending after set.
            Assert.Equal("update clientes set ", ti.sql_update);
            // the field with a non-numeric tipoShow is dropped
            Assert.Equal(new[] { "id", "nome", "data", "tipo" }, ti.campos.ConvertAll(c => c.nome).ToArray());
            Assert.Equal(CampoInfo.TIPO_NUMERO, ti.getCampo("id").tipoDados);
            // getCampo matches names regardless of case: DATA finds data.
            Assert.Equal(CampoInfo.TIPO_DATA, ti.getCampo("DATA").tipoDados);
            Assert.Equal("dd-MM-yyyy", ti.getCampo("data").fmt_dt.ShortDatePattern);
            // formato #,##0.000 gives three decimal digits.
            Assert.Equal(3, ti.getCampo("id").fmt_dec.NumberDecimalDigits);
            // pk and desc set to 1 select campoPK and campoDesc; Same checks that they are the
            // very objects in campos.
            Assert.Same(ti.getCampo("id"), ti.campoPK);
            Assert.Same(ti.getCampo("nome"), ti.campoDesc);
            CampoInfo tipo = ti.getCampo("tipo");
            Assert.True(tipo.temLookup());
            Assert.Equal("Empresa", tipo.lookup.Texto("2"));
            // A key with no lookitem is shown as the key itself.
            Assert.Equal("9", tipo.lookup.Texto("9"));
            // a list of five rows, with no size of its own
            Assert.Contains("size=\"5\"", tipo.getHTML("1", 4));
            Assert.DoesNotContain("size=\"\"", tipo.getHTML("1", 4));
        }

        [Fact]
        public void ProjectElementRoundTripKeepsFieldsAndLookups()
        {
            TabelaInfo ti = ReadConfig();
            // formato is set just before saving, so the element written must carry it.
            ti.getCampo("id").formato = "#,##0.000";
            StringBuilder sb = new StringBuilder();
            // The element is written to a string and parsed back, so CarregaProjecto gets a real
            // XmlElement.
            using (XmlWriter wr = XmlWriter.Create(sb))
                ti.GravaProjecto(wr);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            // as VSVectorLayer does: the provider's fields first, then the saved element merged in
            TabelaInfo lido = new TabelaInfo(null);
            // Only three fields, data omitted; with the same three names passed in, a count of 3
            // shows the saved data field is not added back.
            foreach (string n in new[] { "id", "nome", "tipo" })
            {
                CampoInfo c = new CampoInfo(lido);
                c.nome = n;
                lido.campos.Add(c);
            }
            lido.CarregaProjecto(doc.DocumentElement, new List<string> { "id", "nome", "tipo" });

            Assert.Equal("Clientes", lido.descricao);
            Assert.False(lido.identificavel);
            Assert.Equal(3, lido.campos.Count);
            Assert.Equal("id", lido.campoPK.nome);
            Assert.Equal("nome", lido.campoDesc.nome);
            CampoInfo tipo = lido.getCampo("tipo");
            Assert.Equal(CampoInfo.TIPO_NUMERO, tipo.tipoDados);
            Assert.Equal(3, tipo.tipoShow);
            Assert.Equal(2, tipo.lookup.items.Count);
            Assert.Equal("Particular", tipo.lookup.Texto("1"));
            // the saved number format applies, and no profile restriction
            Assert.Equal(3, lido.getCampo("id").fmt_dec.NumberDecimalDigits);
            Assert.True(tipo.visivelNoPerfil("admin"));
        }

        [Fact]
        public void ConfigErrorsReachTheCaller()
        {
            string missing = Path.Combine(Path.GetTempPath(), "nada_" + System.Guid.NewGuid().ToString("N") + ".xml");
            // A missing file throws instead of leaving an empty definition.
            Assert.ThrowsAny<System.Exception>(() => ConfigParser.parse(missing, new TabelaInfo(null), new CacheTabelaInfo()));

            // a configuration database without its tabela and campo tables
            string db = Path.GetTempFileName();
            using (SqliteConnection con = new SqliteConnection("Data Source=" + db))
            using (SqliteConnection dados = new SqliteConnection("Data Source=:memory:"))
            {
                dados.Open();
                IDbCommand cmd = dados.CreateCommand();
                // The reader gives a single column, id.
                cmd.CommandText = "select 1 as id";
                using (IDataReader dr = cmd.ExecuteReader())
                    Assert.ThrowsAny<System.Exception>(() => tableUtils.criaTabelaInfoDB("clientes", dr, con));
            }
            // The file is deleted only after both connections are disposed.
            File.Delete(db);
        }

        [Fact]
        public void DefinitionWrittenFromTableReadsBackItsNames()
        {
            DataTable t = new DataTable();
            // Non-ASCII characters in both the column and the table name check that the written
            // file keeps them.
            t.Columns.Add("código", typeof(int));
            string dir = Path.Combine(Path.GetTempPath(), "ti_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // criaTabelaInfo writes a file named after the table into dir, which parse then reads
            // back.
            UtilsTI.criaTabelaInfo(dir, "situação", "Situação", t.CreateDataReader());

            TabelaInfo ti = new TabelaInfo(null);
            ConfigParser.parse(Path.Combine(dir, "situação.xml"), ti, new CacheTabelaInfo());
            // The directory is removed before the assertions, so a failing assertion leaves
            // nothing behind.
            Directory.Delete(dir, true);
            Assert.Equal("situação", ti.nome);
            Assert.Equal("código", ti.campos[0].nome);
        }

        [Fact]
        public void ValidatingFreesTheConnection()
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=:memory:"))
            {
                con.Open();
                IDbCommand cmd = con.CreateCommand();
                cmd.CommandText = "create table t (id int); insert into t values (1); insert into t values (2)";
                cmd.ExecuteNonQuery();
                // Only sql_select is set; ValidaTI fills campos from the query's columns.
                TabelaInfo ti = new TabelaInfo(null) { sql_select = "select * from t" };
                Assert.True(UtilsTI.ValidaTI(ti, con));
                Assert.Equal("id", ti.campos[0].nome);
                // The drop runs on the same connection after validation, which requires the reader
                // ValidaTI opened to be closed by then.
                cmd.CommandText = "drop table t";
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void PoolOpensAgainWithItsOwnProvider()
        {
            TabelaInfo ti = Access();
            // After releaseCon, getCon must build a connection again, still from this TabelaInfo's
            // driver settings.
            ti.getCon();
            ti.releaseCon();
            Assert.StartsWith("Driver=", ti.getCon().ConnectionString);
        }

        static TabelaInfo Access()
        {
            return new TabelaInfo(new BaseConnectionPool()) { tipo_bd = 7, driver = "{Microsoft Access Driver (*.mdb)}", path_bd = "dados.mdb" };
        }

        [Fact]
        public void GridHasTheZoomColumn()
        {
            // One field gives two grid columns, the first a HyperLinkColumn placed before the
            // field's column.
            TabelaInfo ti = new TabelaInfo(null);
            ti.campos.Add(new CampoInfo(ti) { nome = "id", descricao = "Codigo" });
            DataSet ds = new DataSet();
            ds.Tables.Add().Columns.Add("id", typeof(int));
            DataGrid dg = new DataGrid();
            tableUtils.criaGrid(dg, ti, ds, "", "id");
            Assert.Equal(2, dg.Columns.Count);
            Assert.IsType<HyperLinkColumn>(dg.Columns[0]);
        }

        [Fact]
        public void FailedEditShowsItsValuesAsText()
        {
            // the Access driver is not installed here, so every statement fails and is shown on the page
            TabelaInfo ti = Access();
            // Each statement is built onto these prefixes.
            ti.sql_update = "update clientes set";
            ti.sql_insert = "insert into clientes";
            CampoInfo id = new CampoInfo(ti) { nome = "id", tipoDados = CampoInfo.TIPO_NUMERO };
            CampoInfo nome = new CampoInfo(ti) { nome = "nome", tipoShow = 1 };
            CampoInfo data = new CampoInfo(ti) { nome = "data", tipoShow = 1, tipoDados = CampoInfo.TIPO_DATA };
            // Only nome gets quotes; id and data are written without them.
            nome.setAspas("'");
            ti.campos.AddRange(new[] { id, nome, data });
            id.isPK = true;
            // nome holds an ampersand, an apostrophe and angle brackets, and data is empty.
            HttpRequest req = new HttpRequest("", "http://localhost/edita.aspx", "nome=Silva+%26+D'Avila+<1990>&data=");
            // doUpdate runs with false and with its default argument, then doInsert, each page
            // captured on its own.
            string[] paginas = {
                Pagina(rsp => TabelaHTML.doUpdate(req, rsp, ti, "1", "lista.aspx", false)),
                Pagina(rsp => TabelaHTML.doUpdate(req, rsp, ti, "1", "lista.aspx")),
                Pagina(rsp => TabelaHTML.doInsert(req, rsp, ti, "lista.aspx")) };
            foreach (string pagina in paginas)
            {
                Assert.Contains("Silva &amp; D&#39;&#39;Avila &lt;1990&gt;", pagina);   // the quote doubled in the SQL
                Assert.DoesNotContain("<1990>", pagina);
            }
            // an empty date is written as null
            Assert.Contains("data=null", paginas[1]);
        }

        static string Pagina(System.Action<HttpResponse> edita)
        {
            StringWriter w = new StringWriter();
            // Record.Exception swallows whatever the edit throws, so the text written to the page
            // before the failure is still returned.
            Record.Exception(() => edita(new HttpResponse(w)));
            return w.ToString();
        }
    }
}
