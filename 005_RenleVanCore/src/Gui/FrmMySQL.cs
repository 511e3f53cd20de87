using System.Data;
using MySql.Data.MySqlClient;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Gui
{
    /// <summary>
    /// Destino de uma exportação para MySQL: a ligação aberta fica em connection e Mostra
    /// devolve a informação do layer de destino (null se cancelado). A base de dados é o schema.
    /// </summary>
    public class FrmMySQL : FrmDestinoBD
    {
        public MySqlConnection connection;

        public FrmMySQL()
            : base("Exportar para MySQL", "localhost", "3306")
        {
        }

        public IVSLayerInfo2 Mostra(string layerName, string geomCol, string oidCol)
        {
            if (!MostraDialogo(layerName, geomCol, oidCol))
                return null;
            return new VSMySQLLayerInfo(txtBaseDados.Text.Trim(), Tabela, ConStr, ColunaGeom, ColunaOID);
        }

        protected override IDbConnection Liga()
        {
            MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
            b.Server = txtServidor.Text.Trim();
            if (Porta > 0)
                b.Port = (uint)Porta;
            b.Database = txtBaseDados.Text.Trim();
            b.UserID = txtUtilizador.Text.Trim();
            b.Password = txtPassword.Text;
            MySqlConnection con = new MySqlConnection(b.ConnectionString);
            con.Open();
            if (connection != null)
                connection.Dispose();
            connection = con;
            ConStr = b.ConnectionString;
            return con;
        }
    }
}
