using System.Data.SqlClient;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Layers.PainelLigacao
{
    /// <summary>
    /// Ligação a SQL Server: sem utilizador usa a autenticação do Windows; o servidor pode levar a
    /// instância ou a porta (ex.: localhost\SQLEXPRESS).
    /// </summary>
    public class PainelLigacaoSQLServer : PainelLigacaoBD
    {
        public override string GetConStr()
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.DataSource = txtServidor.Text.Trim();
            b.InitialCatalog = txtBaseDados.Text.Trim();
            if (txtUtilizador.Text.Trim() == "")
                b.IntegratedSecurity = true;
            else
            {
                b.UserID = txtUtilizador.Text.Trim();
                b.Password = txtPassword.Text;
            }
            return b.ConnectionString;
        }

        public override string GetDescription
        {
            get { return "SQL Server"; }
        }

        protected override IVSLayerInfo2 CriaLayerInfo()
        {
            return new VSSqlServerLayerInfo();
        }
    }
}
