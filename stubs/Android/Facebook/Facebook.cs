// Stand-in for the Facebook SDK core (Xamarin.Facebook): callback manager, access token, profile.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Xamarin.Facebook
{
    public interface IFacebookCallback { void OnCancel(); void OnError(FacebookException error); void OnSuccess(Java.Lang.Object result); }

    public interface ICallbackManager { bool OnActivityResult(int requestCode, int resultCode, Intent data); }

    public static class CallbackManagerFactory { public static ICallbackManager Create() => new CallbackManager(); }

    class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        internal readonly Dictionary<int, Action<int, Intent>> Callbacks = new Dictionary<int, Action<int, Intent>>();
        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (!Callbacks.TryGetValue(requestCode, out var callback)) return false;
            callback(resultCode, data);
            return true;
        }
    }

    public class FacebookException : Java.Lang.Exception { public FacebookException(string message) : base(message) { } }

    public class FacebookAuthorizationException : FacebookException { public FacebookAuthorizationException(string message) : base(message) { } }

    public class AccessToken : Java.Lang.Object
    {
        public string Token { get; }
        public ICollection<string> Permissions { get; }
        AccessToken(string token, ICollection<string> permissions) { Token = token; Permissions = permissions; }

        static string TokenFile => Path.Combine(Android.Phone.Host.DataFolder, "facebook", "access_token");

        public static AccessToken CurrentAccessToken
        {
            get
            {
                if (!File.Exists(TokenFile)) return null;
                var lines = File.ReadAllLines(TokenFile);
                return new AccessToken(lines[0], lines[2].Split(','));
            }
        }

        internal static AccessToken Grant(string userName, ICollection<string> permissions)
        {
            var token = new AccessToken(Guid.NewGuid().ToString("N"), permissions);
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
            File.WriteAllLines(TokenFile, new[] { token.Token, userName, string.Join(",", permissions) });
            Accounts.Issue(token.Token, userName);
            return token;
        }
    }

    public class Profile : Java.Lang.Object
    {
        public string Name { get; }
        internal Profile(string name) { Name = name; }
    }

    public abstract class ProfileTracker : Java.Lang.Object
    {
        static readonly List<ProfileTracker> trackers = new List<ProfileTracker>();
        static Profile current;
        protected ProfileTracker() { StartTracking(); }
        public void StartTracking() { lock (trackers) trackers.Add(this); }
        protected abstract void OnCurrentProfileChanged(Profile oldProfile, Profile currentProfile);

        internal static void SetCurrentProfile(Profile profile)
        {
            var old = current;
            current = profile;
            ProfileTracker[] all;
            lock (trackers) all = trackers.ToArray();
            foreach (var tracker in all) tracker.OnCurrentProfileChanged(old, profile);
        }
    }
}
