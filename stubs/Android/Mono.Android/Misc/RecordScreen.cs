// Stand-in for the parts of Mono.Android that the record screen calls beyond the core: system services, permissions, expandable lists, seek bar, file observer, Os, Java threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Phone;
using Android.Content;
using Android.Views;

namespace Android.Content
{
    public partial class Context
    {
        public const string WindowService = "window", AudioService = "audio", WifiService = "wifi";
        /// <summary>
        /// The type is ignored, unlike Android, which returns a subfolder named by the type when it
        /// is not null.
        /// </summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) => Folder("external");
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public Stream OpenRawResource(int id) => File.OpenRead(Host.FilePath(id));
    }

    public partial class Configuration : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Support.V4.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        /// <summary>
        /// Granted only when the manifest beside the app lists the permission; on Android from API
        /// 23, dangerous permissions such as Camera also need the user's runtime grant.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            XDocument.Load(Path.Combine(Path.GetDirectoryName(Host.App.Location), "Properties", "AndroidManifest.xml")).Root.Elements("uses-permission").Any(e => (string)e.Attribute(android + "name") == permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace Android.Provider
{
    public static partial class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Net
{
    public enum WifiMode { Full = 1 }

    public partial class Uri
    {
        /// <summary>
        /// The parts are joined unencoded, unlike Android, which percent-encodes the
        /// scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
    }
}

namespace Android.Net.Wifi
{
    public partial class WifiManager : Java.Lang.Object
    {
        public partial class WifiLock : Java.Lang.Object
        {
            /// <summary>
            /// Acquire and Release do nothing here; on Android, holding the lock keeps the Wi-Fi
            /// radio awake.
            /// </summary>
            public void Acquire() { }
            public void Release() { }
        }

        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();
    }
}

namespace Android.Systems
{
    public static partial class Os
    {
        public static void Setenv(string name, string value, bool overwrite) { if (overwrite || Environment.GetEnvironmentVariable(name) == null) Environment.SetEnvironmentVariable(name, value); }
        /// <summary>
        /// Skipped on Windows hosts; elsewhere the int goes straight into UnixFileMode bits.
        /// </summary>
        public static void Chmod(string path, int mode) { if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, (UnixFileMode)mode); }
    }
}

namespace Android.OS
{
    [Flags]
    public enum FileObserverEvents
    {
        Access = 1, Modify = 2, Attrib = 4, CloseWrite = 8, CloseNowrite = 16, Open = 32, MovedFrom = 64, MovedTo = 128, Create = 256, Delete = 512, DeleteSelf = 1024, MoveSelf = 2048
    }

    public partial class Handler
    {
        public bool SendMessage(Message msg) => looper.Post(() => HandleMessage(msg));
        public Message ObtainMessage(int what, Java.Lang.Object obj) => new Message { What = what, Obj = obj };
    }

    public abstract partial class FileObserver : Java.Lang.Object
    {
        readonly FileSystemWatcher watcher;

        protected FileObserver(string path, FileObserverEvents mask)
        {
            watcher = new FileSystemWatcher(path);
            // Only Create, Modify, Delete, MovedFrom and MovedTo are ever reported; CloseWrite,
            // Open, Access and the other flags never fire, unlike Android's FileObserver.
            void Report(FileObserverEvents e, string name) { if ((mask & e) != 0) OnEvent(e, name); }
            watcher.Created += (s, e) => Report(FileObserverEvents.Create, e.Name);
            watcher.Changed += (s, e) => Report(FileObserverEvents.Modify, e.Name);
            watcher.Deleted += (s, e) => Report(FileObserverEvents.Delete, e.Name);
            watcher.Renamed += (s, e) => { Report(FileObserverEvents.MovedFrom, e.OldName); Report(FileObserverEvents.MovedTo, e.Name); };
        }

        public abstract void OnEvent(FileObserverEvents e, string path);
        public void StartWatching() => watcher.EnableRaisingEvents = true;
        public void StopWatching() => watcher.EnableRaisingEvents = false;
    }
}

namespace Android.Util
{
    public partial class SparseIntArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, int> values = new SortedDictionary<int, int>();
        public void Append(int key, int value) => values[key] = value;
    }
}

namespace Android.Views
{
    public partial class TextureView : View
    {
        public partial interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface);
            void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface);
        }

        public TextureView(Context context) : base(context) { }
    }
}

namespace Android.Widget
{
    public partial class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public SeekBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected SeekBar(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ThumbOffset { get; set; }
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
    }

