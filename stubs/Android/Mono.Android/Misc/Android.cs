// Stand-in for the Android, Android.Content.PM and Android.Runtime names of Mono.Android that the app calls: permissions, android ids, orientation, enum attribute.
using System;

namespace Android
{
    public sealed partial class Manifest
    {
        public static partial class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
            public const string MediaContentControl = "android.permission.MEDIA_CONTENT_CONTROL";
        }
    }

    public sealed partial class Resource
    {
        public static partial class Id
        {
            public const int List = 16908298;
        }

        public static partial class Attribute
        {
            public const int AlertDialogIcon = 16843605;
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Unlike Mono.Android, this enum has no members here.
    /// </summary>
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        ReverseLandscape = 8,
        ReversePortrait = 9
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public partial class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership { }
}
