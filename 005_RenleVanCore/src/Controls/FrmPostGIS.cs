/*
 * Collects PostGIS connection details through the FrmDestinoBD dialog, which defaults to localhost
 * and port 5432, and turns the chosen table and columns into a VSPostGISLayerInfo. Liga opens the
 * connection, keeps it open in connection and records its string in ConStr.
 */
using System.Data;
using Npgsql;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Controls
{
    /// <summary>
    /// Destino de uma exportação para PostGIS: a ligação aberta fica em connection e Mostra
    /// devolve a informação do layer de destino (null se cancelado).
    /// </summary>
    public class FrmPostGIS : FrmDestinoBD
    {
        public NpgsqlConnection connection;

        public FrmPostGIS()
            : base("Exportar para PostGIS", "localhost", "5432")
        {
        }

        public VSPostGISLayerInfo Mostra(string layerName, string geomCol, string oidCol)
        {
            if (!MostraDialogo(layerName, geomCol, oidCol))
                return null;
            return new VSPostGISLayerInfo(Tabela, ConStr, ColunaGeom, ColunaOID);
        }

        protected override IDbConnection Liga()
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();
            b.Host = txtServidor.Text.Trim();
            // When Porta is zero or less, no port is set and the Npgsql default applies.
            if (Porta > 0)
                b.Port = Porta;
            b.Database = txtBaseDados.Text.Trim();
            b.Username = txtUtilizador.Text.Trim();
            b.Password = txtPassword.Text;
            NpgsqlConnection con = new NpgsqlConnection(b.ConnectionString);
            con.Open();
            // The new connection is opened before the old one is disposed. If Open throws, the
            // previous connection and ConStr stay unchanged.
            if (connection != null)
                connection.Dispose();
            connection = con;
            ConStr = b.ConnectionString;
            return con;
        }
    }
}
