// Stand-in for a MongoDB server, written for this project's tests: listens on 127.0.0.1 and speaks the wire protocol.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 27017;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine("MongoServer listening on 127.0.0.1:" + port);
            Console.Out.Flush();

            Store store = new Store();
            int connectionCount = 0;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Connection connection = new Connection(client, store, Interlocked.Increment(ref connectionCount));
                Thread thread = new Thread(connection.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }

    // One client connection: reads OP_QUERY / OP_MSG requests and writes OP_REPLY / OP_MSG replies.
    public class Connection
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;

        private readonly TcpClient client;
        private readonly Commands commands;
        private int nextRequestId;

        public Connection(TcpClient client, Store store, int connectionId)
        {
            this.client = client;
            this.commands = new Commands(store, connectionId);
        }

        public void Run()
        {
            try
            {
                client.NoDelay = true;
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] header = new byte[16];
                    while (ReadExactly(stream, header, 16))
                    {
                        int length = BitConverter.ToInt32(header, 0);
                        int requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        // The length field is not checked; a real server closes the connection
                        // when a message claims fewer than 16 bytes or more than its maximum
                        // message size.
                        byte[] body = new byte[length - 16];
                        if (!ReadExactly(stream, body, body.Length))
                        {
                            break;
                        }
                        if (opCode == OpQuery)
                        {
                            HandleQuery(stream, requestId, body);
                        }
                        else if (opCode == OpMsg)
                        {
                            HandleMsg(stream, requestId, body);
                        }
                        else
                        {
                            // Any other opcode ends the connection. That includes OP_COMPRESSED
                            // (2012), which a real server unpacks once compression has been
                            // agreed.
                            Console.Error.WriteLine("MongoServer: unsupported opcode " + opCode);
                            break;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MongoServer: connection error: " + e);
            }
            finally
            {
                client.Close();
            }
        }

        private void HandleQuery(Stream stream, int requestId, byte[] body)
        {
            int position = 4; // flags
            string fullName = ReadCString(body, ref position);
            position += 8; // numberToSkip, numberToReturn
            BsonDocument query = ReadDocument(body, ref position);
            if (query.Contains("$query"))
            {
                query = query["$query"].AsBsonDocument;
            }
            string db = fullName.Substring(0, fullName.IndexOf('.'));
            BsonDocument reply = commands.Execute(db, query);

            byte[] doc = reply.ToBson();
            MemoryStream output = new MemoryStream();
            WriteHeader(output, 16 + 20 + doc.Length, requestId, OpReply);
            WriteInt(output, 0); // responseFlags
            output.Write(BitConverter.GetBytes(0L), 0, 8); // cursorID
            WriteInt(output, 0); // startingFrom
            WriteInt(output, 1); // numberReturned
            output.Write(doc, 0, doc.Length);
            Send(stream, output);
        }

        private void HandleMsg(Stream stream, int requestId, byte[] body)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            // The trailing CRC-32C checksum is only stepped over and never verified, whereas a
            // real server checks it when flag bit 0 is set.
            int end = (flags & 1) != 0 ? body.Length - 4 : body.Length; // checksum present
            int position = 4;
            BsonDocument command = null;
            BsonDocument sequences = new BsonDocument();
            while (position < end)
            {
                byte kind = body[position++];
                if (kind == 0)
                {
                    command = ReadDocument(body, ref position);
                }
                else if (kind == 1)
                {
                    int sectionEnd = position + BitConverter.ToInt32(body, position);
                    position += 4;
                    string identifier = ReadCString(body, ref position);
                    BsonArray documents = new BsonArray();
                    while (position < sectionEnd)
                    {
                        documents.Add(ReadDocument(body, ref position));
                    }
                    sequences[identifier] = documents;
                }
                else
                {
                    throw new InvalidDataException("Unknown OP_MSG section kind " + kind);
                }
            }
            foreach (BsonElement sequence in sequences)
            {
                command[sequence.Name] = sequence.Value;
            }
            // A command without $db runs against admin here, while a real server rejects an OP_MSG
            // request that has no $db field.
            string db = command.GetValue("$db", "admin").AsString;
            BsonDocument reply = commands.Execute(db, command);
            if ((flags & 2) != 0)
            {
                return; // moreToCome: the client expects no reply
            }

            byte[] doc = reply.ToBson();
            MemoryStream output = new MemoryStream();
            WriteHeader(output, 16 + 5 + doc.Length, requestId, OpMsg);
            WriteInt(output, 0); // flagBits
            output.WriteByte(0); // section kind 0
            output.Write(doc, 0, doc.Length);
            Send(stream, output);
        }

        private void WriteHeader(Stream output, int length, int responseTo, int opCode)
        {
            WriteInt(output, length);
            WriteInt(output, Interlocked.Increment(ref nextRequestId));
            WriteInt(output, responseTo);
            WriteInt(output, opCode);
        }

        private static void WriteInt(Stream output, int value)
        {
            output.Write(BitConverter.GetBytes(value), 0, 4);
        }

        private static void Send(Stream stream, MemoryStream output)
        {
            stream.Write(output.GetBuffer(), 0, (int)output.Length);
            stream.Flush();
        }

        private static string ReadCString(byte[] buffer, ref int position)
        {
            int end = Array.IndexOf(buffer, (byte)0, position);
            string text = Encoding.UTF8.GetString(buffer, position, end - position);
            position = end + 1;
            return text;
        }

        private static BsonDocument ReadDocument(byte[] buffer, ref int position)
        {
            int length = BitConverter.ToInt32(buffer, position);
            using (MemoryStream input = new MemoryStream(buffer, position, length))
            {
                position += length;
                return BsonSerializer.Deserialize<BsonDocument>(input);
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }
    }
}
