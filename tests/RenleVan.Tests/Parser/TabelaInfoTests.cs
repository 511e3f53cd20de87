using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Parser;
using Xunit;

namespace RenleVan.Tests.Parser
{
    public class TabelaInfoTests
    {
        const string Config = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<tabela nome=""clientes"" descricao=""Clientes"" identificavel=""0"" editavel=""1"">
  <campo nome=""id"" descricao=""Codigo"" tipoShow=""0"" tipoDados=""1"" pk=""1""/>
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
            string path = Path.Combine(Path.GetTempPath(), "clientes_" + System.Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, Config, Encoding.UTF8);
            CacheTabelaInfo cti = new CacheTabelaInfo();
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
            Assert.Equal("update clientes set ", ti.sql_update);
            // the field with a non-numeric tipoShow is dropped
            Assert.Equal(new[] { "id", "nome", "data", "tipo" }, ti.campos.ConvertAll(c => c.nome).ToArray());
            Assert.Equal(CampoInfo.TIPO_NUMERO, ti.getCampo("id").tipoDados);
            Assert.Equal(CampoInfo.TIPO_DATA, ti.getCampo("DATA").tipoDados);
            Assert.Equal("dd-MM-yyyy", ti.getCampo("data").fmt_dt.ShortDatePattern);
            Assert.Same(ti.getCampo("id"), ti.campoPK);
            Assert.Same(ti.getCampo("nome"), ti.campoDesc);
            CampoInfo tipo = ti.getCampo("tipo");
            Assert.True(tipo.temLookup());
            Assert.Equal("Empresa", tipo.lookup.Texto("2"));
            Assert.Equal("9", tipo.lookup.Texto("9"));
        }

        [Fact]
        public void ProjectElementRoundTripKeepsFieldsAndLookups()
        {
            TabelaInfo ti = ReadConfig();
            StringBuilder sb = new StringBuilder();
            using (XmlWriter wr = XmlWriter.Create(sb))
                ti.GravaProjecto(wr);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            // as VSVectorLayer does: the provider's fields first, then the saved element merged in
            TabelaInfo lido = new TabelaInfo(null);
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
        }
    }
}
