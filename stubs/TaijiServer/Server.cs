// Replacement for the course server: one HTTP port for the API, the images and the update package
// (any Host header), and a TCP port for the QR login. State lives in memory only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace TaijiServer
{
    public partial class Server : IDisposable
    {
        /// <summary>Options for every reply: numbers stay numbers, Chinese text stays readable.</summary>
        public static readonly JsonSerializerOptions ReplyOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>The data served; a test may change it (version, users...) between requests under SyncRoot.</summary>
        public ServerData Data { get; private set; }
        /// <summary>Lock held while a request reads or changes Data and the recorded state.</summary>
        public readonly object SyncRoot = new object();
        public int HttpPort { get; private set; }
        /// <summary>The login port; when 0 was asked for, the port given by the system after Start.</summary>
        public int LoginPort { get; private set; }
        /// <summary>The host name put into the QR code's URL.</summary>
        public string PublicHost { get; private set; }
        /// <summary>The last login code handed out, or null.</summary>
        public string LastCode { get; private set; }

        private readonly List<Feedback> feedback = new List<Feedback>();
        private readonly List<LoginConnection> connections = new List<LoginConnection>();
        private readonly Dictionary<string, LoginConnection> codes = new Dictionary<string, LoginConnection>();
        private HttpListener listener;
        private TcpListener loginListener;
        private volatile bool running;
        private string packageVersion;
        private byte[] package;

        public Server(string dataFile, int httpPort, int loginPort, string publicHost = "api.taiji.example")
        {
            Data = ServerData.Load(dataFile);
            HttpPort = httpPort == 0 ? FreePort() : httpPort;
            LoginPort = loginPort;
            PublicHost = publicHost;
        }

        /// <summary>data.json beside the program (or the test assembly that references this project).</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "data.json"); }
        }

        /// <summary>A loopback TCP port that is free at the moment of asking.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Feedback received so far (a copy), oldest first.</summary>
        public List<Feedback> Feedback
        {
            get { lock (SyncRoot) { return new List<Feedback>(feedback); } }
        }

        /// <summary>The user with that uid, or null.</summary>
        public User FindUser(string uid)
        {
            lock (SyncRoot)
            {
                return Data.Users.Find(u => u.Uid == uid);
            }
        }

        /// <summary>The URL a phone opens to confirm the code (add "&amp;uid=UID").</summary>
        private string ScanUrl(string code)
        {
            return "http://" + PublicHost + (HttpPort == 80 ? string.Empty : ":" + HttpPort) + "/scan?code=" + code;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + HttpPort + "/");
            loginListener = new TcpListener(IPAddress.Any, LoginPort);
            listener.Start();
            loginListener.Start();
            LoginPort = ((IPEndPoint)loginListener.LocalEndpoint).Port;
            running = true;
            Background(HttpLoop);
            Background(LoginLoop);
            Console.WriteLine("taiji server: http port " + HttpPort + ", login port " + LoginPort + ", version " + Data.Version.Version);
        }

        /// <summary>Closes the HTTP listener, the login listener and every login connection.</summary>
        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            try { listener.Close(); } catch (Exception) { }
            try { loginListener.Stop(); } catch (Exception) { }
            List<LoginConnection> open;
            lock (SyncRoot)
            {
                open = new List<LoginConnection>(connections);
                connections.Clear();
                codes.Clear();
            }
            foreach (LoginConnection c in open)
            {
                try { c.Socket.Close(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static void Background(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        #region HTTP
        private void HttpLoop()
        {
            while (running)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (!running)
                    {
                        return;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == "/")
                {
                    Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Api(Form(context.Request), context.Request.Url.Authority).ToJsonString(ReplyOptions)));
                }
                else if (path == "/scan")
                {
                    Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Scan(Form(context.Request)).ToJsonString(ReplyOptions)));
                }
                else if (path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(context, 200, "image/png", Images.ImageFor(path));
                }
                else if (path == "/" + PackageFile())
                {
                    Console.WriteLine("package " + path);
                    // About 1 MB a second, as over a real network, so the app's progress can be seen.
                    Reply(context, 200, "application/vnd.android.package-archive", Package(), 60);
                }
                else
                {
                    Console.WriteLine("404 " + context.Request.HttpMethod + " " + path);
                    Reply(context, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found\n"));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                try
                {
                    Reply(context, 500, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Error("server error").ToJsonString(ReplyOptions)));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Query string and url-encoded form body together; a key given twice keeps its first value.</summary>
        private static NameValueCollection Form(HttpListenerRequest request)
        {
            NameValueCollection all = new NameValueCollection();
            Merge(all, request.QueryString);
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    Merge(all, HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8));
                }
            }
            return all;
        }

        private static void Merge(NameValueCollection into, NameValueCollection from)
        {
            foreach (string key in from.AllKeys)
            {
                string[] values = from.GetValues(key);
                if (key != null && into[key] == null && values != null && values.Length > 0)
                {
                    into[key] = values[0];
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] body, int pauseMs = 0)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            for (int i = 0; i < body.Length; i += 65536)
            {
                response.OutputStream.Write(body, i, Math.Min(65536, body.Length - i));
                Thread.Sleep(pauseMs);
            }
            response.OutputStream.Close();
        }

        private string PackageFile()
        {
            lock (SyncRoot)
            {
                return Data.Version.File;
            }
        }

        private byte[] Package()
        {
            lock (SyncRoot)
            {
                if (package == null || packageVersion != Data.Version.Version)
                {
                    packageVersion = Data.Version.Version;
                    package = Images.Package(packageVersion);
                }
                return package;
            }
        }
        #endregion

        #region QR login
        private class LoginConnection
        {
            public int Number;
            public Socket Socket;
            public string Code;
            public readonly object SendLock = new object();
        }

        private int connectionCount;

        private void LoginLoop()
        {
            while (running)
            {
                Socket socket;
                try
                {
                    socket = loginListener.AcceptSocket();
                }
                catch (Exception)
                {
                    if (!running)
                    {
                        return;
                    }
                    continue;
                }
                LoginConnection connection = new LoginConnection();
                connection.Socket = socket;
                connection.Number = Interlocked.Increment(ref connectionCount);
                lock (SyncRoot)
                {
                    connections.Add(connection);
                }
                Console.WriteLine("login #" + connection.Number + ": connected from " + socket.RemoteEndPoint);
                Background(() => Receive(connection));
            }
        }

        /// <summary>
        /// Reads Base64 JSON messages. They come without a terminator, so a message is the shortest
        /// Base64 prefix that decodes to a JSON object.
        /// </summary>
        private void Receive(LoginConnection connection)
        {
            StringBuilder pending = new StringBuilder();
            byte[] buffer = new byte[4096];
            try
            {
                while (running)
                {
                    int n = connection.Socket.Receive(buffer);
                    if (n == 0)
                    {
                        break;
                    }
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    JsonObject message;
                    while ((message = TakeMessage(pending)) != null)
                    {
                        LoginMessage(connection, message);
                    }
                }
            }
            catch (Exception e)
            {
                if (running)
                {
                    Console.WriteLine("login #" + connection.Number + ": " + e.Message);
                }
            }
            lock (SyncRoot)
            {
                connections.Remove(connection);
                if (connection.Code != null)
                {
                    codes.Remove(connection.Code);
                }
            }
            try { connection.Socket.Close(); } catch (Exception) { }
            Console.WriteLine("login #" + connection.Number + ": closed");
        }

        private static JsonObject TakeMessage(StringBuilder pending)
        {
            string text = pending.ToString().Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty);
            pending.Clear().Append(text);
            for (int end = 4; end <= text.Length; end += 4)
            {
                try
                {
                    JsonObject message = JsonNode.Parse(Convert.FromBase64String(text.Substring(0, end))) as JsonObject;
                    if (message != null)
                    {
                        pending.Remove(0, end);
                        return message;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private void LoginMessage(LoginConnection connection, JsonObject message)
        {
            string type = message["type"] == null ? null : message["type"].ToString();
            if (type != "1")
            {
                Console.WriteLine("login #" + connection.Number + ": unknown message " + message.ToJsonString(ReplyOptions));
                Send(connection, new JsonObject { ["status"] = 0, ["error"] = "unknown type" });
                return;
            }
            string code = NewCode();
            string url = ScanUrl(code);
            lock (SyncRoot)
            {
                if (connection.Code != null)
                {
                    codes.Remove(connection.Code);
                }
                connection.Code = code;
                codes[code] = connection;
                LastCode = code;
            }
            Console.WriteLine("login #" + connection.Number + ": scan " + url + "&uid=UID");
            Send(connection, new JsonObject { ["status"] = 1, ["type"] = 1, ["data"] = Convert.ToBase64String(Images.QrPng(url)) });
        }

        private static string NewCode()
        {
            const string letters = "abcdefghijkmnpqrstuvwxyz23456789";
            char[] code = new char[10];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = letters[RandomNumberGenerator.GetInt32(letters.Length)];
            }
            return new string(code);
        }

        /// <summary>
        /// One message in one write, so messages sent from the socket's and the scan's threads do
        /// not interleave.
        /// </summary>
        private void Send(LoginConnection connection, JsonObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToJsonString(ReplyOptions));
            lock (connection.SendLock)
            {
                connection.Socket.Send(bytes);
            }
        }

        /// <summary>GET /scan?code=CODE&amp;uid=UID: the phone confirms; the waiting TV gets the profile.</summary>
        private JsonObject Scan(NameValueCollection form)
        {
            string code = form["code"];
            string uid = form["uid"];
            LoginConnection connection;
            JsonObject profile = null;
            lock (SyncRoot)
            {
                if (code == null || !codes.TryGetValue(code, out connection))
                {
                    Console.WriteLine("scan code=" + code + " uid=" + uid + ": unknown code");
                    return Error("二维码无效或已过期");
                }
                // A code is good for one scan.
                codes.Remove(code);
                connection.Code = null;
                User user = FindUser(uid);
                if (user != null)
                {
                    profile = Profile(user);
                }
            }
            Console.WriteLine("scan code=" + code + " uid=" + uid + (profile == null ? ": unknown user" : ": signed in login #" + connection.Number));
            Send(connection, new JsonObject { ["status"] = 1, ["type"] = 2, ["data"] = profile });
            if (profile == null)
            {
                return Error("用户不存在");
            }
            return Ok(profile.DeepClone());
        }
        #endregion
    }
}
