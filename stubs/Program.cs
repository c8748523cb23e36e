// Stand-in for SQL Server, so that LmsDal can run where SQL Server can't: a small server that speaks
// only the TDS that System.Data.SqlClient uses for CommandType.StoredProcedure calls (pre-login
// without encryption, login, RPC with int, nvarchar and datetime parameters) and hands each call on
// to MariaDB as `SET @Name = ?, ...; CALL name();`. It checks no password, holds no data of its own
// and knows no procedure by name. Settings: LMS_TDS_PORT (default 1433) and LMS_MARIADB (a
// MySqlConnector connection string with AllowUserVariables=true).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    public class Program
    {
        static readonly string mariaDb = Environment.GetEnvironmentVariable("LMS_MARIADB")
            ?? "Server=127.0.0.1;User ID=lms;Password=lms;Database=LMS;AllowUserVariables=true";
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main()
        {
            int port = Convert.ToInt32(Environment.GetEnvironmentVariable("LMS_TDS_PORT") ?? "1433");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null) { return; }
                        // Any other message type, such as a plain text command batch, ends the
                        // connection with no reply, where SQL Server would run it. The client sees
                        // the connection drop instead of getting a result.
                        if (type == 0x12) { Send(stream, PreLoginReply()); }
                        else if (type == 0x10) { Send(stream, LoginReply()); }
                        else if (type == 0x03) { Send(stream, Call(message)); }
                        else { return; }
                    }
                }
                catch (IOException) { }
            }
        }

        // Joins the payloads of a message's packets; null when the client has gone.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header)) { return null; }
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, payload)) { return null; }
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) { return false; }
                read += n;
            }
            return true;
        }

        static void Send(Stream stream, byte[] payload)
        {
            const int chunk = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[8 + length];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
        }

        static byte[] PreLoginReply()
        {
            return new byte[] { 0x00, 0x00, 0x10, 0x00, 0x06, 0x01, 0x00, 0x16, 0x00, 0x01,
                0x04, 0x00, 0x17, 0x00, 0x01, 0xFF, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02, 0x00 };
        }

        static byte[] LoginReply()
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter w = new BinaryWriter(reply);
            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
            w.Write(collation);
            w.Write((byte)0x00);
            string program = "LMS stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, program);
            w.Write(new byte[] { 0x10, 0x00, 0x00, 0x00 });
            WriteDone(w, 0xFD, 0x0000, 0x0000, 0);
            return reply.ToArray();
        }

        // An RPC request: the procedure's name, then its parameters, run on MariaDB.
        static byte[] Call(byte[] m)
        {
            int pos = BitConverter.ToInt32(m, 0);
            int nameLength = BitConverter.ToUInt16(m, pos);
            string proc = Encoding.Unicode.GetString(m, pos + 2, nameLength * 2);
            pos += 2 + nameLength * 2 + 2;
            MemoryStream reply = new MemoryStream();
            BinaryWriter w = new BinaryWriter(reply);
            try
            {
                StringBuilder sql = new StringBuilder();
                List<object> values = new List<object>();
                while (pos < m.Length)
                {
                    string name = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
                    pos += 1 + m[pos] * 2 + 1;
                    if (!Regex.IsMatch(name, @"^@\w+$")) { throw new ArgumentException("Bad parameter name " + name); }
                    sql.Append(values.Count == 0 ? "SET " : ", ").Append(name).Append(" = ?");
                    values.Add(ReadValue(m, ref pos));
                }
                if (values.Count > 0) { sql.Append("; "); }
                sql.Append("CALL `").Append(proc.Replace("`", "``")).Append("`();");
                using (MySqlConnection con = new MySqlConnection(mariaDb))
                {
                    con.Open();
                    MySqlCommand cmd = new MySqlCommand(sql.ToString(), con);
                    foreach (object value in values)
                    {
                        cmd.Parameters.Add(new MySqlParameter { Value = value });
                    }
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (rdr.FieldCount > 0) { WriteResult(w, rdr); }
                        } while (rdr.NextResult());
                        if (rdr.RecordsAffected > 0) { WriteDone(w, 0xFF, 0x0011, 0x00C5, rdr.RecordsAffected); }
                    }
                }
                w.Write(new byte[] { 0x79, 0x00, 0x00, 0x00, 0x00 });
                WriteDone(w, 0xFE, 0x0000, 0x0000, 0);
            }
            catch (Exception e)
            {
                reply = new MemoryStream();
                w = new BinaryWriter(reply);
                // Error numbers are MariaDB's, or 50000 for any other failure. SqlException.Number
                // therefore differs from what SQL Server reports for the same fault, such as a
                // missing procedure.
                int number = e is MySqlException ? ((MySqlException)e).Number : 50000;
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + 1 + proc.Length * 2 + 4));
                w.Write(number);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                WriteBVarChar(w, "");
                WriteBVarChar(w, proc);
                w.Write(1);
                WriteDone(w, 0xFE, 0x0002, 0x0000, 0);
            }
            return reply.ToArray();
        }

        static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos];
            if (type == 0x26 || type == 0x6F)
            {
                int length = m[pos + 2];
                int start = pos + 3;
                pos = start + length;
                if (length == 0) { return DBNull.Value; }
                if (type == 0x6F)
                {
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, start))
                        .AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, start + 4) / 0.3));
                }
                if (length == 8) { return BitConverter.ToInt64(m, start); }
                if (length == 4) { return BitConverter.ToInt32(m, start); }
            }
            else if (type == 0xE7)
            {
                int length = BitConverter.ToUInt16(m, pos + 8);
                pos += 10;
                if (length == 0xFFFF) { return DBNull.Value; }
                pos += length;
                return Encoding.Unicode.GetString(m, pos - length, length);
            }
            throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported");
        }

        static void WriteResult(BinaryWriter w, MySqlDataReader rdr)
        {
            w.Write((byte)0x81);
            w.Write((ushort)rdr.FieldCount);
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                Type type = rdr.GetFieldType(i);
                if (type == typeof(int)) { w.Write(new byte[] { 0x26, 0x04 }); }
                else if (type == typeof(long)) { w.Write(new byte[] { 0x26, 0x08 }); }
                else if (type == typeof(DateTime)) { w.Write(new byte[] { 0x6F, 0x08 }); }
                else { w.Write(new byte[] { 0xE7, 0x40, 0x1F }); w.Write(collation); }
                WriteBVarChar(w, rdr.GetName(i));
            }
            long rows = 0;
            while (rdr.Read())
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    Type type = rdr.GetFieldType(i);
                    object value = rdr.GetValue(i);
                    if (type == typeof(int) || type == typeof(long) || type == typeof(DateTime))
                    {
                        if (value is DBNull) { w.Write((byte)0); }
                        else if (value is int) { w.Write((byte)4); w.Write((int)value); }
                        else if (value is long) { w.Write((byte)8); w.Write((long)value); }
                        else
                        {
                            DateTime d = (DateTime)value;
                            w.Write((byte)8);
                            w.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                            w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                        }
                    }
                    else if (value is DBNull) { w.Write((ushort)0xFFFF); }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
                rows++;
            }
            WriteDone(w, 0xFF, 0x0011, 0x00C1, rows);
        }

        static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }
    }
}
