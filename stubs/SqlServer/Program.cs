// A stand-in for SQL Server, so that UseLDimOnClient runs where no SQL Server can be had. It
// speaks as much TDS as System.Data.SqlClient needs, on this machine's loopback, port 1433, runs
// the pubs schema when it starts, keeps its tables in memory and hosts the user-defined types that
// CREATE TYPE names. It accepts every login without checking it: a sign-in service is not rebuilt.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.SqlServer.Server;

namespace SqlServer
{
    public class Program
    {
        class Table
        {
            public List<string> Names = new List<string>();
            public List<Type> Types = new List<Type>();
            public List<object[]> Rows = new List<object[]>();
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the schema, then serves each connection on a thread of its own.
        /// </summary>
        public static void Start()
        {
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pubs.sql"));
            foreach (string batch in Regex.Split(Regex.Replace(schema, "--.*", ""), @"^\s*GO\s*$", RegexOptions.Multiline))
                if (batch.Trim() != "")
                    Execute(batch.Trim(), new BinaryWriter(Stream.Null));

            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    NetworkStream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(NetworkStream stream)
        {
            byte[] header = new byte[8];
            try
            {
                while (true)
                {
                    // A message may span several packets; the last has the end-of-message bit.
                    MemoryStream message = new MemoryStream();
                    do
                    {
                        stream.ReadExactly(header);
                        byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(data);
                        message.Write(data);
                    } while ((header[1] & 1) == 0);

                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                    if (header[0] == 0x12)
                        // Prelogin: version 15, and no encryption, so the login comes in the clear.
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                    else if (header[0] == 0x10)
                    {
                        // Login: the collation, then the acknowledgement of TDS 7.4.
                        w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
                        w.Write(new byte[] { 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 15, 0, 0, 0 });
                        Done(w, 0, 0);
                    }
                    else
                    {
                        // A SQL batch: the headers, whose first DWORD is their length, then the text.
                        byte[] m = message.ToArray();
                        int skip = BitConverter.ToInt32(m, 0);
                        try
                        {
                            lock (tables)
                                Execute(Encoding.Unicode.GetString(m, skip, m.Length - skip).Trim(), w);
                        }
                        catch (Exception e)
                        {
                            w.Flush();
                            reply.SetLength(0);
                            string text = e.GetBaseException().Message;
                            w.Write((byte)0xAA);
                            w.Write((ushort)(14 + text.Length * 2));
                            // Every failure is sent as error 50000, class 16, state 1, carrying
                            // the exception's message, whereas SQL Server gives each kind of error
                            // its own number.
                            w.Write(50000);
                            w.Write((byte)1);
                            w.Write((byte)16);
                            w.Write((ushort)text.Length);
                            w.Write(text.ToCharArray());
                            w.Write((ushort)0);
                            w.Write(1);
                            Done(w, 2, 0);
                        }
                    }
                    w.Flush();
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
                stream.Dispose();
            }
        }

        static void Send(NetworkStream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[8 + n];
                packet[0] = 4;
                packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
                packet[2] = (byte)((8 + n) >> 8);
                packet[3] = (byte)(8 + n);
                packet[6] = 1;
                Array.Copy(data, offset, packet, 8, n);
                stream.Write(packet);
                offset += n;
            } while (offset < data.Length);
        }

        static Match Match(string sql, string pattern)
        {
            // In a pattern, a space is optional white space and @ a name that may have its schema.
            pattern = pattern.Replace(" ", @"\s*").Replace("@", @"(?:\w+\.)?(\w+)");
            return Regex.Match(sql, "^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        static void Execute(string sql, BinaryWriter w)
        {
            Match m;
            // The part after EXTERNAL NAME is passed to Assembly.Load as an assembly name that the
            // process can already resolve, whereas SQL Server looks it up among assemblies added
            // with CREATE ASSEMBLY.
            if ((m = Match(sql, @"CREATE TYPE @ EXTERNAL NAME (\w+)\.\[([\w.]+)\]")).Success)
                types[m.Groups[1].Value] = Assembly.Load(m.Groups[2].Value).GetType(m.Groups[3].Value, true);
            else if ((m = Match(sql, @"CREATE TABLE @ \((.*)\)")).Success)
            {
                Table table = new Table();
                foreach (string column in m.Groups[2].Value.Split(','))
                {
                    Match c = Match(column.Trim(), @"(\w+)\s+@");
                    table.Names.Add(c.Groups[1].Value);
                    // Only int and types named by CREATE TYPE are known here, so any other column
                    // type fails the lookup, whereas SQL Server has many built-in types.
                    table.Types.Add(c.Groups[2].Value.ToLower() == "int" ? typeof(int) : types[c.Groups[2].Value]);
                }
                tables[m.Groups[1].Value] = table;
            }
            else if ((m = Match(sql, @"INSERT INTO @ VALUES \((.*)\)")).Success)
            {
                Table table = tables[m.Groups[1].Value];
                MatchCollection values = Regex.Matches(m.Groups[2].Value, @"'((?:[^']|'')*)'|-?\d+");
                table.Rows.Add(values.Select((v, i) => Value(table.Types[i], Literal(v))).ToArray());
                Done(w, 0x10, 1);
            }
            else if ((m = Match(sql, @"UPDATE @ SET (\w+)\.(\w+)\(\) WHERE (\w+) = (-?\d+)")).Success)
            {
                // Calls the mutator on each boxed value that matches, which changes the stored value.
                Table table = tables[m.Groups[1].Value];
                int set = Column(table, m.Groups[2].Value), where = Column(table, m.Groups[4].Value);
                object key = Value(table.Types[where], m.Groups[5].Value);
                int count = 0;
                foreach (object[] row in table.Rows.Where(r => r[where].Equals(key)))
                {
                    table.Types[set].GetMethod(m.Groups[3].Value, Type.EmptyTypes).Invoke(row[set], null);
                    count++;
                }
                Done(w, 0x10, count);
            }
            else if ((m = Match(sql, @"SELECT (.+?) FROM @")).Success)
            {
                Table table = tables[m.Groups[2].Value];
                int[] columns = m.Groups[1].Value.Split(',').Select(c => Column(table, c.Trim())).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)columns.Length);
                foreach (int c in columns)
                {
                    Type t = table.Types[c];
                    w.Write(0);
                    w.Write((ushort)1);
                    if (t == typeof(int))
                        w.Write(new byte[] { 0x26, 4 });
                    else
                    {
                        w.Write((byte)0xF0);
                        w.Write((ushort)t.GetCustomAttribute<SqlUserDefinedTypeAttribute>().MaxByteSize);
                        Name(w, "pubs");
                        Name(w, "dbo");
                        Name(w, types.First(p => p.Value == t).Key);
                        w.Write((ushort)t.AssemblyQualifiedName.Length);
                        w.Write(t.AssemblyQualifiedName.ToCharArray());
                    }
                    Name(w, table.Names[c]);
                }
                foreach (object[] row in table.Rows)
                {
                    w.Write((byte)0xD1);
                    foreach (int c in columns)
                    {
                        if (row[c] is int i)
                        {
                            w.Write((byte)4);
                            w.Write(i);
                            continue;
                        }
                        // A user-defined value goes out as the bytes its Write gives, in one chunk.
                        MemoryStream bytes = new MemoryStream();
                        ((IBinarySerialize)row[c]).Write(new BinaryWriter(bytes));
                        w.Write(bytes.Length);
                        w.Write((int)bytes.Length);
                        w.Write(bytes.ToArray());
                        w.Write(0);
                    }
                }
                Done(w, 0x10, table.Rows.Count);
            }
            else
                throw new InvalidOperationException("The stand-in does not handle: " + sql);
        }

        static string Literal(Match value)
        {
            return value.Groups[1].Success ? value.Groups[1].Value.Replace("''", "'") : value.Value;
        }

        /// <summary>
        /// Turns text into a column's value: a user-defined type's through its Parse.
        /// </summary>
        static object Value(Type type, string text)
        {
            if (type == typeof(int))
                return int.Parse(text);
            return type.GetMethod("Parse").Invoke(null, new object[] { new SqlString(text) });
        }

        static int Column(Table table, string name)
        {
            int i = table.Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new InvalidOperationException("Invalid column name '" + name + "'.");
            return i;
        }

        static void Name(BinaryWriter w, string name)
        {
            w.Write((byte)name.Length);
            w.Write(name.ToCharArray());
        }

        static void Done(BinaryWriter w, int status, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
