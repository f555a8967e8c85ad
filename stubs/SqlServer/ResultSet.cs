// Stand-in for SQL Server, used on machines without one: a result set read from SQLite, typed the
// way SQL Server would type it (from the declared column types, else from the values) and written
// as COLMETADATA and ROW tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal enum SqlKind
    {
        TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, Decimal, DateTime, Guid, NVarChar, VarBinary, Unknown
    }

    internal sealed class ResultColumn
    {
        public string Name;
        public SqlKind Kind;
        /// <summary>nvarchar length in characters; 0 is nvarchar(max).</summary>
        public int MaxChars;
        public byte Scale;
    }

    internal sealed class ResultSet
    {
        public readonly List<ResultColumn> Columns = new List<ResultColumn>();
        public readonly List<object[]> Rows = new List<object[]>();

        /// <summary>How dates are stored (GETDATE(), DateTime parameters): an expression of them is a datetime.</summary>
        private static readonly Regex s_dateText = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d+)?$");
        private static readonly DateTime s_sqlEpoch = new DateTime(1900, 1, 1);

        /// <summary>The SQL Server type of a declared SQLite column type ("" when there is none).</summary>
        public static ResultColumn FromDeclaredType(string name, string declared)
        {
            var column = new ResultColumn { Name = name, Kind = SqlKind.Unknown };
            Match m = Regex.Match(declared ?? "", @"^\s*([A-Za-z_ ]*?)\s*(\(\s*(\w+)\s*(,\s*(\d+)\s*)?\))?\s*$");
            string type = m.Groups[1].Value.ToLowerInvariant();
            int length;
            switch (type)
            {
                case "tinyint": column.Kind = SqlKind.TinyInt; break;
                case "smallint": column.Kind = SqlKind.SmallInt; break;
                case "int": column.Kind = SqlKind.Int; break;
                case "bigint": column.Kind = SqlKind.BigInt; break;
                case "bit": case "boolean": column.Kind = SqlKind.Bit; break;
                case "real": column.Kind = SqlKind.Real; break;
                case "float": case "double": case "double precision": column.Kind = SqlKind.Float; break;
                case "decimal": case "numeric":
                    column.Kind = SqlKind.Decimal;
                    column.Scale = (byte)(m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0);
                    break;
                // money and smallmoney go out as decimal(38,4) here, unlike SQL Server, which
                // sends them with its own money types.
                case "money": case "smallmoney": column.Kind = SqlKind.Decimal; column.Scale = 4; break;
                // date, datetime2 and smalldatetime all go out as an 8-byte datetime here, unlike
                // SQL Server, which sends each as its own TDS type, so a datetime2 value loses
                // precision finer than 1/300 second.
                case "datetime": case "datetime2": case "smalldatetime": case "date": column.Kind = SqlKind.DateTime; break;
                case "uniqueidentifier": case "guid": column.Kind = SqlKind.Guid; break;
                case "binary": case "varbinary": case "image": case "blob": case "timestamp": case "rowversion":
                    column.Kind = SqlKind.VarBinary; break;
                // char and varchar columns are sent as nvarchar here, whereas SQL Server sends
                // non-Unicode columns as varchar in their collation's code page.
                case "char": case "nchar": case "varchar": case "nvarchar":
                    column.Kind = SqlKind.NVarChar;
                    if (int.TryParse(m.Groups[3].Value, out length) && length <= 4000) column.MaxChars = length;
                    break;
                case "": case "integer": case "numeric affinity": break;
                default: column.Kind = SqlKind.NVarChar; break;
            }
            return column;
        }

        /// <summary>Settles columns without a declared type from their values, and converts every value;
        /// a column whose values do not fit its type is sent as nvarchar.</summary>
        public void Complete()
        {
            for (int c = 0; c < Columns.Count; c++)
            {
                ResultColumn column = Columns[c];
                if (column.Kind == SqlKind.Unknown) column.Kind = KindOfValues(c);
                if (!TryConvertColumn(c, column.Kind))
                {
                    column.Kind = SqlKind.NVarChar;
                    column.MaxChars = 0;
                    TryConvertColumn(c, SqlKind.NVarChar);
                }
                if (column.Kind == SqlKind.NVarChar && column.MaxChars > 0)
                {
                    foreach (object[] row in Rows)
                    {
                        var s = row[c] as string;
                        if (s != null && s.Length > column.MaxChars) column.MaxChars = 0;
                    }
                }
            }
        }

        private SqlKind KindOfValues(int c)
        {
            SqlKind kind = SqlKind.Unknown;
            foreach (object[] row in Rows)
            {
                object v = row[c];
                SqlKind k;
                if (v == null || v is DBNull) continue;
                if (v is long || v is int || v is short || v is byte)
                {
                    long l = Convert.ToInt64(v);
                    k = l >= int.MinValue && l <= int.MaxValue ? SqlKind.Int : SqlKind.BigInt;
                }
                else if (v is double || v is float) k = SqlKind.Float;
                else if (v is decimal) return SqlKind.Float;
                else if (v is byte[]) return SqlKind.VarBinary;
                else if (v is bool) k = SqlKind.Bit;
                else if (v is DateTime) k = SqlKind.DateTime;
                else if (v is Guid) k = SqlKind.Guid;
                else if (v is string && s_dateText.IsMatch((string)v)) k = SqlKind.DateTime;
                else return SqlKind.NVarChar;
                if (kind == SqlKind.Unknown || k == SqlKind.BigInt || (k == SqlKind.Float && kind != SqlKind.BigInt)) kind = k;
            }
            return kind == SqlKind.Unknown ? SqlKind.Int : kind;
        }

        private bool TryConvertColumn(int c, SqlKind kind)
        {
            var converted = new object[Rows.Count];
            for (int r = 0; r < Rows.Count; r++)
            {
                object v = Rows[r][c];
                if (v == null || v is DBNull) continue;
                try
                {
                    converted[r] = ConvertValue(v, kind);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            for (int r = 0; r < Rows.Count; r++) Rows[r][c] = converted[r];
            return true;
        }

        private static object ConvertValue(object v, SqlKind kind)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case SqlKind.TinyInt: return Convert.ToByte(v, inv);
                case SqlKind.SmallInt: return Convert.ToInt16(v, inv);
                case SqlKind.Int: return Convert.ToInt32(v, inv);
                case SqlKind.BigInt: return Convert.ToInt64(v, inv);
                case SqlKind.Bit:
                    if (v is string) return ((string)v).Trim() == "1" || bool.Parse((string)v);
                    return Convert.ToBoolean(v, inv);
                case SqlKind.Real: return Convert.ToSingle(v, inv);
                case SqlKind.Float: return Convert.ToDouble(v, inv);
                case SqlKind.Decimal: return Convert.ToDecimal(v, inv);
                case SqlKind.DateTime:
                    if (v is string) return DateTime.Parse((string)v, inv);
                    return Convert.ToDateTime(v, inv);
                case SqlKind.Guid:
                    if (v is Guid) return v;
                    if (v is byte[]) return new Guid((byte[])v);
                    return Guid.Parse(v.ToString());
                case SqlKind.VarBinary:
                    if (v is byte[]) return v;
                    if (v is Guid) return ((Guid)v).ToByteArray();
                    return Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default:
                    if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", inv);
                    if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
                    if (v is bool) return (bool)v ? "1" : "0";
                    if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
                    return Convert.ToString(v, inv);
            }
        }

        /// <summary>COLMETADATA then one ROW per row.</summary>
        public void Write(TokenWriter w)
        {
            w.Byte(Tds.ColMetadata);
            w.UShort(Columns.Count);
            foreach (ResultColumn column in Columns)
            {
                // UserType 0 and flags 0x0009 for every column, so each is reported nullable
                // whatever its declaration, unlike SQL Server, which reports each column's own
                // nullability.
                w.Int(0);
                w.UShort(0x0009);
                WriteTypeInfo(w, column);
                w.BVarChar(column.Name);
            }
            foreach (object[] row in Rows)
            {
                w.Byte(Tds.Row);
                for (int c = 0; c < Columns.Count; c++) WriteValue(w, Columns[c], row[c]);
            }
        }

        private static void WriteTypeInfo(TokenWriter w, ResultColumn column)
        {
            switch (column.Kind)
            {
                case SqlKind.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case SqlKind.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case SqlKind.Int: w.Byte(0x26); w.Byte(4); break;
                case SqlKind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case SqlKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case SqlKind.Real: w.Byte(0x6D); w.Byte(4); break;
                case SqlKind.Float: w.Byte(0x6D); w.Byte(8); break;
                // Precision is always 38 here, while SQL Server reports the precision the column
                // declares.
                case SqlKind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(column.Scale); break;
                case SqlKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case SqlKind.Guid: w.Byte(0x24); w.Byte(16); break;
                case SqlKind.VarBinary: w.Byte(0xA5); w.UShort(0xFFFF); break;
                default:
                    w.Byte(0xE7);
                    w.UShort(column.MaxChars == 0 ? 0xFFFF : column.MaxChars * 2);
                    w.Bytes(Tds.Collation);
                    break;
            }
        }

        private static void WriteValue(TokenWriter w, ResultColumn column, object v)
        {
            bool plp = column.Kind == SqlKind.VarBinary || (column.Kind == SqlKind.NVarChar && column.MaxChars == 0);
            if (v == null)
            {
                if (plp) w.Long(-1);
                else if (column.Kind == SqlKind.NVarChar) w.UShort(0xFFFF);
                else w.Byte(0);
                return;
            }
            switch (column.Kind)
            {
                case SqlKind.TinyInt: w.Byte(1); w.Byte((byte)v); break;
                case SqlKind.SmallInt: w.Byte(2); w.Bytes(BitConverter.GetBytes((short)v)); break;
                case SqlKind.Int: w.Byte(4); w.Int((int)v); break;
                case SqlKind.BigInt: w.Byte(8); w.Long((long)v); break;
                case SqlKind.Bit: w.Byte(1); w.Byte((byte)((bool)v ? 1 : 0)); break;
                case SqlKind.Real: w.Byte(4); w.Bytes(BitConverter.GetBytes((float)v)); break;
                case SqlKind.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes((double)v)); break;
                case SqlKind.Decimal:
                    {
                        decimal d = (decimal)v, unscaled = Math.Abs(d);
                        for (int i = 0; i < column.Scale; i++) unscaled *= 10m;
                        int[] bits = decimal.GetBits(decimal.Round(unscaled));
                        w.Byte(17);
                        w.Byte((byte)(d < 0 ? 0 : 1));
                        w.Int(bits[0]); w.Int(bits[1]); w.Int(bits[2]); w.Int(0);
                        break;
                    }
                case SqlKind.DateTime:
                    {
                        var t = (DateTime)v;
                        // Dates before 1900-01-01 are clamped to that day, unlike SQL Server,
                        // whose datetime reaches back to 1753 with a negative day count.
                        if (t < s_sqlEpoch) t = s_sqlEpoch;
                        TimeSpan since = t - s_sqlEpoch;
                        w.Byte(8);
                        w.Int(since.Days);
                        w.Int((int)Math.Round((since - TimeSpan.FromDays(since.Days)).Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    }
                case SqlKind.Guid: w.Byte(16); w.Bytes(((Guid)v).ToByteArray()); break;
                default:
                    {
                        byte[] bytes = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                        if (!plp)
                        {
                            w.UShort(bytes.Length);
                            w.Bytes(bytes);
                            break;
                        }
                        w.Long(bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Int(bytes.Length);
                            w.Bytes(bytes);
                        }
                        w.Int(0);
                        break;
                    }
            }
        }
    }
}
