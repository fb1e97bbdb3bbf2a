/*
 * Stand-in for the update and download servers: serves the files of a folder on localhost at a free
 * port, and answers a byte range the way a resuming download asks for it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RVSCockpit.Tests
{
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(string root)
        {
            Root = Directory.CreateDirectory(root).FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Root { get; }
        public string BaseUrl { get; }
        /// <summary>Answers every request with the whole file, as a server does that can't resume.</summary>
        public bool IgnoresRanges { get; set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var file = Path.Combine(Root, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                var bytes = File.ReadAllBytes(file);
                var range = IgnoresRanges ? null : context.Request.Headers["Range"];
                var from = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                if (range != null) context.Response.StatusCode = 206;
                context.Response.ContentLength64 = bytes.Length - from;
                context.Response.OutputStream.Write(bytes, from, bytes.Length - from);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
