/*
 * A SharpMap vector layer that adds feature selection, an attribute table window, a lazily built
 * label layer, a drawn legend and saving to and loading from a project XML file. One of the
 * Iniciar overloads, or CarregaProjecto (which calls Iniciar), must run first: it binds the
 * IVSProvider data source, links the provider back to this layer, initialises the legend and
 * creates the selection list, which stays null until then. The Seleciona overloads add or remove
 * rows in that shared ListaSeleccao, then refresh the active map and the attribute table.
 * GravaProjecto writes one XML element that CarregaProjecto reads back, and AplicaPropriedades
 * ties the layer to a map.
 */
using System;
using System.Data;
using System.Xml;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SharpMap;
using SharpMap.Layers;
using SharpMap.Styles;
using SharpMap.Rendering.Thematics;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using SharpMap.CoordinateSystems;
using SharpMap.Rendering;
using RenleVan.Base;
using Parser;
using OSGeo.OGR;
using Point = System.Drawing.Point;


namespace RenleVan.Core.Layers
{
    class VSVectorLayer: VectorLayer, IVSVectorLayer
    {

	/// <summary>
	/// Application services used to reach the active map and to create attribute tables;
	/// CarregaProjecto and AplicaPropriedades replace it.
	/// </summary>
	IApplicationUI _app = null;

	/// <summary>
	/// New layers take part in snapping by default, but a loaded project without an UsadaParaSnap
	/// attribute turns this off.
	/// </summary>
	bool _UsadaParaSnap = true;
	/// <summary>
	/// Attribute table window for this layer; null until created, and reset to null by
	/// FechaTabelaAtributos so the next show builds a new one.
	/// </summary>
	IAttributeTable _TabelaAtributos=null;
        bool _MostraToolTip=false;

        /// <summary>
        /// Legend and styling for the layer; Iniciar, AplicaPropriedades, GravaProjecto and
        /// CarregaProjecto each pass this layer to it.
        /// </summary>
        VectorLayerLegend _LyrLeg = new VectorLayerLegend();
        /// <summary>
        /// Built on first read of LayerRotulo and shares this layer's data source.
        /// </summary>
        VSLabelLayer _LayerRotulo = null;
        /// <summary>
        /// Selected rows keyed by OID; null until one of the Iniciar overloads has run, so
        /// selection calls before that throw.
        /// </summary>
        protected ListaSeleccao _Seleccao;
        /// <summary>
        /// Field metadata, filled lazily by the ti getter from the provider.
        /// </summary>
        TabelaInfo _ti = null;

	/// <summary>
	/// Map this layer is attached to; only AplicaPropriedades sets it.
	/// </summary>
	IFrmMapa _mapa = null;


        public override string ToString()
        {
            return base.LayerName;
        }       

        /// <summary>
        /// Names the layer and turns on high-quality smoothing so features are drawn antialiased.
        /// </summary>
        public VSVectorLayer(string layername, IApplicationUI app)
            : base(layername)
        {
            LayerName = layername;
            _app = app;
            SmoothingMode = SmoothingMode.HighQuality;
        }

	#region Propriedades

	public bool UsadaParaSnap {
	    get {
		return _UsadaParaSnap;
	    }
	    set {
		_UsadaParaSnap = value;
	    }
	}

	public IApplicationUI app {
	    get {
		return _app;
	    }
	    set {
		_app = value;
	    }
	}

	public IFrmMapa Mapa {
	    get {
		return _mapa;
	    }
	}
	#endregion


	/// <summary>
	/// The "as" cast yields null when no data source is set or it is not an IVSProvider; members
	/// that dereference it, such as Filtro and Caminho, then throw.
	/// </summary>
	public IVSProvider DataSourceVS {
	    get {
		return base.DataSource as IVSProvider;
	    }
	}
        /// <summary>
        /// Reads and writes the provider's definition query; setting it also reloads the attribute
        /// table's data when one exists, so the table reflects the new filter.
        /// </summary>
        public string Filtro
        {
            get { return DataSourceVS.DefinitionQuery; }
            set {
                DataSourceVS.DefinitionQuery = value;
                if (_TabelaAtributos != null)
                    _TabelaAtributos.ActualizaDados();
            }
        }

