/*
 * Shows a vector layer's attribute rows in a read-only grid, hosted as a data tab of the active
 * map window, and keeps that grid in step with the layer's selection. ActualizaDados runs the
 * layer's filter query into dtTotal, and the cbMostra combo switches the grid between that full
 * table and the selection's own table. Clicks on row headers, or with Shift or Control held, and
 * left-button drags over row headers change the layer's selection; each change asks the map for a
 * deferred refresh and invalidates the grid so CellPainting repaints selected rows yellow.
 * ExportaXLS writes whatever the grid currently shows, plus a snapshot of the map image, to an
 * Excel workbook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using SharpMap;
using SharpMap.Rendering;
using SharpMap.Rendering.Decoration;
using SharpMap.Data.Providers;
using SharpMap.Data;
using SharpMap.Layers;

using RenleVan.Base;
using RenleVan.Core.UI;
using RenleVan.UI;

namespace RenleVan
{
	public partial class CtlAttributeTable : System.Windows.Forms.UserControl, RenleVan.Core.IAttributeTable
	{
		#region Internal Variables
		/// <summary>
		/// Held as the concrete ApplicationUI: the app setter casts, so passing any other
		/// IApplicationUI implementation throws InvalidCastException in the constructor.
		/// </summary>
		private ApplicationUI _app;
		private RenleVan.Core.UI.ContextMenuUI _ctxMenu;
		private RenleVan.Core.Layers.IVSVectorLayer _LayerBase;

		/// <summary>
		/// OID of the row last clicked, set by dataGridView1_CellMouseClick; -1 until then. The
		/// IdActivo property does not read this field but the grid's selected row.
		/// </summary>
		public long _IdActivo = -1L;
		private bool _ShiftPremido = false;
		// Row of the header the mouse was pressed on (Mono only), else -1.
		private int _CabecalhoPremido = -1;

		/// <summary>
		/// First table of dsTotal as returned by the last ActualizaDados; bound to the grid while
		/// cbMostra is at index 0.
		/// </summary>
		private FeatureDataTable dtTotal;
		private FeatureDataSet dsTotal;
		#endregion

		public CtlAttributeTable(RenleVan.Core.IApplicationUI app, RenleVan.Core.Layers.IVSVectorLayer vslyr)
		{
			// Must run first: the context menu setup below attaches to dataGridView1, which only
			// exists after InitializeComponent.
			this.InitializeComponent();
			this.app = app;
			this.LayerBase = vslyr;

			ctxMenu = new RenleVan.Core.UI.ContextMenuUI(app);

			ctxMenu.Add(new RenleVan.UI.PanRegistoActivo(vslyr));
			ctxMenu.Add(new RenleVan.UI.IdentifySeleccionados(vslyr));
			ctxMenu.Add(new RenleVan.UI.ZoomSeleccionado(vslyr));
			ctxMenu.Add(new RenleVan.UI.ZoomRegistoActivo(vslyr));
			ctxMenu.Add(new RenleVan.UI.SeleccaoLimpar());
			// Keep this entry directly before ExportaTabelaXLS at the end of the menu;
			// ContextMenuStrip_Opening finds it by position, not by type.
			ctxMenu.Add(new RenleVan.UI.EditarRegisto(vslyr));
			ctxMenu.Add(new RenleVan.UI.ExportaTabelaXLS(vslyr));

			dataGridView1.ContextMenuStrip = ctxMenu.getContextMenu();
			dataGridView1.ContextMenuStrip.Opening += new CancelEventHandler(ContextMenuStrip_Opening);

			// Mono raises the grid's cell mouse events for cells only, not for row headers.
			if (Type.GetType("Mono.Runtime") != null)
			{
				// Added only under Mono; on .NET the designer-wired cell mouse events already
				// arrive for row headers.
				dataGridView1.MouseDown += new MouseEventHandler(dataGridView1_MouseDown);
				dataGridView1.MouseClick += new MouseEventHandler(dataGridView1_MouseClick);
				dataGridView1.MouseMove += new MouseEventHandler(dataGridView1_MouseMove);
			}
		}

		/// <summary>
		/// A row header's click (pressed and released on the same header) and drag passed on as
		/// the cell events .NET raises for them.
		/// </summary>
		private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hit = dataGridView1.HitTest(e.X, e.Y);
			// A press anywhere but a row header resets this to -1, so a release over a header
			// after a press on a cell is not treated as a header click.
			_CabecalhoPremido = hit.Type == DataGridViewHitTestType.RowHeader ? hit.RowIndex : -1;
		}

		private void dataGridView1_MouseClick(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hit = dataGridView1.HitTest(e.X, e.Y);
			// Column index -1 mimics a row header cell, so dataGridView1_CellMouseClick takes its
			// header branch and selects that row.
			if (hit.Type == DataGridViewHitTestType.RowHeader && hit.RowIndex == _CabecalhoPremido)
				dataGridView1_CellMouseClick(sender, new DataGridViewCellMouseEventArgs(-1, hit.RowIndex, e.X, e.Y, e));
		}

		private void dataGridView1_MouseMove(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hit = dataGridView1.HitTest(e.X, e.Y);
			// Forwarded for every move over a header, whatever the button;
			// dataGridView1_CellMouseMove itself only acts on the left button, read from the
			// wrapped MouseEventArgs.
			if (hit.Type == DataGridViewHitTestType.RowHeader)
				dataGridView1_CellMouseMove(sender, new DataGridViewCellMouseEventArgs(-1, hit.RowIndex, e.X, e.Y, e));
		}

		/// <summary>
		/// Only the edit entry (the one before the export, last) is toggled, and its state is
		/// recomputed each time the menu opens, from whether the layer's data source is editable
		/// and being edited at that moment.
		/// </summary>
		private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// Enabled only if the data source implements IVSEditavel, reports Editavel and is
			// currently EmEdicao; an editable source that is not in edit mode leaves the entry
			// disabled.
			if (this.LayerBase.DataSourceVS is RenleVan.Core.Layers.IVSEditavel && (this.LayerBase.DataSourceVS as RenleVan.Core.Layers.IVSEditavel).Editavel)
			{
				ctxMenu.getContextMenu().Items[ctxMenu.getContextMenu().Items.Count - 2].Enabled = (this.LayerBase.DataSourceVS as RenleVan.Core.Layers.IVSEditavel).EmEdicao;
			}
			else
			{
				ctxMenu.getContextMenu().Items[ctxMenu.getContextMenu().Items.Count - 2].Enabled = false;
			}
		}

		public void Mostra()
		{
			// The active map must be a FrmMapa; otherwise the as cast yields null and
			// AdicionaTabDados throws.
			if (this.LayerBase != null)
			{
				this.Text = Mensagens.AtributosDe + " " + this.LayerBase.LayerName;
				(this.app.mapaActivo as FrmMapa).AdicionaTabDados(this);
				lblRegSelecionado.Text = Mensagens.Seleccionados + " " + this.LayerBase.Seleccao.Count;
			}
		}

		public void Fecha()
		{
			(this.app.mapaActivo as FrmMapa).RemoveTabDados(this);
		}

		/// <summary>
		/// Read from the layer on every access, so binding it shows the selection's live table,
		/// including rows added after the binding.
		/// </summary>
		private FeatureDataTable dtSelecao
		{
			get { return this.LayerBase.Seleccao.DataTable; }
		}

		private void frmAttributeTable_Load(object sender, EventArgs e)
		{
			try
			{
				// Setting the index fires cbMostra_SelectedIndexChanged while dtTotal is still
				// null, leaving the grid unbound until ActualizaDados and the explicit binding
				// below.
				cbMostra.SelectedIndex = 0;
				ActualizaDados();
				dataGridView1.DataSource = this.dtTotal;
				
				// Columns with field info are relabelled with its descricao or hidden; columns
				// with no CampoInfo keep their raw column name. Each column has its own try so one
				// failing field does not stop the others.
				foreach(System.Data.DataColumn c in this.dtTotal.Columns)
				{
					try
					{
						Parser.CampoInfo campo = this.LayerBase.ti.getCampo(c.ColumnName);
						if (campo != null)
						{
							if (campo.visivel)
							{
								dataGridView1.Columns[c.ColumnName].HeaderText = campo.descricao;
							}
							else
							{
								dataGridView1.Columns[c.ColumnName].Visible = false;
							}
						}
					}
					catch(Exception err1)
					{
						FrmException.Show(Mensagens.ErroDefinirCampo
						                  , err1);											
					}
				}
                lblRegSelecionado.Text = Mensagens.Seleccionados + " " + this.LayerBase.Seleccao.Count;
			}
			catch (Exception err)
			{
				FrmException.Show(Mensagens.ErroAbrirTabela
				                  , err);
			}
			finally
			{
				// Runs even after an error, closing the source that ActualizaDados opened;
				// ActualizaDados itself never closes it.
				this.LayerBase.DataSource.Close();
			}
		}
	
		public void ActualizaDados()
		{
			if(!this.LayerBase.DataSource.IsOpen)
                this.LayerBase.DataSource.Open();
            // The data source must implement IVSProvider or this cast throws. Only Tables[0] of
            // the result is kept.
            this.dsTotal = ((RenleVan.Core.Layers.IVSProvider)this.LayerBase.DataSource).ExecuteSelect(_LayerBase.Filtro,"");
			this.dtTotal = this.dsTotal.Tables[0];
            lblRegTotal.Text = Mensagens.Total + " " + this.dtTotal.Rows.Count;
			// Re-applies the current combo choice so the grid binds to the freshly queried table
			// instead of the previous one.
			this.cbMostra_SelectedIndexChanged(null,null);
		}

		private long GetOID(int GridRowIndex)
		{
			// Grid rows must be bound to DataRowView items wrapping FeatureDataRow; both dtTotal
			// and dtSelecao satisfy this.
			SharpMap.Data.FeatureDataRow frow = (this.dataGridView1.Rows[GridRowIndex].DataBoundItem as DataRowView).Row as SharpMap.Data.FeatureDataRow;
			return frow.OID;
		}

		private SharpMap.Data.FeatureDataRow GetFeature(int GridRowIndex)
		{
			return (this.dataGridView1.Rows[GridRowIndex].DataBoundItem as DataRowView).Row as SharpMap.Data.FeatureDataRow;
		}

		private void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			try
			{
				// Index -1 marks header cells, which have no data row, so they are skipped.
				if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
				{
					long oid = GetOID(e.RowIndex);                    

					if (this.LayerBase.Seleccao.IndexOf(oid) >= 0)
					{
                        // Only the style is changed and e.Handled is left false, so the grid still
                        // paints the cell itself with the yellow background.
                        e.CellStyle.BackColor = System.Drawing.Color.Yellow;
					}
				}
			}
			catch (Exception err)
			{
				FrmException.Show(err);
			}
		}

		private void frmAttributeTable_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				this.LayerBase.FechaTabelaAtributos();
			}
			catch (Exception err)
			{
				FrmException.Show(err);
			}
		}

		public void Actualiza()
		{
			try
			{
				// Invalidating makes CellPainting run again, so highlights follow selection
				// changes made elsewhere.
				this.dataGridView1.Invalidate();
				lblRegSelecionado.Text = Mensagens.Seleccionados + " " + this.LayerBase.Seleccao.Count;
			}
			catch ( Exception err )
			{
				FrmException.Show ( err );
			}
		}

		public void CarregaProjecto(System.Xml.XmlNode n)
		{
			// Reopening goes through the layer, which then places the table; only afterwards are
			// the saved bounds from the node applied.
			this.LayerBase.MostraTabelaAtributos();
			app.CarregaBounds(n, this);
		}

		public void GravaProjecto(System.Xml.XmlWriter wr)
		{
			// The element holds nothing but what app.GravaBounds writes for this control;
			// CarregaProjecto reads bounds back with app.CarregaBounds.
			wr.WriteStartElement("TabelaAtributos");
			app.GravaBounds(wr, this);
			wr.WriteEndElement();
		}

		private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			try
			{
				// Compared with ==, so this is true only for Shift alone or Control alone;
				// Shift+Control together counts as no modifier.
				bool modificadorPremido = Control.ModifierKeys == Keys.Shift || Control.ModifierKeys == Keys.Control;

				if (e.RowIndex >= 0)
				{
					long oid = GetOID(e.RowIndex);
					this._IdActivo = oid;

					// A plain click on a data cell only records _IdActivo; header clicks, and cell
					// clicks with Shift or Control, go on to change the selection.
					if (e.ColumnIndex == -1 || (e.ColumnIndex >= 0 && modificadorPremido == true))
					{
						SharpMap.Data.FeatureDataRow feat = GetFeature(e.RowIndex);
						long id = feat.OID;
						SharpMap.Geometries.Geometry geom = feat.Geometry;
						// The row is rebuilt in the selection's own table because a DataRow
						// belongs to a single DataTable; geometry, OID and a copy of the values
						// are carried over.
						object[] dados = (object[])feat.ItemArray.Clone();

                        FeatureDataRow newRow;
                        if (!modificadorPremido)
                        {
                            // A header click without a modifier replaces the selection: it is
                            // cleared here and the clicked row added below.
                            this.LayerBase.Seleccao.Clear();
                        }

                        newRow = this.LayerBase.Seleccao.DataTable.NewRow();
                        newRow.Geometry = geom;
                        newRow.OID = id;
                        newRow.ItemArray = dados;

                        if (newRow != null)
						{
							// Control adds the row unless already selected; Shift removes it.
							// Example: Control-click on row OID 12 adds it, a second Control-click
							// does nothing, a Shift-click removes it.
							if (!this.LayerBase.Seleccao.Contains(newRow.OID) && Control.ModifierKeys != Keys.Shift)
							{
                                this.LayerBase.Seleccao.Add(newRow);
                                this.app.mapaActivo.MapImage.FazRefreshDaquiABocado();
                                this.dataGridView1.Invalidate();
							}
							else if (Control.ModifierKeys == Keys.Shift)
							{
                                this.LayerBase.Seleccao.Remove(newRow);
                                this.app.mapaActivo.MapImage.FazRefreshDaquiABocado();
                                this.dataGridView1.Invalidate();
							}
						}
					}
				}

			}
			catch (Exception err)
			{
				FrmException.Show(err);
			}
            // Outside the try so the count is refreshed even when the click handling failed.
            lblRegSelecionado.Text = Mensagens.Seleccionados + " " + this.LayerBase.Seleccao.Count;
		}

		private void dataGridView1_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
		{
			try
			{
				// Dragging with the left button across row headers adds each row passed over; it
				// never clears or removes, and rows already selected are skipped.
				if (e.Button == MouseButtons.Left && e.ColumnIndex == -1 && e.RowIndex >= 0)
				{
					SharpMap.Data.FeatureDataRow feat = GetFeature(e.RowIndex);

					if (feat != null && !this.LayerBase.Seleccao.Contains(feat.OID))
					{
                        this.LayerBase.Seleccao.Add(feat);
                        this.app.mapaActivo.MapImage.FazRefreshDaquiABocado();
                        this.dataGridView1.Invalidate();
					}
				}
			}
			catch (Exception err)
			{
				FrmException.Show(err);
			}
		}

		private void frmAttributeTable_Enter(object sender, EventArgs e)
		{
		}

		public RenleVan.Core.IApplicationUI app
		{
			get { return this._app; }
			// Throws InvalidCastException when value is not an ApplicationUI.
			set { this._app = (ApplicationUI)value; }
		}

		public RenleVan.Core.UI.ContextMenuUI ctxMenu
		{
			get { return _ctxMenu; }
			set { _ctxMenu = value; }
		}

		public RenleVan.Core.Layers.IVSVectorLayer LayerBase
		{
			get { return this._LayerBase; }
			set { this._LayerBase = value; }
		}

		public long IdActivo
		{
			get {
				// The designer sets FullRowSelect with MultiSelect off, so there is at most one
				// selected row; -1 means none.
				if (dataGridView1.SelectedRows.Count > 0)
				{
					return GetOID(dataGridView1.SelectedRows[0].Index);
				}
				else
				{
					return -1L;
				}
			 }
		}

		public SharpMap.Data.FeatureDataRow GetFeatureActiva()
		{
			// Uses the first selected cell's row; returns null when nothing is selected.
			if (dataGridView1.SelectedCells.Count > 0)
			{
				return (dataGridView1.SelectedCells[0].OwningRow.DataBoundItem as DataRowView).Row as SharpMap.Data.FeatureDataRow;
			}
			else
			{
				return null;
			}
		}

		private void cbMostra_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 binds the full query result, 1 the live selection table; any other index,
			// such as -1, leaves the current binding unchanged. The sender and event arguments are
			// ignored, so ActualizaDados calls this with nulls.
			switch (cbMostra.SelectedIndex)
			{
				case 0:
					dataGridView1.DataSource = this.dtTotal;
					break;
				case 1:
					dataGridView1.DataSource = this.dtSelecao;
					break;
			}
		}

		private void dataGridView1_MouseUp(object sender, MouseEventArgs e)
		{
			// Every mouse release asks the application to re-evaluate its interface state after
			// clicks that may have changed the selection.
			this.app.ActualizaEstadoInterface();
        }

		public bool ExportaXLS(string FileName)
		{
            // Exports the grid's current source, so the sheet holds either all rows or only the
            // selection depending on cbMostra; the cast requires a FeatureDataTable.
            System.Data.DataTable dt = (SharpMap.Data.FeatureDataTable)this.dataGridView1.DataSource;

			NPOI.HSSF.UserModel.HSSFWorkbook workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
			NPOI.HPSF.SummaryInformation si = NPOI.HPSF.PropertySetFactory.CreateSummaryInformation ();
			si.Author = "RenleVan";
			si.Subject = Mensagens.DadosDe + " " + this.LayerBase.LayerName;
			workbook.SummaryInformation = si;

			System.IO.MemoryStream imgms = new System.IO.MemoryStream();
			// The map image is written as PNG into memory and registered with the workbook;
			// pictureIdx ties it to the picture anchored below the data.
			app.mapaActivo.MapImage.Image.Save(imgms, System.Drawing.Imaging.ImageFormat.Png);
			int pictureIdx = workbook.AddPicture ( imgms.ToArray (), NPOI.SS.UserModel.PictureType.PNG );

			NPOI.HSSF.UserModel.HSSFSheet sheet = (NPOI.HSSF.UserModel.HSSFSheet) workbook.CreateSheet ( this.LayerBase.LayerName );

			NPOI.HSSF.UserModel.HSSFFont cellFont = (NPOI.HSSF.UserModel.HSSFFont) workbook.CreateFont ();
			cellFont.Boldweight = (short) NPOI.SS.UserModel.FontBoldWeight.Bold;
			NPOI.HSSF.UserModel.HSSFCellStyle titleCellStyle = (NPOI.HSSF.UserModel.HSSFCellStyle) workbook.CreateCellStyle ();
			titleCellStyle.SetFont ( cellFont );
			titleCellStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Grey40Percent.Index;
			titleCellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.BigSpots;
			titleCellStyle.FillBackgroundColor = NPOI.HSSF.Util.HSSFColor.Grey40Percent.Index;

			// Holds, per column, the widest content in characters: header name length, a fixed
			// width per numeric or date type, or the string length.
			int[] columnWidths = new int[dt.Columns.Count];

			NPOI.HSSF.UserModel.HSSFRow headerRow = (NPOI.HSSF.UserModel.HSSFRow) sheet.CreateRow ( 0 );
			int j;
			for (j = 0; j < dt.Columns.Count; j++)
			{
				NPOI.HSSF.UserModel.HSSFCell cell = (NPOI.HSSF.UserModel.HSSFCell) headerRow.CreateCell ( j );
				String columnName = dt.Columns[j].ColumnName;
				cell.SetCellValue ( columnName );
				cell.CellStyle = titleCellStyle;
				columnWidths[j] = System.Math.Max ( columnWidths[j], columnName.Length );
			}

			int i;
			// Sheet row 0 is the header, so sheet row i holds data row i - 1.
			for (i = 1; i <= dt.Rows.Count; i++)
			{
				NPOI.HSSF.UserModel.HSSFRow dataRow = (NPOI.HSSF.UserModel.HSSFRow) sheet.CreateRow ( i );
				object[] values = (dt.Rows[i - 1].ItemArray);
				for (j = 0; j < dt.Columns.Count; j++)
				{
                    Object value = values[j];
					if (value is Double)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Double)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 9 );
					}
					else if (value is Int32)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Int32)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 8 );
					}
					else if (value is Int64)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Int64)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 12 );
					}
					else if (value is Int16)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Int16)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 5 );
					}
					else if (value is Single)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Single)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 7 );
					}
					else if (value is DateTime)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (DateTime)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 10 );
					}
					else if (value is Boolean)
					{
						dataRow.CreateCell ( j ).SetCellValue ( (Boolean)value );
						columnWidths[j] = System.Math.Max ( columnWidths[j], 5 );
					}
					else if (value != null)
					{
						String str = value.ToString ();
						dataRow.CreateCell ( j ).SetCellValue ( str );
						columnWidths[j] = System.Math.Max ( columnWidths[j], str.Length );
					}
				}
			}

			for (j = 0; j < dt.Columns.Count; j++)
			{
				// Widths are in 1/256 of a character; two characters of padding are added.
				// Example: a column whose longest text is 15 characters gets 256 * 17 = 4352.
				sheet.SetColumnWidth ( j, 256 * ( columnWidths[j] + 2 ) );
			}

			NPOI.HSSF.UserModel.HSSFPatriarch patriarch = (NPOI.HSSF.UserModel.HSSFPatriarch) sheet.CreateDrawingPatriarch ();
			// The picture starts in column 0 at row Rows.Count + 2, leaving one blank row after
			// the last data row; with 10 data rows the data fills rows 1 to 10 and the image
			// starts at row 12.
			NPOI.HSSF.UserModel.HSSFClientAnchor anchor = new NPOI.HSSF.UserModel.HSSFClientAnchor ( 0, 0, 0, 255, 0, dt.Rows.Count + 2, 1, dt.Rows.Count + 3 );
			anchor.AnchorType = NPOI.SS.UserModel.AnchorType.MoveDontResize;
			NPOI.HSSF.UserModel.HSSFPicture picture = (NPOI.HSSF.UserModel.HSSFPicture) patriarch.CreatePicture ( anchor, pictureIdx );
			// Resize restores the image's own size, so the anchor's second corner only fixes the
			// start position.
			picture.Resize ();

			picture.LineStyle = (NPOI.SS.UserModel.LineStyle) NPOI.HSSF.UserModel.HSSFShape.LINESTYLE_DASHDOTGEL;
			// FileMode.Create overwrites an existing file; any error here or above propagates to
			// the caller rather than returning false.
			using (System.IO.Stream file = new System.IO.FileStream ( FileName, System.IO.FileMode.Create ))
			{
				workbook.Write ( file );
			}

			return true;
		}
    }
}
