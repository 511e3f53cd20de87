/*
 * Exports a layer's attributes and geometries to an ESRI Shapefile through GDAL/OGR. BrowseDestino
 * asks the user for the .shp path and wraps it as the destination info that Executa later reads
 * back through DadosExportacao. Executa deletes earlier companion files with the same base name
 * and builds an OGR layer with one field per column of a structure table. Unless only the
 * structure is wanted, it then writes each source row through PreencheFeature while advancing
 * either the supplied progress bar or the application's status bar. Failures show a message box
 * and make Executa return false; the layer and data source are released in the finally block
 * whichever way it exits.
 */
using SharpMap.Data;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Exportadores
{
    public class ExportadorSHP : IExportador
    {
        public string nome
        {
            get { return "ESRI ShapeFile"; }
        }

        public override string ToString()
        {
            return nome;
        }
        /// <summary>
        /// Suggests the source layer's name as the file name and starts in the process's current
        /// directory. Returns null when the user cancels, so callers must treat null as "no
        /// destination chosen".
        /// </summary>
        public IVSLayerInfo2 BrowseDestino(DadosExportacao dados)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog;
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "Ficheiros ESRI Shapefile (*.shp)|*.shp";
            saveFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            saveFileDialog.FileName = dados.LyrOrigem.LayerName;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return new VSShapeFileLayerInfo(saveFileDialog.FileName);
            }
            return null;
        }
        public bool suportaProj
        {
            get { return true; }
        }
        /// <summary>
        /// Values set here are discarded and reads give null, unlike the SQL exporter, which keeps
        /// them.
        /// </summary>
        public string ColunaGeom
        {
            get { return null; }
            set { }
        }
        public string ColunaOID
        {
            get { return null; }
            set { }
        }
        /// <summary>
        /// Returns true on success. It returns false after a message box when the layer or a field
        /// cannot be created, or when any exception is caught. Requires LyrInfoDestino, plus
        /// LyrOrigem or DataTable, as checked below.
        /// </summary>
        public bool Executa(DadosExportacao dados)
        {
            OSGeo.OGR.Layer layer = null;
            OSGeo.OGR.DataSource dataSource = null;

            // The cast yields null when app is not IApplicationUI2; then, without Progress, no
            // progress is shown.
            IApplicationUI2 app = dados.app as IApplicationUI2;
            try
            {
                // Only one progress target is driven: the caller's bar when given, otherwise the
                // status bar of an IApplicationUI2 host. The same choice is repeated when setting
                // the maximum, on each row and in finally.
                if (dados.Progress != null)
                {
                    dados.Progress.Value = 0;
                    dados.Progress.Refresh();
                }
                else if (app != null)
                {
                    app.MostraStatusProgressBar(true);
                }

                //Procura ficheiros para apagar
                foreach (string f in System.IO.Directory.GetFiles(dados.LyrInfoDestino.PathBD))
                {
                    // Matches "<layer>." case-insensitively. For layer "Rios", "rios.shp" and
                    // "RIOS.DBF" are deleted, but "rios_old.shp" is kept (no dot after the name),
                    // and so is "rios.bak.txt" (its extension ".txt" is not listed). The cleared
                    // files leave the new shapefile with no leftover sidecars from an earlier
                    // export.
                    string nomeBase = dados.LyrInfoDestino.LayerName;
                    nomeBase = nomeBase.ToLower();
                    string nomeF = f.ToLower();
                    if (System.IO.Path.GetFileName(nomeF).StartsWith(nomeBase + "."))
                    {
                        string ext = System.IO.Path.GetExtension(nomeF);
                        if (
                           ext.Equals(".sbn") ||
                           ext.Equals(".xml") ||
                           ext.Equals(".dbf") ||
                           ext.Equals(".prj") ||
                           ext.Equals(".shp") ||
                           ext.Equals(".shx") ||
                           ext.Equals(".fbn") ||
                           ext.Equals(".fbx") ||
                           ext.Equals(".ain") ||
                           ext.Equals(".aih") ||
                           ext.Equals(".ixs") ||
                           ext.Equals(".mxs") ||
                           ext.Equals(".atx") ||
                           ext.Equals(".cpg") ||
                           ext.Equals(".sidx"))
                        {
                            System.IO.File.Delete(nomeF);
                        }

                    }
                }
                // The column structure comes from DataTable when supplied, otherwise from an empty
                // table produced by the source layer. The rows exported later come from a
                // different table (dt), and PreencheFeature matches them to these columns by name.
                FeatureDataTable data;
                if (dados.DataTable == null)
                {
                    if (dados.LyrOrigem == null)
                    {
                        throw new System.Exception("É necessário definir LyrOrigem ou DataTable");
                    }
                    data = dados.LyrOrigem.DataSourceVS.GetNewTable();
                }
                else
                {
                    data = dados.DataTable;
                }


                OSGeo.OGR.Driver driver = OSGeo.OGR.Ogr.GetDriverByName("ESRI Shapefile");
                dataSource = driver.CreateDataSource(dados.LyrInfoDestino.PathBD, new string[] { });
                OSGeo.OSR.SpatialReference spatialReference = null;
                // With no projection text the layer is created without a spatial reference, so no
                // .prj is written.
                if (!string.IsNullOrEmpty(dados.Projeccao))
                {
                    spatialReference = new OSGeo.OSR.SpatialReference(dados.Projeccao);
                }


                OSGeo.OGR.wkbGeometryType tipo = dados.TipoGeometria;
                // 0 means no type was given, and the source layer's geometry type is used instead.
                if (tipo == 0)
                {
                    if (dados.LyrOrigem == null)
                    {
                        throw new System.Exception("É necessário definir TipoGeometria ou LyrOrigem");
                    }
                    tipo = dados.LyrOrigem.DataSourceVS.TipoGeometria;
                }

                //Cria Layer
                layer = dataSource.CreateLayer(
                    dados.LyrInfoDestino.LayerName
                    , spatialReference
                    , tipo
                    , new string[] { });

                if (layer == null)
                {
                    System.Windows.Forms.MessageBox.Show("Não foi possivel criar a layer.");
                    return false;
                }


                //preenche Colunas na Layer
                foreach (System.Data.DataColumn col in data.Columns)
                {
                    OSGeo.OGR.FieldType fieldType;
                    // Only string, int and double keep a matching OGR type. Every other type, such
                    // as long or DateTime, becomes a string field, and PreencheFeature writes its
                    // text form (a long 42 becomes "42").
                    if (col.DataType == typeof(string))
                    {
                        fieldType = OSGeo.OGR.FieldType.OFTString;
                    }
                    else if (col.DataType == typeof(int))
                    {
                        fieldType = OSGeo.OGR.FieldType.OFTInteger;
                    }
                    else if (col.DataType == typeof(double))
                    {
                        fieldType = OSGeo.OGR.FieldType.OFTReal;
                    }
                    else
                    {
                        fieldType = OSGeo.OGR.FieldType.OFTString;
                    }

                    OSGeo.OGR.FieldDefn field = new OSGeo.OGR.FieldDefn(col.ColumnName, fieldType);

                    // WIDTH and PRECISION are optional extended properties. Each must hold a boxed
                    // int, or the cast throws and the whole export fails through the catch below.
                    if(col.ExtendedProperties.ContainsKey("WIDTH"))
                    {
                        field.SetWidth((int)(col.ExtendedProperties["WIDTH"]));
                    }
                    if (col.ExtendedProperties.ContainsKey("PRECISION"))
                    {
                        field.SetPrecision((int)(col.ExtendedProperties["PRECISION"]));
                    }

                    // The 1 lets the driver approximate the definition (for example adjust width
                    // or name) instead of refusing it. A nonzero result still stops the export.
                    if (layer.CreateField(field, 1) != 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Erro ao criar campo:" + field.GetName());
                        return false;
                    }

                }

                FeatureDataTable dt = null;
                // With SoEstrutura the layer is created with its fields but no features, since dt
                // stays null.
                if (!dados.SoEstrutura)
                {
                    if (dados.LyrOrigem == null)
                    {
                        throw new System.Exception("É necessário definir LyrOrigem quando não SoEstrutura");
                    }
                    if (dados.TodosOsDados)
                    {
                        // Empty filter and order arguments request every row. If the data source
                        // returns no tables, dt stays null and nothing is written.
                        FeatureDataSet ds = dados.LyrOrigem.DataSourceVS.ExecuteSelect("", "");
                        if (ds.Tables.Count > 0)
                        {
                            dt = ds.Tables[0];
                        }
                    }
                    else
                    {
                        dt = dados.LyrOrigem.Seleccao.DataTable;
                    }
                }
                if (dt != null)
                {
                    if (dados.Progress != null)
                    {
                        dados.Progress.Maximum = dt.Rows.Count;
                    }
                    else if (app != null)
                    {
                        app.SetStatusProgressBarMax(dt.Rows.Count);
                    }


                    int numRow = 0;
                    foreach (FeatureDataRow row in dt.Rows)
                    {
                        OSGeo.OGR.Feature feature;
                        feature = new OSGeo.OGR.Feature(layer.GetLayerDefn());//Cria a linha
                        PreencheFeature(layer, feature, row);
                        // The layer has already received the feature inside PreencheFeature, so
                        // the native object is freed per row instead of accumulating.
                        feature.Dispose();

                        numRow = numRow + 1;
                        if (dados.Progress != null)
                        {
                            dados.Progress.Value = numRow;
                            dados.Progress.Refresh();
                        }
                        else if (app != null)
                        {
                            app.SetStatusProgressBarPosition(numRow);
                        }

                    }
                }
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Erro ao exportar Layer:\n" + e.Message);
                return false;
            }
            finally
            {
                // Fills the caller's bar, or hides the status bar, on success, on error and on the
                // early returns alike.
                if (dados.Progress != null)
                {
                    dados.Progress.Value = dados.Progress.Maximum;
                    dados.Progress.Refresh();
                }
                else if (app != null)
                {
                    app.MostraStatusProgressBar(false);
                }
                // The layer is released before the data source that created it.
                if (layer != null)
                {
                    layer.Dispose();
                }
                if (dataSource != null)
                {
                    dataSource.Dispose();
                }
            }
            return true;
        }
        /// <summary>
        /// Fills one OGR feature from a row and adds it to the layer. Fields are matched by name,
        /// so a layer field whose name matches no row column is left unset rather than failing.
        /// </summary>
        private void PreencheFeature(OSGeo.OGR.Layer layer, OSGeo.OGR.Feature feature, FeatureDataRow dr)
        {
            for (int i = 0; i < feature.GetFieldCount(); i++)
            {
                
                string fieldName = layer.GetLayerDefn().GetFieldDefn(i).GetName();
                try
                {
                    // Only probes for the column: the indexer throws when the row has no column of
                    // that name, and the loop moves to the next field.
                    dr[fieldName].ToString();
                }
                catch (System.Exception )
                {
                    continue;
                }
                if (!dr.IsNull(fieldName))
                {
                    switch (feature.GetFieldType(i))
                    {
                        // Date and DateTime fields are left unset. The fields created by Executa
                        // never have these types, since dates map to strings.
                        case OSGeo.OGR.FieldType.OFTDate:
                            break;
                        case OSGeo.OGR.FieldType.OFTDateTime:
                            break;
                        case OSGeo.OGR.FieldType.OFTInteger:
                            // The unboxing cast requires the value to be exactly an int (or a
                            // double below), which holds when rows share the types of the
                            // structure table.
                            feature.SetField(i, (int)dr[fieldName]);
                            break;
                        case OSGeo.OGR.FieldType.OFTReal:
                            feature.SetField(i, (double)dr[fieldName]);
                            break;
                        default:
                            feature.SetField(i, "" + dr[fieldName]);
                            break;
                    }
                }
            }

            OSGeo.OGR.Geometry geom;
            // A row with no geometry throws here, and Executa's catch then ends the whole export.
            geom = OSGeo.OGR.Geometry.CreateFromWkb(dr.Geometry.AsBinary());
            feature.SetGeometry(geom);


            layer.CreateFeature(feature); //converte geometrias

        }


    }
}