        /// <summary>
        /// DataSource must be assigned before DataSourceVS is used, because DataSourceVS reads it;
        /// the legend and selection list are created only after the provider knows its layer.
        /// </summary>
        public void Iniciar(IVSLayerInfo layerInfo, bool ACarregarProjecto)
        {
            DataSource = layerInfo.CreateDataSource();
            DataSourceVS.Layer = this;
            _LyrLeg.Iniciar(this);
            _Seleccao = new ListaSeleccao(this);            
        }

        /// <summary>
        /// Same setup as the other overload, for a provider that is already built.
        /// </summary>
        public void Iniciar(IVSProvider ds)
        {
            DataSource = ds;
            DataSourceVS.Layer = this;
            _LyrLeg.Iniciar(this);
            _Seleccao = new ListaSeleccao(this);
        }


	#region Seleccao

        /// <summary>
        /// Empties the selection, then asks the active map (if any) and the attribute table (if
        /// any) to update so neither keeps showing the old selection.
        /// </summary>
        public void LimpaSeleccao()
        {
            _Seleccao.Clear();
            if (app.mapaActivo != null)
                app.mapaActivo.MapImage.FazRefreshDaquiABocado();            
            if (_TabelaAtributos != null)
                _TabelaAtributos.Actualiza();
        }

        #endregion

        #region Gestao da tabela de atributos
        public IAttributeTable TabelaAtributos
        {
            get { return _TabelaAtributos; }
            set { _TabelaAtributos = value; }
        }


        /// <summary>
        /// A table that is null or already disposed (its window closed) is replaced by a new one
        /// from the application before being shown.
        /// </summary>
        public void MostraTabelaAtributos()
        {
            if (_TabelaAtributos == null || _TabelaAtributos.IsDisposed)
                _TabelaAtributos = app.CriaTabelaAtributos(this);

            _TabelaAtributos.Mostra();
        }

        /// <summary>
        /// Clearing the reference after closing makes MostraTabelaAtributos create a fresh table
        /// next time.
        /// </summary>
        public void FechaTabelaAtributos()
        {
            if (_TabelaAtributos != null)
                _TabelaAtributos.Fecha();
            _TabelaAtributos = null;
        }

        #endregion

        /// <summary>
        /// Selects or deselects a single feature by its OID, opening the data source if needed.
        /// </summary>
        public void Seleciona(long OID, ComportamentoSelecao comportamento)
        {
            // Limpa replaces the selection; Add and Remove change the existing selection in place.
            if (comportamento == ComportamentoSelecao.Limpa)
                LimpaSeleccao();

	    if (!DataSource.IsOpen)
                DataSource.Open();

            // The row's own OID is used for the lookups below, and the whole row is stored on Add.
            FeatureDataRow row = DataSourceVS.GetFeature(OID);
            if (ComportamentoSelecao.Remove == comportamento)
            {
                // Remove only drops a row that is selected; Add and Limpa only add a row not
                // already present, so a feature is never listed twice.
                if (_Seleccao.Contains(row.OID))
                    _Seleccao.Remove(row.OID);
            }
            else if (!_Seleccao.Contains(row.OID))
                _Seleccao.Add(row);

            // Only this layer is redrawn on the active map, not the whole map.
            if (app.mapaActivo != null)
                app.mapaActivo.MapImage.Refresh(this);
                
            if (_TabelaAtributos != null)
                _TabelaAtributos.Actualiza();
        }

