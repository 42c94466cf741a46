using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>Serves the files of a folder over HTTP on 127.0.0.1 (GET, with single byte ranges) while it lives.</summary>
    public sealed class LocalFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;

        /// <summary>Base URL, ending in '/'.</summary>
        public string Url { get; }

        public LocalFileServer(string root)
        {
            _root = root;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            using HttpListenerResponse response = context.Response;
            string path = Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            string range = context.Request.Headers["Range"];
            if (range != null)
            {
                string[] ends = range.Substring("bytes=".Length).Split('-');
                long first = long.Parse(ends[0]);
                long last = ends[1] == "" ? bytes.Length - 1 : Math.Min(long.Parse(ends[1]), bytes.Length - 1);
                bytes = bytes.AsSpan((int)first, (int)(last - first + 1)).ToArray();
                response.StatusCode = 206;
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
        }

        public void Dispose() => _listener.Close();
    }
}
