// Stand-in for the Android device that runs the app: a console that creates the app's [Application], calls
// OnCreate, registers its [BroadcastReceiver]s by their [IntentFilter], starts its MainLauncher activity,
// then takes commands from standard input, one a line:
//   <Interface>.<Export name> [argument]   the page calls that method (e.g. AndroidMethod.GetVersion)
//   broadcast <action> [key=value ...]      delivers a broadcast
//   start <Activity>                        starts an app activity by class name
//   click <id>                              clicks that view on the top activity
//   back                                    presses Back
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android;
using Android.App;
using Android.Content;
using Android.Webkit;
using Java.Interop;

namespace AndroidHost
{
    public static class Launcher
    {
        static readonly Assembly app = Assembly.Load("DemoApp");
        static readonly List<Tuple<string, Type>> receivers = new List<Tuple<string, Type>>();

        static IEnumerable<Type> Marked<T>() where T : Attribute => app.GetTypes().Where(t => t.GetCustomAttribute<T>() != null);

        public static void Start()
        {
            var application = (Application)Activator.CreateInstance(Marked<ApplicationAttribute>().Single(), IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            foreach (Type receiver in Marked<BroadcastReceiverAttribute>())
            {
                receivers.AddRange(receiver.GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions).Select(a => Tuple.Create(a, receiver)));
            }
            application.StartActivity(new Intent(application, Marked<ActivityAttribute>().Single(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)));
        }

        public static void Execute(string line)
        {
            string[] words = line.Split(' ');
            switch (words[0])
            {
                case "broadcast":
                    var intent = new Intent(words[1]);
                    foreach (string extra in words.Skip(2))
                    {
                        // Every extra is put in as a string, where a real broadcast can carry
                        // typed extras; the value runs from the first '=' to the next space.
                        intent.PutExtra(extra.Substring(0, extra.IndexOf('=')), extra.Substring(extra.IndexOf('=') + 1));
                    }
                    // Each matching receiver gets a new instance and runs at once on the input
                    // thread, before the next command is read. Android queues a broadcast and
                    // calls OnReceive later on the main thread.
                    foreach (var receiver in receivers.Where(r => r.Item1 == words[1]))
                    {
                        ((BroadcastReceiver)Activator.CreateInstance(receiver.Item2)).OnReceive(Application.Context, intent);
                    }
                    break;
                case "start":
                    Application.Context.StartActivity(new Intent(Application.Context, app.GetTypes().Single(t => t.Name == words[1])));
                    break;
                case "click":
                    lock (Device.UiThread)
                    {
                        Activity.Top.FindViewById(Device.ResourceId(app, "Id", words[1])).PerformClick();
                    }
                    break;
                case "back":
                    lock (Device.UiThread)
                    {
                        Activity.Top.OnBackPressed();
                    }
                    break;
                default:
                    string[] call = words[0].Split('.');
                    object page = WebView.WaitForInterface(call[0]);
                    MethodInfo method = page.GetType().GetMethods().Single(m => m.GetCustomAttribute<ExportAttribute>()?.Name == call[1]);
                    string argument = line.Length > words[0].Length ? line.Substring(words[0].Length + 1) : null;
                    object result = method.Invoke(page, method.GetParameters().Length == 0 ? null : new object[] { argument });
                    if (method.ReturnType != typeof(void))
                    {
                        Device.Print("=> " + (result is bool ? result.ToString().ToLowerInvariant() : result));
                    }
                    break;
            }
        }

        static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception e)
                {
                    Device.Print("error " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
