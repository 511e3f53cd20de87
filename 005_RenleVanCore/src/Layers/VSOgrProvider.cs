using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using SharpMap.Converters.WellKnownBinary;
using SharpMap.CoordinateSystems;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using RenleVan.Core.Scripting;
using OSGeo.OGR;
using Parser;
using Geometry = SharpMap.Geometries.Geometry;
using Point = SharpMap.Geometries.Point;
using Polygon = SharpMap.Geometries.Polygon;
using LineString = SharpMap.Geometries.LineString;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Read-only provider over one layer of an OGR data source (drawing files, file geodatabases
    /// and the like). Every feature read passes through ValidateFeature, so a subclass can keep
    /// only some of the layer's features, and every geometry through AfterParseOgrGeometry.
    /// Filters (DefinitionQuery and the where clause of ExecuteSelect) are OGR SQL where clauses.
    /// </summary>
    public class VSOgrProvider : IVSHost, IFastProvider, IVSEditavel
    {
        string _Filename;
        int _OgrLayerIndex = -1;
        string _OgrLayerName = null;

        DataSource _OgrDataSource = null;
        OSGeo.OGR.Layer _OgrLayer = null;
        bool _IsOpen = false;
        // Todo o acesso ao OGR passa por este lock: uma layer OGR tem um único cursor de leitura.
        readonly object _Lock = new object();

        FeatureDataTable _TabelaBase = null;
        string _Wkt = null;
        bool _SrsLido = false;
        ICoordinateSystem _CoordinateSystem = null;
        int _SRID = -1;
        bool _TipoLido = false;
        wkbGeometryType _TipoGeometria = wkbGeometryType.wkbUnknown;

        // Resumo (número de features e extensão) calculado uma vez por filtro.
        bool _ResumoLido = false;
        int _FeatureCount = 0;
        BoundingBox _Extents = null;

        string _DefinitionQuery = "";
        List<int> _FeatureIDFilter = null;
        LRUCache<long, FeatureCacheItem> _Cache;

        /// <summary>
        /// Opens the layer at the given position of the data source (0 for drawing files, which
        /// hold a single layer of entities).
        /// </summary>
        public VSOgrProvider(string filename, int ogrLayerIndex, IVSLayerInfo layerInfo)
        {
            _Filename = filename;
            _OgrLayerIndex = ogrLayerIndex;
            _layerInfo = layerInfo;
            CriaCache();
        }

        /// <summary>
        /// Opens the layer with the given name, as listed by the data source (geodatabase feature
        /// classes).
        /// </summary>
        public VSOgrProvider(string filename, string ogrLayerName, IVSLayerInfo layerInfo)
        {
            _Filename = filename;
            _OgrLayerName = ogrLayerName;
            _layerInfo = layerInfo;
            CriaCache();
        }

        #region Pontos de extensão

        /// <summary>
        /// Decides whether a feature read from OGR belongs to this provider. All do by default.
        /// </summary>
        protected virtual bool ValidateFeature(Feature _OgrFeature)
        {
            return true;
        }

        /// <summary>
        /// Lets a subclass change a geometry after it was read; it is returned unchanged by
        /// default.
        /// </summary>
        protected virtual Geometry AfterParseOgrGeometry(Geometry geometry)
        {
            return geometry;
        }

        /// <summary>
        /// Geometry type declared by the OGR layer (wkbUnknown for mixed layers such as drawings).
        /// </summary>
        public virtual wkbGeometryType TipoGeometria
        {
            get
            {
                if (!_TipoLido)
                {
                    Open();
                    lock (_Lock)
                    {
                        _TipoGeometria = _OgrLayer.GetGeomType();
                    }
                    _TipoLido = true;
                }
                return _TipoGeometria;
            }
        }

        #endregion

        #region Abrir e fechar

        public void Open()
        {
            lock (_Lock)
            {
                if (_IsOpen)
                    return;

                DataSource ds = Ogr.Open(_Filename, 0);
                if (ds == null)
                    throw new ApplicationException("Não foi possível abrir o ficheiro \"" + _Filename + "\" com o OGR.");

                OSGeo.OGR.Layer lyr = _OgrLayerName != null ? ds.GetLayerByName(_OgrLayerName) : ds.GetLayerByIndex(_OgrLayerIndex);
                if (lyr == null)
                {
                    ds.Dispose();
                    throw new ApplicationException("A layer \"" + (_OgrLayerName ?? _OgrLayerIndex.ToString()) + "\" não existe em \"" + _Filename + "\".");
                }

                _OgrDataSource = ds;
                _OgrLayer = lyr;
                _IsOpen = true;

                if (_TabelaBase == null)
                    _TabelaBase = CriaTabelaBase(_OgrLayer.GetLayerDefn(), _OgrLayer.GetName());
                if (!_SrsLido)
                    LeSistemaCoordenadas();
            }
        }

        /// <summary>
        /// Closes the OGR data source. The table layout, coordinate system and summary read so far
        /// are kept for the next Open.
        /// </summary>
        public void Close()
        {
            lock (_Lock)
            {
                if (!_IsOpen)
                    return;
                _OgrLayer.Dispose();
                _OgrLayer = null;
                _OgrDataSource.Dispose();
                _OgrDataSource = null;
                _IsOpen = false;
                fastQuerying = false;
            }
        }

        public bool IsOpen
        {
            get { return _IsOpen; }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads the layer's spatial reference; SRID comes from its EPSG authority code when it has
        /// one.
        /// </summary>
        private void LeSistemaCoordenadas()
        {
            _SrsLido = true;
            using (OSGeo.OSR.SpatialReference srs = _OgrLayer.GetSpatialRef())
            {
                if (srs == null)
                    return;
                string wkt;
                if (srs.ExportToWkt(out wkt) == 0 && !string.IsNullOrEmpty(wkt))
                    _Wkt = wkt;
                string autoridade = srs.GetAttrValue("AUTHORITY", 0);
                int codigo;
                if (_SRID == -1 && autoridade != null && autoridade.Equals("EPSG", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(srs.GetAttrValue("AUTHORITY", 1), out codigo))
                    _SRID = codigo;
            }
        }

        #endregion

        #region Tabela e leitura de features

        /// <summary>
        /// One column per OGR field, typed from the field type. Names repeated (ignoring case) get
        /// "1" appended, as UtilsCore.GetTabelaInfo does, so both layouts keep the same names.
        /// </summary>
        private static FeatureDataTable CriaTabelaBase(FeatureDefn defn, string nome)
        {
            FeatureDataTable tabela = new FeatureDataTable(nome);
            for (int i = 0; i < defn.GetFieldCount(); i++)
            {
                FieldDefn fd = defn.GetFieldDefn(i);
                string nomeCampo = fd.GetName();
                while (tabela.Columns.Contains(nomeCampo))
                    nomeCampo += "1";
                tabela.Columns.Add(nomeCampo, TipoColuna(fd.GetFieldType()));
            }
            return tabela;
        }

        private static Type TipoColuna(FieldType tipo)
        {
            switch (tipo)
            {
                case FieldType.OFTInteger:
                    return typeof(int);
                case FieldType.OFTInteger64:
                    return typeof(long);
                case FieldType.OFTReal:
                    return typeof(double);
                case FieldType.OFTDate:
                case FieldType.OFTDateTime:
                    return typeof(DateTime);
                default:
                    // Lists, time, binary and text fields are read as text.
                    return typeof(string);
            }
        }

        private static object LeValor(Feature f, int i, Type tipo)
        {
            if (!f.IsFieldSetAndNotNull(i))
                return DBNull.Value;
            if (tipo == typeof(int))
                return f.GetFieldAsInteger(i);
            if (tipo == typeof(long))
                return f.GetFieldAsInteger64(i);
            if (tipo == typeof(double))
                return f.GetFieldAsDouble(i);
            if (tipo == typeof(DateTime))
            {
                int ano, mes, dia, hora, minuto, tz;
                float segundo;
                f.GetFieldAsDateTime(i, out ano, out mes, out dia, out hora, out minuto, out segundo, out tz);
                if (ano <= 0 || mes <= 0 || dia <= 0)
                    return DBNull.Value;
                try
                {
                    return new DateTime(ano, mes, dia, hora, minuto, 0).AddSeconds(segundo);
                }
                catch (ArgumentException)
                {
                    return DBNull.Value;
                }
            }
            return f.GetFieldAsString(i);
        }

        /// <summary>
        /// The feature's geometry through WKB. Types the WKB reader does not know (curves) give
        /// null, as does a feature without geometry.
        /// </summary>
        private Geometry LeGeometria(Feature f)
        {
            OSGeo.OGR.Geometry g = f.GetGeometryRef();
            if (g == null)
                return null;
            Geometry geom;
            try
            {
                byte[] wkb = new byte[g.WkbSize()];
                g.ExportToWkb(wkb);
                geom = GeometryFromWKB.Parse(wkb);
            }
            catch (Exception)
            {
                return null;
            }
            return AfterParseOgrGeometry(geom);
        }

        private void PreencheRow(Feature f, FeatureDataRow row)
        {
            DataColumnCollection colunas = row.Table.Columns;
            int n = Math.Min(f.GetFieldCount(), colunas.Count);
            for (int i = 0; i < n; i++)
                row[i] = LeValor(f, i, colunas[i].DataType);
            row.OID = f.GetFID();
            row.Geometry = LeGeometria(f);
        }

        /// <summary>
        /// ValidateFeature of a subclass may fail on a feature it does not expect (one without
        /// geometry, for instance); such a feature is left out.
        /// </summary>
        private bool FeatureValida(Feature f)
        {
            if (_FeatureIDFilter != null && !_FeatureIDFilter.Contains((int)f.GetFID()))
                return false;
            try
            {
                return ValidateFeature(f);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when a subclass overrides ValidateFeature; OGR's own count and extent then do not
        /// apply and the features are read to work them out.
        /// </summary>
        private bool FiltraFeatures
        {
            get
            {
                MethodInfo mi = GetType().GetMethod("ValidateFeature", BindingFlags.Instance | BindingFlags.NonPublic,
                    null, new Type[] { typeof(Feature) }, null);
                return mi != null && mi.DeclaringType != typeof(VSOgrProvider);
            }
        }

        /// <summary>
        /// The where clause ANDed with the DefinitionQuery; empty when there is neither.
        /// </summary>
        private string CombinaFiltro(string whereClause)
        {
            string def = DefinitionQuery;
            if (string.IsNullOrEmpty(whereClause) || whereClause.Trim() == "")
                return def;
            if (def == "")
                return whereClause;
            return "(" + whereClause + ") AND (" + def + ")";
        }

        /// <summary>
        /// Sets the attribute filter and the box and rewinds the cursor. Returns false when OGR
        /// rejects the filter; the layer is then left with no attribute filter.
        /// </summary>
        private bool PreparaLeitura(string filtro, BoundingBox box)
        {
            bool ok = _OgrLayer.SetAttributeFilter(filtro) == 0;
            if (!ok)
                _OgrLayer.SetAttributeFilter(null);
            if (box != null)
                _OgrLayer.SetSpatialFilterRect(Math.Min(box.Left, box.Right), Math.Min(box.Bottom, box.Top),
                    Math.Max(box.Left, box.Right), Math.Max(box.Bottom, box.Top));
            else
                _OgrLayer.SetSpatialFilter(null);
            _OgrLayer.ResetReading();
            return ok;
        }

        private void LimpaFiltros()
        {
            _OgrLayer.SetSpatialFilter(null);
            _OgrLayer.SetAttributeFilter(null);
        }

        /// <summary>
        /// Reads into a new table the valid features that pass the attribute filter and meet the
        /// box (or the geometry, when one is given). A DefinitionQuery OGR rejects lets every
        /// feature through.
        /// </summary>
        private FeatureDataTable LeFeatures(string filtro, BoundingBox box, OSGeo.OGR.Geometry filtroGeom)
        {
            Open();
            FeatureDataTable tabela = _TabelaBase.Clone();
            lock (_Lock)
            {
                PreparaLeitura(filtro, box);
                if (filtroGeom != null)
                {
                    _OgrLayer.SetSpatialFilter(filtroGeom);
                    _OgrLayer.ResetReading();
                }
                try
                {
                    Feature f;
                    while ((f = _OgrLayer.GetNextFeature()) != null)
                    {
                        using (f)
                        {
                            if (!FeatureValida(f))
                                continue;
                            FeatureDataRow row = tabela.NewRow();
                            PreencheRow(f, row);
                            tabela.AddRow(row);
                        }
                    }
                }
                finally
                {
                    LimpaFiltros();
                }
            }
            return tabela;
        }

        /// <summary>
        /// Count and extent of the features this provider serves under the DefinitionQuery. OGR
        /// answers them when every feature counts; otherwise the features are read once.
        /// </summary>
        private void LeResumo()
        {
            if (_ResumoLido)
                return;
            Open();
            lock (_Lock)
            {
                PreparaLeitura(DefinitionQuery, null);
                try
                {
                    if (!FiltraFeatures && _FeatureIDFilter == null)
                    {
                        _FeatureCount = (int)_OgrLayer.GetFeatureCount(1);
                        OSGeo.OGR.Envelope env = new OSGeo.OGR.Envelope();
                        _Extents = _OgrLayer.GetExtent(env, 1) == 0 ? new BoundingBox(env.MinX, env.MinY, env.MaxX, env.MaxY) : null;
                    }
                    else
                    {
                        int n = 0;
                        double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
                        OSGeo.OGR.Envelope env = new OSGeo.OGR.Envelope();
                        Feature f;
                        while ((f = _OgrLayer.GetNextFeature()) != null)
                        {
                            using (f)
                            {
                                if (!FeatureValida(f))
                                    continue;
                                n++;
                                OSGeo.OGR.Geometry g = f.GetGeometryRef();
                                if (g == null)
                                    continue;
                                g.GetEnvelope(env);
                                minx = Math.Min(minx, env.MinX);
                                miny = Math.Min(miny, env.MinY);
                                maxx = Math.Max(maxx, env.MaxX);
                                maxy = Math.Max(maxy, env.MaxY);
                            }
                        }
                        _FeatureCount = n;
                        _Extents = minx <= maxx ? new BoundingBox(minx, miny, maxx, maxy) : null;
                    }
                }
                finally
                {
                    LimpaFiltros();
                }
            }
            _ResumoLido = true;
        }

        #endregion

        #region IProvider

        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            Collection<Geometry> res = new Collection<Geometry>();
            foreach (FeatureDataRow row in LeFeatures(DefinitionQuery, bbox, null).Rows)
            {
                if (row.Geometry != null)
                    res.Add(row.Geometry);
            }
            return res;
        }

        public Collection<long> GetObjectIDsInView(BoundingBox bbox)
        {
            Collection<long> res = new Collection<long>();
            foreach (FeatureDataRow row in LeFeatures(DefinitionQuery, bbox, null).Rows)
                res.Add(row.OID);
            return res;
        }

        public Geometry GetGeometryByID(long oid)
        {
            FeatureDataRow row = GetFeature(oid);
            return row != null ? row.Geometry : null;
        }

        /// <summary>
        /// Features whose geometry meets geom, as OGR's spatial filter judges it.
        /// </summary>
        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            using (OSGeo.OGR.Geometry ogrGeom = OSGeo.OGR.Geometry.CreateFromWkb(geom.AsBinary()))
            {
                ds.Tables.Add(LeFeatures(DefinitionQuery, null, ogrGeom));
            }
        }

        public void ExecuteIntersectionQuery(BoundingBox box, FeatureDataSet ds)
        {
            ds.Tables.Add(LeFeatures(DefinitionQuery, box, null));
        }

        public int GetFeatureCount()
        {
            LeResumo();
            return _FeatureCount;
        }

        public FeatureDataRow GetFeature(long RowID)
        {
            return GetFeature(RowID, null);
        }

        /// <summary>
        /// The feature with this FID, from the cache or from OGR; null when there is none or it
        /// does not belong to this provider.
        /// </summary>
        public FeatureDataRow GetFeature(long RowID, FeatureDataTable dt)
        {
            Open();
            FeatureDataTable tabela = dt ?? _TabelaBase.Clone();
            FeatureDataRow row = tabela.NewRow();
            if (_Cache.containsKey(RowID))
            {
                _Cache.get(RowID).FillRow(row);
                return row;
            }
            lock (_Lock)
            {
                Feature f = null;
                // With a DefinitionQuery the feature is looked up through it, so a feature the
                // filter hides is not returned (a filter OGR rejects hides nothing).
                if (DefinitionQuery != "" && PreparaLeitura("FID = " + RowID + " AND (" + DefinitionQuery + ")", null))
                {
                    f = _OgrLayer.GetNextFeature();
                    LimpaFiltros();
                }
                else
                {
                    LimpaFiltros();
                    f = _OgrLayer.GetFeature(RowID);
                }
                using (f)
                {
                    if (f == null || !FeatureValida(f))
                        return null;
                    PreencheRow(f, row);
                }
            }
            _Cache.add(RowID, new FeatureCacheItem(row));
            return row;
        }

        public BoundingBox GetExtents()
        {
            LeResumo();
            return _Extents == null ? null : _Extents.Clone();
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

        #endregion

        #region IVSProvider

        IVSLayerInfo _layerInfo;
        public IVSLayerInfo LayerInfo
        {
            get { return _layerInfo; }
            set { _layerInfo = value; }
        }

        IVSVectorLayer _Layer;
        public IVSVectorLayer Layer
        {
            get { return _Layer; }
            set { _Layer = value; }
        }

        /// <summary>
        /// OGR layers have no SQL lookups to run; only the items that came from SQL are cleared.
        /// </summary>
        public void CarregaLookupSQL(CampoInfo cp)
        {
            if (cp.lookup != null)
                cp.lookup.ApagaItensSQL();
        }

        /// <summary>
        /// OGR SQL where clause applied to every read; null or blank clears it.
        /// </summary>
        public string DefinitionQuery
        {
            get { return _DefinitionQuery; }
            set
            {
                _DefinitionQuery = value == null ? "" : value.Trim();
                _ResumoLido = false;
                LimpaCache();
            }
        }

        /// <summary>
        /// The feature id is OGR's FID, which OGR SQL names FID; it is not one of the table's
        /// columns and cannot be changed.
        /// </summary>
        public string ColunaOID
        {
            get { return "FID"; }
            set { }
        }

        /// <summary>
        /// Same form as the shapefile provider: the layer info's PathBD and LayerName.
        /// </summary>
        public string Caminho
        {
            get
            {
                if (LayerInfo != null)
                    return LayerInfo.PathBD + "\\" + LayerInfo.LayerName;
                return _Filename + "\\" + (_OgrLayerName ?? _OgrLayerIndex.ToString());
            }
        }

        Parser.TabelaInfo _ti = null;
        public Parser.TabelaInfo GetTabelaInfo()
        {
            if (_ti == null)
            {
                Open();
                string nomeTabela = (LayerInfo != null ? LayerInfo.LayerName : _TabelaBase.TableName) + "_ti";
                CacheTabelaInfo cti = new CacheTabelaInfo();
                lock (_Lock)
                {
                    FeatureDefn defn = _OgrLayer.GetLayerDefn();
                    if (defn.GetFieldCount() > 0)
                        _ti = UtilsCore.GetTabelaInfo(cti, nomeTabela, defn);
                    else
                    {
                        // Sem campos (só FID e geometria): descrição sem colunas.
                        _ti = new Parser.TabelaInfo(cti.connectionPool);
                        _ti.nome = nomeTabela; _ti.descricao = nomeTabela; _ti.sql_select = "select * from " + nomeTabela;
                        _ti.editavel = false; _ti.identificavel = true;
                        _ti.sql_delete = "delete from " + nomeTabela;
                        _ti.sql_insert = "insert into " + nomeTabela;
                        _ti.sql_update = "update " + nomeTabela;
                        _ti.tipo_bd = 0;
                    }
                }
            }
            return _ti;
        }

        /// <summary>
        /// Features passing whereClause and the DefinitionQuery (both OGR SQL). resto may hold an
        /// "ORDER BY columns" clause, applied to the rows read. A clause OGR rejects gives a data
        /// set without tables, with the reason in MensagemErro.
        /// </summary>
        public FeatureDataSet ExecuteSelect(string whereClause, string resto)
        {
            FeatureDataSet ds = new FeatureDataSet();
            string filtro = CombinaFiltro(whereClause);
            Open();
            lock (_Lock)
            {
                bool ok = PreparaLeitura(filtro, null);
                LimpaFiltros();
                if (!ok)
                {
                    _MensagemErro = "Expressão inválida: " + filtro;
                    return ds;
                }
            }
            FeatureDataTable tabela = LeFeatures(filtro, null, null);

            string ordem = resto == null ? "" : resto.Trim();
            if (ordem.StartsWith("order by", StringComparison.OrdinalIgnoreCase))
            {
                FeatureDataTable ordenada = tabela.Clone();
                foreach (DataRow row in tabela.Select("", ordem.Substring(8).Trim()))
                    ordenada.ImportRow(row);
                tabela = ordenada;
            }
            ds.Tables.Add(tabela);
            return ds;
        }

        /// <summary>
        /// OGR SQL quotes string literals with single quotes.
        /// </summary>
        public char CaracterString
        {
            get { return '\''; }
        }

        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                if (_CoordinateSystem == null)
                {
                    if (!_SrsLido)
                        Open();
                    if (_Wkt != null)
                    {
                        CoordinateSystemFactory fac = new CoordinateSystemFactory();
                        _CoordinateSystem = fac.CreateFromWkt(_Wkt);
                    }
                }
                return _CoordinateSystem;
            }
        }

        public void CopiaRow(FeatureDataRow newRow, FeatureDataRow oldRow)
        {
            for (int i = 0; i < oldRow.Table.Columns.Count; i++)
                newRow[i] = oldRow[i];
            newRow.OID = oldRow.OID;
            newRow.Geometry = oldRow.Geometry;
        }

        private void CriaCache()
        {
            if (_Cache == null)
                _Cache = new LRUCache<long, FeatureCacheItem>(50000);
        }

        public bool LimitarCache
        {
            get { return _Cache.LimitarCache; }
            set { _Cache.LimitarCache = value; }
        }

        public void LimpaCache()
        {
            _Cache = null;
            CriaCache();
        }

        /// <summary>
        /// Only features whose FID is in the list are served; null serves them all.
        /// </summary>
        public void SetFeatureIDFilter(List<int> filtro)
        {
            _FeatureIDFilter = filtro;
            _ResumoLido = false;
        }

        public string DriverName
        {
            get { return "OGR"; }
        }

        public FeatureCacheItem GetCacheItem(long OID)
        {
            if (_Cache.containsKey(OID))
                return _Cache.get(OID);
            FeatureDataRow row = GetFeature(OID);
            if (row == null)
                return null;
            // GetFeature has just cached it.
            return _Cache.containsKey(OID) ? _Cache.get(OID) : new FeatureCacheItem(row);
        }

        public FeatureDataTable GetNewTable()
        {
            Open();
            return _TabelaBase.Clone();
        }

        #endregion

        #region IFastProvider

        bool fastQuerying = false;

        /// <summary>
        /// Starts a cursor over the features in the box (all when bbox is null) that pass
        /// whereClause and the DefinitionQuery. campos and resto are not used.
        /// </summary>
        public bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
        {
            try
            {
                Open();
                lock (_Lock)
                {
                    fastQuerying = PreparaLeitura(CombinaFiltro(whereClause), bbox);
                    if (!fastQuerying)
                        LimpaFiltros();
                }
            }
            catch (Exception)
            {
                fastQuerying = false;
            }
            return fastQuerying;
        }

        /// <summary>
        /// Fills dr (a row of GetNewTable's layout) with the next feature of the cursor.
        /// </summary>
        public bool FastRead(FeatureDataRow dr)
        {
            if (!fastQuerying)
                return false;
            lock (_Lock)
            {
                Feature f;
                while ((f = _OgrLayer.GetNextFeature()) != null)
                {
                    using (f)
                    {
                        if (!FeatureValida(f))
                            continue;
                        PreencheRow(f, dr);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool FastCloseQuery()
        {
            lock (_Lock)
            {
                if (fastQuerying && _IsOpen)
                    LimpaFiltros();
                fastQuerying = false;
            }
            return true;
        }

        #endregion

        #region IVSEditavel (só leitura)

        /// <summary>
        /// OGR layers are read-only here: Editavel, PodeInserir and PodeApagar stay false.
        /// </summary>
        public bool Editavel
        {
            get { return false; }
            set { }
        }

        bool _EmEdicao = false;
        public bool EmEdicao
        {
            get { return _EmEdicao; }
            set { _EmEdicao = value; }
        }

        public bool PodeInserir
        {
            get { return false; }
            set { }
        }

        public bool PodeApagar
        {
            get { return false; }
            set { }
        }

        const string MsgSoLeitura = "A layer OGR é só de leitura.";

        public FeatureCacheItem Insert(Geometry Geom, object[] ItemArray)
        {
            _MensagemErro = MsgSoLeitura;
            return null;
        }

        public bool Update(long OID, Geometry Geom, object[] ItemArray)
        {
            _MensagemErro = MsgSoLeitura;
            return false;
        }

        public bool Delete(long OID)
        {
            _MensagemErro = MsgSoLeitura;
            return false;
        }

        string _MensagemErro = "";
        public string MensagemErro
        {
            get { return _MensagemErro; }
        }

        public FeatureDataRow NewRow()
        {
            FeatureDataRow row = GetNewTable().NewRow();
            switch (TipoGeometria)
            {
                case wkbGeometryType.wkbPoint:
                    row.Geometry = new Point();
                    break;
                case wkbGeometryType.wkbPolygon:
                case wkbGeometryType.wkbMultiPolygon:
                    row.Geometry = new Polygon();
                    break;
                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbMultiLineString:
                    row.Geometry = new LineString();
                    break;
            }
            return row;
        }

        /// <summary>
        /// No edit is ever accepted, so there is no status to change.
        /// </summary>
        public void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status)
        {
            if (status != FeatureCacheItem.OperacaoEdicao.None)
                _MensagemErro = MsgSoLeitura;
        }

        /// <summary>
        /// Nothing is ever pending, so there is nothing to write.
        /// </summary>
        public bool GravaAlteracoesEmCache()
        {
            return true;
        }

        public event IVSEditavelEdicaoHandler OnBeforeInsert
        {
            add { }
            remove { }
        }

        public event IVSEditavelEdicaoHandler OnBeforeUpdate
        {
            add { }
            remove { }
        }

        public event IVSEditavelEdicaoHandler OnBeforeDelete
        {
            add { }
            remove { }
        }

        #endregion

        #region IVSHost

        public void ShowMessage(string Message)
        {
            System.Windows.Forms.MessageBox.Show(Message);
        }

        public IApplicationUI VSApplication
        {
            get { return Layer != null ? Layer.app : null; }
        }

        #endregion
    }
}
