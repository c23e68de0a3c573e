/*
 * Shows punchcards in a RecyclerView where each item is a WebView that loads a card's local HTML
 * page, and exchanges punch data with a web service through URL-encoded form posts.
 * OnCreateViewHolder builds the WebView with a transparent overlay that catches taps and raises
 * ItemTapped. OnBindViewHolder chooses reward.html or holes.html and stores the item position in
 * the WebView's Tag. The callback handed to MenuItemWebViewClient then reads that Tag and calls
 * SendDataToCard, which pushes the card's options, metadata and punch count into the page's
 * initCard function. PunchcardData's static methods post the stored email and device id:
 * GetPunchStatus fetches counts and caches the raw reply under "punchcache", GetPunchCacheStatus
 * reads that cache back, InvalidateCard clears it on success, and DoPunch sets or resets a punch.
 */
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
		/// <summary>
		/// The list the adapter reads positions from; swap it only through Cards so the view is
		/// told to rebind.
		/// </summary>
		List<Punchcard> m_cards;
		/// <summary>
		/// Used only to read the first visible position when the overlay is tapped.
		/// </summary>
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
				// Forces every visible holder to rebind against the new list, so the positions
				// stored in WebView Tags index the list that is now current.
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
			// Fills rParent with the parent's drawing area in pixels; its height decides the top
			// margin below.
			parent.GetDrawingRect(rParent);

			int sideMargins = (int) ((rParent.Width() * 0.05f));
			int topMargins = (int) ((rParent.Height() * 0.05f));

			RelativeLayout rlDocPage = new RelativeLayout(m_context)
			{
				LayoutParameters = new RelativeLayout.LayoutParams(-1, -1),
			};

			rlDocPage.SetBackgroundColor(Color.Transparent);

			WebView wv = new WebView(m_context);
			wv.SetBackgroundColor(Color.Transparent);

			// The WebView is sized to 489 by 856 dp, converted to pixels by the application's
			// DPToPixels.
			RelativeLayout.LayoutParams wvrl = new RelativeLayout.LayoutParams((int) ((AppDelegate)m_context.Application).DPToPixels(489f), (int) ((AppDelegate)m_context.Application).DPToPixels(856f));
			wvrl.AddRule(LayoutRules.CenterVertical);

			// When the parent is taller than 856, half the excess becomes the top margin, e.g. a
			// height of 1000 gives (1000 - 856) / 2 = 72.
			if (rParent.Height() > 856) 
				wvrl.TopMargin = (rParent.Height() - 856) / 2;

			wv.LayoutParameters = wvrl;
			// PunchcardViewHolder finds the WebView by this id, so the two values must stay the
			// same.
			wv.Id = 1;
			wv.Settings.JavaScriptEnabled = true;
			wv.HorizontalScrollBarEnabled = false;
			wv.VerticalScrollBarEnabled = false;
			wv.Settings.AllowFileAccess = true;
			wv.Settings.AllowFileAccessFromFileURLs = true;
			wv.Settings.AllowUniversalAccessFromFileURLs = true;

			wv.SetWebViewClient(new MenuItemWebViewClient(
				m_context,
				() => {
					// Reads the Tag set in OnBindViewHolder at callback time, so a recycled
					// WebView sends data for the card it now shows rather than the one it was
					// created for.
					int position = (int)wv.Tag;

					SendDataToCard(wv, m_cards[position]);
				}));

			rlDocPage.AddView(wv);

			// The overlay reuses the WebView's layout params, so it covers exactly the page area
			// and takes the clicks instead of the page.
			View vDocButton = new View(m_context)
			{
				LayoutParameters = wvrl,
			};

			vDocButton.SetBackgroundColor(Color.Transparent);

			vDocButton.Clickable = true;

			vDocButton.Click += (sender, args) =>
			{
				int pos = m_m.FindFirstVisibleItemPosition();

				// Raised with no arguments; a handler must be attached before the first tap,
				// because the event is invoked without a null check.
				ItemTapped();
			};

			rlDocPage.AddView(vDocButton);

			PunchcardViewHolder pcvh = new PunchcardViewHolder(rlDocPage);

			return pcvh;
		}

		/// <summary>
		/// Bind Punchcard data to views
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			// Builds Personal/packages/<AppId>-v2, then adds the card's Folder and the page name.
			string sFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_context.Application).AppId + "-v2");

			// if we're in the reward state we will show the reward page
			if (m_cards[position].Status.PunchableStatus == (int)BaseActivity.PunchableStatus.RewardPunchable)
				sFilePath = System.IO.Path.Combine(sFilePath, m_cards[position].Folder, "reward.html");
			else
				sFilePath = System.IO.Path.Combine(sFilePath, m_cards[position].Folder, "holes.html");

			PunchcardViewHolder h = (PunchcardViewHolder)viewHolder;
			h.ID = position;

			h.wv.LoadUrl("file://" + sFilePath);
			// The position is kept here for the load callback in OnCreateViewHolder, which uses it
			// to index m_cards.
			h.wv.Tag = position;
		}

		public void SendDataToCard(WebView wv, Punchcard pc)
		{
			string sOptions = "";
			string sMetadata = "";
			List<string> options;

			options = new List<string>();

			// Entries from pc.Options end up in the second initCard argument and Metadata entries
			// in the first. Each pair becomes JSON "key":"text", with double quotes in the text
			// turned into single quotes before escaping.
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
				// The count is sent as a JSON string, e.g. NumPunches 3 gives "punches":"3"; with
				// no Status the key is left out.
				sPunches = "\"punches\":\"" + pc.Status.NumPunches.ToString() + "\"";
			}

			// Each object text is JSON-encoded again, so initCard gets two string arguments
			// holding JSON, e.g. initCard("{\"k\":\"v\"}","{\"a\":\"b\",\"punches\":\"3\"}").
			string sJS = "initCard(" + JsonConvert.ToString("{" + sOptions + "}") + "," + JsonConvert.ToString("{" + sMetadata + (string.IsNullOrEmpty(sPunches) ? "" : "," + sPunches) + "}") + ");";

			// No result callback is passed, so the script's return value is ignored.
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
			// The item view must be the RelativeLayout built in OnCreateViewHolder, holding a
			// child whose id is 1.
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
			// Returns copies of the module's cards via Copy, so the caller gets its own list of
			// card objects.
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
					// The request repeats punchId once per card with a non-empty ID, e.g.
					// "email=...&gid=...&punchId=a&punchId=b".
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

			// A failed request or an empty reply gives null, which callers can tell apart from an
			// empty filtered list.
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

				// Null after InvalidateCard has cleared the cache or before any fetch has stored
				// it.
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

				// Only the exact reply "1" counts as success. Clearing the cache makes
				// GetPunchCacheStatus return null until GetPunchStatus fetches again.
				if (sResponse == "1")
				{
					Data.SetString("punchcache", "", context);
					WasPunched(true);
				}
				else
					WasPunched(false);

				// Returning here means WasPunched runs once; an exception falls through to the
				// single WasPunched(false) below.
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

			// The card status picks the endpoint: NonPunchable sets a punch and RewardPunchable
			// resets the card. Any other status s returns -s without a request.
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
				// A set reply is a JSON object whose SetPunchResponseId is parsed, while a reset
				// reply is parsed directly as an integer; if parsing fails, punchStatus stays 0.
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

			// An exception yields 0, the same value as an unparseable reply.
			return 0;
		}
	}
}
