// Stand-in for SQL Server, used on machines without one: reads an RPC request (MS-TDS 2.2.6.6):
// the procedure name or id, then parameters as TYPE_INFO and value, turned into .NET values.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class RpcReader
    {
        private static readonly Encoding s_ansi = GetAnsi();
        private readonly byte[] m_data;
        private int m_pos;

        public RpcReader(byte[] data, int position)
        {
            m_data = data;
            m_pos = position;
        }

        /// <summary>No more parameters: end of data, or the separator of a further RPC in the batch.</summary>
        public bool AtEnd
        {
            get { return m_pos >= m_data.Length || m_data[m_pos] == 0x80 || m_data[m_pos] == 0xFF; }
        }

        private static Encoding GetAnsi()
        {
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding("iso-8859-1");
            }
        }

        public byte Byte()
        {
            return m_data[m_pos++];
        }

        public int UShort()
        {
            int v = BitConverter.ToUInt16(m_data, m_pos);
            m_pos += 2;
            return v;
        }

        private byte[] Take(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(m_data, m_pos, bytes, 0, count);
            m_pos += count;
            return bytes;
        }

        public string BVarChar()
        {
            int chars = Byte();
            return Encoding.Unicode.GetString(Take(chars * 2));
        }

        public string ProcedureName()
        {
            int length = UShort();
            if (length != 0xFFFF) return Encoding.Unicode.GetString(Take(length * 2));
            int id = UShort();
            // Only procedure id 10 gets a name here; SQL Server also accepts the other well-known
            // ids such as sp_prepare and sp_execute, which come back from this stub as plain
            // "procedure id N" text.
            return id == 10 ? "sp_executesql" : "procedure id " + id;
        }

        /// <summary>One TYPE_INFO and its value; null for NULL.</summary>
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)Byte();
                case 0x32: return Byte() != 0;
                case 0x34: return (long)BitConverter.ToInt16(Take(2), 0);
                case 0x38: return (long)BitConverter.ToInt32(Take(4), 0);
                case 0x7F: return BitConverter.ToInt64(Take(8), 0);
                case 0x3B: return (double)BitConverter.ToSingle(Take(4), 0);
                case 0x3E: return BitConverter.ToDouble(Take(8), 0);
                case 0x3D: return DateTimeValue(8);
                case 0x3A: return DateTimeValue(4);
                case 0x3C: return Money(8);
                case 0x7A: return Money(4);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        switch (type)
                        {
                            case 0x24: return new Guid(Take(16));
                            case 0x26:
                                byte[] b = Take(length);
                                return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                            case 0x68: return Byte() != 0;
                            case 0x6D: return length == 4 ? BitConverter.ToSingle(Take(4), 0) : BitConverter.ToDouble(Take(8), 0);
                            case 0x6E: return Money(length);
                            default: return DateTimeValue(length);
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte();
                        Byte();
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        bool positive = Byte() == 1;
                        var part = new int[4];
                        for (int i = 0; i < (length - 1) / 4; i++) part[i] = BitConverter.ToInt32(Take(4), 0);
                        return new decimal(part[0], part[1], part[2], !positive, (byte)scale);
                    }
                case 0x28:
                    {
                        int length = Byte();
                        return length == 0 ? (object)null : new DateTime(1, 1, 1).AddDays(Int24());
                    }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        var time = new byte[8];
                        Buffer.BlockCopy(Take(timeLength), 0, time, 0, timeLength);
                        long ticks = BitConverter.ToInt64(time, 0);
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        if (type == 0x29) return new DateTime(1900, 1, 1).AddTicks(ticks);
                        DateTime value = new DateTime(1, 1, 1).AddDays(Int24()).AddTicks(ticks);
                        if (type == 0x2B) value = value.AddMinutes(BitConverter.ToInt16(Take(2), 0));
                        return value;
                    }
                case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
                    {
                        int max = UShort();
                        bool text = type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF;
                        // The five collation bytes are skipped; SQL Server would use them to
                        // choose the code page of varchar data, while Decode always uses a fixed
                        // Western code page here.
                        if (text) Take(5);
                        byte[] bytes;
                        if (max == 0xFFFF)
                        {
                            bytes = Plp();
                        }
                        else
                        {
                            int length = UShort();
                            bytes = length == 0xFFFF ? null : Take(length);
                        }
                        return Decode(type, bytes);
                    }
                case 0x22: case 0x23: case 0x63:
                    {
                        BitConverter.ToInt32(Take(4), 0);
                        if (type != 0x22) Take(5);
                        int length = BitConverter.ToInt32(Take(4), 0);
                        return Decode(type, length < 0 ? null : Take(length));
                    }
                case 0xF1:
                    {
                        if (Byte() != 0)
                        {
                            // The XML schema collection named here is read and dropped, so typed
                            // XML is not checked against it as SQL Server would check it.
                            BVarChar();
                            BVarChar();
                            Encoding.Unicode.GetString(Take(UShort() * 2));
                        }
                        var xml = (string)Decode(0xE7, Plp());
                        return xml == null ? null : xml.TrimStart('\uFEFF');
                    }
                default:
                    // Types without a case here, such as sql_variant or table-valued parameters,
                    // end in this exception, whereas SQL Server accepts them.
                    throw new InvalidDataException("Parameter type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }
        }

        private static object Decode(byte type, byte[] bytes)
        {
            if (bytes == null) return null;
            switch (type)
            {
                case 0xA7: case 0xAF: case 0x23: return s_ansi.GetString(bytes);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(bytes);
                default: return bytes;
            }
        }

        private byte[] Plp()
        {
            long total = BitConverter.ToInt64(Take(8), 0);
            if (total == -1) return null;
            var buffer = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(Take(4), 0)) != 0) buffer.Write(Take(chunk), 0, chunk);
            return buffer.ToArray();
        }

        private int Int24()
        {
            byte[] b = Take(3);
            return b[0] | (b[1] << 8) | (b[2] << 16);
        }

        private object DateTimeValue(int length)
        {
            var epoch = new DateTime(1900, 1, 1);
            if (length == 4) return epoch.AddDays(BitConverter.ToUInt16(Take(2), 0)).AddMinutes(BitConverter.ToUInt16(Take(2), 0));
            int days = BitConverter.ToInt32(Take(4), 0);
            uint ticks = BitConverter.ToUInt32(Take(4), 0);
            return epoch.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private object Money(int length)
        {
            long value = length == 4 ? BitConverter.ToInt32(Take(4), 0)
                : ((long)BitConverter.ToInt32(Take(4), 0) << 32) | BitConverter.ToUInt32(Take(4), 0);
            return value / 10000m;
        }
    }
}
