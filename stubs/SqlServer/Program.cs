// Stand-in for SQL Server, which can't be had here (and no served package runs SPBGCS's T-SQL: full-text
// catalogs, sys.* views, TRY/CATCH, sp_executesql). A plain stand-in that lets the program's code run:
// it speaks TDS 7.4 on 127.0.0.1 to System.Data.SqlClient without encryption, keeps the databases it is
// asked to create (CREATE DATABASE) in its data folder, answers the sys.databases lookup from them, and
// appends every other batch or RPC call (statement text and parameter values) as one JSON line to the
// journal of the connection's database, DATA/<database>/journal.jsonl, answered with one row affected
// for each INSERT statement it holds. It interprets no other T-SQL.
//
// Usage: SqlServer PORT DATA_FOLDER

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SqlServerStandIn;

int port = int.Parse(args[0]);
Catalog catalog = new Catalog(args[1]);
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, catalog).Run());
}

namespace SqlServerStandIn
{
    /// <summary>The databases created so far (DATA/databases.json) and their journals.</summary>
    public class Catalog
    {
        private readonly string m_folder;
        private readonly string m_file;
        private readonly Dictionary<string, int> m_databases;

        public Catalog(string folder)
        {
            m_folder = folder;
            m_file = Path.Combine(folder, "databases.json");
            Directory.CreateDirectory(folder);
            m_databases = File.Exists(m_file)
                ? new Dictionary<string, int>(JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(m_file)), StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "master", 1 } };
        }

        public int? Id(string name)
        {
            lock (m_databases)
            {
                return m_databases.TryGetValue(name, out int id) ? id : null;
            }
        }

        /// <summary>Adds the database; false when it exists already.</summary>
        public bool Create(string name)
        {
            lock (m_databases)
            {
                if (m_databases.ContainsKey(name))
                {
                    return false;
                }
                m_databases[name] = Math.Max(4, m_databases.Values.Max()) + 1;
                File.WriteAllText(m_file, JsonSerializer.Serialize(m_databases));
                Directory.CreateDirectory(Path.Combine(m_folder, name));
                return true;
            }
        }

        public void Journal(string database, string text, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            string line = JsonSerializer.Serialize(new
            {
                time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                text,
                parameters = parameters.ToDictionary(pair => pair.Key, pair => pair.Value)
            }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            lock (m_databases)
            {
                Directory.CreateDirectory(Path.Combine(m_folder, database));
                File.AppendAllText(Path.Combine(m_folder, database, "journal.jsonl"), line + "\n");
            }
        }
    }

    /// <summary>One client connection: TDS messages in, token streams out.</summary>
    public class Session
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort CommandSelect = 0xC1, CommandInsert = 0xC3;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        private static readonly Regex CreateDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+(?:\[((?:[^\]]|\]\])+)\]|(\w+))", RegexOptions.IgnoreCase);
        private static readonly Regex DatabaseLookup = new Regex(@"^\s*SELECT\s+database_id\s+FROM\s+sys\.databases\s+WHERE\s+Name\s*=\s*(@\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Insert = new Regex(@"\bINSERT\s+INTO\b", RegexOptions.IgnoreCase);

        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;
        private readonly Catalog m_catalog;
        private int m_packetSize = 4096;
        private string m_database = "master";

        public Session(TcpClient client, Catalog catalog)
        {
            m_client = client;
            m_stream = client.GetStream();
            m_catalog = catalog;
        }

        public void Run()
        {
            using (m_client)
            {
                try
                {
                    while (Receive(out byte type, out byte[] message))
                    {
                        Tokens reply = new Tokens();
                        bool close = false;
                        switch (type)
                        {
                            case PreLogin: Send(PreLoginReply()); continue;
                            case Login7: close = !LogIn(message, reply); break;
                            case SqlBatch: Execute(Text(message, SkipHeaders(message), message.Length), new List<KeyValuePair<string, string>>(), false, reply); break;
                            case Rpc: Call(message, reply); break;
                            case Attention: reply.Done(0xFD, DoneAttention, 0, 0); break;
                            // Transaction manager requests, which SqlClient sends for
                            // SqlTransaction begin, commit and rollback, end the connection here
                            // with an error, where SQL Server runs them.
                            default: reply.Error(16, "Unsupported TDS message type " + type); reply.Done(0xFD, DoneError, 0, 0); close = true; break;
                        }
                        Send(reply.ToArray());
                        if (close)
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Reads one message, joining its packets; false at the end of the connection.</summary>
        private bool Receive(out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            type = 0;
            byte status;
            do
            {
                byte[] header = new byte[8];
                if (!ReadExactly(header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                status = header[1];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(payload))
                {
                    message = null;
                    return false;
                }
                body.Write(payload);
            }
            while ((status & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = m_stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        /// <summary>Sends a reply message in packets of the negotiated size.</summary>
        private void Send(byte[] message)
        {
            int chunk = m_packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < message.Length; offset += chunk)
            {
                int length = Math.Min(chunk, message.Length - offset);
                bool last = offset + length >= message.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Array.Copy(message, offset, packet, 8, length);
                m_stream.Write(packet);
            }
        }

        /// <summary>PRELOGIN answer: version 15.0, encryption not supported, no MARS.</summary>
        private static byte[] PreLoginReply()
        {
            // Encryption is answered as not supported, so a client that demands encryption cannot
            // connect, whereas SQL Server can offer TLS.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 0x00 } };
            MemoryStream reply = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                reply.Write(option);
            }
            return reply.ToArray();
        }

        /// <summary>LOGIN7: any login, into master or a database created before.</summary>
        private bool LogIn(byte[] login, Tokens reply)
        {
            // The user name and password are not read, so any login is let in, unlike SQL Server,
            // which checks them and refuses a bad one with error 18456.
            m_packetSize = Math.Clamp(BitConverter.ToInt32(login, 8), 512, 32767);
            string database = LoginText(login, 68);
            if (database != "" && m_catalog.Id(database) == null)
            {
                reply.Error(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
                reply.Done(0xFD, DoneError, 0, 0);
                return false;
            }
            m_database = database == "" ? "master" : database;
            reply.EnvChange(1, Tokens.BVarChar(m_database), Tokens.BVarChar("master"));
            reply.EnvChange(7, new[] { (byte)Collation.Length }.Concat(Collation).ToArray(), new byte[] { 0 });
            reply.EnvChange(4, Tokens.BVarChar(m_packetSize.ToString()), Tokens.BVarChar("4096"));
            reply.LoginAck("Microsoft SQL Server");
            reply.Done(0xFD, 0, 0, 0);
            return true;
        }

        /// <summary>An RPC request: sp_executesql (its statement and parameter values), or a named procedure.</summary>
        private void Call(byte[] message, Tokens reply)
        {
            int position = SkipHeaders(message);
            ushort nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                ushort id = BitConverter.ToUInt16(message, position);
                procedure = id == 10 ? "sp_executesql" : "procedure " + id;
                position += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                position += nameLength * 2;
            }
            position += 2;   // option flags
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            while (position < message.Length)
            {
                int nameChars = message[position++];
                string name = Encoding.Unicode.GetString(message, position, nameChars * 2);
                position += nameChars * 2 + 1;   // name, status flags
                parameters.Add(new KeyValuePair<string, string>(name, Value(message, ref position)));
            }
            if (procedure == "sp_executesql" && parameters.Count >= 1)
            {
                Execute(parameters[0].Value, parameters.Skip(2).ToList(), true, reply);
            }
            else
            {
                // Named procedures are not run: the call is journalled as EXEC with its parameters
                // and reports return status 0 with no output parameters.
                Execute("EXEC " + procedure, parameters, true, reply);
            }
        }

        /// <summary>Answers a statement: CREATE DATABASE and the sys.databases lookup are done, all else journalled.</summary>
        private void Execute(string text, List<KeyValuePair<string, string>> parameters, bool rpc, Tokens reply)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            Match create = CreateDatabase.Match(text);
            Match lookup = DatabaseLookup.Match(text);
            if (create.Success)
            {
                // Only the name is taken; any file, size or collation options after it are
                // ignored, and no data files are made.
                string name = create.Groups[1].Success ? create.Groups[1].Value.Replace("]]", "]") : create.Groups[2].Value;
                if (m_catalog.Create(name))
                {
                    reply.Done(done, 0, 0, 0);
                }
                else
                {
                    reply.Error(1801, "Database '" + name + "' already exists. Choose a different database name.", 16);
                    reply.Done(done, DoneError, 0, 0);
                }
            }
            else if (lookup.Success)
            {
                string name = parameters.FirstOrDefault(p => string.Equals(p.Key, lookup.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Value ?? "";
                int? id = m_catalog.Id(name);
                reply.IntColumn("database_id");
                if (id != null)
                {
                    reply.IntRow(id.Value);
                }
                reply.Done(done, DoneCount, CommandSelect, id == null ? 0 : 1);
            }
            else
            {
                // Nothing here is executed: the statement is only journalled and succeeds, so bad
                // T-SQL gives no error, and a SELECT other than the database lookup returns no
                // columns or rows.
                m_catalog.Journal(m_database, text, parameters);
                // The rows affected are the count of INSERT INTO phrases, one per phrase, so a
                // multi-row VALUES list or an INSERT ... SELECT reports 1, and UPDATE or DELETE
                // report none; SQL Server reports the real rows for each statement.
                int inserts = Insert.Matches(text).Count;
                reply.Done(done, inserts > 0 ? DoneCount : (ushort)0, CommandInsert, inserts);
            }
            if (rpc)
            {
                reply.ReturnStatus(0);
                reply.Done(0xFE, 0, 0, 0);
            }
        }

        /// <summary>Skips the ALL_HEADERS block at the start of a batch or RPC request.</summary>
        private static int SkipHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static string Text(byte[] message, int start, int end)
        {
            return Encoding.Unicode.GetString(message, start, end - start);
        }

        /// <summary>A LOGIN7 string, from its offset and length (in characters) at the given place.</summary>
        private static string LoginText(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int length = BitConverter.ToUInt16(login, at + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        /// <summary>Reads a parameter (TYPE_INFO and value) as text; null for NULL.</summary>
        private static string Value(byte[] message, ref int position)
        {
            byte type = message[position++];
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:   // nvarchar, nchar, varchar, char
                    {
                        bool unicode = type == 0xE7 || type == 0xEF;
                        ushort maxLength = BitConverter.ToUInt16(message, position);
                        position += 2 + 5;   // max length, collation
                        byte[] bytes;
                        if (maxLength == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(message, position);
                            position += 8;
                            if (total == ulong.MaxValue)
                            {
                                return null;
                            }
                            MemoryStream chunks = new MemoryStream();
                            for (int chunk = BitConverter.ToInt32(message, position); chunk != 0; chunk = BitConverter.ToInt32(message, position))
                            {
                                chunks.Write(message, position + 4, chunk);
                                position += 4 + chunk;
                            }
                            position += 4;
                            bytes = chunks.ToArray();
                        }
                        else
                        {
                            ushort length = BitConverter.ToUInt16(message, position);
                            position += 2;
                            if (length == 0xFFFF)
                            {
                                return null;
                            }
                            bytes = message.Skip(position).Take(length).ToArray();
                            position += length;
                        }
                        return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    }
                case 0x63: case 0x23:   // ntext, text
                    {
                        position += 4 + 5;   // max length, collation
                        int length = BitConverter.ToInt32(message, position);
                        position += 4;
                        if (length == -1)
                        {
                            return null;
                        }
                        string text = type == 0x63 ? Encoding.Unicode.GetString(message, position, length) : Encoding.Latin1.GetString(message, position, length);
                        position += length;
                        return text;
                    }
                case 0x26:   // intn
                    {
                        position++;   // max length
                        int length = message[position++];
                        long value = length == 1 ? message[position] : length == 2 ? BitConverter.ToInt16(message, position) : length == 4 ? BitConverter.ToInt32(message, position) : length == 8 ? BitConverter.ToInt64(message, position) : 0;
                        position += length;
                        return length == 0 ? null : value.ToString();
                    }
                default:
                    // Parameter types other than the character, text and integer types, such as
                    // bit, datetime, decimal or uniqueidentifier, throw here, and the IOException
                    // ends the connection, where SQL Server takes them.
                    throw new IOException("Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }
    }

    /// <summary>A token stream under construction.</summary>
    public class Tokens
    {
        private readonly MemoryStream m_stream = new MemoryStream();
        private readonly BinaryWriter m_writer;

        public Tokens()
        {
            m_writer = new BinaryWriter(m_stream, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            m_writer.Flush();
            return m_stream.ToArray();
        }

        public static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            m_writer.Write(token);
            m_writer.Write(status);
            m_writer.Write(command);
            m_writer.Write(rows);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            m_writer.Write((byte)0xE3);
            m_writer.Write((ushort)(1 + newValue.Length + oldValue.Length));
            m_writer.Write(type);
            m_writer.Write(newValue);
            m_writer.Write(oldValue);
        }

        public void LoginAck(string program)
        {
            byte[] name = BVarChar(program);
            m_writer.Write((byte)0xAD);
            m_writer.Write((ushort)(1 + 4 + name.Length + 4));
            m_writer.Write((byte)1);
            m_writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
            m_writer.Write(name);
            m_writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Error(int number, string message, byte severity = 16)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            // Errors carry a fixed server name and a line number of 1 whatever the statement,
            // where SQL Server gives its own name and the failing line.
            byte[] server = BVarChar("SPBGCS-STANDIN");
            m_writer.Write((byte)0xAA);
            m_writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
            m_writer.Write(number);
            m_writer.Write((byte)1);
            m_writer.Write(severity);
            m_writer.Write((ushort)message.Length);
            m_writer.Write(text);
            m_writer.Write(server);
            m_writer.Write((byte)0);
            m_writer.Write(1);
        }

        public void IntColumn(string name)
        {
            m_writer.Write((byte)0x81);
            m_writer.Write((ushort)1);
            m_writer.Write(0u);
            m_writer.Write((ushort)0x0001);
            m_writer.Write(new byte[] { 0x26, 4 });
            m_writer.Write(BVarChar(name));
        }

        public void IntRow(int value)
        {
            m_writer.Write((byte)0xD1);
            m_writer.Write((byte)4);
            m_writer.Write(value);
        }

        public void ReturnStatus(int value)
        {
            m_writer.Write((byte)0x79);
            m_writer.Write(value);
        }
    }
}
