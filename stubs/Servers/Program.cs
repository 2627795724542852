// Stand-in for the remote hosts that the app names (the weather service, the map-package server, the app
// download server), reached as an HTTP proxy: run it on a folder and a port, and start the app with
// http_proxy=http://127.0.0.1:PORT. A request's path names a file under the folder; a map-package request
// (.../getfile?areaCode=X) answers with X.zip from the folder, or, where there is none, with no
// Content-Length (no package).
//   dotnet run --project stubs/Servers -- <folder> [port, default 8050]
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public class Server
    {
        readonly string folder;
        readonly int port;
        HttpListener listener;

        public Server(string folder, int port)
        {
            this.folder = folder;
            this.port = port;
        }

        public void Start()
        {
            listener = new HttpListener();
            // Any host name: the app asks for its own hosts' URLs through the proxy.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            HttpListener running = listener;
            Task.Run(() =>
            {
                while (running.IsListening)
                {
                    try
                    {
                        Answer(running.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public void Stop() => listener.Close();

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            response.KeepAlive = false;
            string path = context.Request.Url.AbsolutePath;
            bool package = path.EndsWith("/getfile");
            string file = package ? Path.Combine(folder, context.Request.QueryString["areaCode"] + ".zip") : Path.Combine(folder, path.TrimStart('/'));
            if (File.Exists(file))
            {
                byte[] bytes = File.ReadAllBytes(file);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else if (package)
            {
                response.SendChunked = true;
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 8050;
            new Server(Path.GetFullPath(args[0]), port).Start();
            Console.WriteLine("serving " + args[0] + " on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
