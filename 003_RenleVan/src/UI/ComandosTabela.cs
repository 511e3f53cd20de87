using System;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Geometries;
using RenleVan.Core.UI;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Edicao;

namespace RenleVan.UI
{
    /// <summary>
    /// The commands of the attribute table's context menu, each made with the table's layer.
    /// </summary>
    public abstract class ComandoTabela : BaseCommand
    {
        protected IVSVectorLayer lyr;

        protected ComandoTabela(IVSVectorLayer lyr)
        {
            this.lyr = lyr;
        }

        /// <summary>
        /// The row of the table's current cell, or null (with the message) when there is none.
        /// </summary>
        protected FeatureDataRow RegistoActivo()
        {
            FeatureDataRow row = lyr.TabelaAtributos != null ? lyr.TabelaAtributos.GetFeatureActiva() : null;
            if (row == null)
                MessageBox.Show(Mensagens.NaoExisteRegistoActivo, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return row;
        }

        /// <summary>
        /// Shows the box on the active map; a box without width and height (a point) is only
        /// centred, at the current scale.
        /// </summary>
        protected void MostraBox(BoundingBox box)
        {
            if (box == null)
                return;
            IMapControl mapa = app.mapaActivo.MapImage;
            if (box.Width == 0 && box.Height == 0)
                mapa.CenterAt(box.GetCentroid());
            else
                mapa.ZoomToBox(box);
        }
    }

    public class PanRegistoActivo : ComandoTabela
    {
        public PanRegistoActivo(IVSVectorLayer lyr) : base(lyr) { }

        public override void OnClick()
        {
            FeatureDataRow row = RegistoActivo();
            if (row != null && row.Geometry != null)
                app.mapaActivo.MapImage.CenterAt(row.Geometry.GetBoundingBox().GetCentroid());
        }
    }

    public class ZoomRegistoActivo : ComandoTabela
    {
        public ZoomRegistoActivo(IVSVectorLayer lyr) : base(lyr) { }

        public override void OnClick()
        {
            FeatureDataRow row = RegistoActivo();
            if (row != null && row.Geometry != null)
                MostraBox(row.Geometry.GetBoundingBox());
        }
    }

    public class ZoomSeleccionado : ComandoTabela
    {
        public ZoomSeleccionado(IVSVectorLayer lyr) : base(lyr) { }

        public override void OnClick()
        {
            if (lyr.Seleccao.Count == 0)
            {
                MessageBox.Show(Mensagens.NecessarioRegistoSeleccionado, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            BoundingBox box = null;
            foreach (FeatureDataRow row in lyr.Seleccao.DataTable.Rows)
            {
                if (row.Geometry != null)
                    box = box == null ? row.Geometry.GetBoundingBox() : box.Join(row.Geometry.GetBoundingBox());
            }
            MostraBox(box);
        }
    }

    /// <summary>
    /// The fields and values of the selected features: a node per feature, a line per visible
    /// field.
    /// </summary>
    public class IdentifySeleccionados : ComandoTabela
    {
        public IdentifySeleccionados(IVSVectorLayer lyr) : base(lyr) { }

        public override void OnClick()
        {
            if (lyr.Seleccao.Count == 0)
            {
                MessageBox.Show(Mensagens.NecessarioRegistoSeleccionado, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            TreeView tv = new TreeView();
            tv.Dock = DockStyle.Fill;
            foreach (FeatureDataRow row in lyr.Seleccao.DataTable.Rows)
            {
                TreeNode no = tv.Nodes.Add(lyr.LayerName + " - " + lyr.GetRowDescription(row));
                foreach (Parser.CampoInfo campo in lyr.ti.campos)
                {
                    if (campo.visivel && row.Table.Columns.Contains(campo.nome))
                        no.Nodes.Add(campo.descricao + ": " + row[campo.nome]);
                }
            }
            tv.ExpandAll();
            using (Form frm = new Form())
            {
                frm.Text = Mensagens.IdentificarSelecao;
                frm.ClientSize = new System.Drawing.Size(360, 400);
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowInTaskbar = false;
                Button fechar = new Button();
                fechar.Text = "Fechar";
                fechar.Dock = DockStyle.Bottom;
                fechar.DialogResult = DialogResult.Cancel;
                frm.CancelButton = fechar;
                frm.Controls.Add(tv);
                frm.Controls.Add(fechar);
                frm.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Edits the attributes of the table's current row with the editing form, which writes them
    /// to the layer's data source; only in an editing session of the layer.
    /// </summary>
    public class EditarRegisto : ComandoTabela
    {
        public EditarRegisto(IVSVectorLayer lyr) : base(lyr) { }

        public override bool Enabled
        {
            get { return base.Enabled && lyr.DataSourceVS is IVSEditavel && (lyr.DataSourceVS as IVSEditavel).EmEdicao; }
        }

        public override void OnClick()
        {
            FeatureDataRow row = RegistoActivo();
            if (row != null)
                new FrmEditar().DoEdit(lyr, row, true);
        }
    }

    /// <summary>
    /// Writes the rows the table shows, and the map's picture, to an Excel file.
    /// </summary>
    public class ExportaTabelaXLS : ComandoTabela
    {
        public ExportaTabelaXLS(IVSVectorLayer lyr) : base(lyr) { }

        public override void OnClick()
        {
            if (lyr.TabelaAtributos == null)
                return;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = Mensagens.ExcelFiles;
                sfd.DefaultExt = "xls";
                sfd.FileName = lyr.LayerName + ".xls";
                if (sfd.ShowDialog() == DialogResult.OK)
                    lyr.TabelaAtributos.ExportaXLS(sfd.FileName);
            }
        }
    }
}
