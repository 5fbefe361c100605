// Stand-in for SQL Server, for tries and tests only: the part of TDS that System.Data.SqlClient
// needs to log in and run batches, on loopback, with no encryption and any user and password.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerStub
{
    public class TdsServer : IDisposable
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Reply = 0x04;
        const int PacketSize = 4096;

        readonly TcpListener listener;
        public Catalog Catalog { get; } = new Catalog();
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Listens on 127.0.0.1 at once; port 0 takes a free one.
        /// </summary>
        public TdsServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            client.NoDelay = true;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null) return;
                        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        if (type == PreLogin) WritePreLogin(w);
                        else if (type == Login7) WriteLoginAck(w);
                        else if (type == SqlBatch)
                        {
                            // The batch text follows ALL_HEADERS, whose first four bytes are its length.
                            int headers = BitConverter.ToInt32(message, 0);
                            WriteResults(w, Encoding.Unicode.GetString(message, headers, message.Length - headers));
                        }
                        else WriteResults(w, "unsupported TDS message " + type);
                        Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(stream, header)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(stream, body)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return message.ToArray();
            }
        }

        static bool ReadFull(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
            }
            return true;
        }

        static void Send(Stream stream, byte[] payload)
        {
            byte packet = 1;
            for (int offset = 0; ; offset += PacketSize - 8)
            {
                int size = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + size >= payload.Length;
                // The SPID in the header is always 0; SQL Server puts the session id there.
                stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 }, 0, 8);
                stream.Write(payload, offset, size);
                if (last) break;
            }
        }

        static void WritePreLogin(BinaryWriter w)
        {
            // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator.
            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
        }

        static void WriteLoginAck(BinaryWriter w)
        {
            byte[] name = Encoding.Unicode.GetBytes("SqlServerStub");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            // No ENVCHANGE tokens for the database, language or packet size come before this DONE,
            // although SQL Server sends them at login.
            WriteDone(w, 0, 0);
        }

        static void WriteDone(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }

        void WriteResults(BinaryWriter w, string sql)
        {
            var results = Catalog.Execute(sql);
            if (results.Count == 0) WriteDone(w, 0, 0);
            for (int r = 0; r < results.Count; r++)
            {
                Result result = results[r];
                ushort more = (ushort)(r < results.Count - 1 ? 1 : 0);
                if (result.Error != null)
                {
                    WriteError(w, result.ErrorNumber, result.Error);
                    WriteDone(w, (ushort)(more | 2), 0);
                }
                else if (result.Rows == null) WriteDone(w, more, 0);
                else
                {
                    WriteColumns(w, result);
                    foreach (object[] row in result.Rows) WriteRow(w, result, row);
                    WriteDone(w, (ushort)(more | 0x10), result.Rows.Count);
                }
            }
        }

        static void WriteError(BinaryWriter w, int number, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message), server = Encoding.Unicode.GetBytes("SqlServerStub");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
        }

        /// <summary>
        /// Nullable INTN(4) or NVARCHAR(4000) columns, with a Latin1_General_CI_AS collation.
        /// </summary>
        static void WriteColumns(BinaryWriter w, Result result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Columns.Count);
            for (int i = 0; i < result.Columns.Count; i++)
            {
                w.Write(0);
                w.Write((ushort)1);
                if (result.IsInt[i]) w.Write(new byte[] { 0x26, 4 });
                else w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                w.Write((byte)result.Columns[i].Length);
                w.Write(Encoding.Unicode.GetBytes(result.Columns[i]));
            }
        }

        static void WriteRow(BinaryWriter w, Result result, object[] row)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                if (result.IsInt[i])
                {
                    if (row[i] == null) w.Write((byte)0);
                    else { w.Write((byte)4); w.Write(Convert.ToInt32(row[i])); }
                }
                else if (row[i] == null) w.Write((ushort)0xFFFF);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(row[i].ToString());
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
        }
    }
}
