// Stand-in for Google Play services Maps (Android.Gms.Maps, Android.Gms.Maps.Model): no tiles and no
// renderer. A MapView hands its GoogleMap to OnMapReady on the UI thread; the map keeps its markers,
// the open info window and the camera, the screen print lists the markers, and the host can tap a
// marker (TapMarker), which raises MarkerClick and, unless handled, opens the marker's info window.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : FrameLayout
    {
        private readonly GoogleMap m_map;

        public MapView(Context context) : base(context)
        {
            m_map = new GoogleMap(this);
        }

        /// <summary>
        /// These lifecycle calls do nothing here; with Google's MapView they drive loading and
        /// drawing, which this stub lacks.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }

        // The map is ready on a later turn of the UI thread, as with Google's.
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Host.Post(() => callback.OnMapReady(m_map));
        }

        // What the user does: touches the marker with this title (exact, else the first containing it).
        public bool TapMarker(string sTitle)
        {
            return m_map.TapMarker(sTitle);
        }

        internal override string Describe()
        {
            return m_map.Describe();
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Target;
        internal float? Zoom;
        internal LatLngBounds Bounds;
        internal int Padding;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            return new CameraUpdate { Bounds = bounds, Padding = padding, Target = bounds.Center };
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        private readonly MapView m_view;
        private readonly List<Marker> m_markers = new List<Marker>();
        private bool m_bMyLocationEnabled;

        internal GoogleMap(MapView view)
        {
            m_view = view;
            CameraPosition = new CameraPosition(new LatLng(0, 0), 2.0f);
        }

        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; }
        public IList<Marker> Markers { get { return m_markers.ToList(); } }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        // Google's map needs a location permission for the my-location layer.
        public bool MyLocationEnabled
        {
            get { return m_bMyLocationEnabled; }
            set
            {
                if (value && Host.DeniedPermissions.Contains(Android.Manifest.Permission.AccessFineLocation) && Host.DeniedPermissions.Contains(Android.Manifest.Permission.AccessCoarseLocation))
                {
                    throw new System.Security.SecurityException("my location requires permission ACCESS_FINE_LOCATION or ACCESS_COARSE_LOCATION");
                }
                m_bMyLocationEnabled = value;
            }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            Marker m = new Marker(this, options);
            m_markers.Add(m);
            return m;
        }

        /// <summary>
        /// The camera jumps at once with no check on the view's size; ZoomFor treats a view not yet
        /// laid out as 1 px, whereas Google throws when a NewLatLngBounds update is applied before
        /// the map has a size.
        /// </summary>
        public void MoveCamera(CameraUpdate update)
        {
            float fZoom = update.Zoom ?? CameraPosition.Zoom;
            if (update.Bounds != null)
            {
                fZoom = ZoomFor(update.Bounds, update.Padding);
            }
            CameraPosition = new CameraPosition(update.Target ?? CameraPosition.Target, fZoom);
        }

        // The largest zoom at which the bounds fit the view less the padding (256 px world tile).
        private float ZoomFor(LatLngBounds bounds, int iPadding)
        {
            double dWidth = Math.Max(1, m_view.Width - 2 * iPadding);
            double dHeight = Math.Max(1, m_view.Height - 2 * iPadding);
            double dLngSpan = Math.Max(1e-9, bounds.Northeast.Longitude - bounds.Southwest.Longitude) / 360.0;
            double dLatSpan = Math.Max(1e-9, (MercatorY(bounds.Northeast.Latitude) - MercatorY(bounds.Southwest.Latitude)) / (2 * Math.PI));
            double dZoom = Math.Min(Math.Log(dWidth / 256.0 / dLngSpan, 2), Math.Log(dHeight / 256.0 / dLatSpan, 2));
            return (float)Math.Max(2.0, Math.Min(21.0, dZoom));
        }

        private static double MercatorY(double dLat)
        {
            double dSin = Math.Sin(Math.Max(-85.0, Math.Min(85.0, dLat)) * Math.PI / 180.0);
            return Math.Log((1 + dSin) / (1 - dSin)) / 2;
        }

        // One info window at a time, as on the map.
        internal void ShowInfoWindow(Marker marker)
        {
            foreach (Marker m in m_markers)
            {
                m.InfoShown = m == marker;
            }
        }

        // A touch on a marker: MarkerClick first; if the app does not handle it, the map centres on
        // the marker and opens its info window. Runs on the UI thread.
        public bool TapMarker(string sTitle)
        {
            List<Marker> markers = Markers.ToList();
            Marker marker = markers.FirstOrDefault(m => string.Equals(m.Title, sTitle, StringComparison.OrdinalIgnoreCase))
                ?? markers.FirstOrDefault(m => m.Title != null && m.Title.IndexOf(sTitle, StringComparison.OrdinalIgnoreCase) >= 0);
            if (marker == null || !Shown())
            {
                return false;
            }
            Action tap = () =>
            {
                MarkerClickEventArgs e = new MarkerClickEventArgs(false, marker);
                MarkerClick?.Invoke(this, e);
                if (!e.Handled)
                {
                    CameraPosition = new CameraPosition(marker.Position, CameraPosition.Zoom);
                    marker.ShowInfoWindow();
                }
            };
            if (Host.IsUiThread)
            {
                tap();
            }
            else
            {
                Host.Post(tap);
            }
            return true;
        }

        // A marker on a hidden map cannot be touched.
        private bool Shown()
        {
            for (Android.Views.View v = m_view; v != null; v = v.Parent as Android.Views.View)
            {
                if (v.Visibility != Android.Views.ViewStates.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        internal string Describe()
        {
            List<Marker> markers = Markers.ToList();
            string s = "[Map] " + (markers.Count == 0 ? "no markers" : string.Join(" | ", markers.Select(m => "(" + m.Title + ")")));
            Marker open = markers.FirstOrDefault(m => m.InfoShown);
            if (open != null)
            {
                s += " [Info] " + open.Title + (string.IsNullOrEmpty(open.Snippet) ? "" : ": " + open.Snippet);
            }
            return s;
        }
    }

}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90.0, Math.Min(90.0, latitude));
            Longitude = longitude >= -180.0 && longitude < 180.0 ? longitude : ((longitude - 180.0) % 360.0 + 360.0) % 360.0 - 180.0;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "lat/lng: ({0},{1})", Latitude, Longitude);
        }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        /// <summary>
        /// Center averages the longitudes directly, unlike Google, which allows for bounds that
        /// cross the 180th meridian.
        /// </summary>
        public LatLng Center { get { return new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2); } }

        public class Builder : Java.Lang.Object
        {
            private readonly List<LatLng> m_points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                m_points.Add(point);
                return this;
            }

            /// <summary>
            /// Build throws InvalidOperationException here where Google throws
            /// IllegalStateException, and it takes plain min and max longitudes, so points on
            /// either side of the 180th meridian give bounds spanning most of the globe instead of
            /// Google's shorter span across the meridian.
            /// </summary>
            public LatLngBounds Build()
            {
                if (m_points.Count == 0)
                {
                    throw new InvalidOperationException("no included points");
                }
                return new LatLngBounds(new LatLng(m_points.Min(p => p.Latitude), m_points.Min(p => p.Longitude)),
                    new LatLng(m_points.Max(p => p.Latitude), m_points.Max(p => p.Longitude)));
            }
        }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal int ResourceId;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor { ResourceId = resourceId };
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        private readonly GoogleMap m_map;
        internal bool InfoShown;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            m_map = map;
            Title = options.Title;
            Snippet = options.Snippet;
            Position = options.Position;
            Icon = options.Icon;
        }

        public string Title { get; set; }
        public string Snippet { get; set; }
        public LatLng Position { get; set; }
        public BitmapDescriptor Icon { get; private set; }
        public bool IsInfoWindowShown { get { return InfoShown; } }

        // A marker without a title has no info window.
        public void ShowInfoWindow()
        {
            if (!string.IsNullOrEmpty(Title))
            {
                m_map.ShowInfoWindow(this);
            }
        }
    }
}