        /// <summary>
        /// Selects or deselects every feature matching a SQL condition.
        /// </summary>
        public void Seleciona(string WhereClause, ComportamentoSelecao comportamento)
        {
            if (comportamento == ComportamentoSelecao.Limpa)
                LimpaSeleccao();

	    if (!DataSource.IsOpen)
                DataSource.Open();

            // The layer's definition query is ANDed onto the caller's condition, so features
            // hidden by the filter cannot be selected. For example "AREA > 10" with filter "TIPO =
            // 2" becomes "(AREA > 10) AND (TIPO = 2)".
            if (Filtro != "")
                WhereClause = "(" + WhereClause + ") AND (" + Filtro + ")";
            // The second argument is passed as an empty string.
            FeatureDataSet ds = DataSourceVS.ExecuteSelect(WhereClause, "");

            // When the query returns no table, nothing is changed and neither the map nor the
            // attribute table is refreshed.
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                foreach (FeatureDataRow row in dt.Rows)
                {
                    if (ComportamentoSelecao.Remove == comportamento)
                    {
                        if (_Seleccao.Contains(row.OID))
                            _Seleccao.Remove(row.OID);
                    }
                    else if (!_Seleccao.Contains(row.OID))
                        _Seleccao.Add(row);
                }

                // Unlike the OID overload, this redraws the whole active map.
                if (app.mapaActivo != null)
                    app.mapaActivo.MapImage.Refresh();

                if (_TabelaAtributos != null)
                    _TabelaAtributos.Actualiza();
            }
        }

