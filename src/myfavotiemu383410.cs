using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Android.Graphics;
using System.IO;
using Android.Graphics.Drawables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.Animation;
using Android.Support.V7.Widget;

namespace ixnolor
{
	// Adapter for RecyclerView showing punchcards
	public class PunchcardDataAdapter : RecyclerView.Adapter
	{
		// Delegate for handling taps
		public delegate void TapEventHandler();

		Android.App.Activity m_context;
		List<Punchcard> m_cards;
		LinearLayoutManager m_m;

		public event TapEventHandler ItemTapped;

		public PunchcardDataAdapter(Android.App.Activity context, List<Punchcard> cards, LinearLayoutManager m)
		{
			m_context = context;
			m_cards = cards;
			m_m = m;
		}

		/// <summary>
		///  Set the max number of items in the RecyclerView
		/// </summary>
		public override int ItemCount
		{
			get { return m_cards.Count; }
		}

		public List<Punchcard> Cards
		{
			get { return m_cards; }
			set
			{
				m_cards = value;
				NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Create Punchcard views, add to PunchcardViewHolder
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// Get parent height and width
			Rect rParent = new Rect();
			(parent as View).GetDrawingRect(rParent);

			int sideMargins = (int) ((rParent.Width() * 0.05f));
			int topMargins = (int) ((rParent.Height() * 0.05f));

			RelativeLayout rlDocPage = new RelativeLayout(m_context)
			{
				LayoutParameters = new RelativeLayout.LayoutParams(-1, -1),
			};

			rlDocPage.SetBackgroundColor(Color.Transparent);

			WebView wv = new WebView(m_context);
			wv.SetBackgroundColor(Color.Transparent);

			RelativeLayout.LayoutParams wvrl = new RelativeLayout.LayoutParams((int) ((AppDelegate)m_context.Application).DPToPixels(489f), (int) ((AppDelegate)m_context.Application).DPToPixels(856f));
			wvrl.AddRule(LayoutRules.CenterVertical);

			if (rParent.Height() > 856) 
				wvrl.TopMargin = (int) ((rParent.Height() - 856) / 2);

			wv.LayoutParameters = wvrl;
			wv.Id = 1;
			wv.Settings.JavaScriptEnabled = true;
			wv.HorizontalScrollBarEnabled = false;
			wv.VerticalScrollBarEnabled = false;
			wv.Settings.AllowFileAccess = true;
			wv.Settings.AllowFileAccessFromFileURLs = true;
			wv.Settings.AllowUniversalAccessFromFileURLs = true;

			((WebView)wv).SetWebViewClient(new MenuItemWebViewClient(
				m_context,
				() => {
					int position = (int)((WebView)wv).Tag;

					SendDataToCard(wv, m_cards[position]);
				}));

			((ViewGroup)rlDocPage).AddView(wv);

			View vDocButton = new View(m_context)
			{
				LayoutParameters = wvrl,
			};

			vDocButton.SetBackgroundColor(Color.Transparent);

			vDocButton.Clickable = true;

			vDocButton.Click += (sender, args) =>
			{
				int pos = m_m.FindFirstVisibleItemPosition();

				ItemTapped();
			};

			((ViewGroup)rlDocPage).AddView(vDocButton);

			PunchcardViewHolder pcvh = new PunchcardViewHolder(rlDocPage);

			return pcvh;
		}

		/// <summary>
		/// Bind Punchcard data to views
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			string sFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_context.Application).AppId + "-v2");

			// if we're in the reward state we will show the reward page
			if (m_cards[position].Status.PunchableStatus == (int)BaseActivity.PunchableStatus.RewardPunchable)
				sFilePath = System.IO.Path.Combine(sFilePath, m_cards[position].Folder, "reward.html");
			else
				sFilePath = System.IO.Path.Combine(sFilePath, m_cards[position].Folder, "holes.html");

			PunchcardViewHolder h = (PunchcardViewHolder)viewHolder;
			h.ID = position;

