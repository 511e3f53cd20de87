/*
 * Holds one immutable lookup entry: a key, its display text, and whether it came from a lookup
 * query rather than from a fixed list.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Web;

namespace Parser
{
    public class CampoLookupData
    {
        private string _Chave;
        private string _Texto;
        /// <summary>
        /// Internal, so code in this assembly can change the origin; outside it, OrigemSQL is
        /// read-only.
        /// </summary>
        internal bool _OrigemSQL;

        public CampoLookupData(string Chave, string Texto, bool OrigemSQL)
        {
            this._Chave = Chave;
            this._Texto = Texto;
            this._OrigemSQL = OrigemSQL;
        }

        public string Chave
        {
            get { return _Chave; }
        }
        public string Texto
        {
            get { return _Texto; }
        }
        public bool OrigemSQL
        {
            get { return _OrigemSQL; }
        }

        [Obsolete("Utilizar Chave")] 
        public string getNome() { return _Chave; }
        [Obsolete("Utilizar Texto")] 
        public string getValor() { return _Texto; }

        /// <summary>
        /// Shows the display text, not the key.
        /// </summary>
        public override string ToString()
        {
            return _Texto;
        }
    }
}
