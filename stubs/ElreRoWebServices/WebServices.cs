// Stand-in for the vendor's web services, which can't be had here: a small HTTP/1.1 server on
// 127.0.0.1 (plain sockets, since Mono's HttpListener refuses the library's body-less POST). It
// stores each support message body (POST /support/sendEmail.php) as received in <folder>/support/,
// and serves any other path (app_update/update.json, the installer it names, the definition lists
// under ccdb/) from the files in <folder>. The licence server is not stood in.
// Usage: mono ElreRoWebServices.exe [port=8085] [folder=www]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ElreRo.Stubs
{
    public class WebServices : IDisposable
    {
        readonly TcpListener _listener;
        readonly string _folder;

        /// <summary>
        /// Port 0 takes a free port, see Port.
        /// </summary>
        public WebServices(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(client));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        var b = stream.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim().ToLowerInvariant(), h => h[1].Trim());
                    var request = lines[0].Split(' ');
                    var path = Uri.UnescapeDataString(request[1].Split('?')[0]).TrimStart('/');
                    Console.WriteLine($"{request[0]} /{path}");
                    if (headers.TryGetValue("expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "100 Continue", null);
                    }
                    var body = new byte[headers.TryGetValue("content-length", out var length) ? int.Parse(length) : 0];
                    for (int read = 0; read < body.Length;)
                    {
                        var n = stream.Read(body, read, body.Length - read);
                        if (n <= 0) return;
                        read += n;
                    }

                    if (path == "support/sendEmail.php")
                    {
                        var dir = Directory.CreateDirectory(Path.Combine(_folder, "support")).FullName;
                        File.WriteAllBytes(Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}.txt"), body);
                        Write(stream, "200 OK", new byte[0]);
                    }
                    else
                    {
                        var served = Path.Combine(_folder, path);
                        Write(stream, File.Exists(served) ? "200 OK" : "404 Not Found", File.Exists(served) ? File.ReadAllBytes(served) : new byte[0]);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Without content, writes an interim response (no headers follow).
        /// </summary>
        static void Write(Stream stream, string status, byte[] content)
        {
            var head = Encoding.ASCII.GetBytes(content == null ? $"HTTP/1.1 {status}\r\n\r\n"
                : $"HTTP/1.1 {status}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            if (content != null) stream.Write(content, 0, content.Length);
        }

        public void Dispose() => _listener.Stop();

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var folder = args.Length > 1 ? args[1] : "www";
            using (var server = new WebServices(port, folder))
            {
                Console.WriteLine($"Web services stand-in on http://127.0.0.1:{server.Port}/, folder {Path.GetFullPath(folder)}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
