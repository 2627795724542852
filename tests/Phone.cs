/*
 * Starts the app once for every test in the "phone" collection and lets tests drive it with text
 * commands. The constructor builds a temporary sdcard folder and a served folder, starts Server on
 * a free loopback port, points the app at these through environment variables, and sends Console
 * output into a locked Screen buffer before Launcher.Start. Run notes the buffer length, executes
 * a command and returns only the text written after that mark, polling until the expected text
 * appears. Call returns the text after the last "=> " line of that output. If no such line exists,
 * Last throws and the test fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AndroidHost;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// All test classes join this one collection so they share a single Phone. With parallelization
    /// turned off for the assembly, they also run one at a time, because environment variables and
    /// the console are process-wide.
    /// </summary>
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Phone>
    {
    }

    /// <summary>
    /// The app started once as the host starts it, with the server stand-in as its proxy, and what its screen shows.
    /// </summary>
    public sealed class Phone
    {
        /// <summary>
        /// This is static, so one buffer holds all app output written to the console in this
        /// process.
        /// </summary>
        static readonly Screen screen = new Screen();
        public readonly string Storage, Served;
        public readonly Server Server;

        public Phone()
        {
            string root = Directory.CreateTempSubdirectory("phone").FullName;
            Storage = Path.Combine(root, "sdcard");
            Served = Directory.CreateDirectory(Path.Combine(root, "served")).FullName;
            // The served folder starts with the 350600 package, so OfflineMapTests can download it
            // without any setup.
            ZipFile.CreateFromDirectory(Caches.Write(Caches.CompactV2), Path.Combine(Served, "350600.zip"));
            Directory.CreateDirectory(Path.Combine(Served, "data", "cityinfo"));
            // The temperature carries a degree sign that GetMeteo is expected to strip.
            File.WriteAllText(Path.Combine(Served, "data", "cityinfo", "101230301.html"), "{\"weatherinfo\":{\"city\":\"漳州\",\"temp1\":\"25℃\"}}");
            Directory.CreateDirectory(Path.Combine(Served, "zzqhfd", "app"));
            // Writes 5000 bytes from (byte)(i * 7), which wraps: i = 37 gives 259, stored as 3.
            // UpdateTests compares the installed file with these bytes.
            File.WriteAllBytes(Path.Combine(Served, "zzqhfd", "app", "zzqhfd.apk"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());

            // Binding port 0 makes the OS choose a free port. The port is read, then released so
            // the Server can bind it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Server = new Server(Served, port);
            Server.Start();

            // These are set before Launcher.Start, so the storage root, location and proxy are in
            // place from the app's first moment.
            Environment.SetEnvironmentVariable("ANDROID_STORAGE", Storage);
            Environment.SetEnvironmentVariable("ANDROID_LOCATION", "24.510022,117.651986,漳州市芗城区");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            Console.SetOut(screen);
            Launcher.Start();
            // This goes through Call, so the constructor fails unless the app answers GetVersion
            // with a "=> " line.
            Call("AndroidMethod.GetVersion");
        }

        /// <summary>All that the screen showed since the app started.</summary>
        public string Shown => screen.Since(0);

        /// <summary>Clears the device settings that a test may set.</summary>
        public void Reset()
        {
            // Every test class calls this in its constructor, and xUnit creates a new instance for
            // each test, so each test starts with none of these set.
            foreach (string name in new[] { "ANDROID_APPS", "ANDROID_DENIED", "ANDROID_CAMERA", "ANDROID_GALLERY" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        /// <summary>Runs a host command; returns what the screen shows from then on, once it shows expect (or after 15 s).</summary>
        public string Run(string command, string expect = null)
        {
            int mark = screen.Length;
            Launcher.Execute(command);
            // Polls every 100 ms, at most 150 times (15 s), and returns at once when expect is
            // null. On timeout it still returns what was shown, leaving the failure to the
            // caller's asserts.
            for (int i = 0; i < 150 && expect != null && !screen.Since(mark).Contains(expect); i++)
            {
                Thread.Sleep(100);
            }
            return screen.Since(mark);
        }

        /// <summary>The value that a page call returns.</summary>
        public string Call(string command) => Run(command).Split('\n').Last(l => l.StartsWith("=> ")).Substring(3);

        /// <summary>
        /// Output may be written while a test reads, so every write and read of the builder takes
        /// the same lock. This keeps Length and Since in agreement about where a mark falls.
        /// </summary>
        class Screen : StringWriter
        {
            public int Length
            {
                get
                {
                    lock (this)
                    {
                        return GetStringBuilder().Length;
                    }
                }
            }

            public string Since(int mark)
            {
                lock (this)
                {
                    // Returns the text from mark to the current end.
                    return GetStringBuilder().ToString(mark, GetStringBuilder().Length - mark);
                }
            }

            public override void Write(char value)
            {
                lock (this)
                {
                    base.Write(value);
                }
            }

            public override void Write(string value)
            {
                lock (this)
                {
                    base.Write(value);
                }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this)
                {
                    base.Write(buffer, index, count);
                }
            }
        }
    }
}
