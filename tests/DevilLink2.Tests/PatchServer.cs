/*
 * Runs a loopback HTTP server over a fresh temporary folder, so tests can publish patch files and
 * later check how often each URL path was fetched. The constructor picks a port and starts a
 * background loop. The loop maps each request path onto the folder, records it in Requests, and
 * returns the file bytes or a 404. Publish and Write can fill the folder while the loop runs.
 * Dispose closes the listener, which ends the loop, and deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DevilLink2.Tests
{
    /// <summary>
    /// A static file server on this machine for a patch folder, counting the requests per path.
    /// </summary>
    public sealed class PatchServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Folder = Directory.CreateTempSubdirectory("patch-").FullName;
        /// <summary>
        /// Keyed by the URL's absolute path, such as "/index.json". Misses are counted too, because
        /// the count is taken before the file lookup.
        /// </summary>
        public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();

        public PatchServer()
        {
            // Binding to port 0 lets the OS choose a free port. The probe is then stopped so the
            // HttpListener can take that port for its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Writes the files and an index.json that lists them with their sizes and SHA-256.
        /// </summary>
        public void Publish(params (string path, string content)[] files)
        {
            foreach ((string path, string content) in files) Write(path, content);
            // Each size is a UTF-8 byte count, so "é" is listed as 2. Each hash is upper-case hex
            // over those same bytes, which match what File.WriteAllText stores.
            var index = new
            {
                version = "2.0.0",
                files = files.Select(f => new
                {
                    f.path,
                    size = Encoding.UTF8.GetByteCount(f.content),
                    sha256 = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(f.content))),
                }),
            };
            File.WriteAllText(Path.Combine(Folder, "index.json"), JsonSerializer.Serialize(index));
        }

        /// <summary>
        /// Leaves index.json untouched, so a file rewritten after Publish no longer matches its
        /// listed size and hash.
        /// </summary>
        public void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, path)));
            File.WriteAllText(Path.Combine(Folder, path), content);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and returning here is
                // how the loop ends.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                Requests.AddOrUpdate(path, 1, (_, n) => n + 1);
                // The leading slash is trimmed so Path.Combine appends to Folder instead of
                // treating the path as rooted. A request for "/" names the folder itself, which
                // File.Exists rejects, so it gets a 404.
                string file = Path.Combine(Folder, path.TrimStart('/'));
                if (File.Exists(file)) context.Response.OutputStream.Write(File.ReadAllBytes(file));
                else context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(Folder, true);
        }
    }
}