        /// <summary>
        /// Selects or deselects features near a rectangle in map units; any exception, such as no
        /// active map or no result table, is shown through FrmException and the selection stays as
        /// far as it had got.
        /// </summary>
        public void Seleciona(BoundingBox box, ComportamentoSelecao comportamento)
        {
            try
            {
                if (comportamento == ComportamentoSelecao.Limpa)
                    LimpaSeleccao();

		if (!DataSource.IsOpen)
                    DataSource.Open();

                FeatureDataSet ds = new FeatureDataSet();
                // The intersection query gives candidate rows; each is then checked again against
                // the rectangle by distance.
                DataSourceVS.ExecuteIntersectionQuery(box, ds);

                DataTable dt = ds.Tables[0];
                // Tolerance is four screen pixels in map units, e.g. a pixel width of 0.5 gives 2,
                // so features just outside the box still count.
                double toleranceDistance = app.mapaActivo.MapImage.PixelWidth * 4;

                double distance;
                // Builds the box as a closed ring (the last vertex repeats the first) so it can be
                // measured against each feature geometry.
                Polygon polybox = new Polygon();
                polybox.ExteriorRing.Vertices.Add(box.BottomLeft);
                polybox.ExteriorRing.Vertices.Add(box.TopLeft);
                polybox.ExteriorRing.Vertices.Add(box.TopRight);
                polybox.ExteriorRing.Vertices.Add(box.BottomRight);
                polybox.ExteriorRing.Vertices.Add(box.BottomLeft);

                foreach (FeatureDataRow row in dt.Rows)
                {
                    // Rows without a geometry cannot be measured and are skipped.
                    if (row.Geometry != null)
                    {
                        distance = UtilsGeo.Distance(row.Geometry, polybox);

                        // A row changes state only when its distance is below the tolerance; with
                        // Remove it must also be selected, otherwise it must not already be.
                        if (comportamento == ComportamentoSelecao.Remove)
                        {
                            if (distance < toleranceDistance && _Seleccao.Contains(row.OID))
                                _Seleccao.Remove(row.OID);
                        }
                        else if (distance < toleranceDistance && !_Seleccao.Contains(row.OID))
                            _Seleccao.Add(row);
                    }
                }
                      

                // This overload does not redraw the map; only the attribute table is updated.
                if (_TabelaAtributos != null)
                    _TabelaAtributos.Actualiza();
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        #region Tabela info
        public bool MostraToolTip
        {
            get { return _MostraToolTip; }
            set { _MostraToolTip = value; }
        }
        /// <summary>
        /// Loaded from the provider on first access and cached; a null result is fetched again on
        /// the next read.
        /// </summary>
        public TabelaInfo ti
        {
            get
            {
                if (_ti == null)
                    _ti = DataSourceVS.GetTabelaInfo();
                return _ti;
            }
        }
        #endregion

        public ListaSeleccao Seleccao
        {
            get { return _Seleccao; }
        }

        public VectorLayerLegend LyrLeg
        {
            get { return _LyrLeg; }
        }

        /// <summary>
        /// Created on first access with a name made from the layer name plus the current tick
        /// count, and given this layer's data source, so reading this property never returns null.
        /// </summary>
        public VSLabelLayer LayerRotulo
        {
            get
            {
                if (_LayerRotulo == null)
                {
                    _LayerRotulo = new VSLabelLayer("VSLabelLayer_" + LayerName + System.Environment.TickCount, app, this);
                    _LayerRotulo.DataSource = DataSource;
                }
                return _LayerRotulo;
            }
        }


        /// <summary>
        /// Attaches the layer to an application and map, then lets the legend apply its styling to
        /// this layer; CarregaProjecto calls it last.
        /// </summary>
        public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
        {
            this.app = app;
	    _mapa = mapa;
            _LyrLeg.AplicaPropriedades(this);
        }

        /// <summary>
        /// Writes the layer as one VSVectorLayer element; values become text through string
        /// concatenation and CarregaProjecto reads them back with Utils.LeNoBoolean and
        /// Utils.LeNoDouble.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("VSVectorLayer");
            wr.WriteAttributeString("Nome", LayerName);
            wr.WriteAttributeString("Enabled", Enabled + "");
            wr.WriteAttributeString("Filtro", Filtro);
            wr.WriteAttributeString("MinVisible", MinVisible + "");
            wr.WriteAttributeString("MaxVisible", MaxVisible + "");
            wr.WriteAttributeString("MostraToolTip", MostraToolTip + "");
            wr.WriteAttributeString("UsadaParaSnap", UsadaParaSnap + "");
	    // Edit permissions are written only for providers implementing IVSEditavel.
	    if (DataSourceVS is IVSEditavel) {
		wr.WriteAttributeString("Editavel", (DataSourceVS as IVSEditavel).Editavel + "");
		wr.WriteAttributeString("PodeInserir", (DataSourceVS as IVSEditavel).PodeInserir + "");
		wr.WriteAttributeString("PodeApagar", (DataSourceVS as IVSEditavel).PodeApagar + "");
	    }	    

            // Child elements follow in this order, but CarregaProjecto finds them by element name,
            // not position.
            DataSourceVS.LayerInfo.GravaProjecto(wr,this);
            if (TabelaAtributos != null)
                TabelaAtributos.GravaProjecto(wr);
            if (ti != null)
                ti.GravaProjecto(wr);
            // The LayerRotulo getter builds a label layer when none exists, so this check always
            // passes and label settings are always written.
            if (LayerRotulo != null)
                LayerRotulo.GravaProjecto(wr);
            _LyrLeg.GravaProjecto(wr);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds the layer from a saved VSVectorLayer element; returns false when the layer info
        /// fails to load or any exception occurs, the latter being shown to the user.
        /// </summary>
        public bool CarregaProjecto(System.Xml.XmlNode childnode, IApplicationUI app)
        {
            try
            {
                // The layer stays disabled while loading and takes its saved Enabled value only at
                // the end.
                Enabled = false;
                this.app = app;
                LayerName = childnode.Attributes["Nome"].Value;
                XmlNode lynode = null;
                XmlNode tinode = null;
                XmlNode atnode = null;
                XmlNode lrnode = null;
                XmlNode linode = null;
                // When a child name appears more than once, the last matching node wins.
                foreach (XmlNode node in childnode)
                {
                    if (node.Name == "VectorLayerLegend") lynode = node;
                    if (node.Name == "TabelaInfo") tinode = node;
                    if (node.Name == "TabelaAtributos") atnode = node;
                    if (node.Name == "LabelLayer") lrnode = node;
                    if (node.Name == "LayerInfo") linode = node;
                }

		// A missing LayerInfo child makes linode null and the load fail; Tipo names the
		// IVSLayerInfo class, which is searched for in the executing assembly because the assembly
		// name is null.
		string classname = linode.Attributes["Tipo"].Value;
                IVSLayerInfo li = (IVSLayerInfo)Activator.CreateInstance(null, classname).Unwrap();
                if (!li.CarregaProjecto(linode, app))
                    return false;

                // Iniciar must run before ti is read below, since ti asks DataSourceVS for its
                // field info.
                Iniciar(li, true);

                CacheTabelaInfo cache = new CacheTabelaInfo();
                cache.dirBase = System.Environment.GetEnvironmentVariable("TEMP");
                // The field names the provider currently reports are collected before the saved
                // TabelaInfo node is applied and are handed to it together.
                List<string> nomesCampos = new List<string>();
                foreach (CampoInfo c in ti.campos)
                {
                    nomesCampos.Add(c.nome);
                }

                //Carrega campos + pk
                ti.CarregaProjecto(tinode, nomesCampos);
                //Carrega extra dados dos campos
                foreach (CampoInfo c in ti.campos)
                {
                    // Only fields with a lookup get their lookup SQL loaded by the provider.
                    if (c.lookup != null)
                        DataSourceVS.CarregaLookupSQL(c);
                }

                _LyrLeg.CarregaProjecto(lynode);
                if (atnode != null)
                {
                    // The attribute table is created only when one was saved; the application may
                    // return null, in which case its settings are skipped.
                    _TabelaAtributos = app.CriaTabelaAtributos(this);
                    if (_TabelaAtributos != null)
                        _TabelaAtributos.CarregaProjecto(atnode);
                }

                if (lrnode != null)
                    LayerRotulo.CarregaProjecto(lrnode, app);

                // A missing Enabled, MostraToolTip or UsadaParaSnap attribute becomes false.
                Enabled = childnode.Attributes["Enabled"] != null ? Utils.LeNoBoolean(childnode.Attributes["Enabled"].Value) : false;
                MostraToolTip = childnode.Attributes["MostraToolTip"] != null ? Utils.LeNoBoolean(childnode.Attributes["MostraToolTip"].Value) : false;
                UsadaParaSnap = childnode.Attributes["UsadaParaSnap"] != null ? Utils.LeNoBoolean(childnode.Attributes["UsadaParaSnap"].Value) : false;
                // Scale limits are applied only when present and greater than zero; otherwise the
                // base layer's defaults stay.
                if (childnode.Attributes["MinVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value) > 0)
                    MinVisible = Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value);
                if (childnode.Attributes["MaxVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value) > 0)
                    MaxVisible = Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value);

                // Set after the attribute table exists, so the Filtro setter also reloads the
                // table's data.
                Filtro = childnode.Attributes["Filtro"] != null ? childnode.Attributes["Filtro"].Value : "";

		if (DataSourceVS is IVSEditavel) {
		    IVSEditavel de = DataSourceVS as IVSEditavel;
		    // A missing Editavel becomes false, while missing PodeInserir and PodeApagar keep
		    // whatever the provider already had.
		    de.Editavel = childnode.Attributes["Editavel"] != null ? Utils.LeNoBoolean(childnode.Attributes["Editavel"].Value) : false;
		    de.PodeInserir = childnode.Attributes["PodeInserir"] != null ? Utils.LeNoBoolean(childnode.Attributes["PodeInserir"].Value) : de.PodeInserir;
		    de.PodeApagar = childnode.Attributes["PodeApagar"] != null ? Utils.LeNoBoolean(childnode.Attributes["PodeApagar"].Value) : de.PodeApagar;
		}


                AplicaPropriedades(app, app.mapaActivo);
                return true;
            }
            catch (Exception ex)
            {
                FrmException.Show("Erro ao carregar VSVectorLayer", ex);
            }
            return false;
        }

        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                // Null when the data source is missing or is not an IVSProvider.
                if (DataSourceVS != null)
                    return DataSourceVS.CoordinateSystem;
                return null;
            }
        }

        public string Caminho
        {
            get { return DataSourceVS.Caminho; }
        }


        /// <summary>
        /// Draws the layer name and a 15-pixel-wide swatch of height altura, then one row per break
        /// of the first legend.
        /// </summary>
        public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f)
        {
            // The name starts 20 pixels right of the swatch: 15 for the swatch plus a 5-pixel gap.
            g.DrawString(LayerName, f, new SolidBrush(Color.Black), new PointF(offsetx + 15 + 5, offsety));
            wkbGeometryType _GeomType = DataSourceVS.TipoGeometria;
            switch (_GeomType)
            {
                // Unknown and None geometry types are drawn with the polygon style.
                case wkbGeometryType.wkbUnknown:
                case wkbGeometryType.wkbNone:
                case wkbGeometryType.wkbPolygon:
                case wkbGeometryType.wkbPolygon25D:
                case wkbGeometryType.wkbMultiPolygon:
                case wkbGeometryType.wkbMultiPolygon25D:
                    // Without an image path the swatch is a filled box; with one, the image file
                    // is loaded on every call and framed.
                    if (string.IsNullOrEmpty(LyrLeg.Legends[0].ImagePath))
                    {
                        g.FillRectangle(new SolidBrush(LyrLeg.Legends[0].BackColor), offsetx, offsety, 15, altura);
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                    }
                    else
                    {
                        g.DrawImage(Image.FromFile(LyrLeg.Legends[0].ImagePath), new Rectangle(offsetx, offsety, 15, altura));
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                    }
                    break;
                    
                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbLineString25D:
                case wkbGeometryType.wkbMultiLineString:
                case wkbGeometryType.wkbMultiLineString25D:
                    if (string.IsNullOrEmpty(LyrLeg.Legends[0].ImagePath))
                    {
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                        // The three segments form a zigzag across the swatch: bottom-left to x+5
                        // top, to x+10 bottom, to x+15 top.
                        g.DrawLine(new Pen(LyrLeg.Legends[0].BackColor), new Point(offsetx, offsety + altura), new Point(offsetx + 5, offsety));
                        g.DrawLine(new Pen(LyrLeg.Legends[0].BackColor), new Point(offsetx + 5, offsety), new Point(offsetx + 10, offsety + altura));
                        g.DrawLine(new Pen(LyrLeg.Legends[0].BackColor), new Point(offsetx + 10, offsety + altura), new Point(offsetx + 15, offsety));
                    }
                    else
                    {
                        g.DrawImage(Image.FromFile(LyrLeg.Legends[0].ImagePath), new Rectangle(offsetx, offsety, 15, altura));
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                    }
                    break;

                case wkbGeometryType.wkbPoint:
                case wkbGeometryType.wkbPoint25D:
                case wkbGeometryType.wkbMultiPoint:
                case wkbGeometryType.wkbMultiPoint25D:
                    if (string.IsNullOrEmpty(LyrLeg.Legends[0].ImagePath))
                    {
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                        // A point is shown as a 6 by 6 square inside the swatch, 5 pixels in and 4
                        // down.
                        g.FillRectangle(new SolidBrush(LyrLeg.Legends[0].BackColor), offsetx + 5, offsety + 4, 6, 6);
                    }
                    else
                    {
                        g.DrawImage(Image.FromFile(LyrLeg.Legends[0].ImagePath), new Rectangle(offsetx, offsety, 15, altura));
                        g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), offsetx, offsety, 15, altura);
                    }
                    break;
            }
            // When breaks exist, the field name is written on the row below the layer name, at
            // offsety + altura + 5.
            if (LyrLeg.Legends[0].Breaks.Count > 0)
                g.DrawString(LyrLeg.Legends[0].FieldName + " :", f, new SolidBrush(Color.Black), offsetx, offsety + altura + 5);

