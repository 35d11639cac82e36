/*
 * Service stand-in: one small HTTP server on 127.0.0.1 that plays every server the code talks to
 * (the vendor's pages, Google's contacts sign-in and feed, Yahoo's sign-in and address book export,
 * and the LiveFX service). Each part lives in its own file (Server.Vendor.cs, Server.Google.cs,
 * Server.Yahoo.cs, Server.LiveFX.cs) and adds its routes in its Register method. Answers are
 * computed from the data files in the data folder and from the earlier requests.
 * Usage: ServiceStandIn.exe [port] [datafolder]   (prints "listening on http://127.0.0.1:PORT/")
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ServiceStandIn
{
    public partial class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<KeyValuePair<string, Action<HttpListenerContext>>> routes = new List<KeyValuePair<string, Action<HttpListenerContext>>>();
        public string DataFolder { get; private set; }
        public Uri BaseAddress { get; private set; }

        public Server(int port, string dataFolder)
        {
            DataFolder = dataFolder;
            BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            RegisterVendor();
            RegisterGoogle();
            RegisterYahoo();
            RegisterLiveFX();
            listener.Prefixes.Add(BaseAddress.ToString());
        }

        partial void RegisterVendor();
        partial void RegisterGoogle();
        partial void RegisterYahoo();
        partial void RegisterLiveFX();

        /// <summary>Routes every request whose path starts with prefix to handler; the longest prefix wins.</summary>
        void Route(string prefix, Action<HttpListenerContext> handler)
        {
            routes.Add(new KeyValuePair<string, Action<HttpListenerContext>>(prefix, handler));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            KeyValuePair<string, Action<HttpListenerContext>> best = default(KeyValuePair<string, Action<HttpListenerContext>>);
            foreach (var route in routes)
                if (path.StartsWith(route.Key, StringComparison.OrdinalIgnoreCase) && (best.Key == null || route.Key.Length > best.Key.Length))
                    best = route;
            try
            {
                if (best.Value == null) Reply(context, 404, "text/plain", "not found: " + path);
                else best.Value(context);
            }
            catch (Exception e)
            {
                try { Reply(context, 500, "text/plain", e.ToString()); } catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        public string DataFile(string name)
        {
            return Path.Combine(DataFolder, name);
        }

        public void Dispose()
        {
            listener.Close();
        }

        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8787;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (var server = new Server(port, data))
            {
                server.Start();
                Console.WriteLine("listening on " + server.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
