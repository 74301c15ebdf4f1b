// Stand-in for Google Play services sign-in: the account chooser is an activity request the user answers.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object { public string ErrorMessage { get; set; } }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IOnConnectionFailedListener { void OnConnectionFailed(ConnectionResult result); }

        internal GoogleSignInOptions Options { get; private set; }

        public class Builder
        {
            readonly GoogleApiClient client = new GoogleApiClient();
            public Builder(Context context) { }
            public Builder EnableAutoManage(Activity activity, IOnConnectionFailedListener listener) => this;
            public Builder AddApi(Api api, GoogleSignInOptions options) { client.Options = options; return this; }
            public GoogleApiClient Build() => client;
        }
    }

    public class OptionalPendingResult : Java.Lang.Object
    {
        readonly Java.Lang.Object result;
        internal OptionalPendingResult(Java.Lang.Object result) { this.result = result; }
        public bool IsDone => result != null;
        public Java.Lang.Object Get() => result;
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();
        internal string ServerClientId { get; private set; }

        public class Builder
        {
            readonly GoogleSignInOptions options = new GoogleSignInOptions();
            public Builder(GoogleSignInOptions options) { this.options.ServerClientId = options.ServerClientId; }
            public Builder RequestIdToken(string serverClientId) { options.ServerClientId = serverClientId; return this; }
            public GoogleSignInOptions Build() => options;
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string DisplayName { get; internal set; }
        public string IdToken { get; internal set; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public GoogleSignInAccount SignInAccount { get; }
        public bool IsSuccess => SignInAccount != null;
        internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api();
        public static GoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }

    public class GoogleSignInApi
    {
        static string AccountFile => Path.Combine(Android.Phone.Host.DataFolder, "google", "account");
        string serverClientId;

        public Intent GetSignInIntent(GoogleApiClient client)
        {
            serverClientId = client.Options.ServerClientId;
            return new Intent("com.google.android.gms.auth.GOOGLE_SIGN_IN");
        }

        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            var name = Accounts.Answer(data);
            if (string.IsNullOrEmpty(name)) return new GoogleSignInResult(null);
            Directory.CreateDirectory(Path.GetDirectoryName(AccountFile));
            File.WriteAllText(AccountFile, name);
            return new GoogleSignInResult(Account(name, serverClientId));
        }

        public OptionalPendingResult SilentSignIn(GoogleApiClient client) =>
            new OptionalPendingResult(File.Exists(AccountFile) ? new GoogleSignInResult(Account(File.ReadAllText(AccountFile), client.Options.ServerClientId)) : null);

        static GoogleSignInAccount Account(string name, string serverClientId)
        {
            var account = new GoogleSignInAccount { DisplayName = name };
            if (serverClientId != null)
            {
                account.IdToken = Guid.NewGuid().ToString("N");
                Accounts.Issue(account.IdToken, name);
            }
            return account;
        }
    }
}
