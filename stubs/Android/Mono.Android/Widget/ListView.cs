// Stand-in for the lists of Mono.Android: AdapterView, ListView, BaseAdapter; rows are built from the adapter when it is set or changed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter : IDisposable
    {
        /// <summary>
        /// A ListView builds one row per adapter position when the adapter is set and on each
        /// NotifyDataSetChanged. It passes the old row at the same position as convertView.
        /// </summary>
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract partial class AdapterView : ViewGroup
    {
        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        /// <summary>
        /// Rows are kept apart from the ViewGroup children, so ChildCount and FindViewById do not
        /// see them, unlike Android, whose children are the on-screen rows.
        /// </summary>
        public List<View> Rows { get; } = new List<View>();

        public virtual bool PerformChildClick(int groupPosition, int childPosition) => false;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        protected void SetRows(IEnumerable<View> rows)
        {
            foreach (var row in Rows)
                row.Parent = null;
            var list = rows.ToList();
            Rows.Clear();
            Rows.AddRange(list);
            foreach (var row in Rows)
                row.Parent = this;
        }
    }

    public partial class ListView : AdapterView
    {
        IListAdapter adapter;

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter oldAdapter)
                    oldAdapter.Changed -= Build;
                adapter = value;
                if (adapter is BaseAdapter newAdapter)
                    newAdapter.Changed += Build;
                Build();
            }
        }

        void Build()
        {
            var old = Rows.ToList();
            SetRows(Enumerable.Range(0, adapter?.Count ?? 0).Select(i => { var row = adapter.GetView(i, i < old.Count ? old[i] : null, this); row.Parent = null; return row; }));
        }
    }
}
