// Replacement for SharpMap, written from this project's calls: reader of the dBase (.dbf) attribute file of a shapefile.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using SharpMap.Data;

namespace SharpMap.Data.Providers
{
    /// <summary>
    /// Reads the header, the column layout and the records of a .dbf file. Record n belongs to
    /// shape n of the .shp file. The text encoding comes from a .cpg file next to the .dbf, else
    /// from the language-driver byte of the header, else Windows-1252; setting Encoding overrides
    /// it.
    /// </summary>
    public class DbaseReader : IDisposable
    {
        public struct DbaseField
        {
            public string ColumnName;
            public Type DataType;
            /// <summary>dBase type letter: C, N, F, L, D, M, ...</summary>
            public char TypeCode;
            /// <summary>Offset of the field inside a record (after the deletion flag).</summary>
            public int Address;
            public int Length;
            public int Decimals;
        }

        private readonly string _Filename;
        private FileStream _Stream;
        private bool _HeaderIsParsed;
        private Encoding _Encoding;
        private bool _EncodingSetByUser;
        private DbaseField[] _Fields = new DbaseField[0];
        private int _NumberOfRecords;
        private int _HeaderLength;
        private int _RecordLength;
        private readonly object _Lock = new object();

        public DbaseReader(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Could not find the dBase file " + filename, filename);
            _Filename = filename;
        }

        public bool IsOpen
        {
            get { return _Stream != null; }
        }

        /// <summary>
        /// False makes the next Open (or the next use of the columns) read the header again, e.g.
        /// after the file was replaced.
        /// </summary>
        public bool HeaderIsParsed
        {
            get { return _HeaderIsParsed; }
            set { _HeaderIsParsed = value; }
        }

        public Encoding Encoding
        {
            get
            {
                EnsureHeader();
                return _Encoding;
            }
            set
            {
                _Encoding = value;
                _EncodingSetByUser = value != null;
            }
        }

        public DbaseField[] DbaseColumns
        {
            get
            {
                EnsureHeader();
                return _Fields;
            }
        }

