/*
 * Sorts the features of a CAD file read through OGR into point, text, line or polygon layers, with
 * each provider instance keeping only the features of the sub type it was built with.
 * ValidateFeature decides, feature by feature, whether a feature belongs to that sub type.
 * AfterParseOgrGeometry turns lines kept by a polygon provider into polygons. TipoGeometria
 * reports the geometry type that matches the sub type.
 */
using OSGeo.OGR;
using SharpMap.Geometries;
using SharpMap.Styles;
using Geometry = SharpMap.Geometries.Geometry;

namespace RenleVan.Core.Layers.CAD
{
    public class VSCADProvider : VSOgrProvider
    {
        /// <summary>
        /// Set once in the constructor; it decides which features ValidateFeature accepts and how
        /// geometries are reshaped.
        /// </summary>
        private CADSubType SubType;

        public VSCADProvider(string Filename, CADSubType SubType, VSCADLayerInfo layerInfo)
            : base(Filename, 0, layerInfo)
        {
            this.SubType = SubType;
        }

        /// <summary>
        /// Returns true only when the feature's geometry kind maps to this provider's sub type, so
        /// each feature is claimed by exactly one of the four sub types.
        /// </summary>
        protected override bool ValidateFeature(Feature _OgrFeature)
        {
            using (var ogrGeometry = _OgrFeature.GetGeometryRef())
            {
                switch (ogrGeometry.GetGeometryType())
                {
                    case wkbGeometryType.wkbPoint:
                    case wkbGeometryType.wkbMultiPoint:
                    case wkbGeometryType.wkbPoint25D:
                    case wkbGeometryType.wkbMultiPoint25D:
                        string subClasses = _OgrFeature.GetFieldAsString(_OgrFeature.GetFieldIndex("SubClasses"));
                        // Point features whose SubClasses field ends in "Text" go to the Text
                        // layer, and every other point goes to the Point layer.
                        if (subClasses.EndsWith("Text"))
                            return SubType == CADSubType.Text;
                        else
                            return SubType == CADSubType.Point;
                    case wkbGeometryType.wkbLineString:
                    case wkbGeometryType.wkbMultiLineString:
                    case wkbGeometryType.wkbLinearRing:
                    case wkbGeometryType.wkbLineString25D:
                    case wkbGeometryType.wkbMultiLineString25D:
                        using (var geom = _OgrFeature.GetGeometryRef())
                        {
                            var FirstPoint = new double[3];
                            var LastPoint = new double[3];
                            int CountPoint = geom.GetPointCount();
                            // A line needs more than two points to count as closed; for example,
                            // four points from (0,0) back to (0,0) go to Polygon. Only X and Y are
                            // compared, so a differing Z is ignored.
                            if (CountPoint > 2)
                            {
                                //Check if poliline is closed...
                                geom.GetPoint(0, FirstPoint);
                                geom.GetPoint(CountPoint - 1, LastPoint);
                                if ((FirstPoint[0] == LastPoint[0]) && (FirstPoint[1] == LastPoint[1]))
                                    return SubType == CADSubType.Polygon;
                            }
                        }
                        return SubType == CADSubType.Line;
                    // Any other geometry type, such as a polygon, goes to the Polygon layer.
                    default:
                        return SubType == CADSubType.Polygon;
                }
            }
        }

        protected override Geometry AfterParseOgrGeometry(Geometry geometry)
        {
            // Only a single LineString is converted. Its vertices are copied in order into the
            // exterior ring, so a closed four-vertex line becomes a polygon whose ring has those
            // same four vertices.
            if ((this.SubType == CADSubType.Polygon) && (geometry is LineString))
            {
                var Linea = geometry as LineString;
                var Poligon = new Polygon();
                foreach (var item in Linea.Vertices)
                {
                    ((LineString)Poligon.ExteriorRing).Vertices.Add(item);
                }
                return Poligon;
            }
            else
                return geometry;
        }

        public override wkbGeometryType TipoGeometria
        {
            get
            {
                switch (this.SubType)
                {
                    case CADSubType.Point:
                        return wkbGeometryType.wkbPoint;
                    case CADSubType.Line:
                        return wkbGeometryType.wkbLineString;
                    case CADSubType.Polygon:
                        // Polygon reports a multi-polygon type, and Text shares the point type
                        // with Point.
                        return wkbGeometryType.wkbMultiPolygon;
                    case CADSubType.Text:
                        return wkbGeometryType.wkbPoint;
                    default:
                        return wkbGeometryType.wkbPolygon;
                }
            }
        }
    }
}