            // Break k goes on row k + 2, at offsety + (k + 2) * (altura + 5); with altura 10,
            // break 0 is drawn 30 pixels below offsety.
            for (int k = 0; k < LyrLeg.Legends[0].Breaks.Count; k++)
            {
                Legend legenda = LyrLeg.Legends[0];
                // A break image, when set, replaces the whole drawn swatch.
                if (!string.IsNullOrEmpty(legenda.Breaks[k].Imagem))
                    g.DrawImage(legenda.Breaks[k].GetImagem(), offsetx, offsety + ((k + 2) * (altura + 5)), 15, altura);
                else
                {
                    Rectangle r = new Rectangle(offsetx, offsety + ((k + 2) * (altura + 5)), 15, altura);
                    wkbGeometryType _GeomType2 = DataSourceVS.TipoGeometria;
                    switch (_GeomType2)
                    {
                        case wkbGeometryType.wkbUnknown:
                        case wkbGeometryType.wkbNone:
                        case wkbGeometryType.wkbPolygon:
                        case wkbGeometryType.wkbPolygon25D:
                        case wkbGeometryType.wkbMultiPolygon:
                        case wkbGeometryType.wkbMultiPolygon25D:
                            Brush fg = new LinearGradientBrush(r, legenda.Breaks[k].StartColor, legenda.Breaks[k].EndColor, LinearGradientMode.Horizontal);
                            g.FillRectangle(fg, r);
                            Brush og = new LinearGradientBrush(r, legenda.Breaks[k].OutlineStartColor, legenda.Breaks[k].OutlineEndColor, LinearGradientMode.Horizontal);
                            // The outline pen width is capped at 3 pixels so wide break outlines
                            // still fit the small swatch.
                            g.DrawRectangle(new Pen(og, Math.Min(legenda.Breaks[k].Width, 3)), r);
                            break;
                            
                       
                        case wkbGeometryType.wkbLineString:
                        case wkbGeometryType.wkbLineString25D:
                        case wkbGeometryType.wkbMultiLineString:
                        case wkbGeometryType.wkbMultiLineString25D:
                            g.FillRectangle(new LinearGradientBrush(r, legenda.Breaks[k].StartColor, legenda.Breaks[k].EndColor, LinearGradientMode.Horizontal), r);
                            g.DrawRectangle(new Pen(LyrLeg.Legends[0].LineColor), r);

                            // Same zigzag as the plain line swatch, shifted down to this break's
                            // row and drawn in the break's start colour.
                            g.DrawLine(new Pen(LyrLeg.Legends[0].Breaks[k].StartColor), new PointF(offsetx, offsety + ((altura + 5) * (k + 2)) + altura), new PointF(offsetx + 5, offsety + ((altura + 5) * (k + 2))));
                            g.DrawLine(new Pen(LyrLeg.Legends[0].Breaks[k].StartColor), new PointF(offsetx + 5, offsety + ((altura + 5) * (k + 2))), new PointF(offsetx + 10, offsety + ((altura + 5) * (k + 2)) + altura));
                            g.DrawLine(new Pen(LyrLeg.Legends[0].Breaks[k].StartColor), new PointF(offsetx + 10, offsety + ((altura + 5) * (k + 2)) + altura), new PointF(offsetx + 15, offsety + ((altura + 5) * (k + 2))));

                            break;
                       
                        case wkbGeometryType.wkbPoint:
                        case wkbGeometryType.wkbPoint25D:
                        case wkbGeometryType.wkbMultiPoint:
                        case wkbGeometryType.wkbMultiPoint25D:
                            g.FillRectangle(new LinearGradientBrush(r, legenda.Breaks[k].StartColor, legenda.Breaks[k].EndColor, LinearGradientMode.Horizontal), r);
                            Brush og2 = new LinearGradientBrush(r, legenda.Breaks[k].OutlineStartColor, legenda.Breaks[k].OutlineEndColor, LinearGradientMode.Horizontal);
                            g.DrawRectangle(new Pen(og2, Math.Min(legenda.Breaks[k].Width, 3)), r);
                            g.FillRectangle(new SolidBrush(legenda.Breaks[k].EndColor), offsetx + 5, offsety + ((k + 2) * (altura + 5)) + 4, 6, 6);
                            break;
                    }
                }
                g.DrawString(legenda.Breaks[k].Rotulo, f, new SolidBrush(Color.Black), offsetx + 15 + 5, offsety + ((k + 2) * (altura + 5)));
            }
        }



        /// <summary>
        /// Builds a short label for a row: the description field's value when set and non-empty,
        /// otherwise the primary key's value, otherwise the OID.
        /// </summary>
        public string GetRowDescription(FeatureDataRow row)
        {
            string desc = row.OID + "";
            if (ti != null)
            {
                // When a description field exists but gives an empty value, the primary key is not
                // tried; the OID is used.
                if (ti.campoDesc != null)
                {
                    string t = ti.campoDesc.getValor(row, Map.numberFormat_EnUS);
                    if (!string.IsNullOrEmpty(t))
                        desc = t;
                }
                else if (ti.campoPK != null)
                {
                    string t = ti.campoPK.getValor(row, Map.numberFormat_EnUS);
                    if (!string.IsNullOrEmpty(t))
                        desc = t;
                }
            }
            return desc;
        }
    }
}