        public void Open()
        {
            lock (_Lock)
            {
                if (_Stream == null)
                    _Stream = new FileStream(_Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                if (!_HeaderIsParsed)
                    ParseHeader();
            }
        }

        public void Close()
        {
            lock (_Lock)
            {
                if (_Stream != null)
                {
                    _Stream.Dispose();
                    _Stream = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Reads the header when it is not read yet, opening the file just for that if needed.
        /// </summary>
        private void EnsureHeader()
        {
            if (_HeaderIsParsed)
                return;
            lock (_Lock)
            {
                if (_Stream != null)
                    ParseHeader();
                else
                {
                    Open();
                    Close();
                }
            }
        }

        private void ParseHeader()
        {
            _Stream.Seek(0, SeekOrigin.Begin);
            BinaryReader br = new BinaryReader(_Stream);
            byte[] head = br.ReadBytes(32);
            if (head.Length < 32)
                throw new InvalidDataException("The dBase file " + _Filename + " has no header");
            _NumberOfRecords = BitConverter.ToInt32(head, 4);
            _HeaderLength = BitConverter.ToInt16(head, 8);
            _RecordLength = BitConverter.ToInt16(head, 10);
            if (!_EncodingSetByUser)
                _Encoding = DetectEncoding(head[29]);

            int count = (_HeaderLength - 33) / 32;
            DbaseField[] fields = new DbaseField[Math.Max(0, count)];
            int address = 1;
            int n = 0;
            for (int i = 0; i < count; i++)
            {
                byte[] fd = br.ReadBytes(32);
                if (fd.Length < 32 || fd[0] == 0x0D)
                    break;
                DbaseField f = new DbaseField();
                int len = Array.IndexOf(fd, (byte)0, 0, 11);
                if (len < 0) len = 11;
                f.ColumnName = Encoding.ASCII.GetString(fd, 0, len).Trim();
                f.TypeCode = char.ToUpperInvariant((char)fd[11]);
                f.Length = fd[16];
                f.Decimals = fd[17];
                if (f.TypeCode == 'C' && f.Decimals > 0)
                    f.Length += f.Decimals * 256; // long character fields keep the high byte here
                f.Address = address;
                address += f.Length;
                f.DataType = ColumnType(f);
                fields[n++] = f;
            }
            if (n < fields.Length)
                Array.Resize(ref fields, n);
            _Fields = fields;
            _HeaderIsParsed = true;
        }

        private static Type ColumnType(DbaseField f)
        {
            switch (f.TypeCode)
            {
                case 'N':
                case 'F':
                    if (f.Decimals > 0)
                        return typeof(double);
                    // Whole numbers are read as int, which the shapefile exporter writes as an
                    // integer field.
                    return typeof(int);
                case 'I':
                    return typeof(int);
                case 'B':
                case 'O':
                    return f.Length == 8 ? typeof(double) : typeof(string);
                case 'L':
                    return typeof(bool);
                case 'D':
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        private Encoding DetectEncoding(byte ldid)
        {
            string cpg = Path.ChangeExtension(_Filename, ".cpg");
            if (File.Exists(cpg))
            {
                string name = File.ReadAllText(cpg).Trim();
                Encoding e = TryEncoding(name);
                if (e != null)
                    return e;
            }
            int codepage = CodePageOfLanguageDriver(ldid);
            return TryEncoding(codepage.ToString(CultureInfo.InvariantCulture)) ?? TryEncoding("1252")
                ?? Encoding.GetEncoding("iso-8859-1");
        }

        private static Encoding TryEncoding(string name)
        {
            try
            {
                int cp;
                if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out cp))
                    return Encoding.GetEncoding(cp);
                if (name.StartsWith("ANSI ", StringComparison.OrdinalIgnoreCase) &&
                    int.TryParse(name.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out cp))
                    return Encoding.GetEncoding(cp);
                if (name.StartsWith("88591", StringComparison.Ordinal))
                    return Encoding.GetEncoding("iso-8859-" + name.Substring(5));
                return Encoding.GetEncoding(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Code page of the dBase language-driver id (header byte 29); 0 and unknown ids give the
        /// Windows ANSI Latin code page 1252.
        /// </summary>
        private static int CodePageOfLanguageDriver(byte ldid)
        {
            switch (ldid)
            {
                case 0x01: return 437;
                case 0x02: return 850;
                case 0x03: return 1252;
                case 0x04: return 10000;
                case 0x08: return 865;
                case 0x09: return 437;
                case 0x0A: return 850;
                case 0x0B: return 437;
                case 0x0D: return 437;
                case 0x0E: return 850;
                case 0x0F: return 437;
                case 0x10: return 850;
                case 0x11: return 437;
                case 0x12: return 850;
                case 0x13: return 932;
                case 0x14: return 850;
                case 0x15: return 437;
                case 0x16: return 850;
                case 0x17: return 865;
                case 0x18: return 437;
                case 0x19: return 437;
                case 0x1A: return 850;
                case 0x1B: return 437;
                case 0x1C: return 863;
                case 0x1D: return 850;
                case 0x1F: return 852;
                case 0x22: return 852;
                case 0x23: return 852;
                case 0x24: return 860;
                case 0x25: return 850;
                case 0x26: return 866;
                case 0x37: return 850;
                case 0x40: return 852;
                case 0x4D: return 936;
                case 0x4E: return 949;
                case 0x4F: return 950;
                case 0x50: return 874;
                case 0x57: return 1252;
                case 0x58: return 1252;
                case 0x59: return 1252;
                case 0x64: return 852;
                case 0x65: return 866;
                case 0x66: return 865;
                case 0x67: return 861;
                case 0x6A: return 737;
                case 0x6B: return 857;
                case 0x78: return 950;
                case 0x79: return 949;
                case 0x7A: return 936;
                case 0x7B: return 932;
                case 0x7C: return 874;
                case 0x7D: return 1255;
                case 0x7E: return 1256;
                case 0x87: return 852;
                case 0x88: return 857;
                case 0xC8: return 1250;
                case 0xC9: return 1251;
                case 0xCA: return 1254;
                case 0xCB: return 1253;
                case 0xCC: return 1257;
                default: return 1252;
            }
        }

        /// <summary>
        /// A new, empty table with one column per dBase field (duplicate names get "1" appended).
        /// </summary>
        public FeatureDataTable NewTable
        {
            get
            {
                EnsureHeader();
                FeatureDataTable table = new FeatureDataTable(Path.GetFileNameWithoutExtension(_Filename));
                foreach (DbaseField f in _Fields)
                {
                    string name = f.ColumnName;
                    while (table.Columns.Contains(name))
                        name += "1";
                    table.Columns.Add(name, f.DataType);
                }
                return table;
            }
        }

        /// <summary>
        /// Record oid as a new row of the table (the row is not added to it).
        /// </summary>
        public FeatureDataRow GetFeature(uint oid, FeatureDataTable table)
        {
            FeatureDataRow row = table.NewRow();
            return GetFeature(oid, row);
        }

        /// <summary>
        /// Fills the row's columns, in order, with the values of record oid and sets its OID.
        /// </summary>
        public FeatureDataRow GetFeature(uint oid, FeatureDataRow row)
        {
            object[] values = ReadRecord(oid);
            int n = Math.Min(values.Length, row.Table.Columns.Count);
            for (int i = 0; i < n; i++)
                row[i] = values[i];
            row.OID = oid;
            return row;
        }

        private object[] ReadRecord(uint oid)
        {
            byte[] rec;
            lock (_Lock)
            {
                // A closed reader opens the file for this one read and closes it again, while
                // SharpMap's reader throws an ApplicationException when a record is asked for
                // while the file is closed.
                bool wasOpen = IsOpen;
                if (!wasOpen)
                    Open();
                else if (!_HeaderIsParsed)
                    ParseHeader();
                try
                {
                    if (oid >= _NumberOfRecords)
                        throw new ArgumentOutOfRangeException("oid", "Record " + oid + " is past the end of " + _Filename);
                    _Stream.Seek(_HeaderLength + (long)oid * _RecordLength, SeekOrigin.Begin);
                    rec = new byte[_RecordLength];
                    int read = 0;
                    while (read < rec.Length)
                    {
                        int r = _Stream.Read(rec, read, rec.Length - read);
                        if (r <= 0)
                            break;
                        read += r;
                    }
                }
                finally
                {
                    if (!wasOpen)
                        Close();
                }
            }
            // Byte 0 of the record, the deletion flag, is never read here, so a record marked
            // deleted comes back like any other, while SharpMap returns null for it.
            object[] values = new object[_Fields.Length];
            for (int i = 0; i < _Fields.Length; i++)
                values[i] = ReadValue(rec, _Fields[i]);
            return values;
        }

        private object ReadValue(byte[] rec, DbaseField f)
        {
            if (f.Address + f.Length > rec.Length)
                return DBNull.Value;
            if (f.TypeCode == 'I')
                return BitConverter.ToInt32(rec, f.Address);
            if ((f.TypeCode == 'B' || f.TypeCode == 'O') && f.Length == 8)
                return BitConverter.ToDouble(rec, f.Address);

            string text = _Encoding.GetString(rec, f.Address, f.Length);
            if (f.DataType == typeof(string))
                return text.TrimEnd('\0', ' ').Trim();

            text = text.Trim('\0', ' ');
            if (text.Length == 0 || text.StartsWith("*", StringComparison.Ordinal))
                return DBNull.Value;
            if (f.DataType == typeof(int))
            {
                int v;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                    return v;
                double d;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                    ? (object)(int)d : DBNull.Value;
            }
            if (f.DataType == typeof(double))
            {
                double v;
                return double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                    ? (object)v : DBNull.Value;
            }
            if (f.DataType == typeof(bool))
            {
                char c = char.ToUpperInvariant(text[0]);
                if (c == 'T' || c == 'Y')
                    return true;
                if (c == 'F' || c == 'N')
                    return false;
                return DBNull.Value;
            }
            if (f.DataType == typeof(DateTime))
            {
                DateTime v;
                return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out v)
                    ? (object)v : DBNull.Value;
            }
            return text;
        }
    }
}
