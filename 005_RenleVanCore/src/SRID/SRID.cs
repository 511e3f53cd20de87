/*
 * Turns an EPSG code into a coordinate system by looking up its WKT in a table read from a CSV
 * file and parsing it with a CoordinateSystemFactory; the table and the factory are static and
 * built on first use. Either overload returns null on any failure, such as a bad or unknown code,
 * a missing file or WKT that does not parse.
 */
using System;
using SharpMap.CoordinateSystems;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace RenleVan.Core.SRID
{
    public class SRID
    {
        static Dictionary<int, string> txtSRID;
        static CoordinateSystemFactory csf;

        public static ICoordinateSystem GetCoordinateSystem(string EPSG_SRID)
        {
            try
            {
                // Anything up to the first colon is dropped, so "EPSG:4326" and "4326" both look
                // up 4326.
                int pos = EPSG_SRID.IndexOf(':');
                if (pos >= 0)
                    EPSG_SRID = EPSG_SRID.Substring(pos + 1);
                return GetCoordinateSystem(int.Parse(EPSG_SRID));
            }
            catch (Exception)
            {
                return null;
            }

        }
        public static ICoordinateSystem GetCoordinateSystem(int SRID)
        {
            try
            {
                if (csf == null)
                    csf = new CoordinateSystemFactory();
                // The table is loaded once from SRID\SRID.csv next to the assembly. Each line is
                // code;WKT; a line without a code (a blank one) is skipped and a repeated code keeps
                // its last WKT.
                if (txtSRID == null)
                {
                    // Assigned before the file is read, so if reading throws, the empty table
                    // stays and later calls find nothing without retrying.
                    txtSRID = new Dictionary<int, string>();
                    string[] linhas = File.ReadAllLines(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SRID\SRID.csv");
                    foreach (string item in linhas)
                    {
                        int pos = item.IndexOf(';');
                        int codigo;
                        if (pos < 0 || !int.TryParse(item.Substring(0, pos), out codigo))
                            continue;
                        string wkt = item.Substring(pos + 1);
                        txtSRID[codigo] = wkt;
                    }
                }
                string srid;
                if (txtSRID.TryGetValue(SRID, out srid))
                    return csf.CreateFromWkt(srid) as ICoordinateSystem;
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }


        }
    }
}
