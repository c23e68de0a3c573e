/*
 * Lets the user choose a merchant location from a searchable list or a map of markers, view its
 * address, amenities, contacts and hours, and commit the choice. OnCreate builds the screen. With
 * more than one location, InitUI adds the list and a MapView, whose OnMapReady places markers and
 * starts location tracking so the camera and the list sort follow the user's position. Taps on
 * list rows or markers set m_iSelectedLocationID, which both bottom buttons require. "Use
 * Location" either finishes at once or, when the chosen location has pending data, offers a
 * download that DownloadDataFiles runs on a worker thread, reporting progress strings back on the
 * UI thread; stored keys such as LocationID, DTOID and LocationPicked carry the choice to the rest
 * of the app.
 */
using System;

using Android.App;
using Android.Locations;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Runtime;
using System.Runtime;
using System.Threading;
using Android.Preferences;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Net;
using Android.Content.PM;
using System.Collections.Generic;
using static Android.Gms.Maps.GoogleMap;
using System.Linq;
using Android.Animation;
using ZXing.Client.Result;
using Xamarin.Essentials;
using Android.Webkit;
using Android.Text;
using Newtonsoft.Json;
using Android.Util;

namespace ixnolor
{
	/// <summary>
	/// Portrait only; declaring Orientation in ConfigurationChanges means a rotation does not
	/// recreate the activity, so the views built in code here are kept across it.
	/// </summary>
	[Activity(Label = "LocationsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class LocationsActivity : BaseActivity, IOnMapReadyCallback
    {
		/// <summary>
		/// Merchant locations loaded in OnCreate; row taps read the location from the adapter by
		/// position rather than indexing this list.
		/// </summary>
		List<MerchantInfo> m_MerchantInfo = new List<MerchantInfo>();
		/// <summary>
		/// Root layout holding every view; overlays such as masks, message boxes, progress cards
		/// and the detail panel are added to it and removed from it.
		/// </summary>
		RelativeLayout m_rl;
		/// <summary>
		/// Location list, created only by InitUI, so it stays null on single-location screens.
		/// </summary>
		ListView m_lv;
		/// <summary>
		/// Map view, also created only by InitUI; the lifecycle overrides check it for null before
		/// forwarding.
		/// </summary>
		MapView m_mv;
		Android.Locations.Location m_location;
		/// <summary>
		/// LocationID of the selected row or marker; 0 means nothing is picked, and both bottom
		/// buttons stop at DisplayNeedLocation in that case.
		/// </summary>
		int m_iSelectedLocationID = 0;
		/// <summary>
		/// Stored LocationID captured just before a download overwrites it, so a failed download
		/// can put it back.
		/// </summary>
		int m_iPreviousLocationID = 0;
		/// <summary>
		/// Detail overlay built by DisplayLocationInfo; non-null while it is on screen, which
		/// OnBackPressed uses to close the overlay instead of leaving.
		/// </summary>
		RelativeLayout m_detailLayout = null;
		Bundle m_savedInstanceState;
		EditText editText;
		/// <summary>
		/// Set after the first distance sort so LocationUpdateReceived sorts the list only once.
		/// </summary>
		bool m_bLocationUpdated = false;
		/// <summary>
		/// Map handed to OnMapReady; null until the asynchronous map load completes.
		/// </summary>
		GoogleMap m_gmap;
        /// <summary>
        /// Web client whose IsExternalLink flag DisplayContactInfo sets from the website value.
        /// </summary>
        LocationWebViewClient m_lwvc;
        /// <summary>
        /// Title bar, kept so OnBackPressed can show it again after DisplayLocationInfo hides it.
        /// </summary>
        RelativeLayout m_tb;

        /// <summary>
        /// Builds the root layout, title bar and bottom toolbar and wires both buttons, then loads
        /// the merchant list; more than one location gets the list and map from InitUI, while a
        /// single location opens its details straight away.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			// Get the theme
			String sCaptionColor = ((AppDelegate)this.Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;
			String sBGColor = ((AppDelegate)this.Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("background-color"); }).Text;
			int iCaptionHeight = m_iCaptionHeight;

			// Create a container to hold the views
			m_rl = new RelativeLayout(this);
			m_rl.SetFitsSystemWindows(true);
			m_rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			m_rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(sBGColor));

			// Create the title bar
			RelativeLayout tb = CreateTitleBar(() => { return true; });
            m_tb = tb;

            m_rl.AddView(tb);

			// If the user did not pick a location, don't display the back arrow
			if (DataFiles.LocationCount != 1)
			{
                // With several locations and no confirmed pick, or after the stored pick was
                // removed, the back arrow (view 1234) is taken off so the user must choose; the
                // title text (view 990) explains which case applies.
                if (!Data.GetBool("LocationPicked", this, false) || Data.GetBool("NoLocation", this, false))
                {
                    tb.RemoveView(tb.FindViewById(1234));

					if (Data.GetBool("NoLocation", this, false))
					{
						// NoLocation is cleared as soon as it is read, so the "removed" message
						// appears only on this opening.
						Data.SetBool("NoLocation", false, this);
						(tb.FindViewById(990) as TextView).Text = "Selected location removed. Please choose another.";
					}
					else
						(tb.FindViewById(990) as TextView).Text = "No primary location assigned. Please select.";
					
					(tb.FindViewById(990) as TextView).SetTextSize(ComplexUnitType.Dip, 14.0f);
				}
			}

			// Create the bottom toolbar
			RelativeLayout relToolBar = CreateRelativeToolbar();
			m_rl.AddView(relToolBar);

			// Add the first button
			Button btn1 = CreateBottomBarButton(true);
			btn1.Text = "Use Location";
			// Finds the entry for the selected ID and either finishes right away or offers a data
			// download before switching to it.
			btn1.Click += delegate
			{
				if (m_iSelectedLocationID == 0)
				{
					DisplayNeedLocation();
					return;
				}

				// The loop exits by return after the first match; the delayed ButtonAction closure
				// below captures i, and that return keeps i fixed at the matched index.
				for (int i = 0; i < m_MerchantInfo.Count(); i++)
				{
					if (int.Parse(m_MerchantInfo[i].LocationID) == m_iSelectedLocationID)
					{
						// If we don't have a change in location, then simply proceed to the restaurant
						if (int.Parse(m_MerchantInfo[i].LocationID) == Data.GetInt("LocationID", this))
						{
							// Choosing the location already stored only confirms it; nothing is
							// downloaded.
							Data.SetBool("LocationPicked", true, this);
							SetResult(Result.Ok);
							Finish();
							return;
						}

						// Bytes of data the chosen location would need; 0 means it can be switched
						// to without a download.
						int iFileSize = ((AppDelegate)this.ApplicationContext).df.GetPotentialDataSize(this, int.Parse(m_MerchantInfo[i].DTOID));

						// No data to download for it: save the location and proceed
						if (iFileSize == 0)
						{
							// The entry's DTOID is written under both the LocationID and DTOID
							// keys.
							Data.SetInt("LocationID", int.Parse(m_MerchantInfo[i].DTOID), this);
							Data.SetInt("DTOID", int.Parse(m_MerchantInfo[i].DTOID), this);
							Data.SetBool("LocationPicked", true, this);
							SetResult(Result.Ok);
							Finish();
							return;
						}

						// Create a mask to dim the background around the alert
						View mask = CreateMask();
						// The mask is added before the box so it is drawn beneath it.
						m_rl.AddView(mask);

						MessageBox mb = new MessageBox(this);
						RelativeLayout.LayoutParams mbParams = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 100, RelativeLayout.LayoutParams.WrapContent);
						mbParams.AddRule(LayoutRules.AlignParentTop);
						mbParams.AddRule(LayoutRules.CenterHorizontal);
						// A -250 dp top margin starts the box above the screen; the 300 dp slide
						// at the end of this handler brings it down to about 50 dp from the top.
						mbParams.TopMargin = (int)((AppDelegate)Application).DPToPixels(-250);
						mb.LayoutParameters = mbParams;
						mb.OKButtonText = "Yes";
						mb.CancelButtonText = "Not Now";
						mb.MessageAlignment = GravityFlags.Center;
						string sInitialMessage = "There is a {datasize} data update available, would you like to download it now?";
						string sSizeString = null;

						// Size text: below 100000 bytes shows raw bytes, above 1000000 shows MB,
						// anything else KB. For example 50000 gives "50000 byte ", 250000 gives
						// "250.00 KB ", 2500000 gives "2.50 MB ", and exactly 1000000 gives
						// "1000.00 KB ".
						if (iFileSize < 100000)
						{
							sSizeString = iFileSize.ToString() + " byte ";
						}
						else if (iFileSize > 1000000)
						{
							sSizeString = ((float)iFileSize / 1000000.0f).ToString("0.00") + " MB ";
						}
						else
						{
							sSizeString = ((float)iFileSize / 1000.0f).ToString("0.00") + " KB ";
						}

						mb.Message = sInitialMessage.Replace("{datasize}", sSizeString);
						// Runs for either button: the box first slides to -200 dp, and only when
						// that animation ends are the box and mask removed and the answer acted
						// on.
						mb.ButtonAction = delegate(bool bIsOk)
						{
							ObjectAnimator oaMBTO = ObjectAnimator.OfFloat(mb, "translationY", ((AppDelegate)ApplicationContext).DPToPixels(-200.0f));
							oaMBTO.SetDuration(250);
							oaMBTO.AnimationEnd += delegate (object t, EventArgs v)
							{
								// "Not Now" leaves the stored location unchanged and returns
								// Canceled to the caller.
								if (!bIsOk)
								{
									m_rl.RemoveView(mb);
									m_rl.RemoveView(mask);

									SetResult(Result.Canceled);
									Finish();
								}
								else
								{
									m_rl.RemoveView(mb);
									m_rl.RemoveView(mask);

									// OldLocationID is set to the target DTOID and
									// m_iPreviousLocationID keeps the current stored LocationID,
									// which DownloadDataFiles writes back if the download fails.
									Data.SetInt("OldLocationID", int.Parse(m_MerchantInfo[i].DTOID), this);
									m_iPreviousLocationID = Data.GetInt("LocationID", this);

									Data.SetInt("LocationID", int.Parse(m_MerchantInfo[i].DTOID), this);
									Data.SetInt("DTOID", int.Parse(m_MerchantInfo[i].DTOID), this);

									// A fresh mask and a progress card replace the message box
									// while the download runs; both are handed to
									// DownloadDataFiles, which removes them on success or failure.
									mask = CreateMask();
									m_rl.AddView(mask);

									CardView cv = new CardView(this);

									RelativeLayout.LayoutParams cvParams = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - (((AppDelegate)Application).DisplayWidth / 6), 320);
									cvParams.AddRule(LayoutRules.AlignParentTop);
									cvParams.AddRule(LayoutRules.CenterHorizontal);
									// -320 pixels puts the 320-pixel-high card just above the top
									// edge; the 300 dp slide below brings it into view.
									cvParams.TopMargin = -320;    // We want it off screen initially...
									cv.LayoutParameters = cvParams;

									if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
										cv.Elevation = 50;

									// Create the border with rounded corners
									cv.Radius = ((AppDelegate)ApplicationContext).DPToPixels(8.0f);
									// The card and its text share this padding: 20 dp left and
									// right, 10 dp top and bottom.
									int iHorizontalPadding = (int)((AppDelegate)ApplicationContext).DPToPixels(20.0f);
									int iVerticalPadding = (int)((AppDelegate)ApplicationContext).DPToPixels(10.0f);
									cv.SetPadding(iHorizontalPadding, iVerticalPadding, iHorizontalPadding, iVerticalPadding);

									Android.Graphics.Color backColor = ((AppDelegate)ApplicationContext).GetColorFromRGB("E8D097");
									Android.Graphics.Color fontColor = ((AppDelegate)ApplicationContext).GetColorFromRGB("000000");
									Android.Graphics.Color borderColor = ((AppDelegate)ApplicationContext).GetColorFromRGB("000000");

									GradientDrawable gd = new GradientDrawable();
									gd.SetColor((int)backColor);
									gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), borderColor);
									float r = ((AppDelegate)ApplicationContext).DPToPixels(4.0f);
									// Eight radii, an x and y pair for each corner, all equal so
									// every corner is rounded the same.
									float[] radArray = { r, r, r, r, r, r, r, r };
									gd.SetCornerRadii(radArray);
									cv.Background = gd;

									TextView tvMsg = new TextView(this);
									tvMsg.SetTextColor(fontColor);
									tvMsg.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
									tvMsg.Gravity = GravityFlags.Center;
									tvMsg.SetBackgroundColor(Android.Graphics.Color.Transparent);
									tvMsg.SetTextSize(Android.Util.ComplexUnitType.Dip, 18.0f);
									tvMsg.SetPadding(iHorizontalPadding, iVerticalPadding, iHorizontalPadding, iVerticalPadding);
									cv.AddView(tvMsg);

									m_rl.AddView(cv);
									cv.Animate().TranslationYBy(((AppDelegate)ApplicationContext).DPToPixels(300.0f)).SetDuration(250).Start();

									// Download the data
									DownloadDataFiles(mask, cv);
								}
							};
							oaMBTO.Start();

						};
						m_rl.AddView(mb);
						mb.Animate().TranslationYBy(((AppDelegate)ApplicationContext).DPToPixels(300.0f)).SetDuration(250).Start();
						// Returning ends both the loop and the handler once the box is showing.
						return;
					}
				}
			};

			relToolBar.AddView(btn1);

			// Add the second button
			Button btn2 = CreateBottomBarButton(false);
			btn2.Text = "More Info";
			// More Info also needs a selection; it opens the detail overlay for
			// m_iSelectedLocationID.
			btn2.Click += delegate
			{
				if (m_iSelectedLocationID == 0)
				{
					DisplayNeedLocation();
					return;
				}

				DisplayLocationInfo(tb);
			};

			relToolBar.AddView(btn2);

			SetContentView(m_rl);

			m_location = ((AppDelegate)Application).CurrentLocation;

			// Loaded before InitUI or DisplayLocationInfo runs, since both read m_MerchantInfo.
			m_MerchantInfo = ((AppDelegate)Application).LoadLocationInfo();

			// With one location there is no list or map; DisplayLocationInfo falls back to index 0
			// when only one merchant exists, so no selection is needed.
			if (DataFiles.LocationCount > 1)
				InitUI(savedInstanceState);
			else
				DisplayLocationInfo(tb);
		}

		/// <summary>
		/// Restarts the app's location handling and fits the map; on Android 6.0 and later this
		/// happens only with coarse location permission, otherwise a request with code 99 is made
		/// and OnRequestPermissionsResult finishes the job.
		/// </summary>
		public void StartLocationHandler()
		{
			// A running handler is stopped first; SetMapPositionAndZoom starts it again.
			if (((AppDelegate)Application).IsLocationHandlerRunning)
				((AppDelegate)Application).StopLocationHandler();

			// Are we on Android 6.0 (API 23) or above?
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				// Do we have permission to use GPS location?
				if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
				{
					List<MerchantInfo> infos = ((AppDelegate)Application).LoadLocationInfo();
					LatLngBounds.Builder builder = new LatLngBounds.Builder();
					SetMapPositionAndZoom(builder, infos);
				}
				else
				{
					// The answer arrives in OnRequestPermissionsResult, which checks for this
					// request code 99.
					ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessCoarseLocation }, 99);
				}
			}
			else
			{
				// Before 6.0 location permission is granted at install time, so no runtime check
				// is made.
				List<MerchantInfo> infos = ((AppDelegate)Application).LoadLocationInfo();
				LatLngBounds.Builder builder = new LatLngBounds.Builder();
				SetMapPositionAndZoom(builder, infos);
			}
		}

		/// <summary>
		/// Frames the map: with a known current location the bounds cover the user and the nearest
		/// merchant, without one they cover every merchant with parsable coordinates; then the
		/// camera moves and, if a location is known, the list is sorted by distance.
		/// </summary>
		public void SetMapPositionAndZoom(LatLngBounds.Builder builder, List<MerchantInfo> infos)
		{
			((AppDelegate)Application).StartLocationHandler();

			Android.Locations.Location location = ((AppDelegate)ApplicationContext).CurrentLocation;

			if (location != null)
			{
				builder.Include(new LatLng(location.Latitude, location.Longitude));

				// GetDistance returns miles, so only a merchant closer than 9999 miles can become
				// the nearest.
				double shortestDistanceFound = 9999;
				double lat = 0;
				double lon = 0;
				// Coordinates that fail to parse throw inside the try, and that merchant is
				// skipped.
				foreach (MerchantInfo mi in infos)
				{
					try
					{
						double lat2 = double.Parse(mi.Latitude);
						double lon2 = double.Parse(mi.Longitude);
						double distance = GetDistance(location.Latitude, location.Longitude, lat2, lon2);
						if (distance < shortestDistanceFound)
						{
							shortestDistanceFound = distance;
							lat = double.Parse(mi.Latitude);
							lon = double.Parse(mi.Longitude);
						}
					}
					catch (Exception)
					{
					}
				}

				LatLng liLoc = new LatLng(lat, lon);
				builder.Include(liLoc);
			}
			else
			{
				foreach (MerchantInfo mi in infos)
				{
					try
					{
						double lat2 = double.Parse(mi.Latitude);
						double lon2 = double.Parse(mi.Longitude);
						LatLng loc = new LatLng(lat2, lon2);
						builder.Include(loc);
					}
					catch (Exception)
					{   // Invalid location...just igore it!
					}
				}
			}

			LatLngBounds bounds = builder.Build();
			// 80 pixels of padding keep markers at the edge of the bounds away from the map
			// border.
			CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, 80);

			// Turning on the my-location layer throws a SecurityException when location permission
			// is missing; the catch lets the camera still move.
			try
			{
				m_gmap.MyLocationEnabled = true;
			}
			catch (Exception)
			{
			}

			try
			{
				m_gmap.MoveCamera(cu);
			}
			catch (Exception)
			{
			}

			// m_bLocationUpdated is set so a later LocationUpdateReceived does not sort again.
			if (((AppDelegate)Application).CurrentLocation != null)
			{
				m_bLocationUpdated = true;
				((LocationAdapter)m_lv.Adapter).SortByDistance();
			}
		}

		/// <summary>
		/// Forwards the result to Xamarin.Essentials and the base class, then either starts
		/// tracking (request 99 with a single granted result) or, otherwise, fits the camera to the
		/// merchants alone.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			List<MerchantInfo> infos = ((AppDelegate)Application).LoadLocationInfo();
			LatLngBounds.Builder builder = new LatLngBounds.Builder();

			if ((requestCode == 99) && (grantResults.Length == 1) && (grantResults[0] == Permission.Granted))
			{
				((AppDelegate)Application).StartLocationHandler();
				SetMapPositionAndZoom(builder, infos);
				return;
			}

			// Without the user's position, the bounds use every parsable merchant coordinate.
			foreach (MerchantInfo mi in infos)
			{
				try
				{
					LatLng loc = new LatLng(double.Parse(mi.Latitude), double.Parse(mi.Longitude));
					builder.Include(loc);
				}
				catch (Exception)
				{   // Invalid location...just ignore it!
				}
			}

			LatLngBounds bounds = builder.Build();
			CameraUpdate cu = CameraUpdateFactory.NewLatLngBounds(bounds, 80);
			m_gmap.MoveCamera(cu);
		}

		/// <summary>
		/// Great-circle distance in statute miles by the spherical law of cosines: the central
		/// angle in degrees times 60 gives nautical miles, times 1.1515 gives statute miles.
		/// Example: two points one degree of latitude apart on the same meridian give theta 0, the
		/// cosine sum equals cos(1°), acos yields 1 degree, and 1 × 60 × 1.1515 = 69.09 miles.
		/// </summary>
		public double GetDistance(double latitudeFrom, double longitudeFrom, double latitudeTo, double longitudeTo)
		{
			double theta = longitudeFrom - longitudeTo;
			double dist = Math.Sin(Deg2Rad(latitudeFrom)) * Math.Sin(Deg2Rad(latitudeTo)) + Math.Cos(Deg2Rad(latitudeFrom)) * Math.Cos(Deg2Rad(latitudeTo)) * Math.Cos(Deg2Rad(theta));
			// Rounding can push the cosine slightly above 1 for identical points, and Math.Acos of
			// that is NaN; clamping to 1.0 yields 0 miles instead.
			dist = Math.Acos(Math.Min(dist, 1.0));
			dist = Rad2Deg(dist);
			dist = dist * 60 * 1.1515;
			return (dist);
		}

		/// <summary>
		/// Example: 180 degrees gives π radians; Rad2Deg below is the inverse.
		/// </summary>
		private double Deg2Rad(double deg)
		{
			return deg * Math.PI / 180.0;
		}

		private double Rad2Deg(double rad)
		{
			return rad * 180 / Math.PI;
		}

		/// <summary>
		/// With the detail overlay open, back fades it out over 500 ms, removes and disposes it,
		/// and shows the title bar again; on a single-location screen it also finishes. Without the
		/// overlay, a multi-location screen ignores back while data is updating or before a
		/// location has been picked.
		/// </summary>
		public override void OnBackPressed()
		{
			if (m_detailLayout != null)
			{
				if (DataFiles.LocationCount == 1)
				{
					Finish();
					OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.slideout);
				}

				// The overlay is removed only when the fade ends, so m_detailLayout stays non-null
				// until then.
				m_detailLayout.Animate().Alpha(0.0f).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() => {
					m_rl.RemoveView(m_detailLayout);
					m_detailLayout.Dispose();
					m_detailLayout = null;
				})).Start();

				m_tb.Visibility = ViewStates.Visible;
			}
			else
			{
				if (DataFiles.LocationCount > 1)
				{
					// Leaving is held back until any data update finishes and a location has been
					// picked.
					if (Data.GetBool("IsUpdatingData", this, false))
						return;
					
					if (!Data.GetBool("LocationPicked", this, false))
						return;
				}

				Finish();
				OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.slideout);
			}
		}

		/// <summary>
		/// Runs the data package install on a new thread; each progress string from its callback is
		/// posted to the UI thread, where it updates the card's text, rolls the choice back on a
		/// failure code, or on "STATUS true" confirms the location and finishes with Ok.
		/// </summary>
		public void DownloadDataFiles(View mask, CardView cv)
		{
			DataFiles df = new DataFiles(this);
			new Thread(new ThreadStart(delegate { df.InstallOrUpdateDataPackages(true, false, this, (string s, int i, int j) =>
			{
				RunOnUiThread(() => {

					// The card's first child is the TextView added when the card was built in the
					// Use Location handler.
					TextView tv = (TextView)cv.GetChildAt(0);

					if (s.Equals("NETWORKCHECK"))
					{
						tv.Text = "Checking your network connection, please wait";
					}

					// The download failed: the previous location stays and the screen is freed
					if (s.Equals("NONETWORK") || s.Equals("NOPACKAGES") || s.Equals("STATUS false") || s.Equals("STATUS noloc"))
					{
						// Failure codes restore the LocationID captured before the switch and
						// remove the mask and card; the activity stays open for another choice.
						Data.SetInt("LocationID", m_iPreviousLocationID, this);
						Data.SetInt("DTOID", m_iPreviousLocationID, this);
						m_rl.RemoveView(mask);
						m_rl.RemoveView(cv);
						return;
					}

					// Check package list?
					if (s.Equals("GETPACKAGES", StringComparison.CurrentCulture))
					{
						tv.Text = "Looking for more recent versions of this merchant's data, please wait";
					}

					// "MAININSTALL" does not begin with "INSTALL", so the additional-package
					// branch below does not also catch it.
					if (s.Equals("MAININSTALL", StringComparison.CurrentCulture))
					{
						tv.Text =   "Installing main data package for this merchant";
					}

					// Installing other data packages?
					if (s.StartsWith("INSTALL", StringComparison.CurrentCulture))
					{
						// For "INSTALL <package>" messages the second space-separated word is the
						// package name, shown as a readable label; for example "INSTALL abc-menu"
						// adds "Menu Images".
						string sMessage = "Installing additional components for this merchant, please wait.\r\n";

						string[] words = s.Split(' ');
						sMessage += "\r\n" + GetHumanNameForPackage(words[1]);

						tv.Text = sMessage;
					}

					// "STATUS false" and "STATUS noloc" already returned above, so only "STATUS
					// true" finishes here.
					if (s.StartsWith("STATUS", StringComparison.CurrentCulture))
					{
						string[] words = s.Split(' ');
						if (words[1].Equals("true", StringComparison.CurrentCulture))
						{
							// Success clears OldLocationID, flags that data changed, marks the
							// location as picked, reloads app data for the project and returns Ok.
							Data.DeleteKey("OldLocationID", this);
							Data.SetBool("DataUpdated", true, ApplicationContext);

							m_rl.RemoveView(mask);
							m_rl.RemoveView(cv);

							Data.SetBool("LocationPicked", true, this);

							((AppDelegate)ApplicationContext).m_bDisplayWhatsNewData = true;
							((AppDelegate)ApplicationContext).LoadAppData(((AppDelegate)ApplicationContext).ProjectKey);
							SetResult(Result.Ok);
							Finish();
						}
					}
				});

			});})).Start();
		}

        /// <summary>
        /// Maps a package name to a display label by its suffix, checked in order; the first
        /// matching suffix wins and anything else becomes "Misc. Data". For example "abc-gallery"
        /// gives "Gallery Images".
        /// </summary>
        public string GetHumanNameForPackage(String sPackage)
        {
			if (sPackage.EndsWith("-specials", StringComparison.CurrentCulture))
			{
				return("Specials Images");
			}

            if (sPackage.EndsWith("-services", StringComparison.CurrentCulture))
            {
                return ("Services Images");
            }

            if (sPackage.EndsWith("-punchcards", StringComparison.CurrentCulture))
            {
                return ("Punchcards");
            }

            if (sPackage.EndsWith("-products", StringComparison.CurrentCulture))
			{
				return ("Products Images");
			}

			if (sPackage.EndsWith("-menu", StringComparison.CurrentCulture))
			{
				return ("Menu Images");
			}

			if (sPackage.EndsWith("-html", StringComparison.CurrentCulture))
			{
				return ("HTML Images");
			}

			if (sPackage.EndsWith("-gallery", StringComparison.CurrentCulture))
			{
				return ("Gallery Images");
			}

			if (sPackage.EndsWith("-base-img", StringComparison.CurrentCulture))
			{
				return ("Merchant Images");
			}

			return ("Misc. Data");
		}

        /// <summary>
        /// Forwards resume to the MapView, then reselects the list row named by a stored
        /// OldLocationID.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

			if (m_mv != null)
				m_mv.OnResume();

			// OldLocationID is read from the default shared preferences; when nonzero it is
			// removed at once, so the reselection runs only once.
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
			int iOldLoc = prefs.GetInt("OldLocationID", 0);
			if (iOldLoc != 0)
			{
				ISharedPreferencesEditor edit = prefs.Edit();

				edit.Remove("OldLocationID");

				edit.Commit();
				edit.Dispose();

				// Posting to the decor view delays the tap until the view hierarchy has been laid
				// out.
				Window.DecorView.Post(delegate {

					RunOnUiThread(() =>
					{
						// i counts entries in m_MerchantInfo order up to the matching LocationID;
						// that position and a freshly built row view go to PerformItemClick, which
						// runs the list's ItemClick handler.
						int i = 0;
						foreach (MerchantInfo mi in m_MerchantInfo)
						{
							if (int.Parse(mi.LocationID) == iOldLoc)
							{
								View v = ((LocationAdapter)m_lv.Adapter).GetView(i, null, null);
								long identifier = ((LocationAdapter)m_lv.Adapter).GetItemId(i);
								m_lv.PerformItemClick(v, i, identifier);
								return;
							}
							else
							{
								i += 1;
							}
						}
					});

				});
			}
		}

        /// <summary>
        /// MapView needs the activity's pause, resume and destroy passed on to it; m_mv is null
        /// when only one location exists.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

			if (m_mv != null)
				m_mv.OnPause();
		}

        protected override void OnDestroy()
        {
			base.OnDestroy();

			if (m_mv != null)
				m_mv.OnDestroy();
		}

        /// <summary>
        /// Stores the map, enables zoom, wires marker taps to the selection, adds a marker for each
        /// merchant with coordinates, and on multi-location screens starts location tracking, which
        /// fits the camera.
        /// </summary>
        public void OnMapReady(GoogleMap map)
        {
            m_gmap = map;

            map.UiSettings.ZoomControlsEnabled = true;
            map.UiSettings.ZoomGesturesEnabled = true;

            // Setup the map
            map.MarkerClick += delegate (object sender, Android.Gms.Maps.GoogleMap.MarkerClickEventArgs e)
            {
                // Marker titles are merchant names, so the first merchant with the tapped name
                // becomes the selection.
                foreach (MerchantInfo mi in m_MerchantInfo)
                {
                    if (e.Marker.Title.Equals(mi.MerchantName))
                    {
                        m_iSelectedLocationID = int.Parse(mi.LocationID);
                        break;
                    }
                }

                // Leaving Handled false keeps the map's default marker behavior, such as showing
                // the info window.
                e.Handled = false;
            };

            int iCurrLoc = Data.GetInt("LocationID", this);

            foreach (MerchantInfo mi in m_MerchantInfo)
            {
                if (!String.IsNullOrEmpty(mi.Latitude) && (!string.IsNullOrEmpty(mi.Longitude)))
                {
                    try
                    {
                        double lat = double.Parse(mi.Latitude);
                        double lon = double.Parse(mi.Longitude);
                        LatLng loc = new LatLng(lat, lon);

                        // Setup the map
                        MarkerOptions mo = new MarkerOptions();
                        mo.SetTitle(mi.MerchantName);
                        mo.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin));
                        mo.SetPosition(loc);

                        // When hidden-location text is present it replaces the street address in
                        // the snippet.
                        if (!string.IsNullOrEmpty(mi.HideLocationText))
                            mo.SetSnippet(mi.HideLocationText);
                        else
                            mo.SetSnippet(mi.Address1);

                        Marker m = map.AddMarker(mo);

                        // The marker whose DTOID equals the stored LocationID opens its info
                        // window.
                        if (int.Parse(mi.DTOID) == iCurrLoc)
                            m.ShowInfoWindow();

                    }
                    catch (Exception)
                    {
                    }
                }
            }

			m_mv.OnResume();         // To set marker...

			// StartLocationHandler ends up using m_gmap, so it runs only after the map has been
			// stored above.
			if (DataFiles.LocationCount > 1)
			    StartLocationHandler();
        }

        /// <summary>
        /// Adds the toolbar with List and Map toggles, the search field, the ListView and the
        /// hidden MapView, stacked by view IDs: the toggle bar (100) below the view with ID 1, the
        /// search bar (101) below it, and both list and map below 101 and above the view with ID 3.
        /// GetMapAsync later calls OnMapReady.
        /// </summary>
        public void InitUI(Bundle savedInstanceState)
        {
            // Add the button bar and map/list buttons
            LinearLayout ll = new LinearLayout(this);
            RelativeLayout.LayoutParams llp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            llp.AddRule(LayoutRules.Below, 1);
            ll.LayoutParameters = llp;
            ll.SetGravity(GravityFlags.Center);
            ll.Orientation = Android.Widget.Orientation.Horizontal;
            ll.SetPadding(0, 12, 0, 12);
            ll.Id = 100;
            m_rl.AddView(ll);

			// Get the color of the toolbar
			String sToolColor = null;
			String sFontColor = null;

			// If the theme lookup fails, the catch falls back to a fixed color for both values.
			try
			{
				sFontColor = ((AppDelegate)Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
				sToolColor = ((AppDelegate)Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
			}
			catch (Exception)
			{
				sFontColor = "#006600";
				sToolColor = sFontColor;
			}

            ll.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sToolColor));

            Button btnMap = new Button(this);
            // The toggle buttons are 190 by 60 pixels, not dp.
            LinearLayout.LayoutParams btnMapLP = new LinearLayout.LayoutParams(190, 60);
            btnMapLP.LeftMargin = 15;
            btnMap.LayoutParameters = btnMapLP;
            GradientDrawable gd = new GradientDrawable();
            gd.SetShape(ShapeType.Rectangle);
            float r = ((AppDelegate)Application).DPToPixels(8.0f);
            gd.SetCornerRadius(r);
            // Map starts with the unselected look (transparent fill, white text) because the list
            // is shown first; List gets the selected look (white fill, toolbar-colored text).
            gd.SetColor((int)Color.Transparent);
            gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
            btnMap.SetTextColor(Color.White);
            btnMap.Background = gd;
            btnMap.Text = "Map";
            btnMap.SetPadding(0, 0, 0, 0);
            btnMap.TransformationMethod = null;

            Button btnList = new Button(this);
            gd = new GradientDrawable();
            gd.SetShape(ShapeType.Rectangle);
            gd.SetColor((int)((AppDelegate)Application).GetColorFromRGB(sToolColor));
            gd.SetStroke(5, ((AppDelegate)Application).GetColorFromRGB(sFontColor));
            gd.SetCornerRadius(r);
            gd.SetColor((int)Color.White);
            gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
            btnList.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sToolColor));
            btnList.Background = gd;
            btnList.TransformationMethod = null;

            btnMapLP = new LinearLayout.LayoutParams(190, 60);
            btnMapLP.RightMargin = 15;
            btnList.LayoutParameters = btnMapLP;
            btnList.Text = "List";
            btnList.SetPadding(0, 0, 0, 0);
            btnMap.SetAllCaps(false);
            btnList.SetAllCaps(false);

            btnMap.Click += delegate {
                ListOrMapButtonClicked(btnMap, btnList, true);
            };

            btnList.Click += delegate {
                ListOrMapButtonClicked(btnMap, btnList, false);
            };
           
            // List is added first, so it sits to the left of Map.
            ll.AddView(btnList);
            ll.AddView(btnMap);

            RelativeLayout rl = new RelativeLayout(this);
            llp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            llp.AddRule(LayoutRules.Below, 100);
            rl.LayoutParameters = llp;
            rl.Id = 101;
            rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sToolColor));
            m_rl.AddView(rl);

			GradientDrawable gd2 = new GradientDrawable();
			gd2.SetCornerRadius(r);
			gd2.SetColor((int)Android.Graphics.Color.White);
			gd2.SetStroke(1, Color.Black);

			editText = new EditText(this);
            RelativeLayout.LayoutParams editTextParams = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 80, 60);
            editTextParams.AddRule(LayoutRules.CenterInParent);
            editTextParams.BottomMargin = (int)((AppDelegate)Application).DPToPixels(12);
            editText.LayoutParameters = editTextParams;
            editText.SetBackgroundColor(Android.Graphics.Color.White);
			editText.Background = gd2;
            editText.Hint = " Search locations...";
            editText.SetPadding(0, 0, 0, 0);
            editText.SetTextColor(Color.Black);
            editText.SetHintTextColor(Color.DarkGray);
            editText.SetSingleLine(true);
            editText.Visibility = ViewStates.Visible;
            // Each text change sets the adapter's Filter to the field's full text.
            editText.AfterTextChanged += delegate (object sender, Android.Text.AfterTextChangedEventArgs e)
            {
                ((LocationAdapter)m_lv.Adapter).Filter = ((EditText)sender).Text;
            };
            rl.AddView(editText);
            
            // Add the location ListView
			m_lv = new ListView(this);
            RelativeLayout.LayoutParams lvParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            lvParams.AddRule(LayoutRules.Above, 3);
            lvParams.AddRule(LayoutRules.Below, 101);
            m_lv.LayoutParameters = lvParams;

            m_lv.Adapter = new LocationAdapter(this, m_MerchantInfo);

			// Do we have a location?
			if (((AppDelegate)ApplicationContext).CurrentLocation != null)
			{
				// Only sorted here once a location was picked; otherwise SetMapPositionAndZoom or
				// LocationUpdateReceived sorts later.
				if (Data.GetBool("LocationPicked", this, false))
					// Sort now since map may not be initialized just yet
					((LocationAdapter)m_lv.Adapter).SortByDistance();
			}

			m_lv.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));
			m_lv.Divider = new ColorDrawable(((AppDelegate)Application).GetColorFromRGB("000000"));
			m_lv.DividerHeight = (int)((AppDelegate)Application).DPToPixels(2.0f);
			// Row tap: clears the background of every visible row, records the position in the
			// adapter, greys the tapped row, and reads the selected LocationID from the adapter at
			// that position.
			m_lv.ItemClick += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs e) {

				RunOnUiThread(() => {

					// Set the current item selected color to GREY
					int c = m_lv.ChildCount;
					for (int i = 0; i < c; i++)
					{
						m_lv.GetChildAt(i).SetBackgroundColor(Color.Transparent);
					}

					((LocationAdapter)m_lv.Adapter).SelectedItem = e.Position;
					// Children are indexed from the first visible row: position 12 with row 10 at
					// the top is child 2; a row scrolled out of view gives null and is left as it
					// is.
					View vSel = m_lv.GetChildAt(e.Position - m_lv.FirstVisiblePosition);
					if (vSel != null)
						vSel.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("808080"));
					m_lv.InvalidateViews();

					// Read through the adapter indexer, so a sorted or filtered list still yields
					// the tapped location.
					m_iSelectedLocationID = int.Parse(((LocationAdapter)m_lv.Adapter)[e.Position].LocationID);
				});
			};

			m_lv.Visibility = ViewStates.Visible;
			m_rl.AddView(m_lv);

            // Add the map
            m_mv = new MapView(this);
            // The MapView is given the saved state through OnCreate before it is used.
            m_mv.OnCreate(savedInstanceState);
            RelativeLayout.LayoutParams mvParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            mvParams.AddRule(LayoutRules.Above, 3);
            mvParams.AddRule(LayoutRules.Below, 101);
            m_mv.LayoutParameters = mvParams;
            // Hidden until the Map toggle; ListOrMapButtonClicked switches between map and list.
            m_mv.Visibility = ViewStates.Invisible;
            m_rl.AddView(m_mv);

			m_mv.GetMapAsync(this);

			m_lv.RequestFocus();
        }

		/// <summary>
		/// Shows a centered card over a mask saying a location must be chosen; its OK button
		/// removes and disposes both.
		/// </summary>
		public void DisplayNeedLocation()
		{
            // Create a mask to dim the background around the alert
            View vMask = CreateMask();
			m_rl.AddView(vMask);

			CardView cardView = new CardView(this);
			cardView.Radius = 12.0f;
			GradientDrawable gdCV = new GradientDrawable();
			gdCV.SetCornerRadius(((AppDelegate)ApplicationContext).DPToPixels(8.0f));
			gdCV.SetColor((int)((AppDelegate)ApplicationContext).GetColorFromRGB("E8D097"));
			gdCV.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
			cardView.Background = gdCV;

			// Card width is five sixths of the display: 1080 pixels gives 1080 - 180 = 900; the
			// height is 128 dp.
			RelativeLayout.LayoutParams cardLP = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - (((AppDelegate)Application).DisplayWidth / 6), (int)((AppDelegate)Application).DPToPixels(128));
			cardLP.AddRule(LayoutRules.CenterInParent);
			cardView.LayoutParameters = cardLP;

			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				cardView.CardElevation = 50;

			m_rl.AddView(cardView);

			LinearLayout linCV = new LinearLayout(this);
			linCV.Orientation = Android.Widget.Orientation.Vertical;
			linCV.SetGravity(GravityFlags.CenterHorizontal);
			linCV.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			cardView.AddView(linCV);

			TextView tvMsg = new TextView(this);
			LinearLayout.LayoutParams tvMsgLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			tvMsgLP.TopMargin = (int)((AppDelegate)Application).DPToPixels(20);
			tvMsgLP.BottomMargin = (int)((AppDelegate)Application).DPToPixels(20);
			tvMsg.LayoutParameters = tvMsgLP;
			tvMsg.Gravity = GravityFlags.CenterHorizontal;
			tvMsg.SetBackgroundColor(Android.Graphics.Color.Transparent);
			tvMsg.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
			tvMsg.SetTextSize(Android.Util.ComplexUnitType.Dip, 18.0f);
			tvMsg.Text = "You must first select a location!";
			linCV.AddView(tvMsg);

			// Add the OK button
            Button btn = new Button(this);
			LinearLayout.LayoutParams llParams = new LinearLayout.LayoutParams(140, 80);
			btn.LayoutParameters = llParams;

			gdCV = new GradientDrawable();
			float r = ((AppDelegate)Application).DPToPixels(8.0f);
			float[] radArray = { r, r, r, r, r, r, r, r };
			gdCV.SetCornerRadii(radArray);
			gdCV.SetColor((int)((AppDelegate)ApplicationContext).GetColorFromRGB("CCCCCC"));
			gdCV.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
			btn.Background = gdCV;

			btn.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
			btn.SetTextSize(Android.Util.ComplexUnitType.Dip, 18.0f);
			btn.Text = "OK";
			btn.SetPadding(0, 0, 0, 0);
			// Removes and disposes only the mask and card created by this call.
			btn.Click += delegate {
				m_rl.RemoveView(vMask);
				vMask.Dispose();
				m_rl.RemoveView(cardView);
				cardView.Dispose();
			};

			linCV.AddView(btn);
		}

        /// <summary>
        /// Gives the tapped toggle the selected look (white fill, themed text) and the other the
        /// unselected look, then shows the map or the list. The search field becomes Invisible
        /// rather than Gone with the map, so the search bar keeps its height.
        /// </summary>
        public void ListOrMapButtonClicked(Button btnMap, Button btnList, bool bIsMapBtn)
        {
			// Get the color of the toolbar
			String sFontColor = null;
			String sToolColor = null;

			try
			{
				sToolColor = ((AppDelegate)Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
				sFontColor = ((AppDelegate)Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
			}
			catch (Exception)
			{
				sToolColor = "#006600";
				sFontColor = sToolColor;
			}

			float r = ((AppDelegate)Application).DPToPixels(8.0f);

			if (bIsMapBtn)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor((int)Color.White);
                gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
                gd.SetCornerRadius(r);
                btnMap.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sFontColor));
                btnMap.Background = gd;

                gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor((int)Color.Transparent);
                gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
                gd.SetCornerRadius(r);
                btnList.SetTextColor(Color.White);
                btnList.Background = gd;

                m_mv.Visibility = ViewStates.Visible;
                m_lv.Visibility = ViewStates.Gone;
				editText.Visibility = ViewStates.Invisible;
            }
            else
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor((int)Color.White);
                gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
                gd.SetCornerRadius(r);
                btnList.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sFontColor));
                btnList.Background = gd;

                gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetColor((int)Color.Transparent);
                gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), Color.White);
                gd.SetCornerRadius(r);
                btnMap.SetTextColor(Color.White);
                btnMap.Background = gd;

                m_mv.Visibility = ViewStates.Gone;
                m_lv.Visibility = ViewStates.Visible;
				editText.Visibility = ViewStates.Visible;
            }
        }

		/// <summary>
		/// Builds the full-screen detail overlay for the selected location: a title bar with name
		/// and back button, a tab row, and a WebView that starts on the Address tab and fades in
		/// over 500 ms.
		/// </summary>
		public void DisplayLocationInfo(RelativeLayout tb)
        {
			int i = 0;

			// With a single merchant, i stays 0 and that entry is shown whatever the selection.
			if (m_MerchantInfo.Count > 1)
			{
				// i ends at the index of the entry whose LocationID matches the selection.
				foreach (MerchantInfo mi in m_MerchantInfo)
				{
					// Does the location match?
					if (int.Parse(mi.LocationID) == m_iSelectedLocationID)
						break;

					i++;
				}
			}

			m_detailLayout = new RelativeLayout(this);
			m_detailLayout.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			m_rl.AddView(m_detailLayout);

			String sCaptionColor = null;
			try
			{
				sCaptionColor = ((AppDelegate)Application).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;
			}
			catch (Exception)
			{
				sCaptionColor = "#006600";
			}

			// Hide the main toolbar
			tb.Visibility = Android.Views.ViewStates.Invisible;

			// Create the toolbar
			RelativeLayout rlToolBar = new RelativeLayout(this);
			// Overlay title bar of caption height; its ID 800 anchors the tab row below it.
			RelativeLayout.LayoutParams rlToolBarTBLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, m_iCaptionHeight);
			rlToolBarTBLP.AddRule(LayoutRules.AlignParentTop);

			rlToolBar.LayoutParameters = rlToolBarTBLP;
			rlToolBar.Id = 800;
			m_detailLayout.AddView(rlToolBar);

			TextView tvRestaurant = new TextView(this);
			RelativeLayout.LayoutParams tvRestaurantLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			tvRestaurantLP.AddRule(LayoutRules.AlignParentTop);
			tvRestaurant.LayoutParameters = tvRestaurantLP;
			tvRestaurant.SetTextSize(Android.Util.ComplexUnitType.Dip, 20.0f);
			tvRestaurant.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
			tvRestaurant.SetTextColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));
			tvRestaurant.Gravity = GravityFlags.Center;
			tvRestaurant.Text = " " + m_MerchantInfo[i].MerchantName;

			rlToolBar.AddView(tvRestaurant);

			// Add the back button
			ImageButton btn = new ImageButton(this);
			RelativeLayout.LayoutParams btnLP = new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
			btnLP.AddRule(LayoutRules.AlignParentLeft);
			btn.LayoutParameters = btnLP;
			btn.SetBackgroundColor(Android.Graphics.Color.Transparent);
			btn.Id = 1235;
			btn.SetImageResource(Resource.Drawable.back_button);
			btn.SetColorFilter(((AppDelegate)Application).GetColorFromRGB("000000"), PorterDuff.Mode.SrcAtop);
            // Multiple locations fade the overlay out and show the main title bar again; a single
            // location has no list behind it, so the activity finishes with Canceled.
            btn.Click += delegate {
                if (DataFiles.LocationCount > 1)
                {
                    m_detailLayout.Animate().Alpha(0.0f).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() => {
                        m_rl.RemoveView(m_detailLayout);
                        m_detailLayout = null;
                    })).Start();

                    tb.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    SetResult(Result.Canceled);
                    Finish();
                }
            };

            rlToolBar.AddView(btn);

			// Create the tabs
			LinearLayout linTabs = new LinearLayout(this);
			linTabs.Orientation = Android.Widget.Orientation.Horizontal;
			linTabs.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
			linTabs.SetPadding(0, (int)((AppDelegate)ApplicationContext).DPToPixels(14), 0, 0);
			linTabs.SetGravity(GravityFlags.Center);
			RelativeLayout.LayoutParams linTabsLP = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			linTabsLP.AddRule(LayoutRules.Below, 800);
			linTabs.LayoutParameters = linTabsLP;
			linTabs.Id = 801;
			m_detailLayout.AddView(linTabs);

			TextView tvBtn1 = new TextView(this);
			TextView tvBtn2 = new TextView(this);
			TextView tvBtn3 = new TextView(this);
			TextView tvBtn4 = new TextView(this);

			WebView wv = new WebView(this);
            wv.Settings.JavaScriptEnabled = true;
            m_lwvc = new LocationWebViewClient(this);
            wv.SetWebViewClient(m_lwvc);

			// The Info tab exists only when DisplayAmenities is "1"; tab width splits the screen
			// width evenly, so 1080 pixels over 4 tabs gives 270 each and over 3 gives 360.
			int nCount = m_MerchantInfo[i].Environment.DisplayAmenities.Equals("1") ? 4 : 3;
			int iWidthPixels = ((AppDelegate)ApplicationContext).Metrics.WidthPixels / nCount;

			tvBtn1.LayoutParameters = new LinearLayout.LayoutParams(iWidthPixels, LinearLayout.LayoutParams.WrapContent);
			tvBtn1.Text = "Address";
			GradientDrawable gd = new GradientDrawable();
			float r = ((AppDelegate)ApplicationContext).DPToPixels(4.0f);
			// Only the first four values, the top-left and top-right x and y radii, are nonzero,
			// so the selected tab has rounded top corners and square bottom ones.
			float[] radArray = { r, r, r, r, 0, 0, 0, 0 };
			gd.SetCornerRadii(radArray);
			gd.SetColor((int)Color.White);
			tvBtn1.SetBackgroundColor(Color.White);
			tvBtn1.Background = gd;
			tvBtn1.SetTextSize(Android.Util.ComplexUnitType.Dip, 14.0f);
			tvBtn1.SetPadding(20, 10, 20, 10);
			tvBtn1.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
			tvBtn1.Clickable = true;
			tvBtn1.Gravity = GravityFlags.Center;
			// Each tab click repaints all four tabs: the tapped one gets the shared rounded white
			// drawable and caption-colored text, the others a caption-colored fill and white text,
			// then its page loads into wv.
			tvBtn1.Click += delegate {
				tvBtn1.SetBackgroundColor(Color.White);
                tvBtn1.Background = gd;
                tvBtn2.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn3.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn4.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));

				tvBtn1.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn2.SetTextColor(Color.White);
				tvBtn3.SetTextColor(Color.White);
				tvBtn4.SetTextColor(Color.White);

				DisplayAddress(wv, m_MerchantInfo[i]);
			};
			linTabs.AddView(tvBtn1);

			// tvBtn2 is created in every case so the other tabs' handlers can restyle it, but it
			// joins the tab row only here.
			if (m_MerchantInfo[i].Environment.DisplayAmenities.Equals("1"))
			{
				tvBtn2.LayoutParameters = new LinearLayout.LayoutParams(iWidthPixels, LinearLayout.LayoutParams.WrapContent);
				tvBtn2.Text = "Info";
				tvBtn2.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn2.SetTextColor(Color.White);
				tvBtn2.SetTextSize(Android.Util.ComplexUnitType.Dip, 14.0f);
				tvBtn2.SetPadding(20, 10, 20, 10);
				tvBtn2.Clickable = true;
				tvBtn2.Gravity = GravityFlags.Center;
				tvBtn2.Click += delegate {
					tvBtn1.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
					tvBtn2.SetBackgroundColor(Color.White);
                    tvBtn2.Background = gd;
                    tvBtn3.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
					tvBtn4.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));

					tvBtn1.SetTextColor(Color.White);
					tvBtn2.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
					tvBtn3.SetTextColor(Color.White);
					tvBtn4.SetTextColor(Color.White);

					DisplayAmenities(wv, m_MerchantInfo[i]);
				};
				linTabs.AddView(tvBtn2);
			}

			tvBtn3.LayoutParameters = new LinearLayout.LayoutParams(iWidthPixels, LinearLayout.LayoutParams.WrapContent);
			tvBtn3.Text = "Contact";
			tvBtn3.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
			tvBtn3.SetTextColor(Color.White);
			tvBtn3.SetTextSize(Android.Util.ComplexUnitType.Dip, 14.0f);
			tvBtn3.SetPadding(20, 10, 20, 10);
			tvBtn3.Clickable = true;
			tvBtn3.Gravity = GravityFlags.Center;
			tvBtn3.Click += delegate {
				tvBtn1.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn2.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn3.SetBackgroundColor(Color.White);
                tvBtn3.Background = gd;
                tvBtn4.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));

				tvBtn1.SetTextColor(Color.White);
				tvBtn2.SetTextColor(Color.White);
				tvBtn3.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn4.SetTextColor(Color.White);

				DisplayContactInfo(wv, m_MerchantInfo[i]);
			};
			linTabs.AddView(tvBtn3);

			tvBtn4.LayoutParameters = new LinearLayout.LayoutParams(iWidthPixels, LinearLayout.LayoutParams.WrapContent);
			tvBtn4.Text = "Hours";
			tvBtn4.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
			tvBtn4.SetTextColor(Color.White);
			tvBtn4.SetTextSize(Android.Util.ComplexUnitType.Dip, 14.0f);
			tvBtn4.SetPadding(20, 10, 20, 10);
			tvBtn4.Clickable = true;
			tvBtn4.Gravity = GravityFlags.Center;
			tvBtn4.Click += delegate {
				tvBtn1.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn2.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn3.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));
				tvBtn4.SetBackgroundColor(Color.White);
                tvBtn4.Background = gd;

                tvBtn1.SetTextColor(Color.White);
				tvBtn2.SetTextColor(Color.White);
				tvBtn3.SetTextColor(Color.White);
				tvBtn4.SetTextColor(((AppDelegate)Application).GetColorFromRGB(sCaptionColor));

				DisplayHoursInfo(wv, m_MerchantInfo[i]);
			};
			linTabs.AddView(tvBtn4);

			// The WebView fills the overlay below the tab row (ID 801).
			RelativeLayout.LayoutParams wvLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			wvLP.AddRule(LayoutRules.Below, 801);
			wv.LayoutParameters = wvLP;

			wv.SetBackgroundColor(Color.White);

			wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            wv.SetWebViewClient(new LocationWebViewClient(this, delegate { int iCount = 0; iCount++; }));

            m_detailLayout.AddView(wv);

			// Address is the first page shown, matching tvBtn1's starting selected style.
			DisplayAddress(wv, m_MerchantInfo[i]);

			// Starts transparent and animates to full opacity.
			m_detailLayout.Alpha = 0.0f;
			m_detailLayout.Animate().Alpha(1.0f).SetDuration(500);
		}

        /// <summary>
        /// Fills an HTML template with the merchant's address and loads it; the address links to a
        /// Google Maps query built from Address1, City, State and Zip. When HideLocationText is
        /// set, only that text is shown, with no link.
        /// </summary>
        public void DisplayAddress(WebView view, MerchantInfo mi)
        {
            string sTemplate = "";

            if (string.IsNullOrEmpty(mi.HideLocationText))
            {
                sTemplate += "<center><a href='http://maps.google.com/maps?q={{Address1+}},{{City+}},{{State+}},{{Zip+}}'><span style='font:16pt sans-serif; margin-top:60px; text-align:left'>{{Address1}}<br />{{Address2}}{{City}}, {{State}}, {{Zip}}<br />{{Country}}</span></a></center>";

                sTemplate = sTemplate.Replace("{{Address1}}", mi.Address1);
                // Address2 gets its own line break only when present, so an empty value leaves no
                // blank line.
                sTemplate = sTemplate.Replace("{{Address2}}", string.IsNullOrEmpty(mi.Address2) ? "" : mi.Address2 + "<br/>"); ;
                sTemplate = sTemplate.Replace("{{City}}", mi.City);
                sTemplate = sTemplate.Replace("{{State}}", mi.State);
                sTemplate = sTemplate.Replace("{{Zip}}", mi.ZipCode);
                sTemplate = sTemplate.Replace("{{Country}}", mi.Country);
                sTemplate = sTemplate.Replace("{{Latitude}}", mi.Latitude);
                sTemplate = sTemplate.Replace("{{Longitude}}", mi.Longitude);

                sTemplate = sTemplate.Replace("{{Address1+}}", mi.Address1);
                sTemplate = sTemplate.Replace("{{City+}}", mi.City);
                sTemplate = sTemplate.Replace("{{State+}}", mi.State);
                sTemplate = sTemplate.Replace("{{Zip+}}", mi.ZipCode);
            }
            else
            {
                sTemplate += "<center><span style='font:16pt sans-serif; margin-top:60px; text-align:left'>{{HiddenText}}</span></center>";
                sTemplate = sTemplate.Replace("{{HiddenText}}", mi.HideLocationText);
            }

            // A null base URL loads the HTML as data; taps on its links go through the WebView's
            // client.
            view.LoadDataWithBaseURL(null, sTemplate, "text/html", "utf-8", null);
        }

        /// <summary>
        /// Fills a two-column table; text fields are inserted as given, and flag fields show "Yes"
        /// only for "1" and "No" for any other value.
        /// </summary>
        public void DisplayAmenities(WebView view, MerchantInfo mi)
        {
            string sTemplate = "";

            sTemplate += "<center>" +
				"<table border='0' width='85%' style='font:14pt sans-serif; margin-top:60px;'>" +
				"<tr><td>Dress Code</td><td>{{DressCode}}</td></tr>" +
				"<tr><td>Parking</td><td>{{Parking}}</td></tr>" +
				"<tr><td>Age Level Preference</td><td>{{AgeLevelPreference}}</td></tr>" +
				"<tr><td>Seating Quantity</td><td>{{SeatingQuantity}}</td></tr>" +
				"<tr><td>Max Group Size</td><td>{{MaxGroupSize}}</td></tr>" +
				"<tr><td>Smoking Allowed</td><td>{{SmokingAllowed}}</td></tr>" +
				"<tr><td>Delivery Available</td><td>{{DeliveryAvailable}}</td></tr>" +
				"<tr><td>Takeout Available</td><td>{{TakeoutAvailable}}</td></tr>" +
				"<tr><td>Reservations Available</td><td>{{ReservationsAvailable}}</td></tr>" +
				"<tr><td>Catering Available</td><td>{{CateringAvailable}}</td></tr>" +
				"<tr><td>Pets Allowed</td><td>{{PetsAllowed}}</td></tr>" +			
				"<tr><td>Wheelchair Accessible</td><td>{{WheelchairAccessible}}</td></tr>" +											  
												 "</table></center>";

            // Dress code
            sTemplate = sTemplate.Replace("{{DressCode}}", mi.Environment.DressCode);

            // Parking
            sTemplate = sTemplate.Replace("{{Parking}}", mi.Environment.Parking);

            // Age Level Preference
            sTemplate = sTemplate.Replace("{{AgeLevelPreference}}", mi.Environment.AgeLevelPreference);

            // Seating Quantity
            sTemplate = sTemplate.Replace("{{SeatingQuantity}}", mi.Environment.SeatingQty);

            // Max Group Size
            sTemplate = sTemplate.Replace("{{MaxGroupSize}}", mi.Environment.MaxGroupSize);
   
            // Smoking Allowed
            sTemplate = sTemplate.Replace("{{SmokingAllowed}}", mi.Environment.SmokingAllowed.Equals("1") ? "Yes" : "No");

            // Delivery Available
            sTemplate = sTemplate.Replace("{{DeliveryAvailable}}", mi.Environment.DeliveryAvailable.Equals("1") ? "Yes" : "No");

            // Takeout Available
            sTemplate = sTemplate.Replace("{{TakeoutAvailable}}", mi.Environment.TakeoutAvailable.Equals("1") ? "Yes" : "No");

            // Reservations Available
            sTemplate = sTemplate.Replace("{{ReservationsAvailable}}", mi.Environment.Reservations.Equals("1") ? "Yes" : "No");

            // Catering Available
            sTemplate = sTemplate.Replace("{{CateringAvailable}}", mi.Environment.CateringAvailable.Equals("1") ? "Yes" : "No");

            // Pets Allowed
            sTemplate = sTemplate.Replace("{{PetsAllowed}}", mi.Environment.PetsAllowed.Equals("1") ? "Yes" : "No");

            // Wheelchair Accessible
            sTemplate = sTemplate.Replace("{{WheelchairAccessible}}", mi.Environment.WheelchairAccessible.Equals("1") ? "Yes" : "No");

            view.LoadDataWithBaseURL(null, sTemplate, "text/html", "utf-8", null);
        }

        public void DisplayContactInfo(WebView view, MerchantInfo mi)
        {
            string sTemplate = "";

            sTemplate += "<center>" +
                                "<table border='0' width='85%' style='font:14pt sans-serif; margin-top:60px;'>" +
                                    "<tr><td>Phone Number:</td></tr>" +
                                    "<tr><td>{{PhoneNumber}}</td></tr>" +
                                    "<tr><td><hr /></td></tr>" +
                                    "<tr><td>Web Site:</td></tr>" +
                                    "<tr><td>{{Website}}</td></tr>" +
                                    "<tr><td><hr /></td></tr>" +
                                    "{{ContactData}}" +
                               "</table></center>";

            string sContactTemplate = "<tr><td>{{ContactTitle}}: {{ContactName}}</td></tr>" +
                                      "<tr><td>{{ContactEmail}}</td></tr>" +
                                      "<tr><td>{{ContactPhone}}</td></tr>" +
                                      "<tr><td><hr /></td></tr>";

            // Web site
            string sWebSiteURL = mi.WebsiteURL;

            if (!string.IsNullOrEmpty(sWebSiteURL))
            {
                if (sWebSiteURL.Contains("~external"))
                {
                    sWebSiteURL = sWebSiteURL.Replace("~external", "");
                    m_lwvc.IsExternalLink = true;
                }
                else
                {
                    m_lwvc.IsExternalLink = false;
                }
            }

            string sVisibleURL = mi.WebsiteURL;

            if (!sWebSiteURL.StartsWith('<'))
            {
                // Visible text longer than 36 characters is replaced by "Tap to Visit Web Site".
                if (sVisibleURL.Length > 36)
    		        sVisibleURL = "Tap to Visit Web Site";

                if (!String.IsNullOrEmpty(sWebSiteURL))
                {
                    if (!sWebSiteURL.StartsWith("http://") && !sWebSiteURL.StartsWith("https://"))
                        sWebSiteURL = "https://" + sWebSiteURL;
                 }

                sTemplate = sTemplate.Replace("{{PhoneNumber}}", string.IsNullOrEmpty(mi.Phone) ? "Not Available" : "<a href='tel://" + mi.Phone + "'>" + mi.Phone + "</a>");
                sTemplate = sTemplate.Replace("{{Website}}", string.IsNullOrEmpty(mi.WebsiteURL) ? "Not Available" : "<a href='"+ sWebSiteURL + "'/>" + sVisibleURL + "</a>");  
            }
            else
            {
                sTemplate = sTemplate.Replace("{{PhoneNumber}}", string.IsNullOrEmpty(mi.Phone) ? "Not Available" : "<a href='tel://" + mi.Phone + "'>" + mi.Phone + "</a>");
                sTemplate = sTemplate.Replace("{{Website}}", string.IsNullOrEmpty(mi.WebsiteURL) ? "Not Available" : sWebSiteURL);
            }

            string sContactsHTML = "";
            for (int i = 0; i < mi.Contacts.Count; i++)
            {
                string sSingleContact = "";

                // A contact name is shown only when both first and last names exist.
                if (!string.IsNullOrEmpty(mi.Contacts[i].FirstName) && !string.IsNullOrEmpty(mi.Contacts[i].LastName))
                    sSingleContact = mi.Contacts[i].FirstName + " " + mi.Contacts[i].LastName;

                sContactsHTML += sContactTemplate.Replace("{{ContactTitle}}", string.IsNullOrEmpty(mi.Contacts[i].ContactType) ? "" : mi.Contacts[i].ContactType.Substring(0, 1).ToUpper() + mi.Contacts[i].ContactType.Substring(1)).Replace("{{ContactName}}", sSingleContact).Replace("{{ContactEmail}}", !string.IsNullOrEmpty(mi.Contacts[i].Email) ? ("<a href='mailto://" + mi.Contacts[i].Email + "'>" + mi.Contacts[i].Email + "</a>") : "").Replace("{{ContactPhone}}", !string.IsNullOrEmpty(mi.Contacts[i].Phone) ? ("<a href='tel://" + mi.Contacts[i].Phone + "'/>" + mi.Contacts[i].Phone + "</a>") : "");
            }

            sTemplate = sTemplate.Replace("{{ContactData}}", sContactsHTML);
                       
            view.LoadDataWithBaseURL(null, sTemplate, "text/html", "utf-8", null);
        }

        /// <summary>
        /// One row per operating day, with the day name and the opening and closing times as
        /// stored.
        /// </summary>
        public void DisplayHoursInfo(WebView view, MerchantInfo mi)
        {
            string sTemplate = "";

            sTemplate = "<center>" +
                                "<table border='0' width='85%' style='font:14pt sans-serif; margin-top:60px;'>";

            for (int i = 0; i < mi.Environment.OperatingDays.Count; i++)
            {
                // DayOfWeek must parse as an integer; 1 through 7 map to Sunday through Saturday.
                sTemplate += "<tr><td>" + DOWToDayName(int.Parse(mi.Environment.OperatingDays[i].DayOfWeek)) + "</td>" +
                                                            "<td>" + mi.Environment.OperatingDays[i].OpenTime + "</td>" +
                                                            "<td>" + mi.Environment.OperatingDays[i].CloseTime + "</td></tr>";
            }

            sTemplate += "</table></center>";

            view.LoadDataWithBaseURL(null, sTemplate, "text/html", "utf-8", null);
        }

        /// <summary>
        /// Any other value, such as 0 or 8, returns "Any Day".
        /// </summary>
        private String DOWToDayName(int iDOW)
        {
            switch (iDOW)
            {
                case 1:
                    return "Sunday";
                case 2:
                    return "Monday";
                case 3:
                    return "Tuesday";
                case 4:
                    return "Wednesday";
                case 5:
                    return "Thursday";
                case 6:
                    return "Friday";
                case 7:
                    return "Saturday";
                default:
                    break;
            }

            return "Any Day";
        }

        /// <summary>
        /// Sorts the list by distance on the first location update only, and only once the list
        /// exists.
        /// </summary>
        public override void LocationUpdateReceived()
        {
            if (m_lv != null && (m_bLocationUpdated == false))
            {
                m_bLocationUpdated = true;
                ((LocationAdapter)m_lv.Adapter).SortByDistance();
            }
        }

		/// <summary>
		/// Routes link taps in the detail WebView to other apps through intents, and runs an
		/// optional action when a page finishes loading.
		/// </summary>
		class LocationWebViewClient : WebViewClient
		{
			Action m_LoadFinished;
			Activity m_a;
			bool m_bIsExternalLink;
			/// <summary>
			/// When set, the next API 24+ ShouldOverrideUrlLoading call lets the WebView load the
			/// URL itself and clears the flag.
			/// </summary>
			bool m_bIgnoreNextCall;

			/// <summary>
			/// LoadFinished may be null; OnPageFinished checks for that before calling it.
			/// </summary>
			public LocationWebViewClient(Activity a, Action LoadFinished = null)
			{
				m_a = a;
				m_LoadFinished = LoadFinished;
			}

			public bool IsExternalLink
			{
				get
				{
					return m_bIsExternalLink;
				}
				set
				{
					m_bIsExternalLink = value;
				}
			}

			public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
			{
				base.OnPageStarted(view, url, favicon);
			}

			public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
			{
				base.OnReceivedError(view, request, error);
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);

				if (m_LoadFinished != null)
					m_LoadFinished();
			}

			/// <summary>
			/// API 24+ overload; a null request or URL returns false, so the WebView loads
			/// normally.
			/// </summary>
			[Android.Annotation.TargetApi(Value = 24)]
			public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
			{
				// Null request?
				if (request == null || request.Url == null)
					return false;		// Yes...proceed normally
				string sURL = request.Url.ToString();

				if (m_bIgnoreNextCall)
				{
					m_bIgnoreNextCall = false;
					return false;
				}

				return (UrlInterpreter(view, sURL));
			}

			/// <summary>
			/// Overload for older APIs; an empty URL or a null view returns true, so nothing is
			/// loaded.
			/// </summary>
			[System.Obsolete]   // API Level < 24
	        public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				if (string.IsNullOrEmpty(url) || view == null)
					return true;

				return (UrlInterpreter(view, url));
			}

			/// <summary>
			/// Picks an intent by URL prefix and returns true after each branch, which tells the
			/// WebView not to load the URL itself.
			/// </summary>
			public bool UrlInterpreter(WebView view, String url)
			{
				if (url.StartsWith("maps://maps.apple.com"))
				{
					try
					{
						// The text after "address=" (8 characters) is the address, URL-encoded
						// into a geo:0,0?q= query that map apps accept.
						string mapAddress = url.Substring(url.IndexOf("address=") + 8);

						//Creates Uri for intent
						Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse("geo:0,0?q=" + Android.Net.Uri.Encode(mapAddress));
						// Creates intent for Google Maps
						Android.Content.Intent mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, gmmIntentUri);

						try
						{
							// Starts Intent
							m_a.StartActivity(mapIntent);
						}
						catch (Exception)
						{
						}
					}
					catch (Exception)
					{
					}
				}
				else
				{
					if (url.StartsWith("mailto://"))
					{
						string sEmailAddr = url.Substring(9);

						Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse("mailto:");
						Android.Content.Intent emailIntent = new Android.Content.Intent(Android.Content.Intent.ActionSendto, gmmIntentUri);
						emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, new String[] { sEmailAddr });

						try
						{
							// Starts Intent
							m_a.StartActivity(emailIntent);
						}
						catch (Exception)
						{
						}
					}

					if (url.StartsWith("http://") || url.StartsWith("https://"))
					{
						// The "~external" marker is removed before the URL is opened with
						// ACTION_VIEW.
						string sWebURL = url.Replace("~external", "");

						if (m_bIsExternalLink)
						{
							Android.Net.Uri webAddress = Android.Net.Uri.Parse(sWebURL);
							Android.Content.Intent gotoWebIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, webAddress);

							m_a.StartActivity(gotoWebIntent);
						}
						else
						{
							Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(sWebURL);
							Android.Content.Intent mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, gmmIntentUri);

							m_a.StartActivity(mapIntent);
						}
					}
					else if (url.StartsWith("tel://"))
					{
						// ACTION_DIAL opens the dialer with the number filled in; the user places
						// the call.
						Android.Net.Uri callIntentUri = Android.Net.Uri.Parse(url);
						Intent callIntent = new Intent(Intent.ActionDial, callIntentUri);

						m_a.StartActivity(callIntent); //starts calling
					}
				}

				return true;
			}
		}
	}
}
