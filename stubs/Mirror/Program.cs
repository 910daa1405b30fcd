// Stand-in for the download mirror (an outside server) that serves the installer files of the download-center records
// (DownloadCenterFile.Url, e.g. http://downloadmirror.vendor.example/30421/gfx.exe). The service reaches it as its HTTP
// proxy: with http_proxy=http://127.0.0.1:<port> in its environment, Mono's web requests send each request here with
// the full URL. It answers a GET with the file at the URL's path below its folder (the host is not looked at),
// or 404 as text/html (which the download code takes for "unavailable"), one request a connection.
//   Mirror.exe <folder> <port> [<bytes a second>]
// With a rate it sends each file in slices of a tenth of the rate every 100 ms, so a download takes long enough to be paused
// and cancelled on its way. Each request is written to standard output before the answer: method, URL, status, size.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Mirror
{
    internal static class Program
    {
        private static string _folder;
        private static int _rate;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Mirror.exe <folder> <port> [<bytes a second>]");
                return 1;
            }

            _folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            _rate = args.Length > 2 ? int.Parse(args[2]) : 0;
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("Serving " + _folder + " on " + listener.LocalEndpoint);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = ReadLine(stream).Split(' ');
                    while (ReadLine(stream).Length > 0)
                    {
                        // The headers are not needed.
                    }

                    // A proxy request names the whole URL, a direct one only its path.
                    var url = new Uri(new Uri("http://mirror/"), request[1]);
                    var relative = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/');
                    var file = Path.GetFullPath(Path.Combine(_folder, relative));
                    if (request[0] != "GET" || !file.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(file))
                    {
                        Console.WriteLine(request[0] + " " + request[1] + " 404");
                        Answer(stream, "404 Not Found", "text/html", Encoding.ASCII.GetBytes("<html><body>Not found</body></html>"));
                        return;
                    }

                    var body = File.ReadAllBytes(file);
                    Console.WriteLine(request[0] + " " + request[1] + " 200 " + body.Length);
                    Answer(stream, "200 OK", "application/octet-stream", body);
                }
                catch (Exception)
                {
                    // A broken request, or the client went away (e.g. a cancelled download).
                }
            }
        }

        private static void Answer(Stream stream, string status, string contentType, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            var slice = _rate > 0 ? Math.Max(1, _rate / 10) : body.Length;
            for (var sent = 0; sent < body.Length; sent += slice)
            {
                stream.Write(body, sent, Math.Min(slice, body.Length - sent));
                if (_rate > 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }
}
