// Stand-in MongoDB server: no MongoDB server can be had here. It speaks the MongoDB wire protocol on
// 127.0.0.1 for what MongoDB.Driver sends for MongoDB Get Data (the handshake, the heartbeats and a
// find with an empty filter) and serves documents from a folder: collection <db>.<coll> is the file
// <folder>/<db>/<coll>.json, a JSON array of documents; a collection with no file is empty. Any other
// command gets an error reply.
//   mono MongoServer.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
    public class MongoServer : IDisposable
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        private readonly TcpListener listener;
        private readonly string folder;
        private int connections, replies;

        public MongoServer(int port, string folder)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.folder = folder;
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Stop();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MongoServer.exe <port> <folder>");
                Environment.Exit(2);
            }
            var server = new MongoServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine($"Stand-in MongoDB server on 127.0.0.1:{server.Port}, serving {Path.GetFullPath(args[1])}");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                int connectionId = Interlocked.Increment(ref connections);
                new Thread(() => Serve(client, connectionId)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client, int connectionId)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte[] header;
                    while ((header = Read(stream, 16)) != null)
                    {
                        int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                        byte[] body = Read(stream, length - 16);
                        if (body == null) return;
                        if (opCode == OpQuery)
                        {
                            // flags, full collection name "<db>.$cmd", skip, return count, the command
                            int end = Array.IndexOf(body, (byte)0, 4);
                            string collection = System.Text.Encoding.UTF8.GetString(body, 4, end - 4);
                            var command = Document(body, end + 9);
                            var reply = Answer(command, collection.Substring(0, collection.IndexOf('.')), connectionId).ToBson();
                            var prefix = new MemoryStream();
                            var w = new BinaryWriter(prefix);
                            w.Write(0);
                            w.Write(0L);
                            w.Write(0);
                            w.Write(1);
                            Send(stream, requestId, OpReply, prefix.ToArray(), reply);
                        }
                        else if (opCode == OpMsg)
                        {
                            // flag bits, then sections: kind 0 is the command, kind 1 a document sequence
                            int flags = BitConverter.ToInt32(body, 0), pos = 4, end = body.Length - ((flags & 1) != 0 ? 4 : 0);
                            BsonDocument command = null;
                            while (pos < end)
                            {
                                byte kind = body[pos++];
                                if (kind == 0) command = Document(body, pos);
                                pos += BitConverter.ToInt32(body, pos);
                            }
                            var reply = Answer(command, command["$db"].AsString, connectionId).ToBson();
                            Send(stream, requestId, OpMsg, new byte[5], reply);
                        }
                        else return;
                    }
                }
                catch (IOException) { }
            }
        }

        private BsonDocument Answer(BsonDocument command, string db, int connectionId)
        {
            string name = command.GetElement(0).Name;
            switch (name.ToLowerInvariant())
            {
                case "ismaster":
                case "hello":
                    // The reply has no logicalSessionTimeoutMinutes, which a real server reports,
                    // so the driver treats this server as not supporting sessions.
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "minWireVersion", 0 }, { "maxWireVersion", 21 },
                        { "connectionId", connectionId }, { "readOnly", false }, { "ok", 1.0 }
                    };
                // Sort, skip, limit, projection and batchSize are ignored here, and the whole file
                // goes into firstBatch with cursor id 0. A real server by default returns at most
                // 101 documents in the first batch and keeps the cursor open for the rest.
                case "find" when !command.Contains("filter") || command["filter"].AsBsonDocument.ElementCount == 0:
                    string collection = command["find"].AsString;
                    return new BsonDocument
                    {
                        { "cursor", new BsonDocument { { "firstBatch", Load(db, collection) }, { "id", 0L }, { "ns", db + "." + collection } } },
                        { "ok", 1.0 }
                    };
                default:
                    return new BsonDocument
                    {
                        { "ok", 0.0 }, { "errmsg", $"the stand-in server does not serve '{name}' with these arguments" },
                        { "code", 59 }, { "codeName", "CommandNotFound" }
                    };
            }
        }

        private BsonArray Load(string db, string collection)
        {
            string file = Path.Combine(folder, db, collection + ".json");
            return File.Exists(file) ? BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(file)) : new BsonArray();
        }

        private static BsonDocument Document(byte[] buffer, int offset) =>
            BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(buffer, offset, BitConverter.ToInt32(buffer, offset)));

        private void Send(Stream stream, int responseTo, int opCode, byte[] prefix, byte[] document)
        {
            var message = new MemoryStream();
            var w = new BinaryWriter(message);
            w.Write(16 + prefix.Length + document.Length);
            w.Write(Interlocked.Increment(ref replies));
            w.Write(responseTo);
            w.Write(opCode);
            w.Write(prefix);
            w.Write(document);
            stream.Write(message.ToArray(), 0, (int)message.Length);
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0) return null;
            return buffer;
        }
    }
}
