// Stand-in for Android.App.Dialog of Mono.Android: a shown dialog is listed on the phone's screen.
using Android.Content;
using Android.Phone;
using Android.Views;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing => Host.Dialogs.Contains(this);

        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Only dismisses here; Android also notifies the cancel listener first.
        /// </summary>
        public virtual void Show() { if (!IsShowing) Host.Dialogs.Add(this); }
        public virtual void Dismiss() => Host.Dialogs.Remove(this);
        public virtual void Cancel() => Dismiss();
    }
}
