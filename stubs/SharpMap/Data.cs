// Replacement for SharpMap, written from this project's calls: feature data set, table and row (ADO.NET classes carrying a geometry and an OID per row).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SharpMap.Geometries;

namespace SharpMap.Data
{
    /// <summary>
    /// Result of a provider query: a list of feature tables, usually one.
    /// </summary>
    public class FeatureDataSet : DataSet
    {
        private readonly FeatureTableCollection _Tables = new FeatureTableCollection();

        public FeatureDataSet()
        {
        }

        /// <summary>
        /// The feature tables. They are kept in this typed list only (not in DataSet.Tables), so a
        /// table can be handed from one data set to another.
        /// </summary>
        public new FeatureTableCollection Tables
        {
            get { return _Tables; }
        }
    }

    public class FeatureTableCollection : List<FeatureDataTable>
    {
    }

    /// <summary>
    /// A DataTable whose rows are FeatureDataRows; NewRow, Clone and the row indexer are typed.
    /// </summary>
    public class FeatureDataTable : DataTable
    {
        public FeatureDataTable()
        {
        }

        public FeatureDataTable(string tableName)
            : base(tableName)
        {
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public FeatureDataRow this[int index]
        {
            get { return (FeatureDataRow)Rows[index]; }
        }

        public new FeatureDataRow NewRow()
        {
            return (FeatureDataRow)base.NewRow();
        }

        public void AddRow(FeatureDataRow row)
        {
            Rows.Add(row);
        }

        public void RemoveRow(FeatureDataRow row)
        {
            Rows.Remove(row);
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        /// <summary>
        /// Empty table with the same columns.
        /// </summary>
        public new FeatureDataTable Clone()
        {
            return (FeatureDataTable)base.Clone();
        }

        /// <summary>
        /// Copies the row into this table, with its geometry and OID.
        /// </summary>
        public new void ImportRow(DataRow row)
        {
            base.ImportRow(row);
            FeatureDataRow src = row as FeatureDataRow;
            if (src != null && Rows.Count > 0)
            {
                FeatureDataRow dst = (FeatureDataRow)Rows[Rows.Count - 1];
                dst.Geometry = src.Geometry;
                dst.OID = src.OID;
            }
        }

        protected override DataTable CreateInstance()
        {
            return new FeatureDataTable();
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new FeatureDataRow(builder);
        }

        protected override Type GetRowType()
        {
            return typeof(FeatureDataRow);
        }
    }

    /// <summary>
    /// A data row with the feature's geometry and object id.
    /// </summary>
    public class FeatureDataRow : DataRow
    {
        private Geometry _Geometry;
        private long _OID;

        public FeatureDataRow(DataRowBuilder rb)
            : base(rb)
        {
        }

        public Geometry Geometry
        {
            get { return _Geometry; }
            set { _Geometry = value; }
        }

        public long OID
        {
            get { return _OID; }
            set { _OID = value; }
        }
    }
}
