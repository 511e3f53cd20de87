using MySql.Data.MySqlClient;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.PainelLigacao;

namespace RenleVan.MySQL
{
    /// <summary>
    /// Ligação a MySQL (porta 3306); a base de dados é a que tem a tabela geometry_columns.
    /// </summary>
    public class PainelLigacaoMySQL : PainelLigacaoBD
    {
        public override string GetConStr()
        {
            MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
            b.Server = txtServidor.Text.Trim();
            b.Database = txtBaseDados.Text.Trim();
            b.UserID = txtUtilizador.Text.Trim();
            b.Password = txtPassword.Text;
            return b.ConnectionString;
        }

        public override string GetDescription
        {
            get { return "MySQL"; }
        }

        protected override IVSLayerInfo2 CriaLayerInfo()
        {
            return new VSMySQLLayerInfo();
        }
    }
}
