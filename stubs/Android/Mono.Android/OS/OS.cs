// Stand-in for Android.OS of Mono.Android: Bundle, Looper, Handler, Message, Build and Debug.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutInt(string key, int value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }

    public partial class Looper : Java.Lang.Object
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly System.Threading.Thread thread;

        public static Looper MainLooper { get; private set; }
        public bool IsCurrent => System.Threading.Thread.CurrentThread == thread;
        public bool Alive => !queue.IsAddingCompleted;

        Looper()
        {
            thread = new System.Threading.Thread(Loop) { Name = "main", IsBackground = true };
        }

        public static void Prepare()
        {
            MainLooper = new Looper();
            MainLooper.thread.Start();
        }

        internal bool Post(Action action)
        {
            try { queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        internal void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (System.Exception e) { Android.Phone.Host.Uncaught(e); }
                if (queue.IsAddingCompleted)
                    break;
            }
        }

        class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Android.Phone.Host.Send(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public partial class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }

    public partial class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Always the main looper, unlike Android, where a Handler built without a looper takes the
        /// calling thread's looper and throws if that thread has none.
        /// </summary>
        readonly Looper looper = Looper.MainLooper;

        public virtual void HandleMessage(Message msg) { }
        public bool PostDelayed(Action action, long delayMillis)
        {
            // Returns true even when the looper has quit and the action is dropped; Android
            // returns false in that case.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => looper.Post(action));
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        M = 23,
        OMr1 = 27
    }

    public static partial class Build
    {
        public static partial class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.OMr1;
        }
    }

    public static partial class Debug
    {
        /// <summary>
        /// Writes an empty file instead of a heap dump.
        /// </summary>
        public static void DumpHprofData(string fileName) => System.IO.File.WriteAllBytes(fileName, new byte[0]);
    }
}
