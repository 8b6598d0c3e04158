// Stand-in for the manager HTTP server, which is outside this project.
// It answers the client's POST /apis/{name} calls from files in a data folder.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ManagerServer
{
    public class Server
    {
        public const string Prefix = "http://127.0.0.1:3031/apis/";

        private readonly string dataDir;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;
        private int counter;

        public Server(string dataDir)
        {
            this.dataDir = dataDir;
            listener.Prefixes.Add(Prefix);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; } // listener was stopped
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string name = ctx.Request.Url.AbsolutePath.Substring("/apis/".Length).Trim('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            Console.WriteLine("POST /apis/" + name + " (" + body.Length + " bytes)");

            switch (name)
            {
                case "client_sync": SendFile(ctx, "client.json"); break;
                case "dictionary_sync": SendFile(ctx, "dictionary.json"); break;
                case "scan_conf_sync": SendFile(ctx, "scan_conf.json"); break;
                case "client_new_version":
                    string path = Path.Combine(dataDir, "version.txt");
                    if (!File.Exists(path)) { SendError(ctx, "missing data file: version.txt"); break; }
                    string version = File.ReadAllText(path, Encoding.UTF8).Trim();
                    SendJson(ctx, Success("{\"new_version\":\"" + version + "\"}"));
                    break;
                case "client_app_download":
                    string msi = Path.Combine(dataDir, "a-checker-client.msi");
                    if (!File.Exists(msi)) { SendError(ctx, "missing data file: a-checker-client.msi"); break; }
                    Send(ctx, "application/octet-stream", File.ReadAllBytes(msi));
                    break;
                case "scan_registration":
                case "scan_registration_end":
                    // Keep the posted body exactly as received.
                    string dir = Path.Combine(dataDir, "received");
                    Directory.CreateDirectory(dir);
                    int n = Interlocked.Increment(ref counter);
                    File.WriteAllBytes(Path.Combine(dir, name + "-" + DateTime.Now.Ticks + "-" + n + ".json"), body);
                    SendJson(ctx, Success("null"));
                    break;
                default:
                    SendError(ctx, "unknown api: " + name);
                    break;
            }
        }

        // Sends a data file's contents verbatim as the "data" value.
        private void SendFile(HttpListenerContext ctx, string file)
        {
            string path = Path.Combine(dataDir, file);
            if (!File.Exists(path)) { SendError(ctx, "missing data file: " + file); return; }
            SendJson(ctx, Success(File.ReadAllText(path, Encoding.UTF8)));
        }

        private static string Success(string data)
        {
            return "{\"status\":\"success\",\"message\":\"\",\"data\":" + data + "}";
        }

        private static void SendError(HttpListenerContext ctx, string message)
        {
            string text = message.Replace("\\", "\\\\").Replace("\"", "\\\"");
            SendJson(ctx, "{\"status\":\"error\",\"message\":\"" + text + "\",\"data\":null}");
        }

        private static void SendJson(HttpListenerContext ctx, string json)
        {
            Send(ctx, "application/json; charset=utf-8", new UTF8Encoding(false).GetBytes(json));
        }

        private static void Send(HttpListenerContext ctx, string contentType, byte[] bytes)
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ManagerServer.exe <data folder>");
                return;
            }
            var server = new Server(Path.GetFullPath(args[0]));
            server.Start();
            Console.WriteLine("Manager stand-in listening on " + Prefix + " (data: " + Path.GetFullPath(args[0]) + "); press Enter to stop.");
            // Wait for Enter; if stdin is closed (e.g. /dev/null), run until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
