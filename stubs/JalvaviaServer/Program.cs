// Stand-in for the maker's licence and update servers, which can't be had. It listens on
// 127.0.0.1 only. The licence server always refuses: activation, trial and validation answer 403
// with a refusal. GET /updates/NAME serves the file NAME from the updates folder.
//   mono JalvaviaServer.exe --port 8765 --updates DIR
using System;
using System.IO;
using System.Net;
using System.Text;

namespace JalvaviaServer
{
    internal static class Program
    {
        private const string Refusal = "{\"success\":false,\"message\":\"Сервер лицензий отклонил запрос.\"}";

        private static void Main(string[] args)
        {
            int port = 8765;
            string updatesFolder = Directory.GetCurrentDirectory();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--updates")
                {
                    updatesFolder = Path.GetFullPath(args[i + 1]);
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/, updates from " + updatesFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, updatesFolder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context, string updatesFolder)
        {
            string method = context.Request.HttpMethod;
            string path = context.Request.Url.AbsolutePath;
            Console.WriteLine(method + " " + path);
            if (method == "POST" && (path == "/api/license/activate" || path == "/api/license/trial/start" || path == "/api/license/validate"))
            {
                Write(context.Response, 403, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Refusal));
                return;
            }

            string name = path.StartsWith("/updates/", StringComparison.Ordinal) ? Uri.UnescapeDataString(path.Substring("/updates/".Length)) : null;
            string file = string.IsNullOrEmpty(name) || name != Path.GetFileName(name) ? null : Path.Combine(updatesFolder, name);
            if (method == "GET" && file != null && File.Exists(file))
            {
                Write(context.Response, 200, name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream", File.ReadAllBytes(file));
                return;
            }

            Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
