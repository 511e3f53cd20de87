/*
 * Holds one map feature's OID, geometry and attribute values, copies them from and back into a
 * FeatureDataRow, and serializes them so that the geometry travels as well-known text. Attribute
 * arrays are cloned on the way in and on the way out. The Geometry object is passed by reference.
 * The status field marks the pending edit that the cache tracks for the feature.
 */
using System;
using System.Text;
using SharpMap.Data;
using System.Runtime.Serialization;
using SharpMap.Geometries;

using SharpMap.Converters.WellKnownText;

namespace RenleVan.Core.Layers
{
    [Serializable]
    public class FeatureCacheItem : ISerializable
    {
        public enum OperacaoEdicao
        {
            None, Update, Insert, Delete
        }

        /// <summary>
        /// Geometria do elemento
        /// </summary>
        public Geometry Geometry;
        /// <summary>
        /// Valor dos Atributos
        /// </summary>
        public object[] ItemArray;
        /// <summary>
        /// Valor do OID do Elemento
        /// </summary>
        public Int64 OID;
        
        /// <summary>
        /// Not written by GetObjectData, so a deserialized item starts as None, the enum's zero
        /// value.
        /// </summary>
        public OperacaoEdicao status;

        
        public FeatureCacheItem()
        {
        }
        public FeatureCacheItem(Int64 OID, Geometry Geom, object[] ItemArray)
        {
            this.OID = OID;
            this.Geometry = Geom;
            this.ItemArray = ItemArray;
        }

        /// <summary>
        /// Clones the row's ItemArray so that later edits to the row don't change the cached
        /// values.
        /// </summary>
        public FeatureCacheItem(FeatureDataRow dr)
            : this(dr.OID, dr.Geometry, (object[])dr.ItemArray.Clone())
        {
        }

        internal void FillRow(FeatureDataRow dr)
        {
            dr.OID = this.OID;
            dr.Geometry = this.Geometry;
            // Clones again so that the row does not share the cached attribute array.
            dr.ItemArray = (object[])ItemArray.Clone();
        }
        #region ISerializable Members
        public override string ToString()
        {
            return OID + "";
        }

        public FeatureCacheItem(SerializationInfo info, StreamingContext context)
        {
            OID = info.GetInt64("OID");
            ItemArray = (object[])info.GetValue("ItemArray", typeof(object[]));
            // Geometry travels as well-known text and is parsed back into a SharpMap geometry; a
            // row without geometry travels as null.
            string wkt = info.GetString("Geometry");
            Geometry = wkt == null ? null : GeometryFromWKT.Parse(wkt);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("OID", OID);
            info.AddValue("ItemArray", ItemArray);
            info.AddValue("Geometry", Geometry == null ? null : Geometry.ToString());
        }

        #endregion
    }
}
