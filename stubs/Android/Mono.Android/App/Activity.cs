// Stand-in for Android.App.Activity and Application of Mono.Android, run by the phone's activity stack.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Phone;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
    }

    public partial class Application : ContextWrapper
    {
        public static Context Context => Host.Application;
    }

    public partial class Activity : ContextWrapper
    {
        bool created, started, resumed;

        public Activity()
        {
            FragmentManager = new FragmentManager(this);
            Window = new Window(this);
        }

        public Intent Intent { get; set; }
        public Application Application => Host.Application;
        public FragmentManager FragmentManager { get; }
        public Window Window { get; }
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrent)
                action();
            else
                Host.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Host.Post(() => Host.Launch(intent, this, requestCode));
        public override void StartActivity(Intent intent) => Host.Post(() => Host.Launch(intent, this, -1));

        public void FinishAndRemoveTask() => Finish();

        public void Finish() => RunOnUiThread(() =>
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            bool wasTop = Host.Top == this;
            Host.Activities.Remove(this);
            Host.Dialogs.RemoveAll(d => d.Context == this);
            PerformPause();
            var next = Host.Top;
            if (wasTop && next != null)
            {
                if (!next.started)
                    next.OnRestart();
                next.PerformCreate();
            }
            PerformStop();
            FragmentManager.RemoveAll();
            if (created)
                OnDestroy();
        });

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformCreate()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
                if (IsFinishing)
                    return;
                FragmentManager.MoveAll();
            }
            if (!started)
            {
                started = true;
                OnStart();
                FragmentManager.MoveAll();
            }
            if (!resumed && !IsFinishing)
            {
                resumed = true;
                OnResume();
                FragmentManager.MoveAll();
            }
        }

        internal void PerformPause()
        {
            if (!resumed)
                return;
            FragmentManager.PauseAll();
            resumed = false;
            OnPause();
        }

        internal void PerformStop()
        {
            if (!started)
                return;
            FragmentManager.StopAll();
            started = false;
            OnStop();
        }

        internal bool State(int level) => level == 0 ? created : level == 1 ? started : resumed;
    }
}
