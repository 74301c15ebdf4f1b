// Stand-in for the Facebook SDK's app events: activation is written to the phone's log.
namespace Xamarin.Facebook.AppEvents
{
    public partial class AppEventsLogger : Java.Lang.Object
    {
        public static void ActivateApp(Android.App.Application application) => Android.Util.Log.Info("AppEventsLogger", "ActivateApp");
    }
}
