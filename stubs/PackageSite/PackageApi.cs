// Stand-in for the package site's API (thunderstore.io): a small HTTP server on 127.0.0.1 serving package records from a folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PackageSite
{
    /// <summary>
    /// Answers GET /api/experimental/package/{owner}/{package}/ with the file {folder}/{owner}/{package}.json,
    /// and any other request or a missing file with 404, on a free port of 127.0.0.1.
    /// </summary>
    public sealed class PackageApi : IDisposable
    {
        private const string Prefix = "/api/experimental/package/";
        private static readonly Regex PackagePath = new Regex("^" + Prefix + "([A-Za-z0-9_]+)/([A-Za-z0-9_]+)/?$");
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string _folder;

        public PackageApi(string folder)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "PackageSite" }.Start();
        }

        /// <summary>The address of a package's record, {0} for the owner and {1} for the package.</summary>
        public string Address => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + Prefix + "{0}/{1}/";

        public void Dispose() => _listener.Stop();

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { return; } // stopped
                using (client)
                    try { Answer(client.GetStream()); }
                    catch (IOException) { } // the client went away
            }
        }

        private void Answer(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine())) { } // headers
            Match match = PackagePath.Match(request.Length > 1 && request[0] == "GET" ? request[1] : "");
            string file = match.Success ? Path.Combine(_folder, match.Groups[1].Value, match.Groups[2].Value + ".json") : null;
            bool found = file != null && File.Exists(file);
            byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
            string status = found ? "200 OK\r\nContent-Type: application/json" : "404 Not Found";
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
