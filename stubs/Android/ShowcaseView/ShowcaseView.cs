// Stand-in for ShowcaseView: the phone lists a built showcase until the user taps outside it (the `dismiss` command).
using Android.App;
using Android.Content;
using Android.Phone;
using Android.Views;
using Com.Github.Amlcurran.Showcaseview.Targets;

namespace Com.Github.Amlcurran.Showcaseview
{
    public partial interface IOnShowcaseEventListener
    {
        void OnShowcaseViewHide(ShowcaseView showcaseView);
        void OnShowcaseViewDidHide(ShowcaseView showcaseView);
        void OnShowcaseViewShow(ShowcaseView showcaseView);
    }

    public partial class ShowcaseView : Android.Widget.RelativeLayout
    {
        public partial class Builder : Java.Lang.Object
        {
            readonly ShowcaseView view;
            public Builder(Activity activity) { view = new ShowcaseView(activity); }
            public Builder SetTarget(ViewTarget target) { view.target = target; return this; }
            public Builder SetContentTitle(string title) { view.title = title; return this; }
            public Builder SetContentText(string text) { view.text = text; return this; }
            public Builder HideOnTouchOutside() { view.Click += (s, e) => view.Hide(); return this; }
            public Builder SetShowcaseEventListener(IOnShowcaseEventListener listener) { view.listener = listener; return this; }
            public ShowcaseView Build() { Host.Showcases.Add(view); view.listener?.OnShowcaseViewShow(view); return view; }
        }

        ViewTarget target;
        string title, text;
        IOnShowcaseEventListener listener;
        bool buttonShown = true;

        ShowcaseView(Context context) : base(context) { }
        public void HideButton() => buttonShown = false;
        public override string ScreenText => $"\"{title}\" \"{text}\" on {(target.View.Id != 0 ? Host.ShortName(target.View.Id) : target.View.GetType().Name)}" + (buttonShown ? " [OK]" : "");

        public void Hide()
        {
            Host.Showcases.Remove(this);
            // Both hide callbacks fire at once here, whereas the library calls the did-hide one
            // only after its fade-out animation ends.
            listener?.OnShowcaseViewHide(this);
            listener?.OnShowcaseViewDidHide(this);
        }
    }
}

namespace Com.Github.Amlcurran.Showcaseview.Targets
{
    public partial class ViewTarget : Java.Lang.Object
    {
        public ViewTarget(View view) { View = view; }
        internal View View { get; }
    }
}
