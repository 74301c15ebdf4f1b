// Stand-in for Xamarin.Facebook.Login: the sign-in screen is an activity request the user answers.
using System.Collections.Generic;
using Android.App;

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        public AccessToken AccessToken { get; }
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
    }

    public class LoginManager
    {
        const int RequestCode = 64206;
        ICollection<string> permissions;
        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).Callbacks[RequestCode] = (resultCode, data) =>
            {
                var answer = Accounts.Answer(data);
                if (resultCode == (int)Result.Ok && !string.IsNullOrEmpty(answer))
                {
                    var token = AccessToken.Grant(answer, permissions);
                    ProfileTracker.SetCurrentProfile(new Profile(answer));
                    callback.OnSuccess(new LoginResult(token));
                }
                else if (string.IsNullOrEmpty(answer)) callback.OnCancel();
                else callback.OnError(new FacebookAuthorizationException(answer));
            };
        }

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            this.permissions = permissions;
            activity.StartActivityForResult(new Android.Content.Intent("com.facebook.LOGIN").PutExtra("permissions", string.Join(",", permissions)), RequestCode);
        }
    }
}