    public partial interface IExpandableListAdapter : IDisposable
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public abstract partial class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal event Action Changed;
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public partial class ExpandableListView : AdapterView
    {
        public partial class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(int groupPosition, int childPosition) { GroupPosition = groupPosition; ChildPosition = childPosition; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
        }

        public ExpandableListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ChildClickEventArgs> ChildClick;
        public IExpandableListAdapter ExpandableListAdapter { get; private set; }
        public IExpandableListAdapter Adapter => ExpandableListAdapter;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            if (ExpandableListAdapter is BaseExpandableListAdapter oldAdapter)
                oldAdapter.Changed -= Build;
            ExpandableListAdapter = adapter;
            if (adapter is BaseExpandableListAdapter newAdapter)
                newAdapter.Changed += Build;
            Build();
        }

        /// <summary>
        /// Every group is laid out expanded with all of its children and with no recycled view,
        /// unlike Android, where groups start collapsed.
        /// </summary>
        void Build()
        {
            var adapter = ExpandableListAdapter;
            var rows = new List<View>();
            for (int g = 0; g < (adapter?.GroupCount ?? 0); g++)
            {
                rows.Add(adapter.GetGroupView(g, true, null, this));
                int count = adapter.GetChildrenCount(g);
                for (int c = 0; c < count; c++)
                    rows.Add(adapter.GetChildView(g, c, c == count - 1, null, this));
            }
            SetRows(rows);
        }

        public override bool PerformChildClick(int groupPosition, int childPosition)
        {
            var adapter = ExpandableListAdapter;
            if (adapter == null || groupPosition < 0 || groupPosition >= adapter.GroupCount || childPosition < 0 || childPosition >= adapter.GetChildrenCount(groupPosition) || !adapter.IsChildSelectable(groupPosition, childPosition))
                return false;
            ChildClick?.Invoke(this, new ChildClickEventArgs(groupPosition, childPosition));
            return true;
        }
    }
}

namespace Java.Lang
{
    public partial class Thread
    {
        readonly IRunnable runnable;
        System.Threading.Thread thread;
        public Thread() { }
        public Thread(IRunnable runnable) { this.runnable = runnable; }
        /// <summary>
        /// Runs as a background thread, so it does not keep the process alive as a Java thread does
        /// by default; a Thread made without a runnable fails here on Start.
        /// </summary>
        public void Start() { thread = new System.Threading.Thread(runnable.Run) { IsBackground = true }; thread.Start(); }
        public void Join() => thread?.Join();
    }

    public static partial class JavaSystem
    {
        public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);
    }
}

namespace Java.IO
{
    public partial class IOException : Java.Lang.Exception { }
}

namespace Android.App
{
    public partial class Fragment
    {
        public bool RetainInstance { get; set; }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
    }
}

namespace Android.Views
{
    public enum MeasureSpecMode { Exactly = 1073741824 }
    [Flags] public enum GravityFlags { Right = 5, Bottom = 80 }
    public enum Keycode { Back = 4 }

    public partial class View
    {
        public static partial class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            /// <summary>
            /// The mode is printed by its enum name, so an unspecified or at-most mode shows as a
            /// number, and Android's "MeasureSpec: " prefix is left out.
            /// </summary>
            public static string ToString(int measureSpec) => $"{(MeasureSpecMode)(measureSpec & ~0x3FFFFFFF)} {GetSize(measureSpec)}";
        }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public float Z { get; private set; }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetZ(float z) => Z = z;
    }

    public partial class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        /// <summary>
        /// Fixed at false; Android reports whether the device has a hardware menu key.
        /// </summary>
        public bool HasPermanentMenuKey => false;
    }

    public partial class KeyCharacterMap : Java.Lang.Object
    {
        public static bool DeviceHasKey(Keycode keyCode) => false;
    }
}

namespace Android.Widget
{
    public partial class TextView
    {
        public Android.Graphics.Color TextColor { get; private set; }
        public float TextSize { get; set; }
        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
    }

    public partial class ImageView
    {
        public sealed partial class ScaleType : Java.Lang.Object
        {
            public static ScaleType FitCenter { get; } = new ScaleType();
        }

        public bool AdjustViewBounds { get; private set; }
        public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
        public void SetScaleType(ScaleType scaleType) { }
    }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color LightGreen => new Color(unchecked((int)0xFF90EE90));
    }
}

namespace Android.Support.V7.Widget
{
    public partial class Toolbar
    {
        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public int Gravity { get; set; }
        }

        public new void AddView(View child) { child.LayoutParameters = child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); base.AddView(child); }
    }
}
