// Stand-in for Android.OS, Android.Runtime, Android.Util and the system's Android.Resource ids:
// a fixed device (SdkInt 28, 1080x1920 at density 3) and the host's UI thread behind Handler.
using System;
using System.Collections.Generic;

namespace Android
{
    /// <summary>
    /// Most members return fixed values, and Handler, Vibrator and Log hand work to Host or to
    /// shared lists.
    /// </summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string WriteCalendar = "android.permission.WRITE_CALENDAR";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
        }
    }

    public partial class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }

        public static class String
        {
            public const int Cancel = 17039360;
            public const int Ok = 17039370;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static string Brand { get { return "standin"; } }
        public static string Model { get { return "Device"; } }
        public static string Manufacturer { get { return "standin"; } }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
            public static string Sdk { get { return "28"; } }
            public static string Release { get { return "9"; } }
            public static string BaseOs { get { return ""; } }
        }

        public static class VersionCodes
        {
            public const BuildVersionCodes O = BuildVersionCodes.O;
            public const BuildVersionCodes M = BuildVersionCodes.M;
            public const BuildVersionCodes Lollipop = BuildVersionCodes.Lollipop;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public string GetString(string key) { object o; return Values.TryGetValue(key, out o) ? o as string : null; }
        public void PutString(string key, string value) { Values[key] = value; }
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        /// <summary>
        /// Any thread but Host's UI thread gets null here, unlike Android, where a thread that
        /// prepared a looper gets that looper.
        /// </summary>
        public static Looper MyLooper() { return Host.IsUiThread ? MainLooper : null; }
    }

    // Posts to the host's UI thread.
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored, unlike Android, where posts go to that looper's thread.
        /// </summary>
        public Handler(Looper looper) { }

        public bool Post(Action action) { Host.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) { Host.Post(r.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Host.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) { Host.PostDelayed(r.Run, delayMillis); return true; }
    }

    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator { get { return true; } }
        public void Vibrate(long milliseconds) { lock (Host.Vibrations) { Host.Vibrations.Add(milliseconds + " ms"); } }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        internal static DisplayMetrics Device { get { return new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3.0f }; } }

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum DisplayMetricsDensity { Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480 }

    public enum ComplexUnitType { Dip = 1, Sp = 2 }

    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Every level goes into one list without a level mark and returns 0, unlike Android, which
        /// returns the bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { lock (Lines) { Lines.Add(tag + ": " + msg); } return 0; }
        public static int Info(string tag, string msg) { return Debug(tag, msg); }
        public static int Error(string tag, string msg) { return Debug(tag, msg); }
    }
}
