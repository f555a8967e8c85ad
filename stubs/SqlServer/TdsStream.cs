// Stand-in for SQL Server, used on machines without one: TDS packet framing and token writing
// (MS-TDS 2.2.3 packet header, 2.2.7 tokens), only what SqlClient's answers need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>TDS packet types and token bytes used by the stand-in.</summary>
    internal static class Tds
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06,
            TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;

        public const byte ReturnStatus = 0x79, ColMetadata = 0x81, Error = 0xAA, Info = 0xAB, LoginAck = 0xAD,
            Row = 0xD1, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 1033, ignore case/kana/width, sort id 52 (code page 1252).</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    }

    /// <summary>One request read from the client: its packet type, status and whole payload.</summary>
    internal sealed class TdsMessage
    {
        public byte Type;
        public byte Status;
        public byte[] Data;

        /// <summary>RESETCONNECTION or RESETCONNECTIONSKIPTRAN: a pooled connection is reused.</summary>
        public bool ResetConnection { get { return (Status & 0x18) != 0; } }
    }

    /// <summary>Reads and writes TDS messages on the client's stream.</summary>
    internal sealed class TdsStream
    {
        private readonly Stream m_stream;

        public int PacketSize { get; set; }

        public TdsStream(Stream stream)
        {
            m_stream = stream;
            PacketSize = 4096;
        }

        /// <summary>Reads packets up to the end-of-message one; null when the client has gone.</summary>
        public TdsMessage Read()
        {
            var header = new byte[8];
            var data = new MemoryStream();
            var message = new TdsMessage();
            do
            {
                if (!ReadFully(header, 8)) return null;
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadFully(body, body.Length)) return null;
                if (data.Length == 0)
                {
                    message.Type = header[0];
                    message.Status = header[1];
                }
                data.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            message.Data = data.ToArray();
            return message;
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = m_stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        /// <summary>Sends one message, split into packets of the negotiated size.</summary>
        public void Write(byte type, byte[] data)
        {
            int chunk = PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                m_stream.Write(packet, 0, packet.Length);
                offset += n;
            }
            while (offset < data.Length);
            m_stream.Flush();
        }
    }

    /// <summary>Builds the tokens of one tabular result message (little-endian as TDS wants).</summary>
    internal sealed class TokenWriter
    {
        private readonly MemoryStream m_buffer = new MemoryStream();

        public byte[] ToArray()
        {
            return m_buffer.ToArray();
        }

        public void Byte(byte value)
        {
            m_buffer.WriteByte(value);
        }

        public void Bytes(byte[] value)
        {
            m_buffer.Write(value, 0, value.Length);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void Int(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void Long(long value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>B_VARCHAR: one byte of char count, then UCS-2.</summary>
        public void BVarChar(string value)
        {
            value = value ?? "";
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>US_VARCHAR: two bytes of char count, then UCS-2.</summary>
        public void UsVarChar(string value)
        {
            value = value ?? "";
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Writes a token whose body starts with a two-byte length.</summary>
        public void Token(byte token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            Byte(token);
            UShort(bytes.Length);
            Bytes(bytes);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Token(Tds.EnvChange, w =>
            {
                w.Byte(type);
                w.BVarChar(newValue);
                w.BVarChar(oldValue);
            });
        }

        public void Message(bool error, int number, byte severity, string text, string server)
        {
            Token(error ? Tds.Error : Tds.Info, w =>
            {
                w.Int(number);
                w.Byte(1);
                w.Byte(severity);
                w.UsVarChar(text);
                w.BVarChar(server);
                w.BVarChar("");
                w.Int(1);
            });
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(rows);
        }
    }
}
