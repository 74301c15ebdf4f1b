/*
 * Forwards the Facebook SDK's profile-change callback to a delegate property that callers assign
 * at runtime.
 */
using Xamarin.Facebook;

namespace GalviRen.Droid.Helpers.Facebook
{
    public class CustomProfileTracker : ProfileTracker
    {
        public delegate void CurrentProfileChangedDelegate(Profile oldProfile, Profile currentProfile);
        public CurrentProfileChangedDelegate HandleCurrentProfileChanged { get; set; }

        protected override void OnCurrentProfileChanged(Profile oldProfile, Profile currentProfile)
        {
            // With no handler assigned, the change is ignored; otherwise both the old and the new
            // profile are handed on as received.
            if (HandleCurrentProfileChanged != null)
                HandleCurrentProfileChanged(oldProfile, currentProfile);
        }
    }
}
