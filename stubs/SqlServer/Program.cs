// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 at the port given first on its
// command line and speaks only the part of TDS 7.4 that Mono's SqlClient uses: PRELOGIN (no TLS), LOGIN7 (the
// password is not checked) and SQL batches. Each batch runs on SQLite, in an in-memory database with SalesLT
// attached, where the SQL script given second on the command line ran at start; result sets go back as NVARCHAR
// columns, and a SQLite error as an ERROR token.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

var db = new SqliteConnection("Data Source=:memory:");
db.Open();
using (var setup = db.CreateCommand())
{
    setup.CommandText = "ATTACH DATABASE ':memory:' AS SalesLT;\n" + File.ReadAllText(args[1]);
    setup.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("SQL Server stand-in at 127.0.0.1," + args[0]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client.GetStream())).Start();
}

void Serve(NetworkStream stream)
{
    using (stream)
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage(stream);
                var reply = new MemoryStream();
                var w = new BinaryWriter(reply);
                if (type == 0x12)
                    // PRELOGIN: VERSION 11.0, ENCRYPTION NOT_SUP
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2 });
                else if (type == 0x10)
                {
                    // LOGINACK: interface T-SQL, TDS 7.4, program name and version
                    w.Write((byte)0xAD);
                    w.Write((ushort)(1 + 4 + 1 + 2 * "SqlServer".Length + 4));
                    w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                    WriteBVarChar(w, "SqlServer");
                    w.Write(new byte[] { 11, 0, 0, 0 });
                    WriteDone(w, 0, 0);
                }
                else if (type == 0x01) // SQL batch: ALL_HEADERS, whose first integer is its length, then the text
                    RunBatch(w, Encoding.Unicode.GetString(data[BitConverter.ToInt32(data, 0)..]));
                else
                    continue;
                Send(stream, reply.ToArray());
            }
        }
        catch (IOException) { }
}

void RunBatch(BinaryWriter w, string sql)
{
    lock (db)
        try
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                w.Write((byte)0x81); // COLMETADATA
                w.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // user type, flags (nullable), NVARCHAR(4000) with collation Latin1_General_CI_AS, name
                    w.Write(0);
                    w.Write((ushort)1);
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                    WriteBVarChar(w, reader.GetName(i));
                }
                long rows = 0;
                for (; reader.Read(); rows++)
                {
                    w.Write((byte)0xD1); // ROW
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(reader.GetValue(i).ToString()!);
                        w.Write((ushort)(value?.Length ?? 0xFFFF));
                        w.Write(value ?? []);
                    }
                }
                WriteDone(w, 0x11, rows); // DONE_MORE | DONE_COUNT
            } while (reader.NextResult());
            WriteDone(w, 0, 0);
        }
        catch (SqliteException e)
        {
            w.Write((byte)0xAA); // ERROR: number, state, class 16, message, server, procedure, line
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * "SqlServer".Length + 1 + 4));
            w.Write(50000 + e.SqliteErrorCode);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)e.Message.Length);
            w.Write(Encoding.Unicode.GetBytes(e.Message));
            WriteBVarChar(w, "SqlServer");
            WriteBVarChar(w, "");
            w.Write(1);
            WriteDone(w, 2, 0); // DONE_ERROR
        }
}

static void WriteBVarChar(BinaryWriter w, string text)
{
    w.Write((byte)text.Length);
    w.Write(Encoding.Unicode.GetBytes(text));
}

static void WriteDone(BinaryWriter w, ushort status, long rows)
{
    w.Write((byte)0xFD);
    w.Write(status);
    w.Write((ushort)0xC1);
    w.Write(rows);
}

// A message may come in several packets; the last has the end-of-message bit (0x01) in its status. The reset bit
// (0x08) of a reused pooled connection changes nothing here.
static (int, byte[]) ReadMessage(Stream stream)
{
    var data = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        data.Write(body);
    } while ((header[1] & 1) == 0);
    return (header[0], data.ToArray());
}

// Replies go back as tabular result packets (0x04) of at most 4096 bytes.
static void Send(Stream stream, byte[] reply)
{
    for (int offset = 0; ; offset += 4088)
    {
        int length = Math.Min(4088, reply.Length - offset);
        bool last = offset + length == reply.Length;
        stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0]);
        stream.Write(reply, offset, length);
        if (last)
            break;
    }
}
