/*
 * Finds a PROJ.4 string for a coordinate system: first by its lower-cased name in a name=value
 * table read once from vsconfig.txt, then by exporting its WKT through OSR, and otherwise reports
 * it through the application and falls back to +init=epsg:4326, which is also returned for a null
 * system.
 */
using System;
using System.IO;
using System.Collections.Generic;
using OSGeo.OSR;


namespace RenleVan.Core.proj4
{
    using SharpMap.CoordinateSystems;
    
    public class ListaProjecoes
    {
        static Dictionary<string, string> conversao;
        public static string GetProj4Str(ICoordinateSystem cs, IApplicationUI app)
        {
            if (cs != null)
            {
                if (conversao == null)
                {
                    conversao = new Dictionary<string, string>();
                    string loc = typeof(ListaProjecoes).Assembly.Location;
                    string[] data;
                    string nome = Path.GetDirectoryName(loc) + @"\proj_lib\vsconfig.txt";
                    // The PROJ_LIB folder is used when the file is not in proj_lib beside the
                    // assembly.
                    if(!File.Exists(nome))
                        nome = Environment.GetEnvironmentVariable("PROJ_LIB") + @"\vsconfig.txt";
                    data = File.ReadAllLines(nome);
                    foreach (string item in data)
                    {
                        // Split at the first '='; a line without one or starting with it is
                        // skipped, and a repeated name makes Add throw.
                        int tamanho = item.IndexOf("=");
                        if (tamanho > 0)
                            conversao.Add(item.Substring(0, tamanho).ToLower(), item.Substring(tamanho + 1));
                    }
                }
                string value = null;
                if (conversao.TryGetValue(cs.Name.ToLower(), out value))
                    return value;

                SpatialReference sr = new SpatialReference(cs.WKT);
                sr.ExportToProj4(out value);
                if (value != null)
                    return value;
            
                
                app.MostraMensagem("Não implementado:" + cs.Name);
            }
            return "+init=epsg:4326";
        }
    }
}
