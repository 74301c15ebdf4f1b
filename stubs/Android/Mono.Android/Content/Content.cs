// Stand-in for Android.Content and Android.Content.Res of Mono.Android: Context, Intent, shared preferences and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.OS;
using Android.Phone;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public partial class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";

        public virtual Context ApplicationContext => Host.Application;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
        public virtual string PackageName => (string)System.Xml.Linq.XDocument.Load(Path.Combine(Path.GetDirectoryName(Host.App.Location), "Properties", "AndroidManifest.xml")).Root.Attribute("package");
        public virtual Java.IO.File FilesDir => Folder("files");
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => Host.Post(() => Host.Launch(intent, null, -1));
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(Folder("shared_prefs").Path, name + ".json"));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case WindowService: return new Android.Views.WindowManagerImpl();
                case AudioService: return new Android.Media.AudioManager();
                case WifiService: return new Android.Net.Wifi.WifiManager();
                default: return null;
            }
        }

        internal static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(Host.DataFolder, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public partial class ContextWrapper : Context
    {
        public virtual Context BaseContext => this;
    }

    public partial class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        public Type Component { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        /// <summary>
        /// Extras is never null here; Android's Intent gives null extras until one is put.
        /// </summary>
        public Bundle Extras { get; } = new Bundle();

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, int value) { Extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public string GetStringExtra(string name) => Extras.GetString(name);
    }

    public partial interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
        bool Commit();
    }

    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object fileLock = new object();
        readonly string path;
        readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        public SharedPreferences(string path) { this.path = path; }

        Dictionary<string, string> Read() => File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (fileLock)
                return Read().TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(path);
        public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
        /// <summary>
        /// Apply writes the file at once and blocks here; Android applies changes in memory at once
        /// and writes them to disk in the background.
        /// </summary>
        public void Apply() => Commit();

        public bool Commit()
        {
            lock (fileLock)
            {
                var all = Read();
                foreach (var change in changes)
                    all[change.Key] = change.Value;
                File.WriteAllText(path, JsonSerializer.Serialize(all));
            }
            return true;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        public partial class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public static Resources System { get; } = new Resources();
        public string GetString(int id) => Host.Value(id);
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { WidthPixels = Host.Rotation % 180 == 0 ? Host.ScreenWidth : Host.ScreenHeight, HeightPixels = Host.Rotation % 180 == 0 ? Host.ScreenHeight : Host.ScreenWidth };
    }
}
