/*
 * Keeps a selection of features from one vector layer as two parallel collections: a list of OIDs
 * and a FeatureDataTable of copied rows, kept at matching positions. Add appends to both, and
 * Remove deletes from both. ToString renders the copies as tab-separated text, and
 * GetClipboardData builds a serializable snapshot from the layer's cache and field names.
 */
using System;
using System.Collections.Generic;
using SharpMap.Geometries;
using SharpMap.Data;
using System.Data;
using RenleVan.Core.Layers;

namespace RenleVan.Core
{
    public class ListaSeleccao
    {
        public FeatureDataTable DataTable
        {
            get { return _seleccaoTabela; }
        }

        public int Count
        {
            get { return _seleccaoLista.Count; }
        }

        private FeatureDataTable _seleccaoTabela;

        //Guarda os OIDs 
        private List<long> _seleccaoLista;
        /// <summary>
        /// Layer whose data source supplies the table schema, row copying and cache items.
        /// </summary>
        IVSVectorLayer lyr;
		
        public FeatureDataRow Get(int idx)
        {
            return (FeatureDataRow)_seleccaoTabela.Rows[idx];
        }

        public ListaSeleccao(IVSVectorLayer vsvLayer)
        {
            _seleccaoLista = new List<long>();
            lyr = vsvLayer;
            _seleccaoTabela = vsvLayer.DataSourceVS.GetNewTable();
        }

        public void Add(FeatureDataRow item)
        {
            // Skipping a known OID keeps each OID once and keeps list and table positions aligned.
            if (_seleccaoLista.Contains(item.OID))
                return;

            //Guarda o OID
            _seleccaoLista.Add(item.OID);

            //Guarda os dados temporariamente (para podermos modificar os campos)
            FeatureDataRow newFDR = _seleccaoTabela.NewRow();

            // The copy lets fields be edited here without touching the layer's own row.
            lyr.DataSourceVS.CopiaRow(newFDR, item);

            _seleccaoTabela.AddRow(newFDR);
        }

        public void Clear()
        {
            _seleccaoLista.Clear();
            _seleccaoTabela.Clear();
        }

        public int IndexOf(long oid)
        {
            return _seleccaoLista.IndexOf(oid);
        }

        public bool Remove(FeatureDataRow item)
        {
            return Remove(item.OID);
        }

        public bool Remove(long OID)
        {
            if (_seleccaoLista.Contains(OID))
            {
                // The OID's list index doubles as the table row index, e.g. OIDs [5, 9, 12]:
                // removing 9 removes table row 1.
                _seleccaoTabela.RemoveRow(_seleccaoTabela[_seleccaoLista.IndexOf(OID)]);
            }
            return _seleccaoLista.Remove(OID);
        }

        public bool Contains(long oid)
        {
            return _seleccaoLista.Contains(oid);
        }

        public override string ToString()
        {
            string r = "";

            foreach (DataColumn dc in this.DataTable.Columns)
                r += dc.ColumnName + "\t";
            // The geometry column is named last, after the attribute columns.
            r += "Geometria";
            r += "\n";

            foreach (FeatureDataRow fdr in this.DataTable)
            {
                foreach (object val in fdr.ItemArray)
                    r += val + "\t";
                // A row without geometry ends with a trailing tab before the newline.
                if (fdr.Geometry != null)
                    r += fdr.Geometry.ToString();
                r += "\n";
            }

            return r;
        }

        public ListaSeleccaoClipboard GetClipboardData()
        {
            ListaSeleccaoClipboard data = new ListaSeleccaoClipboard();
            data.items = new FeatureCacheItem[_seleccaoLista.Count];
            // Items follow selection order and come from the data source cache, not from the
            // edited table copies.
            for (int i = 0; i < _seleccaoLista.Count; i++)
            {
                data.items[i] = lyr.DataSourceVS.GetCacheItem(_seleccaoLista[i]);
            }
            data.tipoDados = lyr.DataSourceVS.TipoGeometria.ToString();
            data.campos = new string[lyr.ti.campos.Count];
            for (int i = 0; i < lyr.ti.campos.Count; i++)
            {
                data.campos[i] = lyr.ti.campos[i].nome;
            }
            return data;
        }
    }

    [Serializable]
    public class ListaSeleccaoClipboard
    {
        public FeatureCacheItem[] items;
        public string tipoDados;
        public string[] campos;
    }
}
