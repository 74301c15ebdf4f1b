// Stand-in for Android.App.Fragment, ListFragment and FragmentManager of Mono.Android.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Phone;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Fragment : Java.Lang.Object
    {
        internal int ContainerId;
        internal int state = -1;

        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public View View { get; private set; }
        public bool HasOptionsMenu { get; private set; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        /// <summary>
        /// Here a fragment that is not attached has no Activity, so this throws
        /// NullReferenceException; Android throws IllegalStateException instead.
        /// </summary>
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal void MoveTo(Activity activity)
        {
            if (state < 0 && activity.State(0))
            {
                Activity = activity;
                state = 0;
                OnAttach(activity);
                OnCreate(null);
                var container = activity.FindViewById<ViewGroup>(ContainerId);
                View = OnCreateView(new LayoutInflater(activity), container, null);
                if (View != null)
                {
                    container?.AddView(View);
                    OnViewCreated(View, null);
                }
                OnActivityCreated(null);
            }
            if (state == 0 && activity.State(1))
            {
                state = 1;
                OnStart();
            }
            if (state == 1 && activity.State(2))
            {
                state = 2;
                OnResume();
            }
        }

        internal void Pause()
        {
            if (state < 2)
                return;
            state = 1;
            OnPause();
        }

        internal void Stop()
        {
            Pause();
            if (state < 1)
                return;
            state = 0;
            OnStop();
        }

        internal void Remove()
        {
            Stop();
            if (state < 0)
                return;
            if (View != null)
            {
                OnDestroyView();
                (View.Parent as ViewGroup)?.RemoveView(View);
            }
            OnDestroy();
            OnDetach();
            View = null;
            Activity = null;
            state = -1;
        }
    }

    public partial class ListFragment : Fragment
    {
        public ListView ListView => View?.FindViewById<ListView>(Android.Resource.Id.List);

        public IListAdapter ListAdapter
        {
            get => ListView?.Adapter;
            // An adapter set before the view exists is dropped here; Android's ListFragment keeps
            // it and puts it on the list once the list is made.
            set { if (ListView != null) ListView.Adapter = value; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new ListView(Activity) { Id = Android.Resource.Id.List };
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<Fragment> fragments = new List<Fragment>();
        public IList<Fragment> Fragments => fragments;

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Add(int containerId, Fragment fragment)
        {
            fragment.ContainerId = containerId;
            fragments.Add(fragment);
            fragment.MoveTo(activity);
        }

        internal void Remove(Fragment fragment)
        {
            fragments.Remove(fragment);
            fragment.Remove();
        }

        internal void MoveAll() { foreach (var f in Fragments.ToList()) f.MoveTo(activity); }
        internal void PauseAll() { foreach (var f in Fragments.ToList()) f.Pause(); }
        internal void StopAll() { foreach (var f in Fragments.ToList()) f.Stop(); }
        internal void RemoveAll() { foreach (var f in Fragments.ToList()) Remove(f); }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<System.Action> operations = new List<System.Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            operations.Add(() =>
            {
                foreach (var old in manager.Fragments.Where(f => f.ContainerId == containerViewId).ToList())
                    manager.Remove(old);
                manager.Add(containerViewId, fragment);
            });
            return this;
        }

        public int Commit()
        {
            Host.Post(() => operations.ForEach(o => o()));
            // This always returns 0 here; Android returns a negative number when the transaction
            // was not added to the back stack.
            return 0;
        }
    }
}
