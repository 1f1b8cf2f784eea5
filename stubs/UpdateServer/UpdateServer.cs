// Stand-in for the update server, which is outside this project: it serves the XML files of a data
// folder over HTTP on 127.0.0.1. A call GET /{name}?profileId={p}&updaterId={u} is answered with the
// file {name}[_{p}][_{u}].xml of the folder (200), 204 where there is no such file, and 503 where the
// name is there but cannot be read (a folder of that name, say). Other query parameters are ignored.
// Usage: dotnet run --project stubs/UpdateServer -- <data folder> <port>   (Ctrl+C stops it)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.UpdateServer
{
    public sealed class UpdateServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public UpdateServerStandIn(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var parts = new[] { Path.GetFileName(request.Url.AbsolutePath), request.QueryString["profileId"], request.QueryString["updaterId"] };
            var path = Path.Combine(_folder, string.Join("_", parts.Where(s => !string.IsNullOrEmpty(s))) + ".xml");
            var response = context.Response;
            try
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    response.StatusCode = 204;
                }
                else
                {
                    byte[] body;
                    try
                    {
                        body = File.ReadAllBytes(path);
                    }
                    catch (Exception)
                    {
                        response.StatusCode = 503;
                        return;
                    }
                    response.ContentType = "application/xml";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            finally
            {
                response.Close();
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: UpdateServer <data folder> <port>");
                return;
            }
            using (new UpdateServerStandIn(args[0], int.Parse(args[1])))
            {
                Console.WriteLine($"Serving {Path.GetFullPath(args[0])} on http://127.0.0.1:{args[1]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
