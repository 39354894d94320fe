// Stand-in for the application server: the net.tcp listener (.NET Message Framing, binary
// session encoding) that hands each message to the connection's Session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmIzeusBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves IKNmIzeusWCF, one Session per connection, all of them on
    /// one in-memory SQLite database made at start from appserver.sql.
    /// </summary>
    public class Listener
    {
        const string Ns = "http://kactus";
        static readonly Type[] KnownTypes = { typeof(object[]) };
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IKNmIzeusWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;
        SqliteConnection db;

        /// <summary>
        /// The port that Start got, which is a free one when it was given 0.
        /// </summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start(int port)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var script = new StreamReader(typeof(Listener).Assembly.GetManifestResourceStream("appserver.sql")))
                new SqliteCommand(script.ReadToEnd(), db).ExecuteNonQuery();
            var tcp = listener = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            var database = db;
            new Thread(() => Accept(tcp, database)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and closes the open connections, as a server that goes down does.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
            lock (db)
                db.Dispose();
        }

        void Accept(TcpListener tcp, SqliteConnection database)
        {
            try
            {
                while (true)
                {
                    var client = tcp.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client, new Session(database))) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static void Serve(TcpClient client, Session session)
        {
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                var input = new BinaryReader(client.GetStream());
                var output = new BinaryWriter(client.GetStream());
                // Preamble: version (2 bytes), mode (1), via (sized), known encoding (1), then its end.
                int record;
                while ((record = input.ReadByte()) != 0x0C)
                    input.ReadBytes(record == 0x00 ? 2 : record == 0x02 ? input.Read7BitEncodedInt() : 1);
                output.Write((byte)0x0B);
                // Sized envelopes, one message each, until the end record.
                while ((record = input.ReadByte()) == 0x06)
                {
                    var request = encoder.ReadMessage(new ArraySegment<byte>(input.ReadBytes(input.Read7BitEncodedInt())), buffers);
                    Message reply;
                    lock (session.Database)
                        reply = Reply(session, request);
                    reply.Headers.RelatesTo = request.Headers.MessageId;
                    var data = encoder.WriteMessage(reply, int.MaxValue, buffers);
                    output.Write((byte)0x06);
                    output.Write7BitEncodedInt(data.Count);
                    output.Write(data.Array, data.Offset, data.Count);
                }
                if (record == 0x07)
                    output.Write((byte)0x07);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request names with the request's in and ref
        /// parameters; its result and ref and out parameters make the reply, an exception a fault.
        /// </summary>
        static Message Reply(Session session, Message request)
        {
            try
            {
                var method = Operations[request.Headers.Action];
                if (!session.LoggedIn && method.Name != nameof(IKNmIzeusWCF.ProgramLogin))
                    throw new Exception("Sesión no iniciada");
                var parameters = method.GetParameters();
                var args = new object[parameters.Length];
                using (var body = request.GetReaderAtBodyContents())
                {
                    body.ReadStartElement(method.Name, Ns);
                    foreach (var parameter in parameters.Where(p => !p.IsOut))
                        args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
                }
                object result = method.Invoke(session, args);
                var parts = new List<(DataContractSerializer, object)>();
                if (method.ReturnType != typeof(void))
                    parts.Add((Serializer(method.ReturnType, method.Name + "Result"), result));
                parts.AddRange(parameters.Where(p => p.ParameterType.IsByRef)
                    .Select(p => (Serializer(p.ParameterType, p.Name), args[p.Position])));
                return Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new ReplyBody(method.Name + "Response", parts));
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException ? ex.InnerException : ex;
                return Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(new FaultCode("Error", Ns)), error.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, KnownTypes);

        /// <summary>
        /// The reply's wrapper element with its parts in order.
        /// </summary>
        class ReplyBody : BodyWriter
        {
            readonly string name;
            readonly List<(DataContractSerializer, object)> parts;

            public ReplyBody(string name, List<(DataContractSerializer, object)> parts) : base(true)
            {
                this.name = name;
                this.parts = parts;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(name, Ns);
                foreach (var (serializer, value) in parts)
                    serializer.WriteObject(writer, value);
                writer.WriteEndElement();
            }
        }
    }
}
