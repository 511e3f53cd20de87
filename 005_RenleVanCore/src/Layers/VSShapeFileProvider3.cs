/*
 * Serves the features of one shapefile to map layers. Geometry comes from the .shp through offsets
 * in the .shx, attributes from an optional .dbf and the coordinate system from an optional .prj,
 * while edits wait in an LRU cache until they are written back. The constructor parses the .shx
 * header and the projection; Open then opens the streams, loads or builds a quadtree over record
 * bounding boxes and creates the cache, and most reads need that to have run. GetFeature resolves
 * an OID from the cache's edit list, then the cache, then disk, and then applies FilterDelegate;
 * the queries merge quadtree hits read that way with the edited, non-deleted items, and the Fast*
 * methods offer the same merge as a cursor. Saving exports to a _tmp shapefile, swaps it in,
 * reopens and rebuilds the index; TRACE is defined so the Trace warning below is compiled.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Caching;
using System.Web;
using SharpMap.Converters.WellKnownText;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.CoordinateSystems;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using SharpMap.Utilities.SpatialIndexing;
using System.Collections.ObjectModel;
using System.Diagnostics;
using SharpMap.Data;
using RenleVan.Core.Scripting;
using SharpMap.Extensions.IO;
using System.Data;
using RenleVan.Core.Exportadores;
using OSGeo.OGR;
using System.Windows;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using Parser;
using Geometry = SharpMap.Geometries.Geometry;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// State falls into four groups that must stay in step: the streams and header values, the
    /// quadtree in tree, the LRU cache in _Cache with its ListaEditados edit list, and the fast*
    /// cursor fields. Close releases the streams and the offset table, but the tree and the cache
    /// outlive a Close/Open cycle.
    /// </summary>
    public class VSShapeFileProvider3 : IVSHost, IFastProvider, IVSEditavel
    {
        ShapeType _ShapeType;
        String _Filename;
        BoundingBox _Envelope;
        /// <summary>
        /// Null when no .dbf sits beside the .shp. GetFeature and fastGetFeature then throw, and
        /// the query, table and Encoding members dereference it directly, so in practice a .dbf is
        /// required.
        /// </summary>
        public DbaseReader dbaseFileOld;
        /// <summary>
        /// ParseHeader assigns and closes its own index reader through these same fields, and Open
        /// replaces them with shared-read streams that stay open until Close.
        /// </summary>
        FileStream fsShapeIndex;
        BinaryReader brShapeIndex;
        FileStream fsShapeFile;
        BinaryReader brShapeFile;
        Boolean _IsOpen = false;
        private bool _CoordsysReadFromFile = false;
        /// <summary>
        /// Derived from the length stored in the .shx header, not from counting records; every loop
        /// over record numbers runs from 0 to this value minus one.
        /// </summary>
        int _FeatureCount;
        /// <summary>
        /// Null until LoadSpatialIndex runs inside Open; the Filename setter and Dispose set it
        /// back to null so the next Open builds or loads it again.
        /// </summary>
        QuadTree tree = null;
        bool _FileBasedIndex = true;
        
        
        /// <summary>
        /// The value is a byte count: 128 * 1024 = 131072 bytes, passed as the buffer size of the
        /// .shp FileStream in Open.
        /// </summary>
        int buffer_kB = 128 * 1024; //default filestream buffer size in bytes (MS sets this to 4kB)

        ICoordinateSystem _CoordinateSystem;
        /// <summary>
        /// Only stored and returned through SRID; nothing in this class reads it.
        /// </summary>
        int _SRID = -1;
        string _DefinitionQuery = "";
        /// <summary>
        /// wkbNone marks the value as not yet derived; TipoGeometria fills it from ShapeType on
        /// first read.
        /// </summary>
        public OSGeo.OGR.wkbGeometryType _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbNone;
        

        /// <summary>
        /// Delegates with fileBasedIndex true, so the .sidx file is used.
        /// </summary>
        public VSShapeFileProvider3(string filename) : this(filename, true) { }
		public VSShapeFileProvider3(string filename, bool fileBasedIndex)
		{
            _Filename = filename;
            _FileBasedIndex = fileBasedIndex;
            // Replaces everything from the last '.' with ".dbf", so "roads.shp" gives "roads.dbf";
            // a name with no '.' makes LastIndexOf return -1 and Substring throw.
            String dbaseFilename = _Filename.Substring(0, _Filename.LastIndexOf(".")) + ".dbf";

			// A missing .dbf is tolerated here and leaves dbaseFileOld null.
			if (File.Exists(dbaseFilename))
                dbaseFileOld = new DbaseReader(dbaseFilename);

            // Needs the .shx to exist; a missing or malformed index makes the constructor throw
            // before ParseProjection runs.
            ParseHeader(); //Parses the shape file header
			ParseProjection(); //Parses the spatial reference by using the .prj file
		}

		/// <summary>
		/// Opens the datasource
		/// </summary>
        public void Open()
		{
			// A second call while open does nothing, so Open can be called freely before reads, as
			// ExecuteSelect and FastExecuteIntersectionQuery do.
			if (!_IsOpen)
			{
				// The .shx path drops the last four characters, assuming a ".shp" style extension;
				// InitializeShape checks that right after.
				fsShapeIndex = new FileStream(_Filename.Remove(_Filename.Length - 4, 4) + ".shx",
				FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				// The encoding only matters for character reads; ReadInt32 and ReadDouble always
				// read little-endian, so big-endian header values still go through SwapByteOrder.
				brShapeIndex = new BinaryReader(fsShapeIndex, System.Text.Encoding.Unicode);

				// FileShare.ReadWrite lets other handles keep the file open for writing while this
				// reader holds it.
				fsShapeFile = new FileStream(_Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, buffer_kB);
				brShapeFile = new BinaryReader(fsShapeFile);

				// Must follow the stream setup, because building the index reads the .shx offsets
				// and each record's box through brShapeIndex and brShapeFile.
				InitializeShape(_Filename, _FileBasedIndex);

				if (dbaseFileOld != null)
					dbaseFileOld.Open();

				_IsOpen = true;
                // Runs after _IsOpen is set; the cache is created only once, so cached rows and
                // pending edits survive Close and reopen.
                CriaCache();
			}
		}

		/// <summary>
		/// Closes the datasource
		/// </summary>
		public void Close()
		{
			// After Dispose has set the flag, Close does nothing, even if the streams were
			// reopened.
			if (!disposed)
			{
                if (_IsOpen)
                {
                    // Cleared so the offsets are read again after the next Open, which matters
                    // when gravaLayer has replaced the .shx in between.
                    ShapeIndexes = null;

                    brShapeFile.Close();
                    fsShapeFile.Close();
                    brShapeIndex.Close();
                    fsShapeIndex.Close();
                    if (dbaseFileOld != null)
                        dbaseFileOld.Close();
                    _IsOpen = false;
                }
			}
		}

        /// <summary>
        /// Rejects a missing file or a name not ending in ".shp" (case-insensitive), then loads the
        /// index without forcing a rebuild, so an existing tree is kept.
        /// </summary>
        private void InitializeShape(string filename, bool FileBasedIndex)
		{
			if (!File.Exists(filename))
				throw new FileNotFoundException(String.Format("Could not find file \"{0}\"", filename));
			if (filename.ToLower().EndsWith(".shp") == false)
				throw new Exception("Invalid shapefile filename: " + filename);

			LoadSpatialIndex(FileBasedIndex);
		}

		#region Properties

		/// <summary>
		/// Writable only when no .prj was parsed; after a successful .prj read the setter throws.
		/// </summary>
		public ICoordinateSystem CoordinateSystem
		{
			get { return _CoordinateSystem; }
			set
			{
				if (_CoordsysReadFromFile)
					throw new ApplicationException("Coordinate system is specified in projection file and is read only");
				_CoordinateSystem = value;
			}
		}

		public Boolean IsOpen
		{
			get { return _IsOpen; }
		}

		public ShapeType ShapeType
		{
			get { return _ShapeType; }
		}

		/// <summary>
		/// Changing the name rereads the header and projection of the new file and drops the tree,
		/// so the next Open indexes the new file.
		/// </summary>
		public String Filename
		{
			get { return _Filename; }
			set
			{
				if (value != _Filename)
				{
					_Filename = value;
					if (IsOpen) throw new ApplicationException("Cannot change filename while datasource is open");
					ParseHeader();
					ParseProjection();
					tree = null;
				}
			}
		}

		/// <summary>
		/// Goes straight to dbaseFileOld, so it throws a NullReferenceException when no .dbf was
		/// found.
		/// </summary>
		public System.Text.Encoding Encoding
		{
			get { return dbaseFileOld.Encoding; }
			set { dbaseFileOld.Encoding = value; }
		}

		#endregion
        #region IDisposable Members
        /// <summary>
        /// Set by Dispose(bool) and checked by Close.
        /// </summary>
        private bool disposed;
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing true it closes the streams and releases the envelope and tree; the flag
        /// is set in every case, so later Dispose and Close calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    Close();
                    _Envelope = null;
                    tree = null;
                }

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.
            }
            disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~VSShapeFileProvider3()
        {
            Dispose();
        }
        #endregion

        #region Shapefile structure methods

        /// <summary>
        /// Parses the Shapefile header
        /// </summary>
        private void ParseHeader()
        {
            // Opened without a share mode and closed at the end of the method; it reads only the
            // fixed 100-byte header, never the records.
            fsShapeIndex = new FileStream(_Filename.Remove(_Filename.Length - 4, 4) + ".shx", FileMode.Open, FileAccess.Read);
            brShapeIndex = new BinaryReader(fsShapeIndex, System.Text.Encoding.Unicode);

            brShapeIndex.BaseStream.Seek(0, SeekOrigin.Begin);
            // The first value is stored big-endian; anything other than 9994 after swapping is
            // rejected as not a valid index.
            int header = SwapByteOrder(brShapeIndex.ReadInt32());
            if (header != 9994)
                throw (new ApplicationException("Invalid Shapefile Index (.shx)"));

            brShapeIndex.BaseStream.Seek(24, SeekOrigin.Begin);
            // The file length at byte 24 is big-endian and counted in 16-bit words, as the
            // doubling below shows.
            int length = SwapByteOrder(brShapeIndex.ReadInt32());

            // Bytes are 2 * length; removing the 100-byte header leaves 8-byte index records.
            // Example: length 90 gives 180 bytes, (180 - 100) / 8 = 10 features.
            _FeatureCount = (2 * length - 100) / 8;
            // Also capped by the real stream length, so a header claiming more records than the
            // file holds is rejected instead of causing reads past the end.
            if (_FeatureCount < 0 || _FeatureCount > (brShapeIndex.BaseStream.Length - 100) / 8)
                throw (new ApplicationException("Invalid Shapefile Index (.shx)"));

            brShapeIndex.BaseStream.Seek(32, SeekOrigin.Begin);
            // The shape type at byte 32 is little-endian, so it is read directly without swapping.
            _ShapeType = (ShapeType)brShapeIndex.ReadInt32();

            brShapeIndex.BaseStream.Seek(36, SeekOrigin.Begin);
            double minX = brShapeIndex.ReadDouble();
            double minY = brShapeIndex.ReadDouble();
            double maxX = brShapeIndex.ReadDouble();
            double maxY = brShapeIndex.ReadDouble();
            // The header envelope is kept in _Envelope; GetExtents returns the quadtree's box
            // instead.
            _Envelope = new BoundingBox(minX, minY, maxX, maxY);
            // Open reads the index through streams of its own, which Close closes.
            brShapeIndex.Close();
        }

        /// <summary>
        /// Tries to find a projection file (.prj) and parse it to get the WKT
        /// </summary>
		private void ParseProjection()
		{
			// Built from the Filename property as directory + "\" + base name + ".prj". A missing
			// .prj leaves the coordinate system null and writable; one that fails to parse is
			// logged as a trace warning and the exception is rethrown, so the constructor fails.
			string projfile = System.IO.Path.GetDirectoryName(Filename) + @"\" + System.IO.Path.GetFileNameWithoutExtension(Filename) + ".prj";
			if (File.Exists(projfile))
			{
				try
				{
					string projWKT = File.ReadAllText(projfile);
                    _CoordinateSystem = (ICoordinateSystem)CoordinateSystemWktReader.Parse(projWKT);
					_CoordsysReadFromFile = true;					
				}
                catch (Exception ex)
                {
					Trace.TraceWarning("Coordinate system file '" + projfile + "' found, but could not be parsed. WKT parser returned:" + ex.Message);
                    throw ex;
                }
			}
		}

        /// <summary>
        /// Read the .shx file to get all the shape offsets 
        /// (NOTE these are two byte words so the offset is multiplied by 2 to get byte offset)
        /// </summary>
        /// <returns></returns>
		private int[] ReadIndex()
		{
			// Each 8-byte .shx record holds a big-endian offset in 16-bit words and then a content
			// length. Doubling gives a byte offset: a stored 50 means byte 100, right after the
			// .shp header.
			int[] ShapeIndex = new int[_FeatureCount];

            //Read in the whole shx-file
            brShapeIndex.BaseStream.Seek(100, SeekOrigin.Begin);
			// Reads every record in one pass; the array index is the record number, which is the
			// OID used everywhere else.
			for (int i = 0; i < _FeatureCount; i++)
			{
                //Record offset for target record
				ShapeIndex[i] = 2 * SwapByteOrder(brShapeIndex.ReadInt32());

                //Skip content length, no need to read it
                brShapeIndex.BaseStream.Seek(brShapeIndex.BaseStream.Position + 4, SeekOrigin.Begin);
			}

			return ShapeIndex;
		}

        /// <summary>
        /// Filled lazily by GetShapeIndex and cleared by Close; it holds byte offsets into the
        /// .shp.
        /// </summary>
        private int[] ShapeIndexes = null;
		/// <summary>
		/// An n beyond the feature count throws IndexOutOfRangeException from the array access.
		/// </summary>
		private int GetShapeIndex(uint n)
		{
			//Simple caching, never seek for the index twice
            if (ShapeIndexes == null)
            {
                ShapeIndexes = ReadIndex();
            }

            //Read the target value
            return ShapeIndexes[n];
		}

        
		#endregion

		#region Static Methods

        /// <summary>
        /// Reverses the four bytes, which on a little-endian host turns a big-endian field into its
        /// value. Example: bytes 00 00 27 0A read natively give 0x0A270000; reversed they give
        /// 0x0000270A = 9994.
        /// </summary>
        private int SwapByteOrder(int i)
		{
			byte[] bigEndian = BitConverter.GetBytes(i);
			Array.Reverse(bigEndian, 0, bigEndian.Length);
			return BitConverter.ToInt32(bigEndian, 0);
		}

		#endregion

		#region SpatialIndexing

		/// <summary>
		/// Creates a spatial index file. 
		/// </summary>
		/// <param name="path">Path to the shape file</param>
		/// <returns></returns>
		private QuadTree CreateSpatialIndexFromFile(string filename)
		{
            
            QuadTree tree;

            if (File.Exists(filename + ".sidx"))
            {
                try
                {
                    tree = QuadTree.FromFile(filename + ".sidx");
                }
                catch (QuadTree.ObsoleteFileFormatException)
                {
                    File.Delete(filename + ".sidx");
                    tree = CreateSpatialIndexFromFile(filename);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                tree = CreateSpatialIndex(_Filename);

                //Save the spatial index to a file
                tree.SaveIndex(filename + ".sidx");

                return tree;
            }

            return tree;
		}

		/// <summary>
		/// Creates an unfileBased spatial index
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private QuadTree CreateSpatialIndex(string filename)
		{
			// The record number i goes up for every record, including skipped ones, so each ID in
			// the tree stays equal to the record number even when null shapes leave gaps.
			List<QuadTree.BoxObjects> boxObjects = new List<QuadTree.BoxObjects>();
            uint i = 0;

            foreach (BoundingBox bbox in GetAllFeatureBoundingBoxes())
            {
                //Check if they are NaN
                if (!(double.IsNaN(bbox.Left) || double.IsNaN(bbox.Right) || double.IsNaN(bbox.Bottom) || double.IsNaN(bbox.Top)))
                {
                    QuadTree.BoxObjects boxObj = new QuadTree.BoxObjects();
                    boxObj.box = bbox;
                    boxObj.ID = i;
                    boxObjects.Add(boxObj);
                }
                i++;
            }

            Heuristic h = new Heuristic();
            h.minerror = 10;
            h.tartricnt = 5;
            h.mintricnt = 2;
            // Depth grows with the log of the feature count: 1000 features give log2 of 1000 ≈
            // 9.97, rounded up to 10.
            h.maxdepth = (int)Math.Ceiling(Math.Log(GetFeatureCount(), 2));

			return new QuadTree(boxObjects, 0, h);
		}

		/// <summary>
		/// Loads or updates a spatial index
		/// </summary>
		/// <param name="force"></param>
		private void LoadSpatialIndex()
		{
			LoadSpatialIndex(false, false);
		}

		private void LoadSpatialIndex(bool LoadFromFile)
		{
			LoadSpatialIndex(false, LoadFromFile);
		}

		/// <summary>
		/// In a web application the tree is shared through the HttpContext cache, keyed by file
		/// name with a one-day sliding expiry, so providers for the same file reuse one tree.
		/// Outside the web, a failure to load from file falls back to an in-memory build; in the
		/// web branch the exception propagates.
		/// </summary>
		private void LoadSpatialIndex(bool ForceRebuild, bool LoadFromFile)
		{
			if (tree == null || ForceRebuild)
			{
				if (HttpContext.Current != null) //We are running as a web-app, so we'll try to use the cache
				{
					if (HttpContext.Current.Cache[_Filename] != null)
					{
                        tree = (QuadTree)HttpContext.Current.Cache[_Filename];
					}
					else
					{
						if (!LoadFromFile)
							tree = CreateSpatialIndex(_Filename);
						else
                            tree = CreateSpatialIndexFromFile(_Filename);

                        HttpContext.Current.Cache.Insert(_Filename, tree, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromDays(1));
					}
				}
				else
				{
					if (!LoadFromFile)
                        tree = CreateSpatialIndex(_Filename);
					else
					{
                        try
                        {
                            tree = CreateSpatialIndexFromFile(_Filename);
                        }
                        catch (Exception)
                        {
                            tree = CreateSpatialIndex(_Filename);
                        }
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the spatial index
		/// </summary>
		public void RebuildSpatialIndex()
		{
			// Deletes any saved .sidx before rebuilding, so the file-based path cannot reload an
			// index that describes old offsets; the streams must be open, because the build reads
			// the .shp. The web cache entry is replaced so other providers see the new tree.
			if (_FileBasedIndex)
			{
				if (File.Exists(_Filename + ".sidx"))
					File.Delete(_Filename + ".sidx");
                tree = CreateSpatialIndexFromFile(_Filename);
			}
			else
                tree = CreateSpatialIndex(_Filename);

			if (HttpContext.Current != null)
			{
                HttpContext.Current.Cache.Insert(_Filename, tree, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromDays(1));
			}
		}

        /// <summary>
        /// Returns one box per record in record order, so list position equals record number.
        /// </summary>
        private List<BoundingBox> GetAllFeatureBoundingBoxes()
        {
            //Get all file offsets from index
            int[] shx = ReadIndex();
            List<BoundingBox> bboxes = new List<BoundingBox>();

            //Point shapefiles are a special case
            if (_ShapeType == ShapeType.Point || _ShapeType == ShapeType.PointZ)
            {
                for (int i = 0; i < _FeatureCount; i++)
                {
                    //Move to record position + skip record number and content length
                    fsShapeFile.Seek(shx[i] + 8, SeekOrigin.Begin);
                    //Only check not null shapes
                    if (brShapeFile.ReadInt32() != 0)
                    {
                        double x = brShapeFile.ReadDouble();
                        double y = brShapeFile.ReadDouble();
                        bboxes.Add(new BoundingBox(x, y, x, y));
                    }
                    else
                        bboxes.Add(new BoundingBox(double.NaN, double.NaN, double.NaN, double.NaN));
                }
            }
            else
            {

                // For every other type the record's own box follows the type field directly, so
                // four doubles are read without parsing the geometry.
                for (int i = 0; i < _FeatureCount; i++)
                {
                    //Move to record position + skip record number and content length
                    fsShapeFile.Seek(shx[i] + 8, SeekOrigin.Begin);
                    //Only check not null shapes
                    if (brShapeFile.ReadInt32() != 0)
                    {
                        //Read the box and set it to the oid
                        double minx = brShapeFile.ReadDouble();
                        double miny = brShapeFile.ReadDouble();
                        double maxx = brShapeFile.ReadDouble();
                        double maxy = brShapeFile.ReadDouble();
                        bboxes.Add(new BoundingBox(minx, miny, maxx, maxy));
                    }
                    else
                        bboxes.Add(new BoundingBox(double.NaN, double.NaN, double.NaN, double.NaN));
                }
            }

            return bboxes;
        }

		#endregion

		#region Data Reading Subroutines and Functions

        /// <summary>
        /// Candidates come from the quadtree's boxes, and each row is built in the shared table fdt
        /// without being added to it, so memory stays bounded. GetFeature already drops deleted and
        /// FilterDelegate-rejected features; the feature-ID filter is then applied by OID. Throws
        /// when the provider is closed.
        /// </summary>
        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
         
            Collection<long> objectlist = GetObjectIDsInView(bbox);
            if (objectlist.Count == 0)
                return new Collection<Geometry>();

            Collection<Geometry> features = new Collection<Geometry>();
            FeatureDataTable fdt = dbaseFileOld.NewTable;
            for (int j = 0; j < objectlist.Count; j++)
            {
                //Get the item at the time, otherwise a WAY to big table will be created in memory
                FeatureDataRow fdr = GetFeature(objectlist[j], fdt);
                if (fdr != null)
                    if (fdr.Geometry != null)
                    {
                        if (_FeatureIDFilter == null)
                            features.Add(fdr.Geometry);
                        else if (_FeatureIDFilter.Contains((int)fdr.OID))
                            features.Add(fdr.Geometry);
                    }
            }

            return features;
        }

        /// <summary>
        /// First pass: quadtree hits, minus IDs outside the feature-ID filter and minus anything in
        /// the edit list, read through GetFeature. Second pass: every edited item not marked
        /// Delete. Each edited feature therefore appears once with its edited values, and deleted
        /// ones not at all; the ID filter acts only on the first pass.
        /// </summary>
        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {
            if (_Cache == null)
                CriaCache();

         
            // Normalises the box so min and max are in order before the search and the Intersects
            // tests use it.
            bbox.CheckMinMax();
            Collection<long> Ids = tree.Search(bbox);
            List<long> ListaIds = new List<long>();
            foreach (long id in Ids)
            {
                if (_FeatureIDFilter == null || _FeatureIDFilter.Contains((int)id))
                    ListaIds.Add(id);
            }
            
            // Ascending IDs read the .shp in file order, which lets ReadGeometry skip seeks for
            // consecutive records.
            ListaIds.Sort();
            
            FeatureDataTable ft = dbaseFileOld.NewTable;
            for (int j = 0; j < ListaIds.Count; j++)
            {
                if (!_Cache.ListaEditados.ContainsKey(ListaIds[j]))
                {
                    //Get the item at the time, otherwise a WAY to big table will be created in memory
                    FeatureDataRow fdr = GetFeature(ListaIds[j], ft);
                    if (fdr != null)
                        if (FilterDelegate == null || FilterDelegate(fdr))
                        {
                            // The tree returns candidates whose stored boxes overlap, so each
                            // row's current geometry box is tested again before it is kept.
                            if (fdr.Geometry != null && fdr.Geometry.GetBoundingBox().Intersects(bbox)) //Só temos de testar as geometrias lidas do SHP. Os editados passaram já um teste de Intersection.
                                ft.AddRow(fdr);
                        }
                }

            }

            foreach (KeyValuePair<long, FeatureCacheItem> item in _Cache.ListaEditados)
            {
                if (item.Value.status != FeatureCacheItem.OperacaoEdicao.Delete) //Está em fase de adição, update. Tem de ser desenhado
                {
                    // A fresh row from the result table is filled from the cache item, because
                    // edited items are never read from disk.
                    FeatureDataRow row = ft.NewRow();
                    item.Value.FillRow(row);
                    if (row.Geometry != null)//A Filtragem aqui deve ser diferente uma vez tem de se ter em conta os updates em origem.
                        if (FilterDelegate == null || FilterDelegate(row))
                        {
                            if (row.Geometry.GetBoundingBox().Intersects(bbox))
                                ft.AddRow(row);
                        }
                }
            }


            ds.Tables.Add(ft);
        }

        /// <summary>
        /// Returns quadtree candidates only, with no exact test and no edits merged; inserted
        /// features with negative OIDs never appear here.
        /// </summary>
        public Collection<long> GetObjectIDsInView(BoundingBox bbox)
		{
            if (!IsOpen)
                throw new ApplicationException("An attempt was made to read from a closed datasource");
	       return tree.Search(bbox);
		}

        /// <summary>
        /// Goes through GetFeature, so edits, the cache and FilterDelegate apply; null means
        /// deleted, filtered out or a null shape.
        /// </summary>
        public SharpMap.Geometries.Geometry GetGeometryByID(long oid)
        {
            FeatureDataRow fdr = GetFeature(oid);
            if (fdr != null)
                return fdr.Geometry;
            return null;
        }

		/// <summary>
		/// Returns the geometry corresponding to the Object ID
		/// </summary>
		/// <param name="oid">Object ID</param>
		/// <returns>geometry</returns>
        public SharpMap.Geometries.Geometry ReadGeometry(long oid)
        {
            // Throws for an OID outside 0 to feature count minus one, so inserted features
            // (negative OIDs) cannot be read from disk.
            int ShpIndex = this.GetShapeIndex((uint)oid);

            // When the stream already sits at the record start, as after reading the previous
            // consecutive record, the 8-byte header is consumed with ReadBytes instead of a seek;
            // both paths leave the stream on the shape-type field.
            if (ShpIndex != brShapeFile.BaseStream.Position) //SEEK is ~ 50 instructions
                brShapeFile.BaseStream.Seek(ShpIndex + 8, SeekOrigin.Begin);
            else //Advancing the datastream directly is ~50 times faster than seeking even if it possible we are at correct position already
                brShapeFile.ReadBytes(8);

            ShapeType type = (ShapeType)brShapeFile.ReadInt32();

            //Null shapes, just return null
            if (type == ShapeType.Null)
                return null;

            // The branch follows the file's shape type, not the record's. Only X and Y are read,
            // so Z and M values are ignored.
            if (_ShapeType == ShapeType.Point || _ShapeType == ShapeType.PointM || _ShapeType == ShapeType.PointZ)//type 1,11, or 21
            {
                Point feature = new Point();
                feature.X = brShapeFile.ReadDouble();
                feature.Y = brShapeFile.ReadDouble();
                return feature;
            }
            if (_ShapeType == ShapeType.MultiPoint || _ShapeType == ShapeType.MultiPointM || _ShapeType == ShapeType.MultiPointZ)//type 8,18,28
            {
                // Skips the 32-byte record box (four doubles) to reach the point count.
                brShapeFile.BaseStream.Seek(32 + brShapeFile.BaseStream.Position, SeekOrigin.Begin); //Skip min/max box
                MultiPoint features = new MultiPoint();
                int nPoints = brShapeFile.ReadInt32(); //Read number of points
                if (nPoints == 0)
                    return null;
                // Each point takes 16 bytes, so 3 points need 48 bytes left in the file; a
                // negative or oversized count throws instead of reading past the end.
                if (nPoints < 0 || (long)nPoints * 16 > RemainingShapeBytes())
                    throw new ApplicationException("Invalid shapefile record " + oid.ToString());

                for (int i = 0; i < nPoints; i++)
                {
                    features.Points.Add(new Point(brShapeFile.ReadDouble(), brShapeFile.ReadDouble()));    //Add the vertex to the current line
                }

                return features;
            }
            if (_ShapeType == ShapeType.Arc || _ShapeType == ShapeType.ArcM || _ShapeType == ShapeType.ArcZ
                || _ShapeType == ShapeType.Polygon || _ShapeType == ShapeType.PolygonM || _ShapeType == ShapeType.PolygonZ)//type 3,5,23,25,13,15
            {
                // The arc types listed on the line above end in 3 and the polygon types in 5, so
                // modulo 10 separates lines from polygons.
                bool isMultiline = ((int)_ShapeType % 10 == 3);

                brShapeFile.BaseStream.Seek(32 + brShapeFile.BaseStream.Position, SeekOrigin.Begin);
                int nParts = brShapeFile.ReadInt32(); //Number of parts
                if (nParts == 0)
                    return null;
                int nPoints = brShapeFile.ReadInt32(); //Total number of points
                // Long arithmetic keeps the size check from overflowing. Example: 2 parts and 10
                // points need 2*4 + 10*16 = 168 bytes before the end of the file; the limit is the
                // file end, not the record's content length.
                if (nParts < 0 || nPoints < 0 || (long)nParts * 4 + (long)nPoints * 16 > RemainingShapeBytes())
                    throw new ApplicationException("Invalid shapefile record " + oid.ToString());

                // The extra last slot holds nPoints, so part i always spans Parts[i] up to
                // Parts[i+1]-1. Example: starts [0, 4] with 9 points give vertices 0-3 and 4-8.
                int[] Parts = new int[nParts + 1]; //Get start and end vertex of each linestring
                for (int i = 0; i < nParts; i++)
                {
                    Parts[i] = brShapeFile.ReadInt32();
                    if (Parts[i] < 0 || Parts[i] > nPoints)
                        throw new ApplicationException("Invalid shapefile record " + oid.ToString());
                }
                Parts[nParts] = nPoints;

                if (isMultiline)
                {
                    MultiLineString features = new MultiLineString();
                    for (int i = 0; i < nParts; i++)
                    {
                        LineString line = new LineString();
                        for (int j = Parts[i]; j < Parts[i + 1]; j++)
                            line.Vertices.Add(new Point(brShapeFile.ReadDouble(), brShapeFile.ReadDouble()));    //Add the vertex to the current line
                        features.LineStrings.Add(line);
                    }

                    // A single part comes back as a plain LineString, so callers can receive
                    // either LineString or MultiLineString.
                    if (features.LineStrings.Count == 1)
                        return features[0];
                    else
                        return features;
                }
                else
                {
                    //Read all the rings
                    List<LinearRing> LinearRings = new List<LinearRing>();
                    for (int i = 0; i < nParts; i++)
                    {
                        LinearRing ring = new LinearRing();
                        for (int j = Parts[i]; j < Parts[i + 1]; j++)
                            ring.Vertices.Add(new Point(brShapeFile.ReadDouble(), brShapeFile.ReadDouble()));    //Add the vertex to the current line
                        LinearRings.Add(ring);
                    }

                    //Find what rings are CCW and what are not. CCW = exterior ring, notCCW = interior ring (or multiple exterior)
                    bool[] isCCW = new bool[LinearRings.Count];
                    // Rings that are not counter-clockwise are counted as outer boundaries;
                    // counter-clockwise rings are treated as holes.
                    int AreaCount = 0;
                    for (int i = 0; i < LinearRings.Count; i++)
                    {
                        isCCW[i] = LinearRings[i].IsCCW();
                        if (!isCCW[i])
                            AreaCount++;
                    }

                    // With exactly one outer ring, ring 0 is taken as the exterior and every other
                    // ring becomes a hole, whichever ring the clockwise one is.
                    if (AreaCount == 1) //We've got a simplepolygon
                    {
                        Polygon features = new Polygon();
                        features.ExteriorRing = LinearRings[0];
                        if (LinearRings.Count > 1) //we've got holes
                        {
                            for (int i = 1; i < LinearRings.Count; i++)
                                features.InteriorRings.Add(LinearRings[i]);
                        }
                        return features;
                    }
                    else //We've got multiple polygons, with or without holes
                    {
                        // Ring 0 always starts the first polygon; each later clockwise ring closes
                        // the current polygon and starts a new one, and counter-clockwise rings
                        // become holes of the latest one. Example: [CW, CCW, CW] gives polygon(r0,
                        // hole r1) and polygon(r2). With no clockwise ring the result is one
                        // polygon wrapped in a MultiPolygon.
                        MultiPolygon features = new MultiPolygon();
                        Polygon currPoly = new Polygon();
                        currPoly.ExteriorRing = LinearRings[0];
                        for (int i = 1; i < LinearRings.Count; i++)
                        {
                            if (!isCCW[i]) //This is a new exterior..and a new polygon
                            {
                                features.Polygons.Add(currPoly);
                                currPoly = new Polygon(LinearRings[i]);
                            }
                            else //This is an interior ring        
                                currPoly.InteriorRings.Add(LinearRings[i]);
                        }
                        features.Polygons.Add(currPoly);
                        return features;
                    }
                }
            }
            // Reached for any file type not handled above, such as MultiPatch.
            throw new ApplicationException("Shapefile type " + _ShapeType.ToString() + " not supported");
        }

        /// <summary>
        /// Counts from the current position to the end of the .shp file; the record-size checks
        /// above use it as their upper bound.
        /// </summary>
        private long RemainingShapeBytes()
        {
            return brShapeFile.BaseStream.Length - brShapeFile.BaseStream.Position;
        }

        /// <summary>
        /// Only the geometry's bounding box is used, so results are box overlaps, not exact
        /// intersections. This overload reads _Cache without creating it and ignores the feature-ID
        /// filter; when the tree finds nothing it returns before any table is added to ds, so
        /// edited features in that box are not returned either.
        /// </summary>
        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            FeatureDataTable ft = dbaseFileOld.NewTable;
            BoundingBox bbox = geom.GetBoundingBox();
            Collection<long> Ids = tree.Search(bbox);
            if (Ids.Count == 0)
                return;

            for (int j = 0; j < Ids.Count; j++)
            {
                if (!_Cache.ListaEditados.ContainsKey(Ids[j]))
                {
                    //Get the item at the time, otherwise a WAY to big table will be created in memory
                    FeatureDataRow fdr = GetFeature(Ids[j], ft);
                    if (fdr != null && fdr.Geometry != null)
                    {
                        if (fdr.Geometry.GetBoundingBox().Intersects(bbox))
                        {
                            if (FilterDelegate == null || FilterDelegate(fdr))
                                ft.AddRow(fdr);
                        }
                    }
                }
            }
            foreach (KeyValuePair<long, FeatureCacheItem> item in _Cache.ListaEditados)
            {
                if (item.Value.status != FeatureCacheItem.OperacaoEdicao.Delete) //Está em fase de adição, update. Tem de ser desenhado
                {
                    FeatureDataRow row = ft.NewRow();
                    item.Value.FillRow(row);
                    if (row.Geometry != null)
                        if (row.Geometry.GetBoundingBox().Intersects(bbox))
                            if (FilterDelegate == null || FilterDelegate(row))
                                ft.AddRow(row);
                }
            }


            ds.Tables.Add(ft);
        }

        /// <summary>
        /// Returns the number of features in the dataset
        /// </summary>
        /// <returns>number of features</returns>
        public int GetFeatureCount()
        {
            // Comes from the .shx header and excludes features inserted in the cache.
            return _FeatureCount;
        }

        /// <summary>
        /// Shared row filter, applied by GetFeature, both intersection queries and fastGetFeature;
        /// the layer-info constructor sets it to MetodoFiltro.
        /// </summary>
        public delegate bool FilterMethod(FeatureDataRow dr);
        private FilterMethod _FilterDelegate;
        public FilterMethod FilterDelegate
        {
            get { return _FilterDelegate; }
            set { _FilterDelegate = value; }
        }
        /// <summary>
        /// Returns the feature with the specified Feature ID
        /// </summary>
        /// <param name="RowID">Feature ID</param>
        /// <returns>feature</returns>
        public FeatureDataRow GetFeature(long RowID)
        {
            return GetFeature(RowID, null);
        }

		/// <summary>
		/// Returns the feature with the specified Feature ID
		/// </summary>
		/// <param name="RowID">Feature ID</param>
		/// <returns>feature</returns>
        public FeatureDataRow GetFeature(long RowID, FeatureDataTable dt)
		{
            if (dbaseFileOld != null)
			{
                FeatureDataRow fdr;
                FeatureCacheItem fdr_cache;
                if (_Cache.ListaEditados.TryGetValue(RowID, out fdr_cache))
                {
                    if (fdr_cache.status == FeatureCacheItem.OperacaoEdicao.Delete)
                        return null;
                    fdr = (dt == null ? dbaseFileOld.NewTable : dt).NewRow();
                    fdr_cache.FillRow(fdr);
                }
                else if (_Cache.containsKey(RowID))
                {
                    //Geometry has been adicionada, ou recentemente usada. vamos buscar à cache.
                    FeatureCacheItem fci = _Cache.get(RowID);
                    fdr = (dt == null ? dbaseFileOld.NewTable : dt).NewRow();
                    fci.FillRow(fdr);
                }
                else //Vamos ler tudo do disco e criar um novo cacheItem.
                {
                    fdr = dbaseFileOld.GetFeature((uint)RowID, dt == null ? dbaseFileOld.NewTable : dt);
                    fdr.Geometry = ReadGeometry((uint)RowID);
                    fdr.OID = RowID;
                    FeatureCacheItem fci = new FeatureCacheItem(fdr);
                    _Cache.add(RowID, fci);
                }

				// A row rejected by the filter is returned as null, exactly like a deleted
				// feature.
				if (FilterDelegate == null || FilterDelegate(fdr))
					return fdr;
			}
			else
                throw (new ApplicationException("An attempt was made to read DBase data from a shapefile without a valid .DBF file"));

			return null;
		}

        /// <summary>
        /// Needs the index that Open builds; the box covers only records with non-null shapes.
        /// </summary>
        public BoundingBox GetExtents()
        {
            if (tree == null)
                throw (new ApplicationException("File hasn't been spatially indexed. Try opening the datasource before retriving extents"));
            return tree.Box;
        }
#endregion

        /// <summary>
        /// Returns Connection string to data store
        /// </summary>
        public string ConnectionID
        {
            get { return _Filename; }
        }

        /// <summary>
        /// Gets or sets the spatial reference ID (CRS/SRID)
        /// </summary>
        /// <remarks>
        /// This does not reproject the data, but should correspond to the SRID of the datasource should you want to
        /// use the <see cref="ICoordinateSystem"/> for transformations
        /// <seealso cref="SharpMap.CoordinateSystems.Transformations.ICoordinateTransformation"/>.
        /// </remarks>
        public int SRID
        {
            get { return _SRID; }
            set { _SRID = value; }
        }


        /// <summary>
        /// Creates the cache only when absent, with the argument 50000, so calling it again keeps
        /// the existing entries and edits; LimpaCache replaces it explicitly.
        /// </summary>
        private void CriaCache()
        {
            if (_Cache == null)
                _Cache = new LRUCache<long, FeatureCacheItem>(50000);
        }

        /// <summary>
        /// Installs MetodoFiltro, so every read through this provider is filtered by
        /// DefinitionQuery.
        /// </summary>
        public VSShapeFileProvider3(String Filename, IVSLayerInfo layerInfo):this(Filename)
        {
            _layerInfo = layerInfo;
            FilterDelegate = MetodoFiltro;
        }

        private LRUCache<long, FeatureCacheItem> _Cache;

        public LRUCache<long, FeatureCacheItem> Cache
        {
            get { return _Cache; }
        }

        /// <summary>
        /// Scans every record number from 0 to the feature count minus one, then appends the edited
        /// items that are not deleted. An empty whereClause means no condition; if the script
        /// cannot be created, the method returns a dataset with no table. The resto argument is not
        /// used.
        /// </summary>
        public FeatureDataSet ExecuteSelect(string whereClause, string resto)
        {
            FeatureDataSet ds = new FeatureDataSet();
            FeatureDataTable ft = dbaseFileOld.NewTable;
            IScriptQuery fscript = null;
          
            if (whereClause != "")
            {
                fscript = Scripting.Scripting.CriaScriptQuery(this, whereClause);
                if (fscript == null)
                    return ds;
            }
            this.Open();
            FeatureDataRow fdr;
            for (uint id = 0; id < GetFeatureCount(); id++)
            {
                // The uint id widens to long for the lookup; edited records are skipped here and
                // emitted once from the edit list below.
                if (!_Cache.ListaEditados.ContainsKey(id))
                {
                    fdr = GetFeature(id, ft);
                    if (fdr == null)
                        continue;
                    if ((fscript == null || fscript.FuncaoQuery(fdr)))
                        ft.AddRow(fdr);

                }
            }

            foreach (KeyValuePair<long, FeatureCacheItem> fdrcache in _Cache.ListaEditados)
            {
                if (fdrcache.Value.status != FeatureCacheItem.OperacaoEdicao.Delete)
                {
                    fdr = ft.NewRow();
                    fdrcache.Value.FillRow(fdr);
                    if ((fscript == null || fscript.FuncaoQuery(fdr)))
                        ft.AddRow(fdr);
                }
            }
            ds.Tables.Add(ft);
            return ds;
        }
        bool _EmEdicao = false;
        
        /// <summary>
        /// A script that throws rejects the row instead of aborting the read, so a faulty
        /// DefinitionQuery hides features silently.
        /// </summary>
        private bool MetodoFiltro(FeatureDataRow row)
        {
            try
            {
                return (_ScriptDefinitionQuery == null || _ScriptDefinitionQuery.FuncaoQuery(row));
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Ponte para correr Scripting do LorroRa
        private IScriptQuery _ScriptDefinitionQuery = null;
        /// <summary>
        /// The setter trims and compiles the expression; a null value throws on Trim. If compiling
        /// returns null, MetodoFiltro lets every row through.
        /// </summary>
        public string DefinitionQuery
        {
            get
            {
                if (_DefinitionQuery == null)
                    return "";
                else
                    return _DefinitionQuery;
            }
            set
            {
                _DefinitionQuery = value.Trim();
                if (_DefinitionQuery != "")
                {
                    _ScriptDefinitionQuery = Scripting.Scripting.CriaScriptQuery(this, _DefinitionQuery);
                }
                else
                {
                    _ScriptDefinitionQuery = null;
                }
            }
        }

        /// <summary>
        /// Null means no filter; otherwise the list is matched against OIDs cast to int by the
        /// queries and the fast cursor.
        /// </summary>
        List<int> _FeatureIDFilter = null;
        public void SetFeatureIDFilter(List<int> IDs)
        {
            _FeatureIDFilter = IDs;
        }

        public void ShowMessage(string Message)
        {
            // Shows a modal Windows Forms message box and blocks until it is dismissed.
            System.Windows.Forms.MessageBox.Show(Message);
        }

        public IApplicationUI VSApplication
        {
            // Goes through Layer, so it throws while no layer has been assigned.
            get { return Layer.app; }
        }

        public char CaracterString
        {
            get { return '\"'; }
        }
        #endregion

        IVSLayerInfo _layerInfo;
        public IVSLayerInfo LayerInfo
        {
            get { return _layerInfo; }
            set { _layerInfo = value; }
        }

        public string Caminho
        {
            // Needs LayerInfo to be set; the path is PathBD and LayerName joined with a backslash.
            get { return LayerInfo.PathBD + "\\" + LayerInfo.LayerName; }
        }

        public string DriverName
        {
            get { return "ShapeFile"; }
        }

        Parser.TabelaInfo _ti = null;
        /// <summary>
        /// Built once and cached in _ti, so later column changes are not picked up until a new
        /// provider exists. It opens the .dbf when needed and maps each column to a field.
        /// </summary>
        public Parser.TabelaInfo GetTabelaInfo()
        {
            if (_ti == null)
            {
                CacheTabelaInfo ctbi = new CacheTabelaInfo();
                string NomeTabela = this.LayerInfo.LayerName+"_ti";
                _ti = new Parser.TabelaInfo(ctbi.connectionPool);
                _ti.nome = NomeTabela; _ti.descricao = NomeTabela; _ti.sql_select = "select * from " + NomeTabela;
                _ti.editavel = false; _ti.identificavel = true;
                _ti.sql_delete = "delete from " + NomeTabela;
                _ti.sql_insert = "insert into " + NomeTabela;
                _ti.sql_update = "insert into " + NomeTabela;
                _ti.tipo_bd = 0;
                if (!dbaseFileOld.IsOpen)
                    dbaseFileOld.Open();
                for (int i = 0; i < dbaseFileOld.DbaseColumns.Length; i++)
                {
                    CampoInfo campo = new CampoInfo(_ti);
                    DbaseReader.DbaseField dbf = dbaseFileOld.DbaseColumns[i];
                    campo.nome = dbf.ColumnName;
                    // Duplicate column names get "1" appended until they are unique: three columns
                    // named A become A, A1 and A11.
                    while (_ti.getCampo(campo.nome) != null)
                        campo.nome += "1";
                    campo.descricao = campo.nome; campo.isDesc = false;
                    campo.look = 0;
                    int tipoDados = CampoInfo.TIPO_TEXTO;
                    string tipo = dbf.DataType.ToString();
                    // Keeps the text after the first '.', so "System.Int32" becomes "Int32";
                    // integer, decimal, double and byte types map to number, DateTime to date, and
                    // everything else stays text.
                    tipo = tipo.Substring(tipo.IndexOf('.') + 1);
                    if (tipo.Equals("Decimal") || tipo.Equals("Double") || tipo.Equals("Int16") || tipo.Equals("Int32") || tipo.Equals("Byte"))
                        tipoDados = CampoInfo.TIPO_NUMERO;
                    if (tipo.Equals("DateTime"))
                        tipoDados = CampoInfo.TIPO_DATA;
                    campo.tipoDados = tipoDados; campo.tipoShow = 1;
                    campo.user_visivel = true; campo.visivel = true;
                    _ti.campos.Add(campo);
                }
                // The first column is marked as the key and is the description (map tips); a .dbf
                // with no columns makes this throw.
                _ti.campos[0].isPK = true;
                _ti.campoDesc = _ti.campos[0];
            }
            return _ti;
        }

        public string ColunaOID
        {
            get { return "*"; }
            // Assignment always throws; the getter always returns "*".
            set { throw new InvalidOperationException("Não é possível definir a ColunaOID"); }
        }
        
        public OSGeo.OGR.wkbGeometryType TipoGeometria
        {
            get
            {
                // Types with no case below, such as PointM, leave wkbNone in place, so the switch
                // runs again on each read.
                if (_TipoGeometria == OSGeo.OGR.wkbGeometryType.wkbNone)
                {
                    switch (this.ShapeType)
                    {
                        case SharpMap.Data.Providers.ShapeType.Point:
                        case SharpMap.Data.Providers.ShapeType.PointZ:
                            _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPoint;
                            break;
                        case SharpMap.Data.Providers.ShapeType.MultiPoint:
                        case SharpMap.Data.Providers.ShapeType.MultiPointZ:
                        case SharpMap.Data.Providers.ShapeType.MultiPointM:
                            _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiPoint;
                            break;
                        case SharpMap.Data.Providers.ShapeType.ArcM:
                        case SharpMap.Data.Providers.ShapeType.ArcZ:
                        case SharpMap.Data.Providers.ShapeType.Arc:
                            // Every arc type maps to the multi-line type, whether a record holds
                            // one part or several.
                            _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiLineString;
                            break;
                        // PolygonM maps to the multi-polygon type, while Polygon and PolygonZ map
                        // to the single-polygon type.
                        case SharpMap.Data.Providers.ShapeType.PolygonM:
                            _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiPolygon;
                            break;
                        case SharpMap.Data.Providers.ShapeType.Polygon:
                        case SharpMap.Data.Providers.ShapeType.PolygonZ:
                            _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPolygon;
                            break;
                    }
                }
                return _TipoGeometria;
            }
        }

        public FeatureDataTable GetNewTable()
        {
            // Opens the provider first so the .dbf reader can build the table.
            if (!this.IsOpen)
                this.Open();
            return dbaseFileOld.NewTable;
        }


        /// <summary>
        /// Copies by column index using oldRow's column count, so newRow's table needs at least as
        /// many columns; the OID and geometry are assigned after the values.
        /// </summary>
        public void CopiaRow(FeatureDataRow newRow, FeatureDataRow oldRow)
        {
            for (int i = 0; i < oldRow.Table.Columns.Count; i++)
            {
                newRow[i] = oldRow[i];
            }

            newRow.OID = oldRow.OID;
            newRow.Geometry = oldRow.Geometry;
        }


        /// <summary>
        /// Drops the whole cache object, together with the edit list it holds, so pending edits are
        /// discarded; a new empty cache is created straight away.
        /// </summary>
        public void LimpaCache()
        {
            _Cache = null;
            GC.Collect();
            GC.Collect();
            CriaCache();
        }

        public bool LimitarCache
        {
            get
            {
                // Requires the cache to exist, so it is only valid once Open or CriaCache has run.
                return _Cache.LimitarCache;
            }
            set
            {
                _Cache.LimitarCache = value;
            }
        }

        IVSVectorLayer _Layer;
        public IVSVectorLayer Layer
        {
            get
            {
                return _Layer;
            }
            set
            {
                _Layer = value;
            }
        }

        /// <summary>
        /// Returns the next row that passes both filters into dr, or false when the cursor is
        /// exhausted or no query is running. Pass one serves rows from the edit list or cache and
        /// marks each position it uses with 0xFFFFFFFF; then the cursor rewinds and pass two reads
        /// the unmarked positions from disk. Cached rows therefore come first, and no OID is
        /// returned twice.
        /// </summary>
        public bool FastRead(FeatureDataRow dr)
        {
            if (fastQuerying)
            {
                if (fastPassagemCache) 
                {
                    while (fastFeatureActual < fastFeatureCount)
                    {
                        bool devolveResultado = fastGetFeature(fastCollection[(int)fastFeatureActual], dr, true);
                        fastFeatureActual++;
                        if (devolveResultado)
                            return true;
                    }
                    fastPassagemCache = false;
                    fastFeatureActual = 0;
                    // The recursive call runs the disk pass, since fastPassagemCache is now false.
                    return this.FastRead(dr);
                }

                while (fastFeatureActual < fastFeatureCount)
                {
                    // Positions marked in the cache pass, including deleted items and cached rows
                    // that failed the filters, are skipped here.
                    if (fastCollection[(int)fastFeatureActual] != 0xFFFFFFFF)
                    {
                        bool devolveResultado = fastGetFeature(fastCollection[(int)fastFeatureActual], dr, false);
                        fastFeatureActual++;
                        if (devolveResultado)
                            return true;
                    }
                    else
                        fastFeatureActual++;
                }
                
            }
            return false;
        }

        FeatureDataTable fastTable = null;

        /// <summary>
        /// Set by a successful FastExecuteIntersectionQuery and cleared by FastCloseQuery or a
        /// failed setup; FastRead returns false while it is false.
        /// </summary>
        bool fastQuerying = false;
             
       

        IScriptQuery fastfiltroWhere = null;
        /// <summary>
        /// Remembers the last compiled clause so repeating the same where clause skips recompiling
        /// the script.
        /// </summary>
        string fastFiltroWhereClause = "";
        /// <summary>
        /// Turned on only when the cache or the edit list has entries, so an empty cache goes
        /// straight to the disk pass.
        /// </summary>
        bool fastPassagemCache = true;

        /// <summary>
        /// Prepares the cursor list but returns no rows: tree candidates for bbox, with edits
        /// merged in, sorted ascending so the negative OIDs of inserted features come first. Tree
        /// candidates are not tested against bbox again here. Any exception resets the cursor and
        /// returns false.
        /// </summary>
        public bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
        {
            bool returnValue = false;
            try
            {
                this.Open();
                if (fastTable == null)
                    fastTable = dbaseFileOld.NewTable;

                if (!String.IsNullOrEmpty(whereClause))
                {
                    if (fastFiltroWhereClause != whereClause)
                    {
                        fastfiltroWhere = RenleVan.Core.Scripting.Scripting.CriaScriptQuery(this, whereClause);
                        fastFiltroWhereClause = whereClause;
                    }
                }
                else
                {
                    fastfiltroWhere = null;
                    fastFiltroWhereClause = "";
                }
                
                Collection<long> Ids = tree.Search(bbox);
                fastCollection = null;
                if (_FeatureIDFilter == null)
                {
                    fastCollection = new List<long>(Ids);
                    
                    foreach (FeatureCacheItem fci in _Cache.ListaEditados.Values)
                    {
                        switch (fci.status)
                        {
                            // An insert is added only if its geometry box meets bbox; it is never
                            // in the tree.
                            case FeatureCacheItem.OperacaoEdicao.Insert:
                                if (fci.Geometry.GetBoundingBox().Intersects(bbox))
                                    fastCollection.Insert(0, fci.OID);
                                break;
                            // An update is dropped if its new box has left bbox, or added if it
                            // has moved into bbox without being a tree candidate. Deleted items
                            // stay in the list and are skipped while reading.
                            case FeatureCacheItem.OperacaoEdicao.Update:
                                if (fastCollection.Contains(fci.OID))
                                {
                                    if (!fci.Geometry.GetBoundingBox().Intersects(bbox))
                                        fastCollection.Remove(fci.OID);
                                }
                                else 
                                {
                                    if (fci.Geometry.GetBoundingBox().Intersects(bbox))
                                        fastCollection.Add(fci.OID);
                                }
                                break;
                        }
                    }
                    
                }
                else
                {
                    // With an ID filter only the filter IDs that the tree also found are kept, and
                    // edits are not merged in.
                    fastCollection = new List<long>();
                    foreach (int Id in _FeatureIDFilter)
                    {
                        if (Ids.Contains(Id))
                            fastCollection.Add(Id);
                    }

                }
                
                fastCollection.Sort();
                fastFeatureCount = fastCollection.Count;

                fastPassagemCache = _Cache.GetSize() > 0 || _Cache.ListaEditados.Count > 0;

                fastFeatureActual = 0;
                fastQuerying = true;
                returnValue = true;
            }
            catch (Exception)
            {
                fastQuerying = false;
                returnValue = false;
                fastFeatureCount = 0;
                fastFeatureActual = 0;
                fastCollection = null;
                GC.Collect();
            }

            return returnValue;
        }


        private int fastFeatureCount = 0;
        private long fastFeatureActual = 0;
        private List<long> fastCollection = null;

        /// <summary>
        /// Also closes the provider's streams, so the next FastExecuteIntersectionQuery reopens
        /// them through Open.
        /// </summary>
        public bool FastCloseQuery()
        {
            this.Close();
            this.fastQuerying = false;
            fastFeatureCount = 0;
            fastFeatureActual = 0;
            fastCollection = null;
            return true;
        }

        /// <summary>
        /// Writes its marker at fastFeatureActual, so the caller must have that index on RowID's
        /// position. With SoCache true a cache miss returns false and leaves the position unmarked
        /// for the disk pass. A disk read fills dr in place and caches it. Returns true only when
        /// dr passes FilterDelegate and the where script.
        /// </summary>
        private bool fastGetFeature(long RowID, FeatureDataRow dr, bool SoCache)
        {
            if (dbaseFileOld != null)
            {
                FeatureCacheItem fdr_cache;
                if (_Cache.ListaEditados.TryGetValue(RowID, out fdr_cache))
                {
                    if (fdr_cache.status == FeatureCacheItem.OperacaoEdicao.Delete)
                    {
                        // Deleted features are marked so the disk pass does not read the original
                        // record back from the .shp.
                        fastCollection[(int)fastFeatureActual] = 0xFFFFFFFF;
                        return false;
                    }
                    fdr_cache.FillRow(dr);
                    fastCollection[(int)fastFeatureActual] = 0xFFFFFFFF;
                }
                else
                {
                    if (SoCache)
                    {
                        if (_Cache.containsKey(RowID))
                        {
                            FeatureCacheItem fci = _Cache.get(RowID);
                            fci.FillRow(dr);
                            fastCollection[(int)fastFeatureActual] = 0xFFFFFFFF;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        dbaseFileOld.GetFeature((uint)RowID, dr);
                        dr.Geometry = ReadGeometry(RowID);
                        dr.OID = RowID;
                        FeatureCacheItem fci = new FeatureCacheItem(dr);
                        _Cache.add(RowID, fci);

                    }
                }


                if ((FilterDelegate == null || FilterDelegate(dr)) && (fastfiltroWhere == null || fastfiltroWhere.FuncaoQuery(dr)))
                    return true;
            }
            else
                throw (new ApplicationException("An attempt was made to read DBase data from a shapefile without a valid .DBF file"));

            return false;
        }

        /// <summary>
        /// Only stored here; nothing in this class checks it before editing.
        /// </summary>
        bool _Editavel = true;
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

        /// <summary>
        /// Only stored here; Insert, Update and Delete do not read it.
        /// </summary>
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
        /// Inserted features get -1, -2, -3 and so on, so they never collide with record numbers 0
        /// to count minus one. The counter moves before the veto check, so a vetoed insert still
        /// uses up an OID.
        /// </summary>
        long insert_oid = -1;
        /// <summary>
        /// Handlers get the new OID and may veto by returning false; an accepted item is stored in
        /// the cache with status Insert and is returned, and a failure while caching returns null.
        /// </summary>
        public FeatureCacheItem Insert(SharpMap.Geometries.Geometry Geom, object[] ItemArray)
        {
            FeatureCacheItem fci = new FeatureCacheItem(insert_oid, Geom, ItemArray);
            insert_oid--;
            if (OnBeforeInsert != null)
            {
                if (!OnBeforeInsert(this, fci.OID, null, null))
                    return null;
            }

            try
            {
                fci.status = FeatureCacheItem.OperacaoEdicao.Insert;
                _Cache.add(fci.OID, fci);
            }
            catch (Exception)
            {
                return null;
            }

            return fci;
        }

        

        /// <summary>
        /// Only features already in the cache can be updated, otherwise the result is false;
        /// GetCacheItem puts a feature there. Attributes and geometry are replaced, the bounds are
        /// reset so box tests use the new shape, and alteraStatus gives the result. A null Geom
        /// throws at ResetBounding.
        /// </summary>
        public bool Update(long OID, SharpMap.Geometries.Geometry Geom, object[] ItemArray)
        {
            if (OnBeforeUpdate != null)
            {
                if (!OnBeforeUpdate(this, OID, null, null))
                    return false;
            }
            bool ok = false;
            if (_Cache.containsKey(OID))
            {
                FeatureCacheItem fci = _Cache.get(OID);
                fci.ItemArray = ItemArray;
                fci.Geometry = Geom;
                fci.Geometry.ResetBounding();
                ok = _Cache.alteraStatus(fci.OID, FeatureCacheItem.OperacaoEdicao.Update);
            }
            return ok;
        }
        

        /// <summary>
        /// Like Update, this acts only on cached features; the feature stays in the cache with
        /// status Delete, and readers skip it.
        /// </summary>
        public bool Delete(long OID)
        {
            if (OnBeforeDelete != null)
            {
                if (!OnBeforeDelete(this, OID, null, null))
                    return false;
            }

            bool ok = false;
            if (_Cache.containsKey(OID))
            {
                ok = _Cache.alteraStatus(OID, FeatureCacheItem.OperacaoEdicao.Delete);
            }
            return ok;
        }


        /// <summary>
        /// Filled with the exception message when gravaLayer fails and left unchanged on success.
        /// </summary>
        string _MensagemErro = "";
        public string MensagemErro
        {
            get { return _MensagemErro; }
        }


        /// <summary>
        /// Gives a blank geometry only for the point, polygon and multi-line types, the last as a
        /// single LineString; for other types Geometry is left unset.
        /// </summary>
        public FeatureDataRow NewRow()
        {
            FeatureDataRow fdr = GetNewTable().NewRow();
            switch (TipoGeometria)
            {
                case wkbGeometryType.wkbPoint:
                    fdr.Geometry = new Point();
                    break;
                case wkbGeometryType.wkbPolygon:
                    fdr.Geometry = new Polygon();
                    break;
                case wkbGeometryType.wkbMultiLineString:
                    fdr.Geometry = new LineString();
                    break;
            }
            return fdr;
        }

        /// <summary>
        /// With no pending edits it returns true without touching the files; otherwise the whole
        /// layer is rewritten through gravaLayer.
        /// </summary>
        public bool GravaAlteracoesEmCache()
        {
            if (_Cache.ListaEditados.Count == 0)
                return true;
            return gravaLayer(null);
        }

        public void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status)
        {
            // OIDs that are not cached are ignored without error.
            if (_Cache.containsKey(oid))
            {
                _Cache.alteraStatus(oid, status);
            }
        }

        /// <summary>
        /// A shapefile has no database to run a lookup's SQL on, so only the items that came from
        /// SQL are cleared; the fixed items stay.
        /// </summary>
        public void CarregaLookupSQL(Parser.CampoInfo cp)
        {
            if (cp.lookup != null)
                cp.lookup.ApagaItensSQL();
        }

        /// <summary>
        /// A cache miss reads the feature through GetFeature, which caches a disk read itself, and
        /// then adds a new item built from the returned row under the same OID. Afterwards the
        /// feature is cached, which Update and Delete require.
        /// </summary>
        public FeatureCacheItem GetCacheItem(long OID)
        {
            FeatureCacheItem fci;

            if (_Cache.containsKey(OID))
            {
                //Geometry has been adicionada, ou recentemente usada. vamos buscar à cache.
                fci = _Cache.get(OID);
            }
            else
            {

                FeatureDataRow fdr = this.GetFeature(OID);
                fci = new FeatureCacheItem(fdr);
                _Cache.add(fci.OID, fci);
            }
            return fci;
        }

       

        public bool ModificaEstrutura(FeatureDataTable table)
        {
            // Rewrites the layer through the same export-and-swap path, handing table to the
            // export as its DataTable.
            return gravaLayer(table);
        }

        /// <summary>
        /// Exports the layer next to the original as "&lt;name&gt;_tmp.shp". On success it closes,
        /// moves each _tmp file over its original, reparses and reopens, rebuilds the index and
        /// drops the attribute table. On failure the _tmp files are deleted. Any exception is
        /// stored in MensagemErro and false is returned.
        /// </summary>
        private bool gravaLayer(FeatureDataTable tabelaAgravar)
        {
            bool ok = false;
            try
            {
                GC.Collect();
                GC.Collect();
                DadosExportacao dados = new DadosExportacao(Layer.app as IApplicationUI2);
                dados.DataTable = tabelaAgravar;
                dados.Exportador = new ExportadorSHP();
                dados.LyrOrigem = Layer;
                dados.LyrInfoDestino = new VSShapeFileLayerInfo(System.IO.Path.GetDirectoryName(Filename) + "\\" + System.IO.Path.GetFileNameWithoutExtension(_Filename) + "_tmp.shp");
                IApplicationUI2 app = VSApplication as IApplicationUI2;
                app.MostraStatusUser(0, "A gravar alterações.");
                app.stStrip.Refresh();
                ok = dados.Executa();
                if (ok)
                {
                    ok = false;
                    // The streams must be closed before the files under them are deleted and
                    // replaced.
                    Close();
                    string[] ficheiros = Directory.GetFiles(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.GetFileNameWithoutExtension(_Filename) + "_tmp.*", SearchOption.TopDirectoryOnly);
                    foreach (string ficheiro in ficheiros)
                    {
                        // Every file matching "<name>_tmp.*" replaces the file with the same
                        // extension: roads_tmp.dbf is moved over roads.dbf.
                        string destino = ficheiro.Replace("_tmp.", ".");
                        File.Delete(destino);
                        File.Move(ficheiro, destino);
                    }
                    app.MostraStatusUser(0, "A recarregar layer.");
                    app.stStrip.Refresh();
                    // Rereads the feature count, type and envelope from the new .shx; Close has
                    // already cleared the old offset table.
                    ParseHeader();
                    // Marks the .dbf header as unparsed so the reader picks up the new file's
                    // columns and record count.
                    dbaseFileOld.HeaderIsParsed = false;
                    Open();
                    app.MostraStatusUser(0, "A reconstruir index espacial.");
                    app.stStrip.Refresh();
                    // Needed because Open keeps an existing tree, and that tree and any .sidx
                    // describe the old file's records.
                    RebuildSpatialIndex();
                    app.MostraStatusUser(0, "A actualizar informação.");
                    app.stStrip.Refresh();
                    if (Layer.TabelaAtributos != null)
                    {
                        Layer.TabelaAtributos.Fecha();
                        Layer.TabelaAtributos = null;
                    }
                    app.MostraStatusUser(0, "");
                    ok = true;
                }
                else
                {
                    string[] temporarios = Directory.GetFiles(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.GetFileNameWithoutExtension(_Filename) + "_tmp.*", SearchOption.TopDirectoryOnly);
                    foreach (string temporario in temporarios)
                    {
                        File.Delete(temporario);
                    }
                }
            }
            catch (Exception ex)
            {
                _MensagemErro = ex.Message;
                ok = false;
            }
            return ok;
        }

        
        /// <summary>
        /// Handlers return false to veto; they are called with this provider and the OID before the
        /// cache changes. Update and Delete use the matching events below.
        /// </summary>
        public event IVSEditavelEdicaoHandler OnBeforeInsert;

        public event IVSEditavelEdicaoHandler OnBeforeUpdate;

        public event IVSEditavelEdicaoHandler OnBeforeDelete;

        bool _PodeInserir = true;
        /// <summary>
        /// Only stored here; Insert does not check it.
        /// </summary>
        public bool PodeInserir
        {
            get
            {
                return _PodeInserir;
            }
            set
            {
                _PodeInserir = value;
            }
        }

        bool _PodeApagar = true;
        /// <summary>
        /// Only stored here; Delete does not check it.
        /// </summary>
        public bool PodeApagar
        {
            get
            {
                return _PodeApagar;
            }
            set
            {
                _PodeApagar = value;
            }
        }
    }
}
