/*
 * Reads a shapefile through the ShapeLib native bindings, turning .shp geometries and .dbf
 * attributes into SharpMap FeatureDataRows, and keeps read rows and pending edits in an LRU cache.
 * Open takes the .shp and .dbf handles and reads the header. A quadtree built lazily over the .shp
 * turns a bounding box into candidate record numbers, and GetFeature reads each one, filling the
 * cache and applying FilterDelegate. A cursor path (FastExecuteIntersectionQuery, then FastRead
 * per row, then FastCloseQuery) serves rows one at a time, with cached rows first when the cache
 * is not empty. Insert, Update and Delete only mark cache items, and GravaAlteracoesEmCache
 * reopens the files for writing, writes the marked items and closes them again.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MapTools;
using OSGeo.OGR;
using SharpMap.Converters.WellKnownBinary;
using SharpMap.Converters.WellKnownText;
using SharpMap.CoordinateSystems;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using RenleVan.Core.Scripting;
using Geometry = SharpMap.Geometries.Geometry;
using GeometryType2 = SharpMap.Geometries.GeometryType2;
using Point = SharpMap.Geometries.Point;
using Polygon = SharpMap.Geometries.Polygon;

#endregion

namespace RenleVan.Core.Layers
{
  public class VSShapeFileProvider2 : IVSHost, IFastProvider, IVSEditavel
  {
    /// <summary>
    /// Row predicate: returning true keeps the row. GetFeature, both ExecuteIntersectionQuery
    /// overloads and fastGetFeature consult whatever is stored in FilterDelegate.
    /// </summary>
    public delegate bool FilterMethod(FeatureDataRow dr);

    private string _Filename;
    private BoundingBox _Envelope;
    private string _DefinitionQuery = "";
    private IntPtr pShp;
    /// <summary>
    /// Builds the spatial index on first use from the current .shp handle, passing 2 dimensions and
    /// a depth argument of 0 to SHPCreateTree, then trims empty nodes. The .shp must therefore be
    /// open before any bounding-box query touches this property.
    /// </summary>
    private IntPtr pQuadTree
    {
      get
      {
        if (_pQuadTree == IntPtr.Zero)
        {
          IntPtr pointer = ShapeLib.SHPCreateTree(pShp, 2, 0, null, null);
          ShapeLib.SHPTreeTrimExtraNodes(pointer);
          // Kept until Close, so the next Open builds it over the file as it is then.
          return _pQuadTree = pointer;
        }
        else
          return _pQuadTree;
      }
      set
      {
        _pQuadTree = value;
      }
    }

    /// <summary>
    /// Stays IntPtr.Zero until a file is opened. GetFeature and fastGetFeature throw when it is
    /// still zero, so attribute reads need an opened .dbf.
    /// </summary>
    private IntPtr pDbf = IntPtr.Zero;
    private IntPtr _pQuadTree = IntPtr.Zero;
    private int buffer_kB = 128*1024;
    private Encoding _Encoding;
    private ShapeLib.ShapeType _tipoShape;
    private bool _IsOpen;
    private int _SRID = -1;
    private bool _CoordsysReadFromFile;
    private int _FeatureCount;
    private ICoordinateSystem _CoordinateSystem;
    private bool disposed;
    private uint last;

    private FilterMethod _FilterDelegate;
    public OSGeo.OGR.wkbGeometryType _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbNone;
    /// <summary>
    /// Keyed by record number for rows read from disk and by negative numbers for inserted rows.
    /// CriaCache gives it a capacity of 50000, and it also tracks edited items in ListaEditados for
    /// GravaAlteracoesEmCache.
    /// </summary>
    private LRUCache<long, FeatureCacheItem> _Cache;
    private IScriptQuery _ScriptDefinitionQuery;
    private IVSLayerInfo _layerInfo;
    private FeatureDataTable baseTable;
    private IVSVectorLayer _Layer;


    /// <summary>
    /// Cursor state shared by FastExecuteIntersectionQuery and FastRead: fastStringQuery picks a
    /// walk over every record instead of the quadtree list in fastCollection, fastFeatureActual is
    /// the next index to read, and fastPassagemCache marks the first pass, which serves cached rows
    /// only.
    /// </summary>
    private IScriptQuery fastfiltroWhere;
    private bool fastStringQuery = false;
    private int fastFeatureCount = 0;
    private long fastFeatureActual = 0;
    private int[] fastCollection = null;
    private FeatureDataTable fastTable;
    private bool fastQuerying = false;
    private bool fastPassagemCache = true;

    //edição
    private bool _Editavel = true;
    private bool _EmEdicao;
    /// <summary>
    /// Temporary OIDs for inserted rows count down from -1 (-1, -2, -3 ...), so they cannot match
    /// the non-negative record numbers read from the file.
    /// </summary>
    private long insert_oid = -1;

    private IVSEditavelEdicaoHandler _beforeInsert;
    private IVSEditavelEdicaoHandler _beforeUpdate;
    private IVSEditavelEdicaoHandler _beforeDelete;

    private string _MensagemErro = "";
    private bool _PodeInserir = true;
    private bool _PodeApagar = true;

    /// <summary>
    /// Delegates with fileBasedIndex set to true.
    /// </summary>
    public VSShapeFileProvider2(string filename)
      : this(filename, true)
    {
    }

    /// <summary>
    /// Initializes a new shapefile datasource. 
    /// </summary>
    /// <param name="filename">Path to shape file</param>
    /// <param name="fileBasedIndex">Use file based index instead of memory based</param>
    public VSShapeFileProvider2(string filename, bool fileBasedIndex)
    {
      //Init all local variables
      _Filename = filename;
      // Runs at construction, so a .prj beside the shapefile that fails to parse makes the
      // constructor throw.
      ParseProjection();
    }

    public void Open()
    {
      // Opening twice is a no-op. Only the X and Y slots of the header bounds are kept for the
      // envelope; the other two slots hold Z and M.
      if (!_IsOpen)
      {
        pShp = ShapeLib.SHPOpen(_Filename, "rb");
        pDbf = ShapeLib.DBFOpen(Path.ChangeExtension(_Filename, ".dbf"), "rb");
        var adfMinBound = new double[4];
        var adfMaxBound = new double[4];
        ShapeLib.SHPGetInfo(pShp, ref _FeatureCount, ref _tipoShape, adfMinBound, adfMaxBound);
        _Envelope = new BoundingBox(adfMinBound[0], adfMinBound[1], adfMaxBound[0], adfMaxBound[1]);
        _IsOpen = true;

        // The cache is created only when none exists, so cached rows and pending edits outlive a
        // Close followed by Open.
        CriaCache();
      }
    }

    /// <summary>
    /// Abre com acesso de escrita
    /// </summary>
    public void OpenEscrita()
    {
      // The read handles share these fields, so they are closed first. The header is not read
      // again here, so _FeatureCount and _Envelope keep the values from the last Open.
      if (_IsOpen)
      {
        Close();
      }
      pShp = ShapeLib.SHPOpen(_Filename, "rb+");
      pDbf = ShapeLib.DBFOpen(Path.ChangeExtension(_Filename, ".dbf"), "rb+");
      _IsOpen = true;
    }

    public void Close()
    {
      // After Dispose this does nothing. Destroying the tree and zeroing _pQuadTree makes the next
      // bounding-box query rebuild the index from the file as it is then.
      if (!disposed)
      {
        if (_IsOpen)
        {
          ShapeLib.SHPClose(pShp);
          ShapeLib.DBFClose(pDbf);
          ShapeLib.SHPDestroyTree(_pQuadTree);
          _pQuadTree = IntPtr.Zero;
          _IsOpen = false;
        }
      }
    }

    /// <summary>
    /// Gets or sets the spatial reference ID (CRS)
    /// </summary>
    public ICoordinateSystem CoordinateSystem
    {
      get
      {
        return _CoordinateSystem;
      }
      set
      {
        // A coordinate system parsed from the .prj cannot be replaced; one set in code only
        // applies when no .prj was read.
        if (_CoordsysReadFromFile)
          throw new ApplicationException("Coordinate system is specified in projection file and is read only");
        _CoordinateSystem = value;
      }
    }

    /// <summary>
    /// Checks if the shapefile has been opened
    /// </summary>
    public bool IsOpen
    {
      get { return _IsOpen; }
    }

    public ShapeType ShapeType
    {
      // Casts by numeric value, so the ShapeLib and SharpMap enums must use the same codes for
      // each shape type.
      get { return (ShapeType)_tipoShape; }
    }

    public Encoding Encoding
    {
      get { return _Encoding; }
      set { _Encoding = value; }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer calls the public Dispose, so this also runs with disposing true on the
    /// finalizer thread and closes the native handles there.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          Close();
        }
        disposed = true;
      }
    }

    ~VSShapeFileProvider2()
    {
      Dispose();
    }

    ///<summary>
    ///Parses a projection info file (wkt format)
    ///</summary>
    private void ParseProjection()
    {
      // The .prj sits beside the shapefile with the same base name, for example data\roads.shp
      // gives data\roads.prj.
      string prjFile = Path.GetDirectoryName(_Filename) + "\\" + Path.GetFileNameWithoutExtension(_Filename) + ".prj";
      if (File.Exists(prjFile))
      {
        try
        {
          string srOSGeo = File.ReadAllText(prjFile);
          _CoordinateSystem = (ICoordinateSystem)CoordinateSystemWktReader.Parse(srOSGeo);
          _CoordsysReadFromFile = true;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.TraceWarning("Coordinate system file '" + prjFile + "' found, but could not be parsed. WKT parser returned:" + ex.Message);
          // The warning is traced and the exception passed on, so construction fails.
          throw ex;
        }
      }
    }

    /// <summary>
    /// Reverses the four bytes of an int, for example 0x01020304 becomes 0x04030201.
    /// </summary>
    private int SwapByteOrder(int i)
    {
      byte[] buf = BitConverter.GetBytes(i);
      Array.Reverse(buf, 0, buf.Length);
      return BitConverter.ToInt32(buf, 0);
    }

    /// <summary>
    /// Returns geometries whose bounding box intersects 'bbox'
    /// </summary>
    /// <param name="bbox"></param>
    public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
    {
      // Candidates come straight from the quadtree and are not tested against bbox, so geometries
      // just outside it can appear. Rows rejected by FilterDelegate come back null from GetFeature
      // and are skipped.
      int[] objectlist = GetObjectIDsInView32(bbox);
      if (objectlist.Length == 0)
        return new Collection<Geometry>();
      Collection<Geometry> features = new Collection<Geometry>();
      FeatureDataTable fdt = GetNewTable();
      for (int i = 0; i < objectlist.Length; i++)
      {
        var fdr = GetFeature(objectlist[i], fdt);
        if (fdr != null)
        {
          if (fdr.Geometry != null)
          {
            features.Add(fdr.Geometry);
          }
        }
      }
      return features;
    }

    ///<summary>
    ///Gets all features within the specified <see cref="BoundingBox"/>
    ///</summary>
    ///<param name="bbox"></param>
    ///<param name="ds">FeatureDataSet to fill data into</param>
    public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
    {
      // Start time for the console timing line written at the end.
      var ct = Environment.TickCount;
      // Guards a call made before any Open has created the cache.
      if (_Cache == null)
      {
        CriaCache();
      }

      // Only X and Y are given; the two trailing slots are the Z and M bounds, left at 0 because
      // the tree indexes two dimensions.
      var adfBoundsMin = new double[4] { bbox.BottomLeft.X, bbox.BottomLeft.Y, 0, 0 };
      var adfBoundsMax = new double[4] { bbox.TopRight.X, bbox.TopRight.Y, 0, 0 };
      var returnCount = 0;
      // The result is a native array of returnCount record numbers, copied into managed memory
      // below.
      IntPtr featurelist = ShapeLib.SHPTreeFindLikelyShapes(pQuadTree, adfBoundsMin, adfBoundsMax, ref returnCount);

      FeatureDataTable features = GetNewTable();
      if (returnCount > 0)
      {
        var result = new int[returnCount];
        Marshal.Copy(featurelist, result, 0, returnCount);
        for (var i = 0; i < result.Length; i++)
        {
          // GetFeature already returns null for rows FilterDelegate rejects, so the check below
          // runs the filter again on rows that passed.
          FeatureDataRow fdr = GetFeature(result[i], features);
          if (fdr != null)
          {
            if (_FilterDelegate == null || _FilterDelegate(fdr) == true)
            {
              // Exact test on the geometry's own extent, which drops quadtree candidates whose box
              // misses bbox.
              if (fdr.Geometry != null && fdr.Geometry.GetBoundingBox().Intersects(bbox))
              {
                features.AddRow(fdr);
              }
            }
          }
        }
      }
      ds.Tables.Add(features);
      // Logs elapsed milliseconds and the number of rows returned.
      Console.WriteLine("ExecuteIntersectionQuery:" + (Environment.TickCount - ct) + "ms\t" + features.Rows.Count + "registos");
    }

    /// <summary>
    /// Returns the Object IDs whose bounding box intersects 'bbox'
    /// </summary>
    /// <param name="bbox"></param>
    /// <returns>Object IDs</returns>
    public Collection<long> GetObjectIDsInView(BoundingBox bbox)
    {
      // Widens each 32-bit record number to long for callers that use long OIDs.
      int[] r32 = GetObjectIDsInView32(bbox);
      var r = new Collection<long>();
      foreach (var i in r32)
      {
        r.Add(i);
      }

      return r;
    }

    private int[] GetObjectIDsInView32(BoundingBox bbox)
    {
      // Unlike the query methods, this one refuses to run when the file is closed instead of
      // relying on the quadtree handle.
      if (!IsOpen)
        throw new ApplicationException(
          "An attempt was made to read from a closed datasource");
      var adfBoundsMin = new double[4] { bbox.BottomLeft.X, bbox.BottomLeft.Y, 0, 0 };
      var adfBoundsMax = new double[4] { bbox.TopRight.X, bbox.TopRight.Y, 0, 0 };
      int retCount = 0;
      IntPtr featurelist = ShapeLib.SHPTreeFindLikelyShapes(pQuadTree, adfBoundsMin, adfBoundsMax, ref retCount);
      var result = new int[retCount];
      Marshal.Copy(featurelist, result, 0, retCount);
      return result;
    }

    /// <summary>
    /// Returns the geometry corresponding to the Object ID
    /// </summary>
    /// <param name="oid">Object ID</param>
    /// <returns>geometry</returns>
    public Geometry GetGeometryByID(long oid)
    {
      FeatureDataRow fdr = GetFeature(oid);
      if (fdr != null)
        return fdr.Geometry;
      else
        return null;
    }

    public Geometry ReadGeometry(long oid)
    {
      // Reads only the geometry, straight from the .shp, bypassing the cache and FilterDelegate.
      // The native object is destroyed after conversion because the converter copies the
      // coordinates into managed Points.
      IntPtr hShape = ShapeLib.SHPReadObject(pShp, (int)oid);
      var psShape = new ShapeLib.SHPObject();
      Marshal.PtrToStructure(hShape, psShape);

      Geometry geometry = ReadGeometryFromShapeLib(psShape);
      ShapeLib.SHPDestroyObject(hShape);
      return geometry;
    }

    ///<summary>
    ///Returns all objects whose <see cref="Geometry"/> intersects <paramref name="geom"/>. 
    ///</summary>
    ///<param name="geom"></param>
    ///<param name="ds">FeatureDataSet to fill data into</param>
    public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
    {
      FeatureDataTable features = GetNewTable();

      // Only the extent of geom is used: rows are kept when their extent overlaps the extent of
      // geom, not the geometry itself.
      BoundingBox box = geom.GetBoundingBox();
      var adfBoundsMin = new double[4] { box.BottomLeft.X, box.BottomLeft.Y, 0, 0 };
      var adfBoundsMax = new double[4] { box.TopRight.X, box.TopRight.Y, 0, 0 };
      int returnCount = 0;
      IntPtr featurelist = ShapeLib.SHPTreeFindLikelyShapes(pQuadTree, adfBoundsMin, adfBoundsMax, ref returnCount);
      var result = new int[returnCount];
      Marshal.Copy(featurelist, result, 0, returnCount);
      // With no candidates the method returns before adding a table, so ds gains no table at all.
      if (result.Length == 0)
        return;
      for (var i = 0; i < result.Length; i++)
      {
        FeatureDataRow fdr = GetFeature(result[i], features);
        if (fdr != null && fdr.Geometry != null)
          if (fdr.Geometry.GetBoundingBox().Intersects(box))
            if (FilterDelegate == null || FilterDelegate(fdr) == true)
              features.AddRow(fdr);
      }
      ds.Tables.Add(features);
    }

    /// <summary>
    /// Returns the number of features in the datasource
    /// </summary>
    /// <returns></returns>
    public int GetFeatureCount()
    {
      return _FeatureCount;
    }

    public FilterMethod FilterDelegate
    {
      get
      {
        return _FilterDelegate;
      }
      set
      {
        _FilterDelegate = value;
      }
    }

    /// <summary>
    /// A fresh table from GetNewTable is used, and the row is returned without being added to it.
    /// </summary>
    public FeatureDataRow GetFeature(long RowID)
    {
      return GetFeature(RowID, (FeatureDataTable)null);
    }

    /// <summary>
    /// Converts a native SHPObject into a SharpMap geometry, reading padfX and padfY as arrays of
    /// 8-byte doubles at offset j*8. Z and M values are ignored, and any shape type not listed,
    /// including a null shape, gives null.
    /// </summary>
    private Geometry ReadGeometryFromShapeLib(ShapeLib.SHPObject shape)
    {
      var shpType = shape.shpType;
      switch (shpType)
      {
        #region Polygons
        case ShapeLib.ShapeType.Polygon:
        case ShapeLib.ShapeType.PolygonM:
        case ShapeLib.ShapeType.PolygonZ:
          if (shape.nParts < 1) return null;
          if (shape.nParts > 1)
          {
            // A sentinel equal to nVertices is appended so part i spans indexes start[i] up to
            // start[i+1]-1. For nParts 2, paPartStart {0,5} and nVertices 9, the rings are
            // vertices 0-4 and 5-8.
            var partStartIndexes = new int[shape.nParts + 1];
            Marshal.Copy(shape.paPartStart, partStartIndexes, 0, shape.nParts);
            partStartIndexes[shape.nParts] = shape.nVertices;

            var parts = new List<LinearRing>();
            //Exterior (outer) rings should be clockwise, and interior (outer) rings counter clockwise, so CCW indicates interior ring
            for (var i = 0; i < shape.nParts; i++)
            {
              var p = new LinearRing();
              for (int j = partStartIndexes[i]; j < partStartIndexes[i + 1]; j++)
              {
                p.Vertices.Add(new Point(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfX, j * 8)), BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfY, j * 8))));
              }
              parts.Add(p);
            }
            // Ring orientation decides the result: a ring that is not counter-clockwise counts as
            // an outer ring.
            var isCCW = new bool[parts.Count];
            var cwCount = 0;
            for (var i = 0; i < parts.Count; i++)
            {
              isCCW[i] = parts[i].IsCCW();
              if (!isCCW[i])
                cwCount++;
            }
            // With exactly one outer ring, parts[0] becomes the shell and every other ring becomes
            // a hole.
            if (cwCount == 1)
            //Standard Polygons
            {
              var pol = new Polygon(parts[0]);
              if (parts.Count > 1)
              {
                parts.RemoveAt(0);
                pol.InteriorRings = new Collection<LinearRing>(parts);
              }
              return pol;
            }
            else
            //Multipolygon
            {
              // Otherwise parts[0] opens the first polygon, each later clockwise ring closes the
              // current polygon and opens a new one, and counter-clockwise rings become holes of
              // the current polygon. Orientations CW, CCW, CW give two polygons, the first with
              // one hole.
              var mp = new MultiPolygon();
              Polygon poly = new Polygon(parts[0]);
              for (var i = 1; i < parts.Count; i++)
              {
                if (!isCCW[i])
                {
                  mp.Polygons.Add(poly);
                  poly = new Polygon(parts[i]);
                }
                else
                    poly.InteriorRings.Add(parts[i]);
              }
              mp.Polygons.Add(poly);
              return mp;
            }
          }
          else
          {
            // A single-part polygon uses its one ring as the shell without checking its
            // orientation.
            var p = new LinearRing();
            for (var j = 0; j < shape.nVertices; j++)
              p.Vertices.Add(new Point(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfX, j * 8)), BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfY, j * 8))));
            return new Polygon(p);
          }
        #endregion
        #region Points
        case ShapeLib.ShapeType.Point:
        case ShapeLib.ShapeType.PointM:
        case ShapeLib.ShapeType.PointZ:
          // Only the first vertex is read.
          return new Point(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfX)), BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfY)));
        #endregion
        #region Lines
        case ShapeLib.ShapeType.Arc:
        case ShapeLib.ShapeType.ArcM:
        case ShapeLib.ShapeType.ArcZ:
          // Same sentinel scheme as for polygons. One part gives a LineString, several give a
          // MultiLineString, and zero parts give an empty MultiLineString.
          var partStart = new int[shape.nParts + 1];
          Marshal.Copy(shape.paPartStart, partStart, 0, shape.nParts);
          partStart[shape.nParts] = shape.nVertices;

          var mline = new MultiLineString();
          for (var i = 0; i < shape.nParts; i++)
          {
            var line = new LineString();
            for (int j = partStart[i]; j < partStart[i + 1]; j++)
            {
              line.Vertices.Add(new Point(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfX, j * 8)), BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfY, j * 8))));
            }
            mline.LineStrings.Add(line);
          }
          if (mline.LineStrings.Count == 1)
            return mline[0];
          else
            return mline;
        #endregion
        #region MultiPoints
        case ShapeLib.ShapeType.MultiPoint:
        case ShapeLib.ShapeType.MultiPointM:
        case ShapeLib.ShapeType.MultiPointZ:
          // Each vertex becomes an {x, y} pair for the MultiPoint constructor.
          var tmpList = new List<double[]>();
          for (int j = 0; j < shape.nVertices; j++)
          {
            var t = new double[2] { BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfX, j * 8)), BitConverter.Int64BitsToDouble(Marshal.ReadInt64(shape.padfY, j * 8)) };
            tmpList.Add(t);
          }
          return new MultiPoint(tmpList);
        #endregion
        default:
          return null;
      }
    }

    /// <summary>
    /// Copies a fetched row into dr for the fast cursor. Returns false, leaving dr as it was, for a
    /// row that FilterDelegate rejects.
    /// </summary>
    private bool GetFeature(long RowID, FeatureDataRow dr)
    {
      var f = GetFeature(RowID, (FeatureDataTable)null);
      if (f == null) return false;
      dr.OID = f.OID;
      dr.Geometry = f.Geometry;
      // Copies by position, so dr must have the same column layout as the table GetNewTable
      // builds.
      dr.ItemArray = f.ItemArray;
      return true;
    }

    /// <summary>
    /// Serves the row from the cache when the record is there; otherwise reads geometry from the
    /// .shp and each column from the .dbf, then caches it. Either way the row is returned only when
    /// FilterDelegate accepts it, and null otherwise. The row is never added to dtt; callers add
    /// it.
    /// </summary>
    public FeatureDataRow GetFeature(long RowID, FeatureDataTable dt)
    {
      FeatureDataTable dtt = (dt == null) ? GetNewTable() : dt;
      if (pDbf != IntPtr.Zero)
      {
        var row = dtt.NewRow();

        FeatureCacheItem item;
        // On a hit a new row is made (from a new table when dt is null) and filled from the cached
        // item.
        if (_Cache.containsKey(RowID)) {
          item = _Cache.get(RowID);
          row = ((dt == null) ? GetNewTable() : dt).NewRow();
          item.FillRow(row);
        }
        else {
          //Load Geometry...      
          var psShape = new ShapeLib.SHPObject();
          IntPtr hShape = ShapeLib.SHPReadObject(pShp, (int)RowID);
          Marshal.PtrToStructure(hShape, psShape);
          row.OID = RowID;
          row.Geometry = ReadGeometryFromShapeLib(psShape);
          ShapeLib.SHPDestroyObject(hShape);
          // Column i matches .dbf field i because GetNewTable adds columns in field order, and
          // every column has one of these five types because tipoColunaBD throws on any other.
          for (var i = 0; i < dtt.Columns.Count; i++)
          {
            if (dtt.Columns[i].DataType == typeof(bool)) {
              row[i] = ShapeLib.DBFReadLogicalAttribute(pDbf, (int)RowID, i);
            } else if (dtt.Columns[i].DataType == typeof(string)) {
              row[i] = ShapeLib.DBFReadStringAttribute(pDbf, (int)RowID, i);
            } else if (dtt.Columns[i].DataType == typeof(DateTime)) {
              row[i] = ShapeLib.DBFReadDateAttribute(pDbf, (int)RowID, i);
            } else if (dtt.Columns[i].DataType == typeof(double)) {
              row[i] = ShapeLib.DBFReadDoubleAttribute(pDbf, (int)RowID, i);
            } else if (dtt.Columns[i].DataType == typeof(int)) {
              row[i] = ShapeLib.DBFReadIntegerAttribute(pDbf, (int)RowID, i);
            }
          }
          
          // Rows are cached before the filter runs, so rejected rows also take cache space and are
          // filtered again on each hit.
          item = new FeatureCacheItem(row);
          _Cache.add(RowID, item);
        }
        if (FilterDelegate == null || FilterDelegate(row) == true) return row;
        return null;
      }
      // Reached only when no .dbf handle was opened.
      throw new ApplicationException(
         "An attempt was made to read DBase data from a shapefile without a valid .DBF file");
    }

    public BoundingBox GetExtents()
    {
      if (_Envelope == null)
      {
        var adfMinBound = new double[4];
        var adfMaxBound = new double[4];
        // GravaAlteracoesEmCache leaves the file closed, so it is opened again to read the header.
        Open();
        ShapeLib.SHPGetInfo(pShp, ref _FeatureCount, ref _tipoShape, adfMinBound, adfMaxBound);
        _Envelope = new BoundingBox(adfMinBound[0], adfMinBound[1], adfMaxBound[0], adfMaxBound[1]);
      }
      return _Envelope;
    }

    public string ConnectionID
    {
      get { return _Filename; }
    }

    public int SRID
    {
      get { return _SRID; }
      set { _SRID = value; }
    }

    /// <summary>
    /// Created once; later calls keep the existing cache and its contents.
    /// </summary>
    private void CriaCache()
    {
      if (_Cache == null)
        _Cache = new LRUCache<long, FeatureCacheItem>(50000);
    }

    #region IVSProvider Interface

    /// <summary>
    /// Installs MetodoFiltro as FilterDelegate, so the script compiled from DefinitionQuery screens
    /// every row this provider reads.
    /// </summary>
    public VSShapeFileProvider2(string Filename, IVSLayerInfo layerInfo)
      : this(Filename)
    {
      _layerInfo = layerInfo;
      FilterDelegate = MetodoFiltro;
    }

    /// <summary>
    /// Executa uma query sql tradicional que retorna um resultset
    /// O filtro 'whereClause' é tratado por scripting
    /// Ver método CriaScriptQuery
    /// </summary>
    /// <param name="whereClause"></param>
    /// <param name="resto"></param>
    /// <returns></returns>
    public FeatureDataSet ExecuteSelect(
      string whereClause, string resto)
    {
      var fds = new FeatureDataSet();
      FeatureDataTable features = this.GetNewTable();
      IScriptQuery scriptQuery = null;

      // An empty clause means no extra filter. A clause that fails to compile returns a dataset
      // with no table, after CriaScriptQuery has shown the errors.
      if (whereClause != "")
      {
        scriptQuery = CriaScriptQuery(whereClause);
        if (scriptQuery == null)
          //se o filtro não é válido retirna a query vazia
          return fds;
      }

      this.Open();

      // Full scan in record order. GetFeature has already applied FilterDelegate, so a row must
      // pass both the definition query and the where clause.
      for (uint n = 0; n < this.GetFeatureCount(); n++)
      {
        FeatureDataRow dr = GetFeature(n, features);
        if (dr != null)
          if (scriptQuery == null || scriptQuery.FuncaoQuery(dr))
            features.AddRow(dr);
      }

      fds.Tables.Add(features);

      return fds;
    }

    /// <summary>
    /// Criado para permitir aceder ao IVSLayerInfo
    /// </summary>
    /// <param name="row"></param>
    /// <returns></returns>
    private bool MetodoFiltro(FeatureDataRow row)
    {
      // With no definition query every row passes. A script that throws on a row rejects that row
      // instead of ending the read.
      try
      {
        if (_ScriptDefinitionQuery == null) return true;
        return _ScriptDefinitionQuery.FuncaoQuery(row);
      }
      catch (Exception)
      {
        return false;
      }
    }

    private IScriptQuery CriaScriptQuery(string Expressao)
    {
      // Field references in brackets become calls on the row, for example [AREA] > 10 becomes
      // row("AREA") > 10.
      string condicao = Expressao.Replace("[", "row(\"");
      condicao = condicao.Replace("]", "\")");
      var f = new frmScript();
      var script = "";

      string assemblyPath = GetType().Assembly.Location;
      // The template is scripting\scriptquery.txt beside this assembly, and the expression
      // replaces its [%expressao%] placeholder.
      script = File.ReadAllText(Path.GetDirectoryName(assemblyPath) + "\\scripting\\scriptquery.txt");
      script = script.Replace("[%expressao%]", condicao);
      f.ScriptSource = script;
      f.Visible = false;
      // Compiles inside a hidden frmScript. On success Initialize binds the script to this
      // provider; on failure the errors are listed to the user through Layer.app, which needs
      // Layer to be set, and null is returned.
      f.CompilarQuery();
      IScriptQuery scriptQuery = null;
      if (f.CompiledScriptQuery != null)
      {
        scriptQuery = f.CompiledScriptQuery;
        scriptQuery.Initialize(this);
      }
      else
      {
        string erros = "";
        foreach (ListViewItem item in f.lvwErrors.Items)
        {
          erros += item.Text + "\n";
        }
        Layer.app.MostraMensagem("Expressão Inválida:\n" + erros);
      }
      return scriptQuery;
    }

    /// <summary>
    /// Consulta um script para um determinado registo
    /// </summary>
    public string DefinitionQuery
    {
      get
      {
        if (_DefinitionQuery == null)
          return "";
        return _DefinitionQuery;
      }
      set
      {
        // The value is trimmed and compiled at once. An expression that fails to compile leaves
        // _ScriptDefinitionQuery null, so every row then passes MetodoFiltro.
        _DefinitionQuery = value.Trim();
        if (_DefinitionQuery != "")
        {
          _ScriptDefinitionQuery = CriaScriptQuery(_DefinitionQuery);
        }
        else
          _ScriptDefinitionQuery = null;
      }
    }

    public void ShowMessage(string Message)
    {
      Layer.app.MostraMensagem(Message);
    }

    public IApplicationUI VSApplication
    {
      get { return null; }
    }

    public char CaracterString
    {
      get { return '\"'; }
    }

    public IVSLayerInfo LayerInfo
    {
      get { return _layerInfo; }
      set { _layerInfo = value; }
    }

    public string Caminho
    {
      // Joins PathBD and LayerName with a backslash.
      get { return _layerInfo.PathBD + "\\" + _layerInfo.LayerName; }
    }

    public string DriverName
    {
      get { return "ShapeFileLib"; }
    }

    /// <summary>
    /// Describes the .dbf fields as table metadata for the parser layer: integer and double fields
    /// become numbers, date fields dates, anything else text. The table is marked not editable, its
    /// first field is flagged as primary key, and that field becomes the description field when
    /// none is set.
    /// </summary>
    public Parser.TabelaInfo GetTabelaInfo()
    {
      Parser.TabelaInfo tabela = null;

      var ctab = new Parser.CacheTabelaInfo();

      Parser.TabelaInfo tab = new Parser.TabelaInfo(ctab.connectionPool);
      string layerName = LayerInfo.LayerName;

      tab.nome = layerName;
      tab.descricao = layerName;
      tab.sql_select = "select * from " + layerName;
      tab.editavel = false;
      tab.identificavel = true;
      tab.sql_delete = "delete from " + layerName;
      tab.sql_insert = "insert into " + layerName;
      tab.sql_update = "insert into " + layerName;
      tab.tipo_bd = 0;


      Open();

      StringBuilder nomeCol;
      int campoWidth = 0;
      int campoDecimais = 0;
      //carrega os campos
      ShapeLib.DBFFieldType tipo;

      int columnas = ShapeLib.DBFGetFieldCount(pDbf);

      for (int i = 0; i < columnas; i++)
      {
        Parser.CampoInfo campo = new Parser.CampoInfo(tab);

        // dBase field names are at most 11 characters, so 12 leaves room for the terminator.
        nomeCol = new StringBuilder(12);
        tipo = ShapeLib.DBFGetFieldInfo(pDbf, i, nomeCol, ref campoWidth, ref campoDecimais);

        campo.nome = nomeCol.ToString();
        // Repeats until unique, so a second and third NAME become NAME1 and NAME11.
        while (tab.getCampo(campo.nome) != null)
          campo.nome += "1";
        campo.descricao = campo.nome;
        campo.isDesc = false;
        campo.look = 0;

        int tipoDados = Parser.CampoInfo.TIPO_TEXTO;
        switch (tipo)
        {
          case ShapeLib.DBFFieldType.FTInteger:
          case ShapeLib.DBFFieldType.FTDouble:
            tipoDados = Parser.CampoInfo.TIPO_NUMERO;
            break;

          case ShapeLib.DBFFieldType.FTDate:
            tipoDados = Parser.CampoInfo.TIPO_DATA;
            break;

          default:
            tipoDados = Parser.CampoInfo.TIPO_TEXTO;
            break;
        }

        campo.tipoDados = tipoDados;
        campo.tipoShow = 1;
        campo.user_visivel = true;
        campo.visivel = true;

        tab.campos.Add(campo);
      }

      //este campo é primary key
      tab.campos[0].isPK = true;

      tabela = tab;
      if (tabela.campoDesc == null)
        tabela.campoDesc = tabela.getCampo(0);

      return tabela;
    }

    public string ColunaOID
    {
      get
      {
        // Always "*"; setting another column throws.
        return "*";
      }
      set
      {
        throw new InvalidOperationException("Não é possível definir a ColunaOID");
      }
    }

    public wkbGeometryType TipoGeometria
    {
      get
      {
        // The result is cached once found. Only Point, Polygon and PolyLine are mapped, PolyLine
        // to MultiLineString; other types stay wkbNone and are looked up again on each call.
        if (_TipoGeometria == wkbGeometryType.wkbNone)
        {
          switch (ShapeType)
          {
            case ShapeType.Point:
              _TipoGeometria = wkbGeometryType.wkbPoint;
              break;

            case ShapeType.Polygon:
              _TipoGeometria = wkbGeometryType.wkbPolygon;
              break;

            case ShapeType.PolyLine:
              _TipoGeometria = wkbGeometryType.wkbMultiLineString;
              break;
          }
        }

        return _TipoGeometria;
      }
    }

    public FeatureDataTable GetNewTable()
    {
      //garante aberto mas não reabre se o handle for o mesmo que se estiver a pedir uma nova tabela enquanto o cursor está aberto.
      if (!IsOpen) Open();

      // The first call returns baseTable itself, and later calls return a clone, which copies the
      // schema but no rows.
      if (baseTable != null)
        return baseTable.Clone();

      baseTable = new FeatureDataTable();

      int campos = ShapeLib.DBFGetFieldCount(pDbf);
      StringBuilder nomeCol;
      string txt = "";
      int campoWidth = 0;
      int campoDecimais = 0;
      //add all the fields
      ShapeLib.DBFFieldType tipo;
      for (var i = 0; i < campos; i++)
      {
        nomeCol = new StringBuilder(12);
        tipo = ShapeLib.DBFGetFieldInfo(pDbf, i, nomeCol, ref campoWidth, ref campoDecimais);
        txt = nomeCol.ToString();
        // A duplicate field name gets "1" appended once, unlike GetTabelaInfo, which keeps
        // appending until the name is unique.
        if (baseTable.Columns.Contains(txt))
          txt += "1";
        baseTable.Columns.Add(txt, tipoColunaBD(tipo, txt));
      }
      return baseTable;
    }

    /// <summary>
    /// Maps a dBase field type to the .NET column type that GetFeature reads and GravaAtributos
    /// writes. Any other field type throws, which makes GetNewTable fail for the whole file.
    /// </summary>
    private Type tipoColunaBD(ShapeLib.DBFFieldType tipo, string nomeCol)
    {
      switch (tipo)
      {
        case ShapeLib.DBFFieldType.FTLogical:
          return typeof(bool);

        case ShapeLib.DBFFieldType.FTString:
          return typeof(string);

        case ShapeLib.DBFFieldType.FTDate:
          return typeof(DateTime);

        case ShapeLib.DBFFieldType.FTDouble:
          return typeof(double);

        case ShapeLib.DBFFieldType.FTInteger:
          return typeof(int);

        default:
          throw new NotSupportedException("Invalid or unknown DBase field type '" + tipo + "' in column '" + nomeCol + "'");
      }
    }
    #endregion IVSProvider Interface

    public void CopiaRow(FeatureDataRow newRow, FeatureDataRow oldRow)
    {
      // Copies by column index, so newRow needs at least as many columns as oldRow's table.
      for (int i = 0; i < oldRow.Table.Columns.Count; i++)
      {
        newRow[i] = oldRow[i];
      }
      newRow.OID = oldRow.OID;
      newRow.Geometry = oldRow.Geometry;
    }

    public void LimpaCache()
    {
      // Dropping the cache also drops every pending edit held in its ListaEditados before the new,
      // empty cache is made.
      _Cache = null;
      GC.Collect();
      GC.Collect();
      CriaCache();
    }

    public void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status)
    {
      throw new NotSupportedException();
    }

    public bool LimitarCache
    {
      get { return _Cache.LimitarCache; }
      set { _Cache.LimitarCache = value; }
    }

    public IVSVectorLayer Layer
    {
      get { return _Layer; }
      set { _Layer = value; }
    }

    public bool FastRead(FeatureDataRow dr)
    {
      if (fastQuerying)
      {
        // Returns false once no cursor is active or every index has been used.
        if (fastStringQuery)
        {
          // Scalar mode walks record numbers 0 to fastFeatureCount - 1 in file order, one row
          // per call, passing over the rows the filters reject.
          while (fastFeatureActual < fastFeatureCount)
          {
            bool passa = GetFeature(fastFeatureActual, dr) && (fastfiltroWhere == null || fastfiltroWhere.FuncaoQuery(dr));
            fastFeatureActual++;
            if (passa) return true;
          }
        }
        else
        {
          // First pass: walks fastCollection serving only rows already in the cache that pass the
          // filter. fastGetFeature marks each cached index with int.MaxValue so the second pass
          // skips it.
          if (fastPassagemCache)
          {
            while (fastFeatureActual < fastFeatureCount)
            {
              bool tudoJunto = fastGetFeature(fastCollection[fastFeatureActual], dr, true);
              fastFeatureActual++;
              if (tudoJunto) return true; //se esta tudo junto nao é preciso fazer mais nada
            }
            // After the cache pass the index goes back to 0 and the recursive call starts the disk
            // pass.
            fastPassagemCache = false;
            fastFeatureActual = 0;
            return FastRead(dr); // repete esta função para ir buscar o bocado que está em falta.
          }
          while (fastFeatureActual < fastFeatureCount)   //para sem descartar os que estão em cache (INT.MAXVALUE)
          {
            // Each unmarked index yields one row read from disk and true, so the caller receives
            // one row per call.
            if (fastCollection[fastFeatureActual] != int.MaxValue)
            {
              fastGetFeature(fastCollection[fastFeatureActual], dr, false);
              fastFeatureActual++;
              return true;
            }
            else
              fastFeatureActual++;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Executa uma query sql tradicional que retorna um resultset
    /// Pode nao ser utilizado o filtro whereclause mas este é obrigatório para os parametros.
    /// </summary>
    /// <param name="campos"></param>
    /// <param name="whereClause"></param>
    public bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
    {
      // A non-null campos selects a walk over every record filtered by the compiled where clause;
      // null selects the quadtree candidates of bbox. Any failure resets the cursor and returns
      // false, so FastRead then returns false.
      bool result;
      try
      {
        Open();

        if (fastTable == null) fastTable = GetNewTable();

        if (campos != null)
        {
          fastStringQuery = true;
          fastfiltroWhere = (whereClause != "") ? CriaScriptQuery(whereClause) : null;
          fastFeatureCount = GetFeatureCount();
        }
        else
        {
          var adfBoundsMin = new double[4] { bbox.BottomLeft.X, bbox.BottomLeft.Y, 0, 0 };
          var adfBoundsMax = new double[4] { bbox.TopRight.X, bbox.TopRight.Y, 0, 0 };
          var returnCount = 0;
          IntPtr featurelist = ShapeLib.SHPTreeFindLikelyShapes(pQuadTree, adfBoundsMin, adfBoundsMax, ref returnCount);
          fastCollection = new int[returnCount];
          Marshal.Copy(featurelist, fastCollection, 0, returnCount);
          fastFeatureCount = fastCollection.Length;
          fastStringQuery = false;
        }
        // The cache pass runs only when something is cached when the query starts.
        fastPassagemCache = _Cache.GetSize() > 0;
        fastFeatureActual = 0;
        fastQuerying = true;
        result = true;
      }
      catch (Exception)
      {
        fastQuerying = false;
        result = false;
        fastStringQuery = false;
        fastFeatureCount = 0;
        fastFeatureActual = 0;
        fastCollection = null;
        GC.Collect();
      }
      return result;
    }

    public bool FastCloseQuery()
    {
      // Closing also destroys the quadtree, so the next bounding-box query rebuilds it.
      Close();
      fastQuerying = false;
      fastStringQuery = false;
      fastFeatureCount = 0;
      fastFeatureActual = 0;
      fastCollection = null;
      return true;
    }

    /// <summary>
    /// With SoCache true, only a cached record is served; a record not in the cache gives false.
    /// With SoCache false the record goes through GetFeature. A served row is still checked against
    /// FilterDelegate before true is returned.
    /// </summary>
    private bool fastGetFeature(long RowID, FeatureDataRow dr, bool SoCache)
    {
      if (pDbf != IntPtr.Zero)
      {
        if (SoCache && _Cache.containsKey(RowID))
        {
          FeatureCacheItem item;
          item = _Cache.get(RowID);
          item.FillRow(dr);
          // FastRead increments fastFeatureActual only after this call, so the mark lands on the
          // index just served. The index is marked even when the filter below then rejects the
          // row.
          fastCollection[fastFeatureActual] = int.MaxValue;  //descarta os que estão em cache           
        }
        // In the cache pass a feature not cached is left for the second pass, and a row the
        // filter rejects is not served.
        else if (SoCache || !GetFeature(RowID, dr))
          return false;

        if (dr != null)
          if (FilterDelegate == null || FilterDelegate(dr) == true)
            return true;
        return false;
      }
      throw new ApplicationException(
         "An attempt was made to read DBase data from a shapefile without a valid .DBF file");
    }

    public bool Editavel
    {
      get
      {
        return _Editavel;
      }
      set
      {
        _Editavel = value;
      }
    }

    public bool EmEdicao
    {
      get
      {
        return _EmEdicao;
      }
      set
      {
        _EmEdicao = value;
      }
    }

    /// <summary>
    /// Inclusão de registo
    /// </summary>
    /// <param name="Geom"></param>
    /// <param name="ItemArray"></param>
    /// <returns></returns>
    public FeatureCacheItem Insert(Geometry Geom, object[] ItemArray)
    {
      // The OID is taken before the veto check, so a vetoed insert still uses up a negative
      // number. A handler returning false cancels the insert and null is returned.
      var newItem = new FeatureCacheItem(insert_oid--, Geom, ItemArray);
      if (_beforeInsert != null && _beforeInsert(this, newItem.OID, null, null) == false)
        return null;

      try
      {
        // Nothing reaches disk here; the Insert status makes GravaAlteracoesEmCache append the
        // item as a new record.
        newItem.status = FeatureCacheItem.OperacaoEdicao.Insert;
        _Cache.add(newItem.OID, newItem);
      }
      catch (Exception)
      {
        return null;
      }
      return newItem;
    }

    /// <summary>
    /// Update de registo
    /// </summary>
    /// <param name="OID"></param>
    /// <param name="Geom"></param>
    /// <param name="ItemArray"></param>
    /// <returns></returns>
    public bool Update(long OID, Geometry Geom, object[] ItemArray)
    {
      // Only an OID still in the cache can be updated, which usually means the row was read first.
      // An OID not cached returns false and changes nothing.
      if (_beforeUpdate != null && _beforeUpdate(this, OID, null, null) == false)
        return false;

      bool ok = false;

      if (_Cache.containsKey(OID))
      {
        var fi = _Cache.get(OID);
        fi.ItemArray = ItemArray;
        fi.Geometry = Geom;
        ok = _Cache.alteraStatus(fi.OID, FeatureCacheItem.OperacaoEdicao.Update);
      }

      return ok;
    }

    /// <summary>
    /// Deletar Registo
    /// </summary>
    /// <param name="OID"></param>
    /// <returns></returns>
    public bool Delete(long OID)
    {
      if (_beforeDelete != null && _beforeDelete(this, OID, null, null) == false)
        return false;

      bool ok = false;

      // As with Update, an OID not in the cache returns false; the Delete status is written out by
      // GravaAlteracoesEmCache.
      if (_Cache.containsKey(OID))      
        ok = _Cache.alteraStatus(OID, FeatureCacheItem.OperacaoEdicao.Delete);      

      return ok;
    }

    public string MensagemErro
    {
      get { return _MensagemErro; }
    }

    public FeatureDataRow NewRow()
    {
      var fdr = GetNewTable().NewRow();
      // The empty geometry matches the layer's geometry type; for types TipoGeometria does not
      // map, Geometry stays null.
      switch (TipoGeometria)
      {
        case wkbGeometryType.wkbPoint: fdr.Geometry = new SharpMap.Geometries.Point(); break;
        case wkbGeometryType.wkbPolygon: fdr.Geometry = new SharpMap.Geometries.Polygon(); break;
        case wkbGeometryType.wkbMultiLineString: fdr.Geometry = new SharpMap.Geometries.MultiLineString(); break;
      }

      return fdr;
    }

    /// <summary>
    /// Cria uma Estrutura SHPObject
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    private IntPtr CriaShapeObject(FeatureDataRow dr)
    {
      var ret = IntPtr.Zero;
      int partCount = 0;
      int pointCount = 0;

      // Flattens the geometry into X and Y arrays plus part start indexes for SHPCreateObject. The
      // OID is passed as the shape id, and geometry types with no case here return IntPtr.Zero.
      switch (dr.Geometry.GeometryType)
      {
        #region Polygon
        case GeometryType2.Polygon:
          {
            var gp = (Polygon)dr.Geometry;

            // Exterior ring first, then each hole. An exterior ring of 5 vertices and two holes of
            // 4 give partStart {0, 5, 9} and pointCount 13.
            partCount = gp.NumInteriorRing + 1;

            var partStart = new int[partCount];
            partStart[0] = 0;

            pointCount = gp.ExteriorRing.Vertices.Count;
            for (var i = 0; i < gp.NumInteriorRing; i++)
            {
              partStart[i + 1] = pointCount;
              pointCount += gp.InteriorRings[i].Vertices.Count;
            }
            var fX2 = new double[pointCount];
            var fY2 = new double[pointCount];
            int iCount = 0;
            // pointCount equals the total vertex count, so one round of the inner loops fills
            // every slot and the while loop ends.
            while (iCount < pointCount)
            {
              for (var i = 0; i < gp.ExteriorRing.Vertices.Count && iCount < pointCount; iCount++, i++)
              {
                fX2[iCount] = gp.ExteriorRing.Vertices[i].X;
                fY2[iCount] = gp.ExteriorRing.Vertices[i].Y;
              }
              foreach (var lr in gp.InteriorRings)
              {
                for (var i = 0; i < lr.Vertices.Count && iCount < pointCount; iCount++, i++)
                {
                  fX2[iCount] = lr.Vertices[i].X;
                  fY2[iCount] = lr.Vertices[i].Y;
                }
              }
            }

            ret = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.Polygon, (int)dr.OID, partCount, partStart, null, pointCount, fX2, fY2, null, null);
            break;
          }
        #endregion
        #region Point
        case SharpMap.Geometries.GeometryType2.Point:
          {
            var partStart = new int[1];
            partStart[0] = 0;
            var fX2 = new double[1];
            var fY2 = new double[1];
            fX2[0] = ((Point)dr.Geometry).X;
            fY2[0] = ((Point)dr.Geometry).Y;
            // A point is written as one part holding one vertex.
            ret = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.Point, (int)dr.OID, 1, partStart, null, 1, fX2, fY2, null, null);
            break;
          }
        #endregion
        #region MultiPoint
        case SharpMap.Geometries.GeometryType2.MultiPoint:
          {

            var mp = (MultiPoint)dr.Geometry;
            pointCount = mp.Points.Count;
            var fX2 = new double[pointCount];
            var fY2 = new double[pointCount];
            for (var i = 0; i < mp.Points.Count; i++)
            {
              fX2[i] = mp.Points[i].X;
              fY2[i] = mp.Points[i].Y;
            }

            // Multipoints carry no parts, so the part table is null and the part count 0.
            ret = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.MultiPoint, (int)dr.OID, 0, null, null, pointCount, fX2, fY2, null, null);
            break;
          }
        #endregion
        #region LineString
        case SharpMap.Geometries.GeometryType2.LineString:
          {
            var ls = (LineString)dr.Geometry;
            pointCount = ls.Vertices.Count;
            partCount = 1;
            var partStart = new int[partCount];
            partStart[0] = 0;
            var fX2 = new double[pointCount];
            var fY2 = new double[pointCount];
            for (var i = 0; i < ls.Vertices.Count; i++)
            {
              fX2[i] = ls.Vertices[i].X;
              fY2[i] = ls.Vertices[i].Y;
            }
            // A LineString is written as an Arc with one part.
            ret = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.Arc, (int)dr.OID, partCount, partStart, null, pointCount, fX2, fY2, null, null);
            break;
          }
        #endregion

        #region MultiLineString
        case SharpMap.Geometries.GeometryType2.MultiLineString:
          {

            MultiLineString mls = (MultiLineString)dr.Geometry;

            partCount = mls.LineStrings.Count;
            var partStart = new int[partCount];

            pointCount = 0;
            for (var i = 0; i < partCount; i++)
            {
              // Part starts are running vertex totals: lines of 3 and 4 vertices give partStart
              // {0, 3} and pointCount 7.
              partStart[i] = pointCount;
              pointCount += mls.LineStrings[i].Vertices.Count;
            }

            var fX2 = new double[pointCount];
            var fY2 = new double[pointCount];

            int iCount = 0;
            while (iCount < pointCount)
            {
              foreach (var ls in mls.LineStrings)
              {
                for (var i = 0; i < ls.Vertices.Count && iCount < pointCount; iCount++, i++)
                {
                  fX2[iCount] = ls.Vertices[i].X;
                  fY2[iCount] = ls.Vertices[i].Y;
                }
              }
            }     
            ret = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.Arc, (int)dr.OID, partCount, partStart, null, pointCount, fX2, fY2, null, null);
            break;
          }
        #endregion

        #region MultiPolygon  
          case GeometryType2.MultiPolygon:
          {                          
            // MultiPolygon geometries cannot be written and stop the whole save with an exception.
            throw new Exception("Criação de MultiPolygon para edição não implementada!!!");
        }
        #endregion
      }

      return ret;
    }

    /// <summary>
    /// Writes the row's values to record 'registo' of the .dbf, column i to field i as GetFeature
    /// reads them. Returns false when a write fails.
    /// </summary>
    private bool GravaAtributos(int registo, FeatureDataRow dr)
    {
      bool ok = true;
      for (var i = 0; i < dr.Table.Columns.Count; i++)
      {
        Type tipo = dr.Table.Columns[i].DataType;
        // A null value is written as a dBase null before the type is looked at. The &= keeps
        // writing later columns after a failure but leaves the result false.
        if (dr.IsNull(i)) {
          ok &= ShapeLib.DBFWriteNULLAttribute(pDbf, registo, i) != 0;
        } else if (tipo == typeof(bool)) {
          ok &= ShapeLib.DBFWriteLogicalAttribute(pDbf, registo, i, (bool)dr[i]) != 0;
        } else if (tipo == typeof(string)) {
          ok &= ShapeLib.DBFWriteStringAttribute(pDbf, registo, i, (string)dr[i]) != 0;
        } else if (tipo == typeof(DateTime)) {
          ok &= ShapeLib.DBFWriteDateAttribute(pDbf, registo, i, (DateTime)dr[i]) != 0;
        } else if (tipo == typeof(double)) {
          ok &= ShapeLib.DBFWriteDoubleAttribute(pDbf, registo, i, (double)dr[i]) != 0;
        } else if (tipo == typeof(int)) {
          ok &= ShapeLib.DBFWriteIntegerAttribute(pDbf, registo, i, (int)dr[i]) != 0;
        }
      }
      return ok;
    }

    public bool GravaAlteracoesEmCache()
    {
      bool retorno = false;
      // With no edited items the method returns true without opening the files.
      if (_Cache.ListaEditados.Count == 0) return true;

      // The write handles replace the read handles, and the quadtree is destroyed with them.
      OpenEscrita(); //abre para escrita
      FeatureDataRow dr;

      foreach (FeatureCacheItem fi in _Cache.ListaEditados.Values)
      {
        // Items whose status is None are skipped.
        if (fi.status != FeatureCacheItem.OperacaoEdicao.None)
        {         
          // NewRow supplies the schema and an empty geometry, and FillRow then copies the item's
          // OID, values and geometry into it.
          dr = NewRow();         
          fi.FillRow(dr);

          switch (fi.status)
          {
            case FeatureCacheItem.OperacaoEdicao.Delete:
              {
                // A delete overwrites record OID with a Null shape; the .dbf record is not
                // touched.
                IntPtr hShape = ShapeLib.SHPCreateObject(ShapeLib.ShapeType.Null, (int)dr.OID, 0, null, null, 0, null, null, null, null);
                if (hShape != IntPtr.Zero)
                {
                  var shapeId = ShapeLib.SHPWriteObject(pShp, (int)dr.OID, hShape);
                  if (shapeId == dr.OID)
                    retorno = true;
                }
                break;
              }
            case FeatureCacheItem.OperacaoEdicao.Insert:
              {
                if (dr.Geometry != null)
                  GeometryToWKB.Write(dr.Geometry);
                IntPtr hShape = CriaShapeObject(dr);
                if (hShape != IntPtr.Zero)
                {
                  // A shape id of -1 makes ShapeLib append a new record, and its attributes go to
                  // the .dbf record of the same number.
                  int shapeId = ShapeLib.SHPWriteObject(pShp, -1, hShape);
                  if (shapeId >= 0 && GravaAtributos(shapeId, dr))
                    retorno = true;
                }
                break;
              }
            case FeatureCacheItem.OperacaoEdicao.Update:
              {
                if (dr.Geometry != null)
                  GeometryToWKB.Write(dr.Geometry);
                IntPtr hShape = CriaShapeObject(dr);
                if (hShape != IntPtr.Zero)
                {
                  // An update overwrites record OID in place, then writes its attributes to the
                  // .dbf record that SHPWriteObject returns.
                  int shapeId = ShapeLib.SHPWriteObject(pShp, (int)dr.OID, hShape);
                  if (shapeId >= dr.OID && GravaAtributos(shapeId, dr))
                    retorno = true;
                }
                break;
              }
          } //fim do Switch
        }
      }

      // retorno is true when at least one item was written successfully.
      Close();
      _Envelope = null;  //para forçar a reavaliação do envelope usado para definir o máximo da vista
      return retorno;
    }

    public FeatureCacheItem GetCacheItem(long OID)
    {
      // Returns the cached item for OID, including a pending insert under its negative OID.
      return _Cache.get(OID);
    }

    public void SetFeatureIDFilter(List<int> filtro)
    {
      throw new NotSupportedException();
    }

    public void CarregaLookupSQL(Parser.CampoInfo cp)
    {

      throw new NotSupportedException();
    }

    public event IVSEditavelEdicaoHandler OnBeforeInsert
    {
      add {
        // Locking on the instance guards the delegate combine against concurrent subscription.
        // Handlers receive this provider and the OID, and a return of false vetoes the operation.
        lock (this)
        {
          _beforeInsert += value;
        }
      }
      remove {
        lock (this)
        {
          _beforeInsert -= value;
        }
      }
    }

    public event IVSEditavelEdicaoHandler OnBeforeUpdate
    {
      add {
        lock (this)
        {
          _beforeUpdate += value;
        }
      }
      remove {
        lock (this)
        {
          _beforeUpdate -= value;
        }
      }
    }

    public event IVSEditavelEdicaoHandler OnBeforeDelete
    {
      add {
        lock (this)
        {
          _beforeDelete += value;
        }
      }
      remove {
        lock (this)
        {
          _beforeDelete -= value;
        }
      }
    }

    public bool PodeInserir
    {
      // This class only stores the flag; Insert does not read it.
      get { return _PodeInserir; }
      set { _PodeInserir = value; }
    }

    public bool PodeApagar
    {
      // Stored only; Delete does not read it.
      get { return _PodeApagar; }
      set { _PodeApagar = value; }
    }
  }
}
