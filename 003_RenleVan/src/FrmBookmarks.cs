/*
 * Dialog that lists the active map's bookmarks and lets the user add one for the current view,
 * remove one, or reorder them by dragging within the list. After each change the list box is
 * rebuilt from app.mapaActivo.Bookmarks, so that collection is the source of truth and the box is
 * only a view of it. A new bookmark takes the map centre captured when the dialog opened and the
 * map's current envelope width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SharpMap.Geometries;
using RenleVan.Core;

namespace RenleVan
{
	public partial class FrmBookmarks : System.Windows.Forms.Form
	{
		private IApplicationUI app;
		private bool Dragging = false;

		/// <summary>
		/// Captured once in the constructor; panning the map while the dialog is open does not
		/// change the centre used for new bookmarks.
		/// </summary>
		SharpMap.Geometries.Point pt = new SharpMap.Geometries.Point ();
		public FrmBookmarks(IApplicationUI app)
		{
			this.InitializeComponent();
			this.app = app;
			pt = this.app.mapaActivo.MapImage.Center;
			ActualizaLista();
		}

		private void ActualizaLista()
		{
			lstBookmarks.Items.Clear();
			foreach (Bookmark b in app.mapaActivo.Bookmarks)
			{
				lstBookmarks.Items.Add(b);
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			if (app != null && app.mapaActivo != null)
			{
				Bookmark b = new Bookmark(pt, txtNome.Text, app.mapaActivo.MapImage.Envelope.Width);
				app.mapaActivo.Bookmarks.Add(b);
				ActualizaLista();
			}

			// Disabled after adding so the same name is not added twice; txtNome_TextChanged
			// re-enables it when the name changes.
			btnAdicionar.Enabled = false;
		}

		private void btnRemover_Click(object sender, EventArgs e)
		{
			if (lstBookmarks.SelectedItem is Bookmark)
			{
				app.mapaActivo.Bookmarks.Remove(lstBookmarks.SelectedItem as Bookmark);
				ActualizaLista();
			}
		}

		private void lstBookmarks_MouseDown(object sender, MouseEventArgs e)
		{
			Dragging = true;
		}

		private void lstBookmarks_MouseUp(object sender, MouseEventArgs e)
		{
			Dragging = false;
		}

		private void lstBookmarks_MouseMove(object sender, MouseEventArgs e)
		{
			// A drag starts only while the button is held after a press on the list, the left
			// button is down and the selection is a bookmark.
			if (Dragging && e.Button == MouseButtons.Left && lstBookmarks.SelectedItem is Bookmark)
			{
				lstBookmarks.DoDragDrop(lstBookmarks.SelectedItem, DragDropEffects.Move);
			}
		}

		private void lstBookmarks_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Bookmark)))
			{
				Bookmark b = e.Data.GetData(typeof(Bookmark)) as Bookmark;
				// The drop point arrives in screen coordinates and is converted to list
				// coordinates; a drop below the last item gives -1, which appends the bookmark at
				// the end.
				int rowIndex = lstBookmarks.IndexFromPoint(lstBookmarks.PointToClient(new System.Drawing.Point(e.X, e.Y)));

				// Removed before inserting so the bookmark is not duplicated; the index is
				// computed first, so it refers to the list as it was before removal.
				lstBookmarks.Items.Remove(b);
				app.mapaActivo.Bookmarks.Remove(b);

				if (rowIndex > -1)
				{
					app.mapaActivo.Bookmarks.Insert(rowIndex, b);
				}
				else
				{
					app.mapaActivo.Bookmarks.Add(b);
				}
				ActualizaLista();
			}
		}

		private void lstBookmarks_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Bookmark)))
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		private void lstBookmarks_SelectedValueChanged(object sender, EventArgs e)
		{
			btnRemover.Enabled = (lstBookmarks.SelectedItem is Bookmark);

			if (lstBookmarks.SelectedItem is Bookmark)
			{
				txtNome.Text = (lstBookmarks.SelectedItem as Bookmark).nome;
			}
		}

		private void txtNome_TextChanged(object sender, EventArgs e)
		{
			// Add is enabled only for a non-empty name that matches no entry's displayed text
			// exactly; FindStringExact ignores case, so names differing only in case also block
			// it.
			btnAdicionar.Enabled = (lstBookmarks.FindStringExact(txtNome.Text) == -1 && txtNome.Text != "");
		}
	}
}
