// Stand-in for Mono.Android and the Android support libraries (v4/v7), for machines without Android.
// Only the members that the app calls. The device's state comes from the ANDROID_* variables (class
// Android.Device); what the device would show is printed, one line each, on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Android
{
    /// <summary>
    /// The device: its settings, read from the environment here only, its screen, and the app's resources.
    /// </summary>
    public static class Device
    {
        public static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        /// <summary>Held by whatever runs on the UI thread.</summary>
        public static readonly object UiThread = new object();
        static readonly object screen = new object();

        static string Setting(string name) => System.Environment.GetEnvironmentVariable(name);
        static string[] List(string name) => (Setting(name) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        public static string Storage => Setting("ANDROID_STORAGE") ?? Path.Combine(Path.GetTempPath(), "sdcard");
        /// <summary>lat, lng and description of the fix, or null where there is none.</summary>
        public static string[] Location => Setting("ANDROID_LOCATION")?.Split(new[] { ',' }, 3);
        public static string Camera => Setting("ANDROID_CAMERA");
        public static string Gallery => Setting("ANDROID_GALLERY");
        public static string[] Apps => List("ANDROID_APPS");
        public static bool IsDenied(string permission) => List("ANDROID_DENIED").Contains(permission);

        public static void Print(string line)
        {
            lock (screen)
            {
                Console.WriteLine(line.Replace("\n", "\\n"));
            }
        }

        public static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));

        static FieldInfo[] Resources(Assembly app, string kind) => app.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested).GetNestedType(kind).GetFields();

        /// <summary>The id of a resource of the app's Resource class, -1 where it has none.</summary>
        public static int ResourceId(Assembly app, string kind, string name) => (int?)Resources(app, kind).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? -1;

        public static string ResourceName(Assembly app, string kind, int id) => Resources(app, kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public string Path { get; }

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        /// <summary>
        /// Returns true also when the folder already existed, unlike Java, where mkdirs gives true
        /// only if it created the folder.
        /// </summary>
        public bool Mkdirs() => Directory.CreateDirectory(Path).Exists;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;

        public virtual string GetString(string key) => Values.TryGetValue(key, out object value) ? value as string : null;

        public override string ToString() => "{" + string.Join(", ", Values.Select(v => v.Key + "=" + v.Value)) + "}";
    }

    public class PersistableBundle : Bundle
    {
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Storage);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                System.Environment.Exit(0);
            }
        }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Returns milliseconds since the machine started, unlike Android, where this gives the CPU
        /// time the calling thread has used.
        /// </summary>
        public static long CurrentThreadTimeMillis() => System.Environment.TickCount64;
    }

    public static class StrictMode
    {
        /// <summary>
        /// Does nothing, unlike Android, which applies the policy to the process;
        /// DetectFileUriExposure below records nothing either.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();

                public Builder DetectFileUriExposure() => this;
            }
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context ApplicationContext => Android.App.Application.Context;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public string PackageName => (string)Device.Manifest.Attribute("package");
        public Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>Starts an activity of the app; an intent for another app is printed.</summary>
        public void StartActivity(Intent intent) => Android.App.Activity.Launch(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>The app's activity class, null for an intent for another app.</summary>
        public System.Type Component { get; }
        /// <summary>null until an extra is put, as on Android.</summary>
        public Android.OS.Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type) => SetData(data).SetType(type);

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            Extras = Extras ?? new Android.OS.Bundle();
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtras(Android.OS.Bundle extras)
        {
            foreach (var extra in extras.Values)
            {
                PutExtra(extra.Key, extra.Value);
            }
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString()
        {
            var parts = new[] { ("act", Action), ("dat", Data?.ToString()), ("typ", Type), ("pkg", Package), ("cmp", Component?.Name), ("flg", Flags == 0 ? null : "0x" + ((int)Flags).ToString("x")), ("extras", Extras?.ToString()) };
            return "Intent { " + string.Join(" ", parts.Where(p => p.Item2 != null).Select(p => p.Item1 + "=" + p.Item2)) + " }";
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The packages that ANDROID_APPS names.</summary>
        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) => Device.Apps.Select(p => new PackageInfo { PackageName = p }).ToList();

        /// <summary>The app's own package, as its manifest gives it.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package name gives the app's own manifest versionCode, and the flags are
            // ignored. Android instead throws NameNotFoundException for a package that is not
            // installed.
            return new PackageInfo { PackageName = packageName, VersionCode = (int)Device.Manifest.Attribute(Device.AndroidXml + "versionCode") };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.Path);

        /// <summary>
        /// System.Uri throws UriFormatException for text that is not an absolute URI, unlike
        /// Android's getPath, which does not throw.
        /// </summary>
        public string Path => new System.Uri(text).LocalPath;

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
        public const string ExtraVideoQuality = "android.intent.extra.videoQuality";
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context)
        {
        }

        public int Id { get; set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public Button(Android.Content.Context context) : base(context)
        {
        }
    }

    public class ProgressBar : Android.Views.View
    {
        public ProgressBar(Android.Content.Context context) : base(context)
        {
        }

        public int Max { get; set; }
        public int Progress { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Print("toast " + text);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>
    /// The page itself is not run: the host calls its interfaces, and what the app loads or evaluates is printed.
    /// </summary>
    public class WebView : Android.Views.View
    {
        static readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            lock (interfaces)
            {
                interfaces[interfaceName] = obj;
                // Interfaces are kept in one static table shared by all WebViews, unlike Android,
                // where each WebView has its own.
                Monitor.PulseAll(interfaces);
            }
        }

        /// <summary>The object that a page reaches as window.name, once the app has registered it.</summary>
        public static Java.Lang.Object WaitForInterface(string name)
        {
            lock (interfaces)
            {
                Java.Lang.Object obj;
                while (!interfaces.TryGetValue(name, out obj))
                {
                    Monitor.Wait(interfaces);
                }
                return obj;
            }
        }

        public void LoadUrl(string url) => Device.Print("load " + url);

        /// <summary>
        /// The callback is never called, unlike Android, which passes the script's result to it.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Device.Print("script " + script);

        /// <summary>
        /// Does nothing, unlike Android, where the page goes back one step in its history.
        /// </summary>
        public void GoBack()
        {
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;
    using Android.Views;

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
        }

        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        static readonly List<Activity> stack = new List<Activity>();
        View[] views = new View[0];

        /// <summary>The activity on the screen.</summary>
        public static Activity Top
        {
            get
            {
                lock (Device.UiThread)
                {
                    return stack.LastOrDefault();
                }
            }
        }

        public Intent Intent { get; private set; }

        internal static void Launch(Intent intent)
        {
            if (intent.Component == null)
            {
                Device.Print(intent.ToString());
                return;
            }
            lock (Device.UiThread)
            {
                Activity top = stack.LastOrDefault();
                if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    top.Finish();
                }
                // The new activity is created and runs OnCreate and OnResume before StartActivity
                // returns. On Android the start happens later on the main thread.
                Activity activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                stack.Add(activity);
                Device.Print("start " + intent.Component.Name);
                activity.OnCreate(null);
                activity.OnResume();
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Only takes the activity off the stack. Unlike Android, no OnPause, OnStop or OnDestroy
        /// follows.
        /// </summary>
        public void Finish()
        {
            lock (Device.UiThread)
            {
                if (stack.Remove(this))
                {
                    Device.Print("finish " + GetType().Name);
                }
            }
        }

        /// <summary>
        /// Runs the action at once on the calling thread while holding a lock. Android instead
        /// posts it to the main thread when called from another thread.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            lock (Device.UiThread)
            {
                action();
            }
        }

        public void SetContentView(View view) => views = new[] { view };

        /// <summary>Inflates the app's Resources/layout file into views with their @+id ids.</summary>
        public void SetContentView(int layoutResID)
        {
            Assembly app = GetType().Assembly;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", Device.ResourceName(app, "Layout", layoutResID) + ".xml");
            views = XElement.Load(file).DescendantsAndSelf().Select(e =>
            {
                View view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View), this);
                string id = (string)e.Attribute(Device.AndroidXml + "id");
                view.Id = id == null ? -1 : Device.ResourceId(app, "Id", id.Substring(id.IndexOf('/') + 1));
                return view;
            }).ToArray();
        }

        public View FindViewById(int id) => views.FirstOrDefault(v => v.Id == id);

        /// <summary>The camera intent is answered by the camera: it takes the picture that ANDROID_CAMERA names, or is cancelled where that is unset.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // The result arrives before this method returns, and the data is always null. Android
            // delivers the result later, after the other activity finishes.
            StartActivity(intent);
            if (intent.Action != Android.Provider.MediaStore.ActionImageCapture)
            {
                return;
            }
            string photo = Device.Camera;
            if (photo != null)
            {
                string output = ((Android.Net.Uri)intent.Extras.Values[Android.Provider.MediaStore.ExtraOutput]).Path;
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                File.Copy(photo, output, true);
            }
            OnActivityResult(requestCode, photo != null ? Result.Ok : Result.Canceled, null);
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        string title;

        public void Show() => Device.Print("dialog " + title);

        public void Dismiss() => Device.Print("dialog closed " + title);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.title = title;
                return this;
            }

            /// <summary>
            /// The view is dropped, so a ProgressBar set here is never shown, unlike Android, which
            /// places it in the dialog.
            /// </summary>
            public Builder SetView(View view) => this;

            /// <summary>
            /// The button is never shown and its handler is discarded, so it cannot be pressed,
            /// unlike Android, which calls the handler on a tap.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => dialog;
        }
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
        }

        /// <summary>The user answers at once: what ANDROID_DENIED names is refused, the rest granted.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => (Android.Content.PM.Permission)Android.Support.V4.Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray());
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return (int)(Device.IsDenied(permission) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