			h.wv.LoadUrl("file://" + sFilePath);
			((View)h.wv).Tag = position;
		}

		public void SendDataToCard(WebView wv, Punchcard pc)
		{
			string sOptions = "";
			string sMetadata = "";
			List<string> options;

			options = new List<string>();

			foreach (Option o in pc.Options)
			{
				// Replace Quotes
				options.Add(JsonConvert.ToString(o.Key) + ":" + JsonConvert.ToString(o.Text.Replace("\"", "'")));
			}

			sMetadata = string.Join(",", options);

			options = new List<string>();

			foreach (Option o in pc.Metadata)
			{
				// Replace Quotes
				options.Add(JsonConvert.ToString(o.Key) + ":" + JsonConvert.ToString(o.Text.Replace("\"", "'")));
			}

			sOptions = string.Join(",", options);

			string sPunches = "";

			if (pc.Status != null)
			{
				sPunches = "\"punches\":\"" + pc.Status.NumPunches.ToString() + "\"";
			}

			string sJS = "initCard(" + JsonConvert.ToString("{" + sOptions + "}") + "," + JsonConvert.ToString("{" + sMetadata + (string.IsNullOrEmpty(sPunches) ? "" : "," + sPunches) + "}") + ");";

			wv.EvaluateJavascript(sJS, null);
		}
	}

	// ViewHolder that contains WebView
	public class PunchcardViewHolder : RecyclerView.ViewHolder
	{
		public WebView wv { get; private set; }
		public int ID { get; set; }

		public PunchcardViewHolder(View itemView) : base(itemView)
		{
			wv = (itemView as RelativeLayout).FindViewById<WebView>(1);
		}
	}

	public class PunchcardData
	{
		public PunchcardData()
		{
		}

		// Copy the module's punchcards
		private static List<Punchcard> ReloadAllPunchcards(PunchcardModule pm)
		{
			List<Punchcard> AllPunchcards = new List<Punchcard>();

			foreach (Punchcard pc in pm.Punchcards)
			{
				AllPunchcards.Add(pc.Copy());
			}

			return AllPunchcards;
		}

		/// <summary>
		/// Retrieve punch status from the service and cache it
		/// </summary>
		public static List<PunchStatus> GetPunchStatus(string m_sModuleID, List<Punchcard> punchcards, object context)
		{
			Android.Content.Context appctx = (Android.Content.Context)context;
			PunchcardModule pm = (PunchcardModule)((AppDelegate)appctx.ApplicationContext).AppData.GetModuleById(m_sModuleID);

			List<Punchcard> AllPunchcards = ReloadAllPunchcards(pm);

			string sServiceURL = ((AppDelegate)appctx.ApplicationContext).ServiceRootURL + ((AppDelegate)appctx.ApplicationContext).AppVersionID + "/punch/getpunchcount";

			string sEmail = Data.GetString("email", context, "");

			string sPostData =
				"email=" + WebUtility.UrlEncode(sEmail) +
				"&gid=" + ((AppDelegate)appctx.ApplicationContext).DeviceID;

			foreach (Punchcard pc in AllPunchcards)
			{
				if (!string.IsNullOrEmpty(pc.ID))
				{
					sPostData = sPostData + "&punchId=" + pc.ID;
				}
			}

			string sJSON = null;

			try
			{
				WebRequest request = WebRequest.Create(sServiceURL);

				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";

				byte[] byteArray = Encoding.ASCII.GetBytes(sPostData);

				request.ContentLength = byteArray.Length;

				Stream dataStream = request.GetRequestStream();
				dataStream.Write(byteArray, 0, byteArray.Length);
				dataStream.Close();

				WebResponse response = request.GetResponse();
				StreamReader reader = new StreamReader(response.GetResponseStream());

				sJSON = reader.ReadToEnd();

				reader.Close();

				// Save cache
				Data.SetString("punchcache", sJSON, context);
			}
			catch (Exception ex)
			{
				DataFiles.SaveLogData((Android.Content.Context)context, true, "Exception retrieving punchcard status: " + ex.Message);
			}

			if (string.IsNullOrEmpty(sJSON))
				return null;

			List<PunchStatus> AllCards = JsonConvert.DeserializeObject<List<PunchStatus>>(sJSON);

			List<PunchStatus> ActiveCards = new List<PunchStatus>();

			foreach (PunchStatus p in AllCards)
			{
				// Only add valid cards
				if (p.PunchableStatus == (int)BaseActivity.PunchableStatus.NonPunchable || p.PunchableStatus == (int)BaseActivity.PunchableStatus.BonusPunchable || p.PunchableStatus == (int)BaseActivity.PunchableStatus.RewardPunchable)
					ActiveCards.Add(p);
			}

			return ActiveCards;
		}

		/// <summary>
		/// Retrieve cached card data
		/// </summary>
		public static List<PunchStatus> GetPunchCacheStatus()
		{
				string sCache = Data.GetString("punchcache", "", "");

				if (string.IsNullOrEmpty(sCache))
					return null;

				List<PunchStatus> AllCards = JsonConvert.DeserializeObject<List<PunchStatus>>(sCache);

				List<PunchStatus> ActiveCards = new List<PunchStatus>();

				foreach (PunchStatus p in AllCards)
				{
					// Only add valid cards
					if (p.PunchableStatus == (int)BaseActivity.PunchableStatus.NonPunchable || p.PunchableStatus == (int)BaseActivity.PunchableStatus.BonusPunchable || p.PunchableStatus == (int)BaseActivity.PunchableStatus.RewardPunchable)
						ActiveCards.Add(p);
				}

				return ActiveCards;
		}

		public static void InvalidateCard(string m_sModuleID, string sPunchID, string sPIN, Action<bool> WasPunched, object context)
		{
			Android.Content.Context appctx = (Android.Content.Context)context;
			PunchcardModule pm = (PunchcardModule)((AppDelegate)appctx.ApplicationContext).AppData.GetModuleById(m_sModuleID);

			List<Punchcard> AllPunchcards = ReloadAllPunchcards(pm);

			string sServiceURL = ((AppDelegate)appctx.ApplicationContext).ServiceRootURL + ((AppDelegate)appctx.ApplicationContext).AppVersionID + "/punch/invalidatepunch";

			string sEmail = Data.GetString("email", context, "");

			string sPostData =
				"email=" + WebUtility.UrlEncode(sEmail) +
				"&gid=" + ((AppDelegate)appctx.ApplicationContext).DeviceID +
				"&punchId=" + sPunchID +
				"&pin=" + sPIN;

			try
			{
				WebRequest request = WebRequest.Create(sServiceURL);

				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";

				byte[] byteArray = Encoding.ASCII.GetBytes(sPostData);

				request.ContentLength = byteArray.Length;

				Stream dataStream = request.GetRequestStream();
				dataStream.Write(byteArray, 0, byteArray.Length);
				dataStream.Close();

				WebResponse response = request.GetResponse();
				StreamReader reader = new StreamReader(response.GetResponseStream());

				// Should return 1 or 0
				string sResponse = reader.ReadToEnd();

				reader.Close();

				if (sResponse == "1")
				{
					Data.SetString("punchcache", "", context);
					WasPunched(true);
				}
				else
					WasPunched(false);

				return;
			}
			catch (Exception ex)
			{
				DataFiles.SaveLogData((Android.Content.Context)context, true, "Exception invalidating punchcard: " + ex.Message);
			}

			WasPunched(false);
		}

		public static int DoPunch(string sPIN, string sCardID, int iCardStatus, bool bScanned, object context)
		{
			Android.Content.Context appctx = (Android.Content.Context)context;
			int iStatus = iCardStatus;
			string sServiceURL = ((AppDelegate)appctx.ApplicationContext).ServiceRootURL + ((AppDelegate)appctx.ApplicationContext).AppVersionID + "/punch/";

			switch (iStatus)
			{
				case (int)BaseActivity.PunchableStatus.NonPunchable:
					sServiceURL = sServiceURL + "setpunchwpin";
					break;

				case (int)BaseActivity.PunchableStatus.RewardPunchable:
					sServiceURL = sServiceURL + "resetpunchwpin";
					break;

				default:
					return 0 - iStatus;
			}

			string sEmail = Data.GetString("email", context, "");

			string sPostData =
				"email=" + WebUtility.UrlEncode(sEmail) +
				"&gid=" + ((AppDelegate)appctx.ApplicationContext).DeviceID +
				"&punchId=" + sCardID +
				"&pin=" + sPIN +
				"&scanned=" + (bScanned ? "true" : "false");

			try
			{
				WebRequest request = WebRequest.Create(sServiceURL);

				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";

				byte[] byteArray = Encoding.ASCII.GetBytes(sPostData);

				request.ContentLength = byteArray.Length;

				Stream dataStream = request.GetRequestStream();
				dataStream.Write(byteArray, 0, byteArray.Length);
				dataStream.Close();

				WebResponse response = request.GetResponse();
				StreamReader reader = new StreamReader(response.GetResponseStream());

				// Should return 1 or 0
				// Returns an object when setting a punch
				string sResponse = reader.ReadToEnd();

				reader.Close();

				int punchStatus = 0;
				if (iStatus == (int)BaseActivity.PunchableStatus.NonPunchable)
				{
					var jSON = JsonConvert.DeserializeObject<JObject>(sResponse);
					var _id = jSON["SetPunchResponseId"];
					int.TryParse((string)_id, out punchStatus);
				}
				else
				{
					int.TryParse(sResponse, out punchStatus);
				}
				return punchStatus;
			}
			catch (Exception ex)
			{
				DataFiles.SaveLogData((Android.Content.Context)context, true, "Exception punching punchcard: " + ex.Message);
			}

			return 0;
		}
	}

	/// <summary>
	/// CouponsActivity - View set of coupons for an auxiliary module as returned by couponCarousel/ API method
	/// </summary>
	[Activity(Label = "CouponsActivity", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class CouponsActivity : BaseActivity
	{
		WebView m_wv;
		StatusBox sb;
		View vMask;
		RelativeLayout m_rl;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Data Values

			string sCaptionColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			string sToolbarColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

			int iTopBarHeight = (int)((AppDelegate)Application).DPToPixels(30f);

			// Containing Relative Layout

			RelativeLayout rl = new RelativeLayout(this)
			{
				LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
			};

			m_rl = rl;

			rl.SetFitsSystemWindows(true);

			rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sToolbarColor));
			rl.AddView(CreateTitleBar(() => { return true; } )); 

			SetContentView(rl);

			if (!((AppDelegate)ApplicationContext).HasNetwork())
			{
				// Show a mask
				rl.AddView(CreateMask());

				AlertBox ab = new AlertBox(this);

				RelativeLayout.LayoutParams lpab = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280), ViewGroup.LayoutParams.WrapContent);

				lpab.AddRule(LayoutRules.AlignParentTop);
				lpab.AddRule(LayoutRules.CenterHorizontal);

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

						List<Module> lLoc = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-locations");

						((AppDelegate)ApplicationContext).NavigateTo(this, lLoc[0].ID, lLoc[0].Type, lLoc[0].Options.Find(o => o.Key.Equals("title")).Text, true, 999);
					}
				};

				rl.AddView(mb);
			}
			else
			{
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

					RelativeLayout.LayoutParams rlwv = new RelativeLayout.LayoutParams(-1, -1);
					rlwv.AddRule(LayoutRules.Above, 3);
					rlwv.AddRule(LayoutRules.Below, 1);

					m_wv.LayoutParameters = rlwv;

					// Attach Client
					((WebView)m_wv).SetWebViewClient(new WVWebViewClient(
						this,
						() =>
						{
							rl.RemoveView(sb);
							rl.RemoveView(vMask);
						}));

					rl.AddView(m_wv);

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

			if (requestCode == 999)
			{
				if (resultCode == Result.Canceled)
				{
					Finish();
					return;
				}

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
					((WebView)m_wv).SetWebViewClient(new WVWebViewClient(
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

			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 100, (int)((AppDelegate)Application).DPToPixels(260f));
			lp.AddRule(LayoutRules.AlignParentTop);
			lp.AddRule(LayoutRules.CenterHorizontal);

			lp.TopMargin = (int)((AppDelegate)Application).DPToPixels(-260);

			ep.LayoutParameters = lp;

			ep.Radius = ((AppDelegate)Application).DPToPixels(12);

			if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
			{
				// Android 5+ devices, we can set an elevation
				ep.Elevation = ((AppDelegate)Application).DPToPixels(18);
			}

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

			string sFileURL = ((AppDelegate)Application).ServiceRootURL + ((AppDelegate)Application).AppVersionID + "/" + "couponCarousel/" + iLocID.ToString() + "?bgcolor=" + sBackground.Replace("#", "") + "&email=" + WebUtility.UrlEncode(sEmail) + "&did=" + ((AppDelegate)Application).DeviceID;

			// Load Coupons
			try
			{
				vMask = CreateMask();

				rl.AddView(vMask);

				sb = new StatusBox(this, true);

				RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 180, (int)((AppDelegate)Application).DPToPixels(160f));
				lp.AddRule(LayoutRules.AlignParentTop);
				lp.AddRule(LayoutRules.CenterHorizontal);

				lp.TopMargin = 100;

				sb.LayoutParameters = lp;

				sb.Radius = ((AppDelegate)Application).DPToPixels(12);

				if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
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

				m_wv.LoadUrl(sFileURL);
			}
			catch (Exception ex)
			{
				DataFiles.SaveLogData(this, true, ex.Message);
			}
		}
	}
}
