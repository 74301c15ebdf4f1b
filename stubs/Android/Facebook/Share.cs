// Stand-in for Xamarin.Facebook.Share: share content and the share dialog, answered by the user.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Share.Model;

namespace Xamarin.Facebook.Share
{
    public class SharerResult : Java.Lang.Object { }
}

namespace Xamarin.Facebook.Share.Model
{
    public abstract class ShareContent : Java.Lang.Object
    {
        public ShareHashtag ShareHashtag { get; protected set; }
        public abstract class Builder : Java.Lang.Object
        {
            protected ShareHashtag hashtag;
            public Builder SetShareHashtag(ShareHashtag shareHashtag) { hashtag = shareHashtag; return this; }
        }
    }

    public class ShareHashtag : Java.Lang.Object
    {
        public string Hashtag { get; private set; }
        public class Builder : Java.Lang.Object
        {
            string hashtag;
            public Builder SetHashtag(string value) { hashtag = value; return this; }
            public Java.Lang.Object Build() => new ShareHashtag { Hashtag = hashtag };
        }
    }

    public class ShareVideo : Java.Lang.Object
    {
        public Android.Net.Uri LocalUrl { get; private set; }
        public class Builder : Java.Lang.Object
        {
            Android.Net.Uri localUrl;
            public Builder SetLocalUrl(Android.Net.Uri value) { localUrl = value; return this; }
            public ShareVideo Build() => new ShareVideo { LocalUrl = localUrl };
        }
    }

    public class ShareVideoContent : ShareContent
    {
        public ShareVideo Video { get; private set; }
        public new class Builder : ShareContent.Builder
        {
            ShareVideo video;
            public Builder SetVideo(ShareVideo value) { video = value; return this; }
            public ShareVideoContent Build() => new ShareVideoContent { Video = video, ShareHashtag = hashtag };
        }
    }
}

namespace Xamarin.Facebook.Share.Widget
{
    public class ShareDialog : Java.Lang.Object
    {
        public enum Mode { Native, Feed }

        readonly Activity activity;
        int requestCode;
        ShareVideoContent shown;

        public ShareDialog(Activity activity) { this.activity = activity; }

        public bool CanShow(ShareContent content, Mode mode) => mode != Mode.Native;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback, int requestCode)
        {
            this.requestCode = requestCode;
            ((CallbackManager)callbackManager).Callbacks[requestCode] = (resultCode, data) =>
            {
                var answer = Accounts.Answer(data);
                if (resultCode == (int)Result.Ok)
                {
                    var postId = Guid.NewGuid().ToString("N");
                    var posts = Path.Combine(Android.Phone.Host.DataFolder, "facebook", "posts");
                    Directory.CreateDirectory(posts);
                    File.WriteAllLines(Path.Combine(posts, postId), new[] { shown.Video.LocalUrl.Path, shown.ShareHashtag?.Hashtag ?? "", answer ?? "" });
                    callback.OnSuccess(new SharerResult());
                }
                else if (string.IsNullOrEmpty(answer)) callback.OnCancel();
                else callback.OnError(new FacebookException(answer));
            };
        }

        public void Show(ShareContent content, Mode mode)
        {
            shown = (ShareVideoContent)content;
            activity.StartActivityForResult(new Intent("com.facebook.share." + mode.ToString().ToUpperInvariant()).PutExtra("video", shown.Video.LocalUrl.Path).PutExtra("hashtag", shown.ShareHashtag?.Hashtag), requestCode);
        }
    }
}
