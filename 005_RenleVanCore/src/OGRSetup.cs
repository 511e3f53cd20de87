/*
 * Registers the OGR drivers after passing a --config option that sets GDAL_DRIVER_PATH to the
 * gdalplugins folder under LibManager.LibPath; any failure is shown through FrmException with that
 * setting.
 */
using System;

namespace RenleVan.Core
{
    using OSGeo.OGR;
    using Base;

    public class OGRSetup
    {
        public static void Setup()
        {
            string OGR_driver_path = LibManager.LibPath + @"\gdalplugins";
            try
            {
                Ogr.GeneralCmdLineProcessor(new string[]{"RenleVan", "--config", "GDAL_DRIVER_PATH", OGR_driver_path}, 0);
                Ogr.RegisterAll();
            }
            catch (Exception ex)
            {
                string cmdLine = "GDAL_DRIVER_PATH=" + OGR_driver_path;
                FrmException.Show("OGRSetup", cmdLine, ex);
            }
        }
    }

}
