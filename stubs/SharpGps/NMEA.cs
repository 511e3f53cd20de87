// Stand-in for a GPS device library, written from this project's calls: NMEA 0183 checksums and the GGA fix sentence.
using System;
using System.Globalization;

namespace SharpGis.SharpGps.NMEA
{
    /// <summary>
    /// A position in decimal degrees (WGS84): north and east positive.
    /// </summary>
    public class Coordinate
    {
        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }
    }

    /// <summary>
    /// A GGA sentence (fix data): position and fix quality.
    /// </summary>
    public class GPGGA
    {
        /// <summary>
        /// The position; null when the receiver sent none.
        /// </summary>
        public Coordinate Position { get; private set; }

        /// <summary>
        /// 0 no fix, 1 GPS fix, 2 differential fix, higher values other kinds of fix.
        /// </summary>
        public int FixQuality { get; private set; }

        /// <summary>
        /// Reads a checked GGA sentence (any talker, e.g. $GPGGA or $GNGGA); null when it is not a well-formed one.
        /// </summary>
        internal static GPGGA Parse(string sentence)
        {
            string[] f = Nmea.Fields(sentence);
            if (f == null || f.Length < 10 || f[0].Length != 5 || !f[0].EndsWith("GGA", StringComparison.Ordinal))
            {
                return null;
            }
            GPGGA gga = new GPGGA();
            int quality = 0;
            if (f[6].Length > 0 && !int.TryParse(f[6], NumberStyles.None, CultureInfo.InvariantCulture, out quality))
            {
                return null;
            }
            gga.FixQuality = quality;
            if (f[2].Length > 0 || f[4].Length > 0)
            {
                double latitude, longitude;
                if (!Nmea.TryDegrees(f[2], f[3], "N", "S", 90, out latitude)
                    || !Nmea.TryDegrees(f[4], f[5], "E", "W", 180, out longitude))
                {
                    return null;
                }
                gga.Position = new Coordinate(latitude, longitude);
            }
            else if (quality > 0)
            {
                return null;
            }
            return gga;
        }
    }

    /// <summary>
    /// NMEA 0183 sentence helpers.
    /// </summary>
    internal static class Nmea
    {
        /// <summary>
        /// The comma-separated fields of a sentence whose checksum is right, the address (e.g. "GPGGA") first;
        /// null when the sentence is malformed or its checksum is missing or wrong.
        /// </summary>
        internal static string[] Fields(string sentence)
        {
            if (sentence == null)
            {
                return null;
            }
            sentence = sentence.Trim();
            int star = sentence.LastIndexOf('*');
            if (sentence.Length < 2 || sentence[0] != '$' || star < 1 || star + 3 != sentence.Length)
            {
                return null;
            }
            int expected;
            if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out expected))
            {
                return null;
            }
            int sum = 0;
            for (int i = 1; i < star; i++)
            {
                sum ^= sentence[i];
            }
            if (sum != expected)
            {
                return null;
            }
            return sentence.Substring(1, star - 1).Split(',');
        }

        internal static bool TryNumber(string field, out double value)
        {
            return double.TryParse(field, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Degrees and minutes (ddmm.mmmm or dddmm.mmmm) with a hemisphere letter, as signed decimal degrees.
        /// </summary>
        internal static bool TryDegrees(string field, string hemisphere, string positive, string negative, double limit, out double degrees)
        {
            degrees = 0;
            double value;
            if (!TryNumber(field, out value) || value < 0)
            {
                return false;
            }
            double whole = Math.Floor(value / 100);
            double minutes = value - whole * 100;
            if (minutes >= 60)
            {
                return false;
            }
            degrees = whole + minutes / 60;
            if (degrees > limit)
            {
                return false;
            }
            if (hemisphere == negative)
            {
                degrees = -degrees;
            }
            else if (hemisphere != positive)
            {
                return false;
            }
            return true;
        }
    }
}
