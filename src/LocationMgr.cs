/*
 * Wraps the Android location system service as a listener and republishes each position fix
 * through a C# event. The constructor fetches the LocationManager, StartUpdates registers this
 * object with a chosen provider, and PauseUpdates unregisters it. StopUpdates also disposes the
 * manager and drops every subscriber, after which the start, pause, stop and LastLocation members
 * return false or null.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace ixnolor
{
	public class LocationMgr : Java.Lang.Object, ILocationListener
	{
		LocationManager m_locationManager;
		public delegate void LocationChangedHandler(object sender, Location args);
		public event LocationChangedHandler LocationChanged;

		public LocationMgr(Context context)
		{
			if (m_locationManager != null)
				return;
			m_locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
		}

		public bool PauseUpdates()
		{
			if (m_locationManager == null)
				return false;
			m_locationManager.RemoveUpdates(this);
			return true;
		}

		public bool StopUpdates()
		{
			// Unregisters before disposing the manager; a second stop returns false here.
			if (!PauseUpdates())
				return false;
			m_locationManager.Dispose();
			m_locationManager = null;
			if (LocationChanged != null)
			{
				// GetInvocationList returns an array snapshot, so removing handlers inside the
				// loop is allowed; afterwards LocationChanged is null.
				foreach (Delegate d in LocationChanged.GetInvocationList())
				{
					LocationChanged -= (LocationChangedHandler)d;
				}
			}
			return true;
		}

		public bool StartUpdates()
		{
			if (m_locationManager == null)
				return false;
			bool isGPSEnabled = m_locationManager.IsProviderEnabled(LocationManager.GpsProvider);
			bool isNetworkEnabled = m_locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
			// At least one of the GPS or network providers must be enabled.
			if (!isGPSEnabled && !isNetworkEnabled)
			{
				return false;
			}
			//--- select best provider ---
			var criteria = new Criteria();
			criteria.Accuracy = Accuracy.NoRequirement;
			criteria.PowerRequirement = Power.NoRequirement;
			criteria.SpeedRequired = false;
			var provider = m_locationManager.GetBestProvider(criteria, false);
			// The passive provider only relays fixes requested by others, so it is refused;
			// otherwise updates are requested at most every 5000 ms and 1 metre of movement.
			if (string.IsNullOrEmpty(provider) || provider.ToLower().Equals("passive"))
			{
				return false;
			}
			//---request position updates ---
			m_locationManager.RequestLocationUpdates(provider, 5000, 1, this);
			return true;
		}

		public Location LastLocation
		{
			get
			{
				if (m_locationManager == null)
					return null;
				var criteria = new Criteria();
				criteria.Accuracy = Accuracy.NoRequirement;
				criteria.PowerRequirement = Power.NoRequirement;
				// Passing true, unlike StartUpdates, considers only enabled providers; the
				// returned fix can still be null.
				var provider = m_locationManager.GetBestProvider(criteria, true);
				if (string.IsNullOrEmpty(provider))
				{
					return null;
				}
				var location = m_locationManager.GetLastKnownLocation(provider);
				return location;
			}
		}

		public void OnLocationChanged(Location location)
		{
			// The event is null when nobody subscribed.
			if (LocationChanged != null)
				LocationChanged(this, location);
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}
	}
}
