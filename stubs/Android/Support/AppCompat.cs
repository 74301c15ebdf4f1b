// Stand-in for the Android support library v7 AppCompat: AppCompatActivity, ActionBar, AlertDialog and Toolbar.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.App
{
    public partial class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
    }

    public partial class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar toolbar;
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { this.toolbar = toolbar; }
        public void Show() => toolbar.Visibility = ViewStates.Visible;
        public void SetWindowTitle(string title) => toolbar.Title = title;
    }

    public partial class AlertDialog : Android.App.Dialog
    {
        public partial class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetView(View view) { dialog.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetIcon(int iconId) { dialog.Icon = iconId; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -2);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -3);
            /// <summary>
            /// Create returns the same dialog on every call here, while Android's builder makes a
            /// new dialog each time.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }

            Builder Button(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                // A second call for the same kind of button adds another button here, while
                // Android keeps one button of each kind and replaces its text and handler.
                dialog.Buttons.Add(new KeyValuePair<string, Action>(text, () => handler?.Invoke(dialog, new DialogClickEventArgs(which))));
                return this;
            }
        }

        AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public int Icon { get; private set; }
        public View View { get; private set; }
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();
    }
}

namespace Android.Support.V7.Widget
{
    public partial class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public override string ScreenText => Title == null ? null : "\"" + Title + "\"";
    }
}

namespace Android.Content
{
    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
