// Stand-in for the Android system of the phone: settings, main looper, activity stack, resources, log, toasts and dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Phone
{
    /// <summary>
    /// Stands in for the phone's Android system as one static state. Start reads GALVIREN_PHONE_*
    /// environment variables, such as a screen of "1080x1920" or a rotation in degrees. It maps
    /// resource names to ids from the app's GalviRen.Droid.Resource class and strings from
    /// Resources/values. It then clears the activity stack and posts a launch of the MainLauncher
    /// activity to the main looper. Launch pushes activities, and Top is the last one. An intent
    /// with no component starts nothing: it waits in Request until Answer delivers a result to its
    /// caller. An uncaught exception sets Crash and quits the looper.
    /// </summary>
    public class ActivityRequest
    {
        public Activity Caller;
        public int RequestCode;
        public Intent Intent;
    }

    public static partial class Host
    {
        public static string DataFolder { get; private set; }
        public static bool Network { get; private set; }
        public static bool Headphones { get; private set; }
        public static string MicFile { get; private set; }
        public static int ScreenWidth { get; private set; }
        public static int ScreenHeight { get; private set; }
        public static int Rotation { get; private set; }

        public static Assembly App { get; private set; }
        public static string ResourcesFolder { get; private set; }
        public static Application Application { get; private set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Android.Views.View> Popups = new List<Android.Views.View>();
        public static readonly List<Android.Views.View> Showcases = new List<Android.Views.View>();
        public static ActivityRequest Request { get; set; }
        public static string Crash { get; private set; }
        public static Activity Top => Activities.LastOrDefault();

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static readonly object logLock = new object();

        static string Setting(string name, string fallback) => string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(name)) ? fallback : System.Environment.GetEnvironmentVariable(name);

        public static void Start(Assembly app)
        {
            DataFolder = Path.GetFullPath(Setting("GALVIREN_PHONE_DATA", "phone-data"));
            Network = Setting("GALVIREN_PHONE_NETWORK", "on") != "off";
            Headphones = Setting("GALVIREN_PHONE_HEADPHONES", "0") == "1";
            MicFile = Setting("GALVIREN_PHONE_MIC", null);
            var screen = Setting("GALVIREN_PHONE_SCREEN", "1080x1920").Split('x');
            ScreenWidth = int.Parse(screen[0]);
            ScreenHeight = int.Parse(screen[1]);
            Rotation = int.Parse(Setting("GALVIREN_PHONE_ROTATION", "0"));
            Directory.CreateDirectory(DataFolder);

            App = app;
            ResourcesFolder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            LoadResources();
            Activities.Clear();
            Dialogs.Clear();
            Toasts.Clear();
            Popups.Clear();
            Showcases.Clear();
            Request = null;
            Crash = null;
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new CrashHandler();
            Application = new Application();
            Looper.Prepare();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => Launch(new Intent(Application, launcher), null, -1));
        }

        public static void Stop()
        {
            Send(() =>
            {
                foreach (var activity in Activities.ToList())
                    activity.Finish();
            });
            Looper.MainLooper?.Quit();
        }

        public static void Post(Action action) => Looper.MainLooper.Post(action);

        /// <summary>
        /// Runs the action inline when there is no looper or the caller is already on it. Otherwise
        /// it posts the action and polls every 100 ms until the action finishes or the looper dies.
        /// If the post is refused, it returns at once.
        /// </summary>
        public static void Send(Action action)
        {
            var looper = Looper.MainLooper;
            if (looper == null || looper.IsCurrent)
            {
                action();
                return;
            }
            var done = new System.Threading.ManualResetEventSlim();
            if (!looper.Post(() => { try { action(); } finally { done.Set(); } }))
                return;
            while (!done.Wait(100) && looper.Alive) { }
        }

        public static void Log(string level, string tag, string message)
        {
            lock (logLock)
                File.AppendAllText(Path.Combine(DataFolder, "log.txt"), $"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {message}\n");
        }

        internal static void Uncaught(System.Exception e)
        {
            var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler ?? new CrashHandler();
            handler.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(e));
        }

        class CrashHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
            {
                var error = ex.InnerException ?? ex;
                Crash = error.GetType().FullName + ": " + error.Message;
                Log("E", "AndroidRuntime", "FATAL EXCEPTION: " + error);
                Activities.Clear();
                Dialogs.Clear();
                Looper.MainLooper.Quit();
            }
        }

        internal static void Launch(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Component == null)
            {
                Request = new ActivityRequest { Caller = caller, RequestCode = requestCode, Intent = intent };
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            var previous = Top;
            previous?.PerformPause();
            Activities.Add(activity);
            activity.PerformCreate();
            if (previous != null && Activities.Contains(previous))
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    previous.Finish();
            }
        }

        public static void Answer(bool ok, string text)
        {
            var request = Request;
            Request = null;
            Intent data = null;
            if (text != null)
            {
                data = new Intent();
                data.SetData(AnswerUri(request.Intent, text));
                data.PutExtra("result", text);
            }
            request.Caller?.DeliverResult(request.RequestCode, ok ? Result.Ok : Result.Canceled, data);
        }

        static void LoadResources()
        {
            names.Clear();
            ids.Clear();
            values.Clear();
            var resource = App.GetType("GalviRen.Droid.Resource");
            foreach (var group in resource?.GetNestedTypes() ?? new Type[0])
                foreach (var field in group.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var key = group.Name.ToLowerInvariant() + "/" + field.Name;
                    var id = (int)field.GetValue(null);
                    names[id] = key;
                    ids[key] = id;
                }
            names[Android.Resource.Id.List] = "android:id/list";
            ids["android:id/list"] = Android.Resource.Id.List;
            foreach (var file in Directory.GetFiles(Path.Combine(ResourcesFolder, "values"), "*.xml"))
                foreach (var element in XDocument.Load(file).Root.Elements())
                    values[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element.Value.Replace("\\'", "'").Replace("\\\"", "\"");
        }

        public static string Name(int id) => names.TryGetValue(id, out var name) ? name : id.ToString();

        public static string ShortName(int id) => Name(id).Substring(Name(id).IndexOf('/') + 1);

        public static int Id(string reference)
        {
            var key = reference.TrimStart('@').Replace("+", "");
            if (ids.TryGetValue(key, out var id))
                return id;
            return ids.TryGetValue("id/" + key, out id) ? id : 0;
        }

        public static IEnumerable<int> Ids(string name) => new[] { name, "id/" + name, "android:id/" + name }.Where(ids.ContainsKey).Select(k => ids[k]);

        public static string Value(int id) => values.TryGetValue(Name(id), out var value) ? value : throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

        public static string Text(string text) => text != null && text.StartsWith("@string/") ? values[text.Substring(1)] : text;

        public static string FilePath(int id)
        {
            var name = Name(id);
            var folder = Path.Combine(ResourcesFolder, name.Substring(0, name.IndexOf('/')));
            return Directory.GetFiles(folder, name.Substring(name.IndexOf('/') + 1) + ".*").FirstOrDefault();
        }
    }
}
