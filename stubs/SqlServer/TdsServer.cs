// Replacement for SQL Server, which can't be had on this project's machines: a TDS listener on
// 127.0.0.1, written from what System.Data.SqlClient sends (the public MS-TDS document describes
// the protocol), that hands every SQL batch on to SQLite and sends back what SQLite computed.
// The database that a login names is the SQLite file <database>.db in the data folder.
// Start: dotnet run --project stubs/SqlServer -- <port> <data folder>
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

#endregion

namespace SqlServer
{
    /// <summary>
    /// Listens for TDS clients and serves each connection on its own task.
    /// </summary>
    public class TdsServer
    {
        #region Class Data

        /// <summary>
        /// Collation of the NVARCHAR columns: en-US, case-insensitive, sort id 52 (code page 1252).
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpListener listener;
        private readonly string folder;

        #endregion Class Data

        #region Constructors

        public TdsServer(int port, string folder)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.folder = folder;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The port listened on; a server made with port 0 takes a free one when started.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            Directory.CreateDirectory(args[1]);
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        #endregion Public Methods

        #region Session

        /// <summary>
        /// Answers PRELOGIN, LOGIN7 and SQL batch messages until the client closes the connection.
        /// </summary>
        private void Serve(TcpClient client)
        {
            SqliteConnection db = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    while (true)
                    {
                        byte type;
                        byte[] data = Read(stream, out type);
                        if (type == 0x12)
                        {
                            // VERSION, then ENCRYPTION = 0x02: encryption not supported, so no TLS.
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                        }
                        else if (type == 0x10)
                        {
                            string database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
                            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, database + ".db"), Pooling = false }.ToString());
                            db.Open();
                            Send(stream, LoginAck());
                        }
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(data, 0);
                            Send(stream, Run(db, Encoding.Unicode.GetString(data, headers, data.Length - headers)));
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one with the end-of-message bit.
        /// </summary>
        private static byte[] Read(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>
        /// Sends a reply as tabular result packets of at most 4096 bytes.
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int size = Math.Min(4088, payload.Length - offset);
                byte status = (byte)(offset + size == payload.Length ? 1 : 0);
                stream.Write(new byte[] { 0x04, status, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 });
                stream.Write(payload, offset, size);
                offset += size;
            } while (offset < payload.Length);
        }

        #endregion Session

        #region Tokens

        private static byte[] LoginAck()
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            byte[] name = Encoding.Unicode.GetBytes("SQLite");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + name.Length));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            Done(writer, 0, 0, 0);
            return output.ToArray();
        }

        /// <summary>
        /// Runs a batch on SQLite: a result set for each statement with columns, then a DONE with
        /// the rows that the batch changed; a SQLite error becomes an ERROR token.
        /// </summary>
        private static byte[] Run(SqliteConnection db, string sql)
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            try
            {
                long before = TotalChanges(db);
                int results = 0;
                using (SqliteCommand command = new SqliteCommand(sql, db))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResult(writer, reader);
                            results++;
                        }
                    } while (reader.NextResult());
                }
                long changed = TotalChanges(db) - before;
                Done(writer, results == 0 || changed > 0 ? 0x10 : 0, 0, changed);
            }
            catch (SqliteException e)
            {
                byte[] text = Encoding.Unicode.GetBytes(e.Message);
                writer.Write((byte)0xAA);
                writer.Write((ushort)(14 + text.Length));
                writer.Write(e.SqliteErrorCode);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)(text.Length / 2));
                writer.Write(text);
                writer.Write((ushort)0);
                writer.Write(0);
                Done(writer, 0x02, 0, 0);
            }
            return output.ToArray();
        }

        private static long TotalChanges(SqliteConnection db)
        {
            using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", db))
            {
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Writes COLMETADATA, a ROW per row and a DONE; a column is INTN 8 when every value is an
        /// integer, FLTN 8 when every value is a real, else NVARCHAR.
        /// </summary>
        private static void WriteResult(BinaryWriter writer, SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }

            byte[] types = new byte[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)types.Length);
            for (int c = 0; c < types.Length; c++)
            {
                types[c] = TypeOf(rows, c);
                writer.Write(0);
                writer.Write((ushort)0x0001);
                writer.Write(types[c]);
                if (types[c] == 0xE7)
                {
                    writer.Write((ushort)8000);
                    writer.Write(Collation);
                }
                else
                {
                    writer.Write((byte)8);
                }
                byte[] name = Encoding.Unicode.GetBytes(reader.GetName(c));
                writer.Write((byte)(name.Length / 2));
                writer.Write(name);
            }

            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int c = 0; c < types.Length; c++)
                {
                    if (types[c] == 0xE7)
                    {
                        byte[] text = row[c] is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture));
                        writer.Write((ushort)(text == null ? 0xFFFF : text.Length));
                        writer.Write(text ?? Array.Empty<byte>());
                    }
                    else if (row[c] is DBNull)
                    {
                        writer.Write((byte)0);
                    }
                    else
                    {
                        writer.Write((byte)8);
                        if (row[c] is long integer)
                        {
                            writer.Write(integer);
                        }
                        else
                        {
                            writer.Write((double)row[c]);
                        }
                    }
                }
            }
            Done(writer, 0x11, 0xC1, rows.Count);
        }

        private static byte TypeOf(List<object[]> rows, int column)
        {
            Type kind = null;
            foreach (object[] row in rows)
            {
                if (row[column] is DBNull)
                {
                    continue;
                }
                if (kind != null && kind != row[column].GetType())
                {
                    return 0xE7;
                }
                kind = row[column].GetType();
            }
            return (byte)(kind == typeof(long) ? 0x26 : kind == typeof(double) ? 0x6D : 0xE7);
        }

        private static void Done(BinaryWriter writer, int status, int command, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write((ushort)status);
            writer.Write((ushort)command);
            writer.Write(count);
        }

        #endregion Tokens
    }
}
