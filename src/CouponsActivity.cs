/*
 * Shows an auxiliary module's coupons as a server-rendered web page, after two gates have been
 * passed. OnCreate builds the title bar, then stops at an alert if there is no network. If there
 * isn't exactly one location and none has been picked, it sends the user to the locations module
 * with request 999, and OnActivityResult resumes from there. Once a location is settled,
 * PromptForEmail makes sure an email is stored, and its callback adds the Refresh toolbar and the
 * WebView. GetCoupons then loads the carousel URL under a mask and StatusBox, which the web
 * client's callback removes through the shared sb and vMask fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Animation;

namespace ixnolor
{
	/// <summary>
	/// CouponsActivity - View set of coupons for an auxiliary module as returned by couponCarousel/ API method
	/// </summary>
	[Activity(Label = "CouponsActivity", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class CouponsActivity : BaseActivity
	{
		/// <summary>
		/// WebView that shows the coupon page. It is created only after an email is known, and
		/// GetCoupons loads into it.
		/// </summary>
		WebView m_wv;
		/// <summary>
		/// The StatusBox and mask from the latest GetCoupons call, which the WVWebViewClient
		/// callback removes.
		/// </summary>
		StatusBox sb;
		View vMask;
		/// <summary>
		/// Root layout kept for OnActivityResult, which rebuilds the content after the locations
		/// screen returns.
		/// </summary>
		RelativeLayout m_rl;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Data Values

			string sCaptionColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			// Read with no fallback; GetCoupons reads the same background-color option again.
			string sBGColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

			int iTopBarHeight = (int)((AppDelegate)Application).DPToPixels(30f);

			// Containing Relative Layout

			RelativeLayout rl = new RelativeLayout(this)
			{
				LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
			};

			m_rl = rl;

			rl.SetFitsSystemWindows(true);

			rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sBGColor));
			// This delegate always returns true, so the back button always reaches OnBackPressed,
			// which finishes this activity.
			rl.AddView(CreateTitleBar(() => { return true; } )); 

			SetContentView(rl);

			// Without a network the screen stops at an alert over a mask; its OK button finishes
			// the activity and nothing else is built.
			if (!((AppDelegate)ApplicationContext).HasNetwork())
			{
				// Show a mask
				rl.AddView(CreateMask());

				AlertBox ab = new AlertBox(this);

				RelativeLayout.LayoutParams lpab = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280), ViewGroup.LayoutParams.WrapContent);

				lpab.AddRule(LayoutRules.AlignParentTop);
				lpab.AddRule(LayoutRules.CenterHorizontal);

				// TopMargin is 100 raw pixels, not converted from dp.
				lpab.TopMargin = 100;

				ab.LayoutParameters = lpab;

				GradientDrawable shape = new GradientDrawable();

				float fRadius = ((AppDelegate)Application).DPToPixels(4);

				shape.SetCornerRadius(fRadius);

				shape.SetColor((int)((AppDelegate)Application).GetColorFromRGB("E8D097"));

				ab.ButtonBackgroundColor = ((AppDelegate)Application).GetColorFromRGB("CCCCCC");
				ab.ButtonTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
				ab.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");

				ab.Background = shape;

				ab.OKButtonText = "OK";
				ab.MessageAlignment = GravityFlags.Center;

				ab.Message = "A network connection is required to use coupons.";

				ab.ButtonAction = () =>
				{
					Finish();
				};

				rl.AddView(ab);

				return;
			}

			//
			// Content View
			//

			if (DataFiles.LocationCount != 1 && Data.GetBool("LocationPicked", this) == false)
			{
				// Reached when there isn't exactly one location (zero included) and none has been
				// picked. This local mask belongs to the location prompt; the vMask field is the
				// one GetCoupons sets.
				View vMask = CreateMask();

				rl.AddView(vMask);

				// Action Box

				MessageBox mb = LocationRequired.LocationRequiredPrompt(this);

				mb.ButtonAction = (bool bIsOK) =>
				{
					if (bIsOK == false)
					{
						Finish();
					}
					else
					{
						rl.RemoveView(mb);
						rl.RemoveView(vMask);

						// OK opens the first va-locations module with request code 999, and
						// OnActivityResult continues from that result.
						List<Module> lLoc = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-locations");

						((AppDelegate)ApplicationContext).NavigateTo(this, lLoc[0].ID, lLoc[0].Type, lLoc[0].Options.Find(o => o.Key.Equals("title")).Text, true, 999);
					}
				};

				rl.AddView(mb);
			}
			else
			{
				// With a location settled, an email must be known before any coupons load; an
				// empty email closes the screen.
				PromptForEmail(rl, (string sEmail) =>
				{
					if (string.IsNullOrEmpty(sEmail))
					{
						Finish();
						return;
					}

					// Buttons

					RelativeLayout rlToolbar = CreateRelativeToolbar();

					Button b = CreateBottomBarButton(true);
					b.Text = "Refresh";

					b.Click += delegate
					{
						GetCoupons(rl);
						return;
					};

					rlToolbar.AddView(b);
					rl.AddView(rlToolbar);

					m_wv = new WebView(this);
					m_wv.Settings.JavaScriptEnabled = true;

					// -1 is MatchParent, and the Above 3 and Below 1 rules then fit the WebView
					// between the toolbar and the title bar.
					RelativeLayout.LayoutParams rlwv = new RelativeLayout.LayoutParams(-1, -1);
					rlwv.AddRule(LayoutRules.Above, 3);
					rlwv.AddRule(LayoutRules.Below, 1);

					m_wv.LayoutParameters = rlwv;

					// Attach Client
					m_wv.SetWebViewClient(new WVWebViewClient(
						this,
						() =>
						{
							// Removes whichever sb and vMask the fields hold when the client
							// invokes this, which are the ones from the latest GetCoupons call.
							rl.RemoveView(sb);
							rl.RemoveView(vMask);
						}));

					rl.AddView(m_wv);

					// First load; the Refresh button repeats this call.
					GetCoupons(rl);
				});
			}
		}

		public override void OnBackPressed()
		{
			Finish();

			OverridePendingTransition(2130771983, 2130771988);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// 999 is the code used when opening the locations module, and a cancelled return
			// closes coupons as well.
			if (requestCode == 999)
			{
				if (resultCode == Result.Canceled)
				{
					Finish();
					return;
				}

				// Same content build as the email branch of OnCreate, but on m_rl, because
				// OnCreate's local layout is out of scope here.
				PromptForEmail(m_rl, (string sEmail) =>
				{
					if (string.IsNullOrEmpty(sEmail))
					{
						Finish();
						return;
					}

					// Buttons

					RelativeLayout rlToolbar = CreateRelativeToolbar();

					Button b = CreateBottomBarButton(true);
					b.Text = "Refresh";

					b.Click += delegate
					{
						GetCoupons(m_rl);
						return;
					};

					rlToolbar.AddView(b);
					m_rl.AddView(rlToolbar);

					m_wv = new WebView(this);
					m_wv.Settings.JavaScriptEnabled = true;

					RelativeLayout.LayoutParams rlwv = new RelativeLayout.LayoutParams(-1, -1);
					rlwv.AddRule(LayoutRules.Above, 3);
					rlwv.AddRule(LayoutRules.Below, 1);

					m_wv.LayoutParameters = rlwv;

					// Attach Client
					m_wv.SetWebViewClient(new WVWebViewClient(
						this,
						() =>
						{
							m_rl.RemoveView(sb);
							m_rl.RemoveView(vMask);
						}));

					m_rl.AddView(m_wv);

					GetCoupons(m_rl);
				});
			}
		}

		public bool PromptForEmail(RelativeLayout parent, Action<string> EmailCallback)
		{
			// A stored non-empty email skips the prompt, and the callback runs at once, before
			// this method returns.
			if (!string.IsNullOrEmpty(Data.GetString("email", this, "")))
			{
				// Email is stored, make callback
				EmailCallback(Data.GetString("email", this, ""));

				return true;
			}

			// Otherwise show an email registration screen

			View vMask = CreateMask();
			parent.AddView(vMask);

			EMailPrompt ep = new EMailPrompt(this);
			ep.Prompt = "An email address is required to access coupons. Please enter yours below and tap \"Continue\" or \"Close\" to exit.";
			ep.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
			ep.PrivacyTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
			ep.PromptTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
			ep.PositiveText = "Continue";
			ep.NegativeText = "Close";
			ep.TitleTextColor = Color.White;

			// Width is the display width less 100 pixels; height is 260 dp.
			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 100, (int)((AppDelegate)Application).DPToPixels(260f));
			lp.AddRule(LayoutRules.AlignParentTop);
			lp.AddRule(LayoutRules.CenterHorizontal);

			// A top margin of minus its own height parks the prompt just above the screen. The
			// opening animation slides it 320 dp down, which leaves its top 60 dp below the edge.
			lp.TopMargin = (int)((AppDelegate)Application).DPToPixels(-260);

			ep.LayoutParameters = lp;

			ep.Radius = ((AppDelegate)Application).DPToPixels(12);

			if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				// Android 5+ devices, we can set an elevation
				ep.Elevation = ((AppDelegate)Application).DPToPixels(18);
			}

			// What follows depends on the entered email, not on bOK. An empty address is not
			// stored and reaches EmailCallback empty, which both callers treat as closing.
			ep.ButtonAction = (bOK) =>
				{
					string sEMail = ep.Email;

					if (!string.IsNullOrEmpty(sEMail))
					{
						Data.SetString("email", sEMail, this);
					}

					// Slide Out 
					ObjectAnimator oaEP = ObjectAnimator.OfFloat(ep, "translationY", ((AppDelegate)Application).DPToPixels(-300));
					oaEP.SetDuration(250);

					// The views are removed and the callback runs only after the slide ends, so
					// the callback adds its own views to a screen without the prompt.
					oaEP.AnimationEnd += (object sender, EventArgs e) =>
					{
						parent.RemoveView(vMask);
						parent.RemoveView(ep);

						EmailCallback(sEMail);
					};
					oaEP.Start();

				};

			parent.AddView(ep);

			ObjectAnimator oaLogin = ObjectAnimator.OfFloat(ep, "translationY", ((AppDelegate)Application).DPToPixels(320));
			oaLogin.SetDuration(250);
			oaLogin.Start();

			// Returns true on both paths.
			return true;
		}

		public void GetCoupons(RelativeLayout rl)
		{
			// Get email
			string sEmail = Data.GetString("email", this, "");

			// Get Data For background color
			string sBackground = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

			// Get Location ID
			int iLocID = Data.GetInt("LocationID", this);

			// For example, background #F0F0F0 and location 12 give
			// .../couponCarousel/12?bgcolor=F0F0F0&email=...&did=.... The email is URL-encoded, so
			// characters such as + and @ are sent as %2B and %40.
			string sFileURL = ((AppDelegate)Application).ServiceRootURL + ((AppDelegate)Application).AppVersionID + "/" + "couponCarousel/" + iLocID.ToString() + "?bgcolor=" + sBackground.Replace("#", "") + "&email=" + WebUtility.UrlEncode(sEmail) + "&did=" + ((AppDelegate)Application).DeviceID;

			// Load Coupons
			try
			{
				// Each call adds a fresh mask and StatusBox and points the fields at them, so the
				// web client's callback removes the newest pair.
				vMask = CreateMask();

				rl.AddView(vMask);

				sb = new StatusBox(this, true);

				RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 180, (int)((AppDelegate)Application).DPToPixels(160f));
				lp.AddRule(LayoutRules.AlignParentTop);
				lp.AddRule(LayoutRules.CenterHorizontal);

				lp.TopMargin = 100;

				sb.LayoutParameters = lp;

				sb.Radius = ((AppDelegate)Application).DPToPixels(12);

				if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					// Android 5+ devices, we can set an elevation
					sb.Elevation = ((AppDelegate)Application).DPToPixels(18);
				}

				sb.Title = m_sModuleTitle;
				sb.Message = "Loading coupons, please wait...";

				sb.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");

				sb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");

				sb.TitleColor = Color.White;

				rl.AddView(sb);

				// m_wv exists here because every call to GetCoupons comes after the WebView is
				// created.
				m_wv.LoadUrl(sFileURL);
			}
			catch (Exception ex)
			{
				// Failures are logged through DataFiles.SaveLogData. The URL is built before the
				// try, so errors while building it are not caught here.
				DataFiles.SaveLogData(this, true, ex.Message);
			}
		}
	}
}
