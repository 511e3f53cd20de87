/*
 * Adds a "PontosGPS" layer to the active map's table of contents, read from SQL Server through the
 * application's GPS connection string. Any exception is shown in the application's exception
 * dialog.
 */
using System;
using RenleVan.Core.UI;
using RenleVan.Core.Layers;
using RenleVan.Core;

namespace RenleVan.GPS
{
    public class GPSMostrarPontos : BaseCommand
    {
        public override void OnClick()
        {
            try
            {
                // The name check stops a second click from adding a duplicate layer.
                if (!app.mapaActivo.TOC.LayerExists("PontosGPS"))
                {

                    VSSqlServerLayerInfo SqlInfo = new VSSqlServerLayerInfo("PontosGPS", app.ConStrGPS,
                        "PointPT", "PontosGPSID");
                    app.mapaActivo.TOC.AddData(SqlInfo, true);
                }
            }
            catch (Exception e)
            {
                Base.FrmException.Show(e);
            }

        }
    }
}
