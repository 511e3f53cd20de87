using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SharpMap.Geometries;
using RenleVan.Core.MapControl;
using RenleVan.UI;

namespace RenleVan
{
    /// <summary>
    /// The views of a map in the order they were shown. Retroceder and Avancar step through them;
    /// the two commands are enabled only when there is a view to go to.
    /// </summary>
    public class HistoricoZoom
    {
        internal HistoricoAvancar cmdAvancar;
        internal HistoricoRetroceder cmdRetroceder;

        private List<BoundingBox> vistas = new List<BoundingBox>();
        private int actual = -1;
        private IMapControl mapa;
        private Timer tmr;

        public HistoricoZoom()
        {
            // One change of view raises several events (centre, zoom, size), and a resize many;
            // the view is recorded once they stop.
            tmr = new Timer();
            tmr.Interval = 300;
            tmr.Tick += new EventHandler(tmr_Tick);
        }

        public void Adiciona(IMapControl map)
        {
            mapa = map;
            tmr.Stop();
            tmr.Start();
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
            tmr.Stop();
            BoundingBox b = mapa.Envelope;
            // The view reached by stepping through the history is not a new one.
            if (actual >= 0 && Igual(vistas[actual], b))
                return;
            // A new view drops the views ahead of the current one.
            vistas.RemoveRange(actual + 1, vistas.Count - actual - 1);
            vistas.Add(b.Clone());
            actual = vistas.Count - 1;
            ActualizaComandos();
        }

        public void Avancar(IMapControl map)
        {
            if (actual < vistas.Count - 1)
                Vai(map, actual + 1);
        }

        public void Retroceder(IMapControl map)
        {
            if (actual > 0)
                Vai(map, actual - 1);
        }

        private void Vai(IMapControl map, int idx)
        {
            tmr.Stop();
            actual = idx;
            ActualizaComandos();
            map.ZoomToBox(vistas[idx]);
        }

        private void ActualizaComandos()
        {
            if (cmdAvancar != null)
                cmdAvancar.Enabled = actual < vistas.Count - 1;
            if (cmdRetroceder != null)
                cmdRetroceder.Enabled = actual > 0;
        }

        private static bool Igual(BoundingBox a, BoundingBox b)
        {
            double tol = Math.Max(a.Width, a.Height) * 1e-6;
            return Math.Abs(a.Left - b.Left) <= tol && Math.Abs(a.Right - b.Right) <= tol
                && Math.Abs(a.Bottom - b.Bottom) <= tol && Math.Abs(a.Top - b.Top) <= tol;
        }
    }
}
