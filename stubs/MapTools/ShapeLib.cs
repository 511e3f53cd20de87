// Replacement for the MapTools shapelib wrapper, written from this project's calls: the static ShapeLib API over shapelib 1.5 (libshp.so.2).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MapTools
{
    /// <summary>
    /// Shapefile (.shp/.shx) and dBase (.dbf) access through shapelib. Handles are the native
    /// SHPHandle, DBFHandle, SHPTree* and SHPObject* pointers.
    /// </summary>
    public static class ShapeLib
    {
        private const string Lib = "libshp.so.2";

        /// <summary>
        /// Shapefile shape type codes (nSHPType).
        /// </summary>
        public enum ShapeType
        {
            Null = 0,
            Point = 1,
            Arc = 3,
            Polygon = 5,
            MultiPoint = 8,
            PointZ = 11,
            ArcZ = 13,
            PolygonZ = 15,
            MultiPointZ = 18,
            PointM = 21,
            ArcM = 23,
            PolygonM = 25,
            MultiPointM = 28,
            MultiPatch = 31
        }

        /// <summary>
        /// dBase field types as shapelib reports them.
        /// </summary>
        public enum DBFFieldType
        {
            FTString,
            FTInteger,
            FTDouble,
            FTLogical,
            FTDate,
            FTInvalid
        }

        /// <summary>
        /// Managed copy of shapelib's SHPObject record (same field order and sizes), filled with
        /// Marshal.PtrToStructure from the pointer SHPReadObject returns. The pointer fields point
        /// into the native record: part starts (int), part types (int) and the X, Y, Z, M
        /// coordinate arrays (double).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SHPObject
        {
            public ShapeType shpType;
            public int nShapeId;
            public int nParts;
            public IntPtr paPartStart;
            public IntPtr paPartType;
            public int nVertices;
            public IntPtr padfX;
            public IntPtr padfY;
            public IntPtr padfZ;
            public IntPtr padfM;
            public double dfXMin;
            public double dfYMin;
            public double dfZMin;
            public double dfMMin;
            public double dfXMax;
            public double dfYMax;
            public double dfZMax;
            public double dfMMax;
            public int bMeasureIsUsed;
            public int bFastModeReadObject;
        }

        // An empty, never freed id list, handed out when the tree finds nothing so that callers
        // may copy zero elements from a non-null pointer.
        private static readonly IntPtr EmptyIdList = Marshal.AllocHGlobal(sizeof(int));

        /// <summary>
        /// Opens a shapefile; access is "rb" (read) or "rb+" (update). Returns IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr SHPOpen(string file, string access)
        {
            return Native.SHPOpen(file, access);
        }

        /// <summary>
        /// Number of records, shape type and the X, Y, Z, M bounds (arrays of 4).
        /// </summary>
        public static void SHPGetInfo(IntPtr hShp, ref int nEntities, ref ShapeType shapeType, double[] minBounds, double[] maxBounds)
        {
            CheckHandle(hShp, "hShp");
            if (minBounds == null || minBounds.Length < 4 || maxBounds == null || maxBounds.Length < 4)
            {
                throw new ArgumentException("The bounds arrays need 4 elements (X, Y, Z, M)");
            }
            int type = 0;
            Native.SHPGetInfo(hShp, ref nEntities, ref type, minBounds, maxBounds);
            shapeType = (ShapeType)type;
        }

        /// <summary>
        /// Reads record iShape (0-based) as a native SHPObject*; IntPtr.Zero if it cannot be read.
        /// </summary>
        public static IntPtr SHPReadObject(IntPtr hShp, int iShape)
        {
            CheckHandle(hShp, "hShp");
            return Native.SHPReadObject(hShp, iShape);
        }

        /// <summary>
        /// Writes the object as record iShape, or appends it when iShape is -1. Returns the record
        /// number written, or -1 on failure.
        /// </summary>
        public static int SHPWriteObject(IntPtr hShp, int iShape, IntPtr psObject)
        {
            CheckHandle(hShp, "hShp");
            CheckHandle(psObject, "psObject");
            return Native.SHPWriteObject(hShp, iShape, psObject);
        }

        public static void SHPClose(IntPtr hShp)
        {
            if (hShp != IntPtr.Zero)
            {
                Native.SHPClose(hShp);
            }
        }

        /// <summary>
        /// Frees an SHPObject* from SHPReadObject or SHPCreateObject.
        /// </summary>
        public static void SHPDestroyObject(IntPtr psObject)
        {
            if (psObject != IntPtr.Zero)
            {
                Native.SHPDestroyObject(psObject);
            }
        }

        /// <summary>
        /// Builds a native SHPObject* from the parts and coordinates (the arrays are copied).
        /// Null arrays are allowed: no parts, part types all rings, no Z or M.
        /// </summary>
        public static IntPtr SHPCreateObject(ShapeType shpType, int nShapeId, int nParts, int[] panPartStart, int[] panPartType,
            int nVertices, double[] padfX, double[] padfY, double[] padfZ, double[] padfM)
        {
            if (nVertices > 0 && (padfX == null || padfY == null || padfX.Length < nVertices || padfY.Length < nVertices))
            {
                throw new ArgumentException("padfX and padfY need nVertices elements");
            }
            if (nParts > 0 && (panPartStart == null || panPartStart.Length < nParts))
            {
                throw new ArgumentException("panPartStart needs nParts elements");
            }
            return Native.SHPCreateObject((int)shpType, nShapeId, nParts, panPartStart, panPartType, nVertices, padfX, padfY, padfZ, padfM);
        }

        /// <summary>
        /// Builds an in-memory quadtree over the shapes of an open shapefile. Null bounds take the
        /// file's extents; nMaxDepth 0 lets shapelib choose the depth.
        /// </summary>
        public static IntPtr SHPCreateTree(IntPtr hShp, int nDimension, int nMaxDepth, double[] minBounds, double[] maxBounds)
        {
            CheckHandle(hShp, "hShp");
            return Native.SHPCreateTree(hShp, nDimension, nMaxDepth, minBounds, maxBounds);
        }

        public static void SHPTreeTrimExtraNodes(IntPtr hTree)
        {
            CheckHandle(hTree, "hTree");
            Native.SHPTreeTrimExtraNodes(hTree);
        }

        public static void SHPDestroyTree(IntPtr hTree)
        {
            if (hTree != IntPtr.Zero)
            {
                Native.SHPDestroyTree(hTree);
            }
        }

        /// <summary>
        /// Ids of the shapes whose bounds overlap the box (arrays of 4: X, Y, Z, M), as a native
        /// int array of count elements, sorted.
        /// </summary>
        public static IntPtr SHPTreeFindLikelyShapes(IntPtr hTree, double[] boundsMin, double[] boundsMax, ref int count)
        {
            CheckHandle(hTree, "hTree");
            count = 0;
            IntPtr ids = Native.SHPTreeFindLikelyShapes(hTree, boundsMin, boundsMax, ref count);
            if (ids == IntPtr.Zero)
            {
                count = 0;
                return EmptyIdList;
            }
            return ids;
        }

        /// <summary>
        /// Opens a .dbf file; access is "rb" or "rb+". Returns IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr DBFOpen(string file, string access)
        {
            return Native.DBFOpen(file, access);
        }

        public static void DBFClose(IntPtr hDbf)
        {
            if (hDbf != IntPtr.Zero)
            {
                Native.DBFClose(hDbf);
            }
        }

        public static int DBFGetFieldCount(IntPtr hDbf)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFGetFieldCount(hDbf);
        }

        /// <summary>
        /// Type, name (up to 11 characters; fieldName needs room for 12), width and decimals of
        /// field iField.
        /// </summary>
        public static DBFFieldType DBFGetFieldInfo(IntPtr hDbf, int iField, StringBuilder fieldName, ref int width, ref int decimals)
        {
            CheckHandle(hDbf, "hDbf");
            var name = new byte[32];
            var type = (DBFFieldType)Native.DBFGetFieldInfo(hDbf, iField, name, ref width, ref decimals);
            if (fieldName != null)
            {
                int length = Array.IndexOf(name, (byte)0);
                fieldName.Length = 0;
                fieldName.Append(TextEncoding(hDbf).GetString(name, 0, length < 0 ? name.Length : length));
            }
            return type;
        }

        public static int DBFReadIntegerAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFReadIntegerAttribute(hDbf, iShape, iField);
        }

        public static double DBFReadDoubleAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFReadDoubleAttribute(hDbf, iShape, iField);
        }

        /// <summary>
        /// The field text, decoded as UTF-8 when the .cpg says so and as Windows-1252 otherwise.
        /// </summary>
        public static string DBFReadStringAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            return ReadText(Native.DBFReadStringAttribute(hDbf, iShape, iField), TextEncoding(hDbf));
        }

        /// <summary>
        /// True for the dBase logical values T, t, Y and y.
        /// </summary>
        public static bool DBFReadLogicalAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            IntPtr value = Native.DBFReadLogicalAttribute(hDbf, iShape, iField);
            if (value == IntPtr.Zero)
            {
                return false;
            }
            char c = (char)Marshal.ReadByte(value);
            return c == 'T' || c == 't' || c == 'Y' || c == 'y';
        }

        /// <summary>
        /// A dBase date (YYYYMMDD); DateTime.MinValue when the field is empty or not a date.
        /// </summary>
        public static DateTime DBFReadDateAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            string text = ReadText(Native.DBFReadStringAttribute(hDbf, iShape, iField), Encoding.ASCII);
            text = text == null ? "" : text.Trim();
            int year, month, day;
            if (text.Length == 8
                && int.TryParse(text.Substring(0, 4), out year)
                && int.TryParse(text.Substring(4, 2), out month)
                && int.TryParse(text.Substring(6, 2), out day)
                && year >= 1 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month))
            {
                return new DateTime(year, month, day);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The writes below return 1 on success and 0 on failure; writing record iShape equal to
        /// the record count appends a record.
        /// </summary>
        public static int DBFWriteIntegerAttribute(IntPtr hDbf, int iShape, int iField, int value)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteIntegerAttribute(hDbf, iShape, iField, value);
        }

        public static int DBFWriteDoubleAttribute(IntPtr hDbf, int iShape, int iField, double value)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteDoubleAttribute(hDbf, iShape, iField, value);
        }

        /// <summary>
        /// The text is encoded as DBFReadStringAttribute decodes it.
        /// </summary>
        public static int DBFWriteStringAttribute(IntPtr hDbf, int iShape, int iField, string value)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteStringAttribute(hDbf, iShape, iField, TextEncoding(hDbf).GetBytes(value + "\0"));
        }

        public static int DBFWriteLogicalAttribute(IntPtr hDbf, int iShape, int iField, bool value)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteLogicalAttribute(hDbf, iShape, iField, (byte)(value ? 'T' : 'F'));
        }

        /// <summary>
        /// Written as YYYYMMDD: shapelib formats a date field as a number.
        /// </summary>
        public static int DBFWriteDateAttribute(IntPtr hDbf, int iShape, int iField, DateTime value)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteIntegerAttribute(hDbf, iShape, iField, value.Year * 10000 + value.Month * 100 + value.Day);
        }

        public static int DBFWriteNULLAttribute(IntPtr hDbf, int iShape, int iField)
        {
            CheckHandle(hDbf, "hDbf");
            return Native.DBFWriteNULLAttribute(hDbf, iShape, iField);
        }

        private static void CheckHandle(IntPtr handle, string name)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("Null shapelib handle", name);
            }
        }

        private static Encoding TextEncoding(IntPtr hDbf)
        {
            string codePage = ReadText(Native.DBFGetCodePage(hDbf), Encoding.ASCII);
            if (codePage != null && codePage.Replace("-", "").Trim().Equals("UTF8", StringComparison.OrdinalIgnoreCase))
            {
                return Encoding.UTF8;
            }
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }

        private static string ReadText(IntPtr text, Encoding encoding)
        {
            if (text == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0)
            {
                length++;
            }
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return encoding.GetString(bytes);
        }

        private static class Native
        {
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr SHPOpen([MarshalAs(UnmanagedType.LPStr)] string file, [MarshalAs(UnmanagedType.LPStr)] string access);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void SHPGetInfo(IntPtr hShp, ref int nEntities, ref int shapeType, [In, Out] double[] minBounds, [In, Out] double[] maxBounds);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr SHPReadObject(IntPtr hShp, int iShape);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int SHPWriteObject(IntPtr hShp, int iShape, IntPtr psObject);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void SHPClose(IntPtr hShp);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr SHPCreateObject(int shpType, int nShapeId, int nParts, int[] panPartStart, int[] panPartType,
                int nVertices, double[] padfX, double[] padfY, double[] padfZ, double[] padfM);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void SHPDestroyObject(IntPtr psObject);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void SHPDestroyTree(IntPtr hTree);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr SHPCreateTree(IntPtr hShp, int nDimension, int nMaxDepth, double[] minBounds, double[] maxBounds);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void SHPTreeTrimExtraNodes(IntPtr hTree);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr SHPTreeFindLikelyShapes(IntPtr hTree, double[] boundsMin, double[] boundsMax, ref int count);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr DBFOpen([MarshalAs(UnmanagedType.LPStr)] string file, [MarshalAs(UnmanagedType.LPStr)] string access);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void DBFClose(IntPtr hDbf);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFGetFieldCount(IntPtr hDbf);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFGetFieldInfo(IntPtr hDbf, int iField, [Out] byte[] fieldName, ref int width, ref int decimals);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFReadIntegerAttribute(IntPtr hDbf, int iShape, int iField);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern double DBFReadDoubleAttribute(IntPtr hDbf, int iShape, int iField);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr DBFReadStringAttribute(IntPtr hDbf, int iShape, int iField);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr DBFReadLogicalAttribute(IntPtr hDbf, int iShape, int iField);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr DBFGetCodePage(IntPtr hDbf);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFWriteIntegerAttribute(IntPtr hDbf, int iShape, int iField, int value);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFWriteDoubleAttribute(IntPtr hDbf, int iShape, int iField, double value);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFWriteStringAttribute(IntPtr hDbf, int iShape, int iField, byte[] value);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFWriteLogicalAttribute(IntPtr hDbf, int iShape, int iField, byte value);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int DBFWriteNULLAttribute(IntPtr hDbf, int iShape, int iField);
        }
    }
}
