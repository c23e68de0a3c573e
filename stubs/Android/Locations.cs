// Stand-in for Android.Locations and Android.Telephony: the position is the one the Device (or a
// test) sets; listeners get it on the UI thread.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
        public bool SpeedRequired { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private static readonly List<ILocationListener> s_listeners = new List<ILocationListener>();
        private static Location s_last;

        internal static void Reset()
        {
            lock (s_listeners) { s_listeners.Clear(); s_last = null; }
        }

        internal static void SetPosition(double dLat, double dLng)
        {
            Location l = new Location(GpsProvider) { Latitude = dLat, Longitude = dLng, Accuracy = 10 };
            List<ILocationListener> listeners;
            lock (s_listeners) { s_last = l; listeners = new List<ILocationListener>(s_listeners); }
            foreach (ILocationListener x in listeners) Host.Post(() => x.OnLocationChanged(l));
        }

        /// <summary>
        /// Only gps counts as enabled; Android reports each provider's setting.
        /// </summary>
        public bool IsProviderEnabled(string provider) { return provider == GpsProvider; }
        /// <summary>
        /// Criteria and enabledOnly are ignored; Android chooses by the criteria.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) { return GpsProvider; }
        public Location GetLastKnownLocation(string provider) { lock (s_listeners) { return s_last; } }

        /// <summary>
        /// Provider, minTime and minDistance are ignored: every SetPosition reaches every listener.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (s_listeners) { if (!s_listeners.Contains(listener)) s_listeners.Add(listener); }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (s_listeners) { s_listeners.Remove(listener); }
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>
        /// Always empty; Android gives the SIM operator's name.
        /// </summary>
        public string SimOperatorName { get { return ""; } }
    }
}
