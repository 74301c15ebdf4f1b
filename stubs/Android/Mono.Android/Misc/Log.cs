// Stand-in for Android.Util.Log of Mono.Android: lines go to log.txt in the phone's data folder.
using Android.Phone;

namespace Android.Util
{
    public static partial class Log
    {
        public static int Debug(string tag, string msg) { Host.Log("D", tag, msg); return 0; }
        public static int Info(string tag, string msg) { Host.Log("I", tag, msg); return 0; }
        public static int Error(string tag, string msg) { Host.Log("E", tag, msg); return 0; }
    }
}
