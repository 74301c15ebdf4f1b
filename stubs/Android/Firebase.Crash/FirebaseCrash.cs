// Stand-in for Firebase Crash reporting: only the collection switch.
namespace Firebase.Crash
{
    public partial class FirebaseCrash : Java.Lang.Object
    {
        public static bool CrashCollectionEnabled { get; set; } = true;
    }
}
