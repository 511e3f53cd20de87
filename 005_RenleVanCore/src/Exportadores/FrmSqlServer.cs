using System.Data;
using System.Data.SqlClient;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Exportadores
{
    /// <summary>
    /// Destino de uma exportação para SQL Server: a ligação aberta fica em connection e Mostra
    /// devolve a informação do layer de destino (null se cancelado). Sem utilizador usa a
    /// autenticação do Windows; sem porta usa a do servidor (ex.: localhost\SQLEXPRESS).
    /// </summary>
    public class FrmSqlServer : FrmDestinoBD
    {
        public SqlConnection connection;

        public FrmSqlServer()
            : base("Exportar para SQL Server", "localhost", "")
        {
        }

        public VSSqlServerLayerInfo Mostra(string layerName, string geomCol, string oidCol)
        {
            if (!MostraDialogo(layerName, geomCol, oidCol))
                return null;
            return new VSSqlServerLayerInfo(Tabela, ConStr, ColunaGeom, ColunaOID);
        }

        protected override IDbConnection Liga()
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            string servidor = txtServidor.Text.Trim();
            b.DataSource = Porta > 0 ? servidor + "," + Porta : servidor;
            b.InitialCatalog = txtBaseDados.Text.Trim();
            if (txtUtilizador.Text.Trim() == "")
                b.IntegratedSecurity = true;
            else
            {
                b.UserID = txtUtilizador.Text.Trim();
                b.Password = txtPassword.Text;
            }
            SqlConnection con = new SqlConnection(b.ConnectionString);
            con.Open();
            if (connection != null)
                connection.Dispose();
            connection = con;
            ConStr = b.ConnectionString;
            return con;
        }
    }
}
