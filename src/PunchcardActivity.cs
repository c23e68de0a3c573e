/*
 * Shows one module's punchcards in a horizontally swiped list. The user can punch the card on
 * screen with a typed PIN or a camera scan, refresh statuses, or invalidate a card with a reset
 * code. OnCreate builds the whole screen in code on one root RelativeLayout, then gates access: a
 * location must be chosen (answered in OnActivityResult) and an email must be known before
 * UpdatePunchcards fetches statuses and the adapter is attached. Each dialog is a mask plus a box
 * added to and later removed from that root. Server calls run on plain threads, and their
 * callbacks hop back with RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Essentials;
using Exception = System.Exception;
using Orientation = Android.Widget.Orientation;

namespace ixnolor
{
	/// <summary>
	/// Listing orientation in ConfigurationChanges delivers an orientation change to the activity
	/// instead of recreating it, so the views built in OnCreate and any dialogs on m_rl are kept.
	/// </summary>
	[Activity (Label = "PunchcardActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges=ConfigChanges.Orientation)]			
	public class PunchcardActivity : BaseActivity
	{
		/// <summary>
		/// Looked up by m_sModuleID, a member of BaseActivity; its Punchcards list seeds m_cards.
		/// </summary>
		PunchcardModule m_pm;
		/// <summary>
		/// Working list behind the adapter. It starts as copies of the module's cards, and each
		/// successful UpdatePunchcards replaces it with a new list instead of editing it in place,
		/// so the adapter must be handed the new list after every refresh.
		/// </summary>
		List<Punchcard> m_cards;
        Button m_leftButton;
		/// <summary>
		/// Position to scroll back to after a refresh; -1 means none, and every scroll site checks
		/// for it before scrolling.
		/// </summary>
		int m_iCurrentCard = -1;
        TextView m_tvCounter;
        /// <summary>
        /// Root layout of the list screen; every dialog, mask and status box is added to and
        /// removed from it.
        /// </summary>
        RelativeLayout m_rl;
        /// <summary>
        /// Status box of the punch in progress; PunchPunchcard replaces it on each call, and the
        /// result handlers remove it from m_rl when a status comes back.
        /// </summary>
        StatusBox m_sb;
        /// <summary>
        /// Request code for the camera permission prompt; OnRequestPermissionsResult matches on it
        /// before starting a scan.
        /// </summary>
        private const int RequestCameraPermissionID = 1001;
		RelativeLayout m_scanner;
		bool m_bFlashOn = false;

        RecyclerView m_rv;
        /// <summary>
        /// Shared by the adapter and the punch and reset code, which all treat the first visible
        /// position as the card on screen.
        /// </summary>
        LinearLayoutManager m_llm;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// The cast requires the module with this id to be a PunchcardModule; it must be read
			// before CreatePunchcards, which copies from it.
			m_pm = (PunchcardModule)((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);

			CreatePunchcards();

			string sCaption = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			string sBGColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

			int iPatronRowHeight = (int)((AppDelegate)Application).DPToPixels(30.0f);

			RelativeLayout rl = new RelativeLayout(this);
			rl.SetFitsSystemWindows(true);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sBGColor));
			rl.AddView(CreateTitleBar(()=>{ return true; }));

            // A module with no cards gets only the title bar and the no-punchcards alert, whose
            // button finishes the activity; m_rv, m_llm, m_tvCounter and m_rl stay unset on this
            // path.
            if (m_pm.Punchcards.Count == 0)
            {
                SetContentView(rl);

                NoPunchcards(rl);
                return;
            }

            // BuildBottomBar fills this toolbar with the Punch Card and Refresh buttons; parent is
            // passed so Refresh shows its status box on the root.
            RelativeLayout rtBottomBar = CreateRelativeToolbar();
			rl.AddView(rtBottomBar);
            BuildBottomBar(rtBottomBar, rl);

            TextView tvSwipe = new TextView(this);
			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(
				RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)Application).DPToPixels(24.0f));
			// The hint goes under the view with id 1; its own id 31 is what the list is placed
			// below.
			lp.AddRule(LayoutRules.Below, 1);
			lp.AddRule(LayoutRules.CenterHorizontal);
			tvSwipe.LayoutParameters = lp;
			tvSwipe.SetTextSize(ComplexUnitType.Sp, 16.0f);
			tvSwipe.SetBackgroundColor(Color.Transparent);
			tvSwipe.SetTextColor(Color.Black);
			tvSwipe.Id = 31;
            tvSwipe.Text = "Swipe Left for more ►";
			tvSwipe.Gravity = GravityFlags.Center;
            rl.AddView(tvSwipe);

            m_tvCounter = new TextView(this);
            lp = new RelativeLayout.LayoutParams(
                RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)Application).DPToPixels(24.0f));
            // The counter sits above the view with id 3, and the list is placed above the counter
            // through its id 4.
            lp.AddRule(LayoutRules.Above, 3);
            lp.AddRule(LayoutRules.CenterHorizontal);
            lp.AddRule(LayoutRules.AlignBottom);
            m_tvCounter.LayoutParameters = lp;
            m_tvCounter.Id = 4;
            m_tvCounter.SetPadding(0, 4, 0, 4);
            m_tvCounter.SetTextSize(ComplexUnitType.Sp, 16.0f);
            m_tvCounter.TextAlignment = TextAlignment.Center;
            m_tvCounter.Gravity = GravityFlags.Center;
			m_tvCounter.SetBackgroundColor(Color.Transparent);
			m_tvCounter.SetTextColor(Color.Black);
            rl.AddView(m_tvCounter);

            int iHeight = ((AppDelegate)Application).DisplayHeight - 859;
            m_rv = new RecyclerView(this);
			lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			// RelativeLayout keeps one rule per verb, so the Below rule for id 31 replaces this
			// one, and the list sits between the swipe hint and the counter.
			lp.AddRule(LayoutRules.Below, 1);
			lp.AddRule(LayoutRules.Above, m_tvCounter.Id);
			lp.AddRule(LayoutRules.Below, 31);
			m_rv.LayoutParameters = lp;
			m_rv.SetBackgroundColor(Color.Transparent);
            // Horizontal and not reversed, so position 0 is the leftmost card.
            m_llm = new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false);
            m_rv.SetLayoutManager(m_llm);
			OnRecycleScrollListener rsl = new OnRecycleScrollListener(m_llm);
			// Runs when the scroll listener reports a new item. With more than one card, the hint
			// follows the first visible position and the counter shows it one-based. With 5 cards:
			// position 0 gives "Swipe Left" and "1 of 5", position 4 gives "Swipe Right" and "5 of
			// 5", and position 2 gives both directions and "3 of 5". With one card or none, only
			// the counter is cleared.
			rsl.ItemChanged += () => {
                if (m_llm.ItemCount > 1)
                {
                    int iFirst = m_llm.FindFirstVisibleItemPosition();
                    if (iFirst == 0)
                    {
                        tvSwipe.Text = "Swipe Left for more ►";
                    }
                    else if (iFirst == m_llm.ItemCount - 1)
                    {
                        tvSwipe.Text = "◄ Swipe Right for more";
                    }
                    else
                    {
                        tvSwipe.Text = "◄ Swipe Left or Right for more ►";
                    }
                    m_tvCounter.Text = (iFirst + 1).ToString() + " of " + m_rv.GetAdapter().ItemCount.ToString();
                }
                else
                {
                    m_tvCounter.Text = "";
                }
            };
            m_rv.AddOnScrollListener(rsl);
			// The snap helper makes a swipe settle on one card, so the first visible position
			// matches the card shown.
			SnapHelper helper = new StartSnapHelper();
			helper.AttachToRecyclerView(m_rv);
			rl.AddView(m_rv);

			rl.Clickable = true;
			rl.FocusableInTouchMode = true;

            m_rl = rl;

			SetContentView(rl);

            // Goes straight to the email step when there is one location or a location was picked
            // earlier (the "LocationPicked" flag); otherwise the location prompt comes first.
            if (DataFiles.LocationCount == 1 || Data.GetBool("LocationPicked", this, false))
            {
				// An empty address from the prompt ends the activity; otherwise the screen is
				// completed and statuses are fetched.
				PromptForEmail(rl, (sEmail) => {
					if (string.IsNullOrEmpty(sEmail))
					{
						Finish();
						return;
					}

					// A transparent 36 dp button in the top-right corner opens the reset-code
					// dialog; it is added only once an email is known.
					Button btnResetCode = new Button(this);
					lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(36.0f), (int)((AppDelegate)Application).DPToPixels(36.0f));
					lp.AddRule(LayoutRules.AlignParentTop);
					lp.AddRule(LayoutRules.AlignParentRight);
					btnResetCode.LayoutParameters = lp;
					btnResetCode.SetBackgroundColor(Color.Transparent);
					btnResetCode.Click += (a, b) => { PromptForResetCode();	};
					m_rl.AddView(btnResetCode);

					// Statuses are fetched before the adapter exists, so the adapter is built from
					// the already filtered m_cards. On failure the alert's button finishes the
					// activity.
					UpdatePunchcards(rl, (bOK) => {
						if (!bOK)
						{
							NoPunchcardData();
							return;	
						}
						PunchcardDataAdapter pda = new PunchcardDataAdapter(this, m_cards, m_llm);
						pda.ItemTapped += () =>
						{
							DisplayPINBox();
						};
						m_rv.SetAdapter(pda);
						// Scrolls to a saved position if one is set; the counter text is written
						// here because no scroll has happened yet.
						if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
						{
							m_rv.ScrollToPosition(m_iCurrentCard);
						}
						m_tvCounter.Text = "1 of " + m_cards.Count.ToString();
					});
				});

            }
            else
            {
                // The mask blocks the list while the location prompt is shown.
                View vMask = CreateMask(null);
                rl.AddView(vMask);
                MessageBox mb = LocationRequired.LocationRequiredPrompt(this);
                // Cancel finishes the activity. OK removes the prompt and opens the first
                // "va-locations" module, titled by its "title" option, with request code 998, so
                // the answer arrives in OnActivityResult; at least one such module must exist.
                mb.ButtonAction = (bIsOK) =>
                {
                    if (!bIsOK)
                    {
						Finish();
                        return;
                    }
                    rl.RemoveView(mb);
                    rl.RemoveView(vMask);
                    List<Module> locations = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-locations");
					((AppDelegate)ApplicationContext).NavigateTo(this, locations[0].ID, locations[0].Type, locations[0].Options.Find((o) => { return o.Key.Equals("title"); }).Text, true, 998);
				};
                rl.AddView(mb);
                return;
            } 
        }

		/// <summary>
		/// Finish comes first because OverridePendingTransition applies to the transition just
		/// started by finishing: fade in beneath, slide out to the right.
		/// </summary>
		public override void OnBackPressed()
		{
			Finish();
			OverridePendingTransition(Resource.Animation.fadeIn, Resource.Animation.slideout_right);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Only 998, the location screen opened from OnCreate, is handled. That prompt is shown
			// after m_rv, m_llm, m_tvCounter and m_rl are built, so they exist here. Cancel
			// finishes; otherwise OnCreate's email, reset-button and refresh steps are repeated.
			if (requestCode == 998)
			{
				if (resultCode == Result.Canceled)
				{
					Finish();
					return;
				}

				PromptForEmail(m_rl, (sEmail) => {
					if (string.IsNullOrEmpty(sEmail))
					{
						Finish();
						return;
					}

					// Module and card copies are read again before the refresh, so statuses are
					// fetched for the module's current cards.
					m_pm = (PunchcardModule)((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);

					CreatePunchcards();

					Button btnResetCode = new Button(this);
					RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(36.0f), (int)((AppDelegate)Application).DPToPixels(36.0f));
					lp.AddRule(LayoutRules.AlignParentTop);
					lp.AddRule(LayoutRules.AlignParentRight);
					btnResetCode.LayoutParameters = lp;
					btnResetCode.SetBackgroundColor(Color.Transparent);
					btnResetCode.Click += (a, b) => { PromptForResetCode();	};
					m_rl.AddView(btnResetCode);

					UpdatePunchcards(m_rl, (bOK) => {
						if (!bOK)
						{
							NoPunchcardData();
							return;	
						}

						PunchcardDataAdapter pda = new PunchcardDataAdapter(this, m_cards, m_llm);
						pda.ItemTapped += () =>
						{
							DisplayPINBox();
						};
						m_rv.SetAdapter(pda);
						if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
						{
							m_rv.ScrollToPosition(m_iCurrentCard);
						}
						m_tvCounter.Text = "1 of " + m_cards.Count.ToString();
					});
				});
			}
		}

        /// <summary>
        /// Dialog for a reset code. OK hides the keyboard and closes the dialog. A non-empty code
        /// invalidates the card in the first visible position and then refreshes the list; an empty
        /// code just dismisses it.
        /// </summary>
        public void PromptForResetCode()
        {
            View vMask = CreateMask(null);
            m_rl.AddView(vMask);

            CardView cv = new CardView(this);
            RelativeLayout.LayoutParams lpCV = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(200), (int)((AppDelegate)Application).DPToPixels(140));
            lpCV.AddRule(LayoutRules.AlignParentTop);
            lpCV.AddRule(LayoutRules.CenterHorizontal);
            // TopMargin and the padding values below are raw pixels, not dp.
            lpCV.TopMargin = 100;
            cv.LayoutParameters = lpCV;
            GradientDrawable gdCard = new GradientDrawable();
            float radiusCard = ((AppDelegate)Application).DPToPixels(4);
            gdCard.SetCornerRadius(radiusCard);
            gdCard.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
            cv.Background = gdCard;
            cv.Radius = ((AppDelegate)Application).DPToPixels(12);
            // Elevation exists only from Lollipop (API 21), hence the version check.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                cv.Elevation = ((AppDelegate)Application).DPToPixels(18);
            }

            LinearLayout llContent = new LinearLayout(this);
            llContent.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            llContent.Orientation = Orientation.Vertical;
            llContent.SetBackgroundColor(Color.Transparent);
            llContent.SetPadding(20, 20, 20, 20);
            llContent.SetGravity(GravityFlags.Center);
            cv.AddView(llContent);

            GradientDrawable gdEdit = new GradientDrawable();
            gdEdit.SetColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
            gdEdit.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(1), ((AppDelegate)ApplicationContext).GetColorFromRGB("000099"));

            EditText et = new EditText(this);
            et.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            et.SetBackgroundDrawable(gdEdit);
            et.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            et.RequestFocus();
            llContent.AddView(et);

            View vSpace = new View(this);
            vSpace.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)((AppDelegate)Application).DPToPixels(20));
            llContent.AddView(vSpace);

            TextView tvSave = new TextView(this);
            tvSave.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            tvSave.SetPadding(18, 8, 18, 8);
            GradientDrawable gdSave = new GradientDrawable();
            float radiusSave = ((AppDelegate)Application).DPToPixels(4);
            gdSave.SetCornerRadius(radiusSave);
            gdSave.SetColor(((AppDelegate)Application).GetColorFromRGB("CCCCCC"));
            gdSave.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            tvSave.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvSave.SetBackgroundDrawable(gdSave);
            tvSave.Clickable = true;
            tvSave.Text = "OK";
            tvSave.Click += (object sender, EventArgs e) =>
            { 
                // When nothing has focus, a new View stands in so there is an object to read
                // WindowToken from.
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                View view = CurrentFocus;
                if (view == null)
                {
                    view = new View(this);
                }
                imm.HideSoftInputFromWindow(view.WindowToken, 0);

                string sCode = et.Text;

                // The dialog is removed before the code is checked, so empty input only closes it.
                m_rl.RemoveView(cv);
                m_rl.RemoveView(vMask);
              
                if (!string.IsNullOrEmpty(sCode))
                {
                    // -1 means no item is laid out; then no request is made.
                    int iCard = m_llm.FindFirstVisibleItemPosition();
                    if (iCard < 0)
                        return;
                    // The invalidate result bOK is not read: the list is refreshed either way, and
                    // a failed refresh leaves the list as it was with no alert.
                    PunchcardData.InvalidateCard(m_sModuleID, m_cards[iCard].ID, sCode, (bOK) => {
                        UpdatePunchcards(m_rl, (bUpdated) =>
                        {
                            // The adapter's Cards is reassigned because UpdatePunchcards put a new
                            // list object in m_cards.
                            if (bUpdated)
                            {
                                ((PunchcardDataAdapter)m_rv.GetAdapter()).Cards = m_cards;
                                if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
                                {
                                    m_llm.ScrollToPosition(m_iCurrentCard);
                                }
                            }
                        });
                    }, this);
                }
            };
            llContent.AddView(tvSave);

            m_rl.AddView(cv);
        }

        /// <summary>
        /// Blocking alert for a failed status fetch; its only button finishes the activity.
        /// </summary>
        public void NoPunchcardData()
        {
            View vMask = CreateMask(null);
            m_rl.AddView(vMask);
            AlertBox ab = new AlertBox(this);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280), RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            lp.TopMargin = 100;
            ab.LayoutParameters = lp;
            GradientDrawable GD = new GradientDrawable();
            float radius = ((AppDelegate)Application).DPToPixels(4);
            GD.SetCornerRadius(radius);
            GD.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
            ab.ButtonBackgroundColor = ((AppDelegate)Application).GetColorFromRGB("CCCCCC");
            ab.ButtonTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ab.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ab.Background = GD;
            ab.OKButtonText = "OK";
            ab.MessageAlignment = GravityFlags.Center;
            ab.Message = "Unable to retrieve punchcard data at this time. Check your connection and try again";
            ab.ButtonAction = () => {
                Finish();
            };
            m_rl.AddView(ab);
        }

        /// <summary>
        /// Punch Card opens the PIN dialog. Refresh fetches statuses again and, on success, points
        /// the adapter at the new m_cards; on failure it shows the failure alert.
        /// </summary>
        public void BuildBottomBar(RelativeLayout bottomBar, RelativeLayout parent)
        {
            RelativeLayout p = CreateRelativeToolbar();
            bottomBar.AddView(p);

            string sCaption = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            m_leftButton = CreateBottomBarButton(true);
            m_leftButton.Text = "Punch Card";
            m_leftButton.Click += (sender, e) =>
            {
                DisplayPINBox();
            };
            p.AddView(m_leftButton);

            Button btnRefresh = CreateBottomBarButton(false);
            btnRefresh.Text = "Refresh";
            btnRefresh.Click += (sender, e) =>
            {
                UpdatePunchcards(parent, (bOK) => {
                    if (bOK)
                    {
                        ((PunchcardDataAdapter)m_rv.GetAdapter()).Cards = m_cards;
                        if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
                        {
							m_llm.ScrollToPosition(m_iCurrentCard);
                        }
                    }
                    else
                    {
                        NoPunchcardData();
                    }
                });
            };
            p.AddView(btnRefresh);

        }

        public void OkToScan()
        {
        }

        /// <summary>
        /// Only the camera request is handled, and only the first grant result is read; a denial
        /// does nothing and leaves the list showing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestCameraPermissionID)
            {
                if (grantResults[0] == Permission.Granted)
                {
                    DoScanCard();
                }
            }
        }

        /// <summary>
        /// PIN dialog over a dimmed mask with three rows: the PIN field, Continue and Cancel, and a
        /// camera scan button. Continue sends a non-empty PIN through PunchPunchcard and reacts to
        /// the returned status. The keyboard is shown on open and hidden by each button.
        /// </summary>
        public void DisplayPINBox()
        {
            // The clickable mask takes the taps, so the list behind cannot be used while the
            // dialog is open.
            View vMask = new View(this);
            vMask.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            vMask.SetBackgroundColor(Color.Black);
            vMask.Alpha = 0.7f;
            vMask.Clickable = true;
            m_rl.AddView(vMask);

            CardView cv = new CardView(this);
            // Card width is the display width less 40 pixels.
            RelativeLayout.LayoutParams lpCV = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 40, RelativeLayout.LayoutParams.WrapContent);
            lpCV.AddRule(LayoutRules.AlignParentTop);
            lpCV.TopMargin = 100;
            lpCV.AddRule(LayoutRules.CenterHorizontal);
            cv.LayoutParameters = lpCV;
            cv.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
            GradientDrawable gdCard = new GradientDrawable();
            float radius = ((AppDelegate)Application).DPToPixels(4);
            gdCard.SetCornerRadius(radius);
            gdCard.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
            cv.Background = gdCard;
            cv.Radius = ((AppDelegate)Application).DPToPixels(12);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                cv.Elevation = ((AppDelegate)Application).DPToPixels(18);
            }
            m_rl.AddView(cv);

            RelativeLayout p = new RelativeLayout(this);
            lpCV = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 40, (int)((AppDelegate)Application).DPToPixels(220));
            lpCV.AddRule(LayoutRules.AlignParentTop);
            lpCV.TopMargin = 20;
            lpCV.AddRule(LayoutRules.CenterHorizontal);
            p.LayoutParameters = lpCV;
            p.SetBackgroundColor(Color.Transparent);
            cv.AddView(p);

            TextView tvPINCode = new TextView(this);
            lpCV = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lpCV.AddRule(LayoutRules.AlignParentTop);
            lpCV.TopMargin = (int)((AppDelegate)Application).DPToPixels(8);
            tvPINCode.LayoutParameters = lpCV;
            // Ids 1000 to 1003 let the rows chain with Below rules: header, PIN field,
            // Continue/Cancel row, scan row.
            tvPINCode.Id = 1000;
            tvPINCode.TextAlignment = TextAlignment.Center;
            tvPINCode.Gravity = GravityFlags.Center;
            tvPINCode.SetBackgroundColor(Color.Transparent);
            tvPINCode.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvPINCode.SetTextSize(ComplexUnitType.Sp, 18.0f);
            tvPINCode.Text = "Enter a PIN code to continue.";
            p.AddView(tvPINCode);

            GradientDrawable gdEdit = new GradientDrawable();
            gdEdit.SetColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
            gdEdit.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            EditText et = new EditText(this);
            lpCV = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lpCV.AddRule(LayoutRules.Below, tvPINCode.Id);
            lpCV.SetMargins((int)((AppDelegate)Application).DPToPixels(14), (int)((AppDelegate)Application).DPToPixels(10), (int)((AppDelegate)Application).DPToPixels(14), (int)((AppDelegate)Application).DPToPixels(10));
            et.LayoutParameters = lpCV;
            et.Id = 1001;
			et.TextAlignment = TextAlignment.Center;
			et.Gravity = GravityFlags.Center;
			et.Background = gdEdit;
            et.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            et.SetTextSize(ComplexUnitType.Sp, 16.0f);
            // Numeric input only, so the keyboard offers digits.
            et.InputType = InputTypes.ClassNumber;
            et.Click += (sender, e) => {};

            LinearLayout llButtons = new LinearLayout(this);
            lpCV = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lpCV.AddRule(LayoutRules.Below, et.Id);
            lpCV.TopMargin = (int)((AppDelegate)Application).DPToPixels(20);
            llButtons.LayoutParameters = lpCV;
            llButtons.Id = 1002;
            llButtons.Gravity = GravityFlags.Center;
            llButtons.SetBackgroundColor(Color.Transparent);
            llButtons.Orientation = Orientation.Horizontal;
            p.AddView(llButtons);

            TextView tvContinue = new TextView(this);
            GradientDrawable gdContinue = new GradientDrawable();
            float radiusContinue = ((AppDelegate)Application).DPToPixels(4);
            gdContinue.SetCornerRadius(radiusContinue);
            gdContinue.SetColor(((AppDelegate)Application).GetColorFromRGB("CCCCCC"));
            gdContinue.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            tvContinue.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvContinue.Clickable = true;
            tvContinue.SetBackgroundDrawable(gdContinue);
            tvContinue.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            tvContinue.SetPadding((int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8), (int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8));
            tvContinue.Text = "Continue";
            // Closes the dialog first, then sends a non-empty PIN with bScanned false. The status
            // callback runs on PunchPunchcard's worker thread, so handling moves to the UI thread.
            tvContinue.Click += (object sender, EventArgs e) =>
            { 
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                View view = CurrentFocus;
                if (view == null)
                {
                    view = new View(this);
                }
                imm.HideSoftInputFromWindow(view.WindowToken, 0);
                m_rl.RemoveView(vMask);
                m_rl.RemoveView(cv);
                if (!string.IsNullOrEmpty(et.Text))
                {
                    PunchPunchcard(et.Text, false, (status) => {
                        RunOnUiThread(() => {
                            // Removes the punch status box. PunchPunchcard removes it again,
                            // together with its mask, after this callback returns.
                            if (m_sb != null)
                            {
                                m_rl.RemoveView(m_sb);
                                // Status 1 counts as success and leads to a refresh; any other
                                // value shows an alert with the matching message.
                                if (status == 1)
                                {
                                    // UpdatePunchcards already calls back on the UI thread, where
                                    // RunOnUiThread runs its action at once.
                                    UpdatePunchcards(m_rl, (bOK) => {
                                        InputMethodManager imm2 = (InputMethodManager)GetSystemService(Context.InputMethodService);
                                        imm2.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.ImplicitOnly);
                                        RunOnUiThread(() => {
                                            // On success the adapter gets the new list; a failed
                                            // refresh shows the blocking alert that finishes the
                                            // activity.
                                            if (bOK)
                                            {
                                                ((PunchcardDataAdapter)m_rv.GetAdapter()).Cards = m_cards;
                                                if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
                                                {
                                                    m_llm.ScrollToPosition(m_iCurrentCard);
                                                }
                                            }
                                            else
                                            {
                                                NoPunchcardData();
                                            }
                                        });
                                    });
                                }
                                else
                                {
                                    InputMethodManager imm1 = (InputMethodManager)GetSystemService(Context.InputMethodService);
                                    imm1.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.ImplicitOnly);

                                    View vMask1 = CreateMask(null);
                                    m_rl.AddView(vMask1);
                                    AlertBox ab = new AlertBox(this);
                                    RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280), RelativeLayout.LayoutParams.WrapContent);
                                    lp.AddRule(LayoutRules.AlignParentTop);
                                    lp.AddRule(LayoutRules.CenterHorizontal);
                                    lp.TopMargin = 100;
                                    // Centres the 280 dp box. If 280 dp came to 840 pixels on a
                                    // 1080-pixel-wide display, the margin is (1080 - 840) / 2 =
                                    // 120.
                                    lp.LeftMargin = (((AppDelegate)Application).DisplayWidth - (int)((AppDelegate)Application).DPToPixels(280)) / 2;
                                    ab.LayoutParameters = lp;
                                    GradientDrawable GD = new GradientDrawable();
                                    float radius = ((AppDelegate)Application).DPToPixels(8);
                                    // The eight values are x and y radii for the four corners, all
                                    // equal here.
                                    GD.SetCornerRadii(new float[]{radius,radius,radius,radius,radius,radius,radius,radius});
                                    GD.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
                                    ab.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
                                    ab.Background = GD;
                                    ab.OKButtonText = "OK";
                                    ab.MessageAlignment = GravityFlags.Center;
                                    // Code 4 is also what PunchPunchcard returns when no card is
                                    // visible.
                                    switch(status)
                                    {
                                        case 2:
                                            ab.Message = "You must redeem this card";
                                            break;
                                        case 3:
                                            ab.Message = "Allowed punches exceeded";
                                            break;
                                        case 4:
                                            ab.Message = "This card cannot be found";
                                            break;
                                        case 5:
                                            ab.Message = "Incorrect PIN";
                                            break;
                                        default:
                                            ab.Message = "Unknown error attempting to punch card";
                                            break;
                                    }
                                    // Dismissing removes only this alert and its own mask; the PIN
                                    // dialog is already gone.
                                    ab.ButtonAction = () => {
                                        RunOnUiThread(() => {
                                            m_rl.RemoveView(ab);
                                            m_rl.RemoveView(vMask1);
                                        });
                                    };
                                    m_rl.AddView(ab);
                                }
                            }
                        });
                    });
                }
            };
            llButtons.AddView(tvContinue);

            View v = new View(this);
            // 40 by 20 pixel spacer between Continue and Cancel.
            v.LayoutParameters = new LinearLayout.LayoutParams(40, 20);
            v.SetBackgroundColor(Color.Transparent);
            llButtons.AddView(v);

            TextView tvClose = new TextView(this);
            tvClose.Clickable = true;
            GradientDrawable gdClose = new GradientDrawable();
            float radiusClose = ((AppDelegate)Application).DPToPixels(4);
            gdClose.SetCornerRadius(radiusClose);
            gdClose.SetColor(((AppDelegate)Application).GetColorFromRGB("CCCCCC"));
            gdClose.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            tvClose.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvClose.SetBackgroundDrawable(gdClose);
            tvClose.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            tvClose.SetPadding((int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8), (int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8));
            tvClose.Text = "Cancel";
            // Cancel sends nothing; it only hides the keyboard and closes the dialog.
            tvClose.Click += (object sender, EventArgs e) =>
            { 
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.None);
                m_rl.RemoveView(vMask);
                m_rl.RemoveView(cv);
            };
            llButtons.AddView(tvClose);

            llButtons = new LinearLayout(this);
            lpCV = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lpCV.AddRule(LayoutRules.Below, 1002);
            lpCV.TopMargin = (int)((AppDelegate)Application).DPToPixels(20);
            llButtons.LayoutParameters = lpCV;
            llButtons.Id = 1003;
            llButtons.Gravity = GravityFlags.Center;
            llButtons.SetBackgroundColor(Color.Transparent);
            llButtons.Orientation = Orientation.Horizontal;
            p.AddView(llButtons);

            TextView tvScannerUsePIN = new TextView(this);
            GradientDrawable gdScan = new GradientDrawable();
            float radiusScan = ((AppDelegate)Application).DPToPixels(4);
            gdScan.SetCornerRadius(radiusScan);
            gdScan.SetColor(((AppDelegate)Application).GetColorFromRGB("CCCCCC"));
            gdScan.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            tvScannerUsePIN.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvScannerUsePIN.Clickable = true;
            tvScannerUsePIN.SetBackgroundDrawable(gdScan);
            tvScannerUsePIN.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            tvScannerUsePIN.SetPadding((int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8), (int)((AppDelegate)Application).DPToPixels(12), (int)((AppDelegate)Application).DPToPixels(8));
            tvScannerUsePIN.Text = "Scan with Camera";
            // Closes the dialog and hides the keyboard. Without camera permission it shows the
            // system prompt, and the scan starts from OnRequestPermissionsResult; otherwise the
            // scan starts at once.
            tvScannerUsePIN.Click += (object sender, EventArgs e) =>
            {
                m_rl.RemoveView(vMask);
                m_rl.RemoveView(cv);
                InputMethodManager imm1 = (InputMethodManager)GetSystemService(Context.InputMethodService);
                View view1 = CurrentFocus;
                if (view1 == null)
                {
                    view1 = new View(this);
                }
                imm1.HideSoftInputFromWindow(view1.WindowToken, 0);
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.Camera }, RequestCameraPermissionID);
                }
                else
                {
                    DoScanCard();
                }
            };
            llButtons.AddView(tvScannerUsePIN);

            // The PIN field is added last; RelativeLayout resolves Below rules by id at layout
            // time, so the rows placed under id 1001 still sit below it.
            p.AddView(et);

            // Focus and an implicit keyboard request let the user type the PIN right away.
            et.RequestFocus();
            InputMethodManager imm0 = (InputMethodManager)GetSystemService(Context.InputMethodService);
            imm0.ShowSoftInput(et, ShowFlags.Implicit);
        }

        /// <summary>
        /// Runs the scanner through WVWebViewClient.DoScanner and punches the visible card with the
        /// scanned text, with bScanned true. Status handling matches the PIN dialog's Continue
        /// path, without the keyboard steps.
        /// </summary>
        public void DoScanCard()
        {
            WVWebViewClient.DoScanner(this, (result) => {
                RunOnUiThread(() => {
                    // A 50 ms vibration confirms each result, including an empty one, which
                    // triggers no punch.
                    Vibrator v = (Vibrator)GetSystemService(Context.VibratorService);
                    v.Vibrate(50);
                });
                
                if (!string.IsNullOrEmpty(result))
                {
                    PunchPunchcard(result, true, (status) => {
                        RunOnUiThread(() => {
                            if (m_sb != null)
                            {
                                m_rl.RemoveView(m_sb);
                                if (status == 1)
                                {
                                    UpdatePunchcards(m_rl, (bOK) => {
                                        RunOnUiThread(() => {
                                            // On success the adapter gets the new list and the
                                            // saved position is restored; on failure the blocking
                                            // alert is shown.
                                            if (bOK)
                                            {
                                                ((PunchcardDataAdapter)m_rv.GetAdapter()).Cards = m_cards;
                                                if (m_iCurrentCard != -1 && m_iCurrentCard <= m_cards.Count)
                                                {
                                                    m_llm.ScrollToPosition(m_iCurrentCard);
                                                }
                                            }
                                            else
                                            {
                                                NoPunchcardData();
                                            }
                                        });
                                    });
                                }
                                else
                                {
                                    View vMask1 = CreateMask(null);
                                    m_rl.AddView(vMask1);
                                    AlertBox ab = new AlertBox(this);
                                    RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280), RelativeLayout.LayoutParams.WrapContent);
                                    lp.AddRule(LayoutRules.AlignParentTop);
                                    lp.AddRule(LayoutRules.CenterHorizontal);
                                    lp.TopMargin = 100;
                                    lp.LeftMargin = (((AppDelegate)Application).DisplayWidth - (int)((AppDelegate)Application).DPToPixels(280))/2;
                                    ab.LayoutParameters = lp;
                                    GradientDrawable GD = new GradientDrawable();
                                    float radius = ((AppDelegate)Application).DPToPixels(8);
                                    GD.SetCornerRadii(new float[]{radius,radius,radius,radius,radius,radius,radius,radius});
                                    GD.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
                                    ab.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
                                    ab.Background = GD;
                                    ab.OKButtonText = "OK";
                                    ab.MessageAlignment = GravityFlags.Center;
                                    switch(status)
                                    {
                                        case 2:
                                            ab.Message = "You must redeem this card";
                                            break;
                                        case 3:
                                            ab.Message = "Allowed punches exceeded";
                                            break;
                                        case 4:
                                            ab.Message = "This card cannot be found";
                                            break;
                                        case 5:
                                            ab.Message = "Incorrect PIN";
                                            break;
                                        default:
                                            ab.Message = "Unknown error attempting to punch card";
                                            break;
                                    }
                                    ab.ButtonAction = () => {
                                        RunOnUiThread(() => {
                                            m_rl.RemoveView(ab);
                                            m_rl.RemoveView(vMask1);
                                        });
                                    };
                                    m_rl.AddView(ab);
                                }
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Shows m_sb over a mask, then on a worker thread punches the card in the first visible
        /// position through DoPunch and passes its int status to CardPunched. The callback runs on
        /// that worker thread; afterwards the box and mask are removed on the UI thread.
        /// </summary>
        public void PunchPunchcard(string sPIN, bool bScanned, Action<int> CardPunched)
        {
            View vMask = CreateMask(null);
            m_rl.AddView(vMask);
            m_sb = new StatusBox(this, true);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 200, (int)((AppDelegate)Application).DPToPixels(160));
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            lp.TopMargin = 100;
            m_sb.LayoutParameters = lp;
            m_sb.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
            m_sb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            m_sb.TitleColor = Color.White;
            m_sb.Title = "Punchcards";
            m_sb.Message = "Punching card, please wait";
            m_rl.AddView(m_sb);

            // The position is read before the thread starts, so the worker uses this snapshot even
            // if the list scrolls meanwhile.
            int iCard = m_llm.FindFirstVisibleItemPosition();
            new Thread(new ThreadStart(() => {
                // With no visible card the callback gets 4, shown by callers as "This card cannot
                // be found".
                Punchcard card = iCard >= 0 ? m_cards[iCard] : null;
                if (card == null)
                {
                    CardPunched(4);
                }
                else if (card.Status.PunchableStatus == 2)
                {
                    CardPunched(PunchcardData.DoPunch(sPIN, card.ID, 2, bScanned, this));
                }
                else
                {
                    CardPunched(PunchcardData.DoPunch(sPIN, card.ID, 1, bScanned, this));
                }

                // Posted after CardPunched returns, so the caller's handler and this step both
                // remove m_sb; only this step removes vMask.
                RunOnUiThread(() => {
                    m_rl.RemoveView(m_sb);
                    m_rl.RemoveView(vMask);
                });
            })).Start();
        }

        /// <summary>
        /// Shows a status box on parent and fetches statuses for m_cards on a worker thread. Back
        /// on the UI thread it rebuilds m_cards from the cards that got a status and calls
        /// UpdateDone there. A null or empty status list gives false and leaves m_cards unchanged.
        /// </summary>
        public void UpdatePunchcards(RelativeLayout parent, Action<bool> UpdateDone)
        {
            StatusBox sb = new StatusBox(this, true);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 180, (int)((AppDelegate)Application).DPToPixels(160));
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.TopMargin = 100;
            lp.AddRule(LayoutRules.CenterHorizontal);
            sb.LayoutParameters = lp;
            sb.Radius = ((AppDelegate)Application).DPToPixels(12);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                sb.Elevation = ((AppDelegate)Application).DPToPixels(18);
            }
            sb.Title = "Punchcards";
            sb.Message = "Retrieving punchcard status, please wait...";
            sb.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
            sb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            sb.TitleColor = Color.White;
            parent.AddView(sb);

            new Thread(new ThreadStart(() => {
                List<PunchStatus> psList = PunchcardData.GetPunchStatus(m_sModuleID, m_cards, this);

                RunOnUiThread(() => {
                    parent.RemoveView(sb);
                    if (psList == null || psList.Count == 0)
                    {
                        parent.RemoveView(sb);
                        UpdateDone(false);
                        return;
                    }

                    // Keeps m_cards order and drops cards with no status whose PunchId equals the
                    // card ID. Cards A, B, C with statuses for A and C become [A, C], each with
                    // Status set.
                    List<Punchcard> cards = new List<Punchcard>();
                    foreach (Punchcard card in m_cards)
                    {
                        PunchStatus ps = psList.Find(o => o.PunchId == card.ID);
                        if (ps != null)
                        {
                            card.Status = ps;
                            cards.Add(card);
                        }
                    }

                    // When no card matched, the no-punchcards alert is shown (its button finishes
                    // the activity), yet UpdateDone still gets true with an empty list.
                    if (cards.Count == 0)
                    {
                        NoPunchcards(parent);
                    }

                    m_cards = cards;

                    UpdateDone(true);
                });
            })).Start();
        }

        /// <summary>
        /// Alert whose Continue button finishes the activity. It is added to parent rather than
        /// m_rl because OnCreate calls it before m_rl is set.
        /// </summary>
        public void NoPunchcards(RelativeLayout parent)
        {
            AlertBox ab = new AlertBox(this);
            ab.Message = "There are no available punchcards at this time. Please try again later";
            ab.OKButtonText = "Continue";
            ab.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
            ab.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ab.ButtonBackgroundColor = ((AppDelegate)Application).GetColorFromRGB("CCCCCC");
            ab.ButtonTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ab.ButtonAction = () =>{
                Finish();
            };
            // Width is the display width less 100 pixels.
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 100, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            lp.TopMargin = 100;
            ab.LayoutParameters = lp;
            ab.Radius = ((AppDelegate)Application).DPToPixels(12);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                ab.Elevation = ((AppDelegate)Application).DPToPixels(18);
            }
            parent.AddView(ab);
        }

        /// <summary>
        /// Builds a new list from Copy() of each module card, so replacing m_cards after a refresh
        /// leaves the module's own list as it is.
        /// </summary>
        public void CreatePunchcards()
        {
            m_cards = new List<Punchcard>();
            foreach (Punchcard card in m_pm.Punchcards)
            {
                m_cards.Add(card.Copy());
            }
        }

        /// <summary>
        /// If a non-empty email is stored, the callback runs at once, before this returns.
        /// Otherwise a prompt slides in and the callback runs only after Continue. Close finishes
        /// the activity without calling back. Returns true in every case.
        /// </summary>
        public bool PromptForEmail(RelativeLayout parent, Action<string> EmailCallback)
        {
			if (!string.IsNullOrEmpty(Data.GetString("email", this, "")))
            {
                EmailCallback(Data.GetString("email", this, ""));
                return true;
            }
            View vMask = CreateMask(null);
            parent.AddView(vMask);
            EMailPrompt ep = new EMailPrompt(this);
            ep.Title = "Punchcards";
            ep.Prompt = "An email address is required to access punch cards.\u00A0 Please enter yours below and tap “Continue” to continue or “Close” to exit";
            ep.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
            ep.PrivacyTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ep.PromptTextColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            ep.PositiveText = "Continue";
            ep.NegativeText = "Close";
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 100, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            // Starts 260 dp above the top; the 320 dp open animation leaves it 60 dp below the top
            // of parent.
            lp.TopMargin = (int)((AppDelegate)Application).DPToPixels(-260);
            ep.LayoutParameters = lp;
            ep.Radius = ((AppDelegate)Application).DPToPixels(12);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                ep.Elevation = ((AppDelegate)Application).DPToPixels(18);
            }
            // Both buttons hide the keyboard. Continue stores a non-empty address, slides the
            // prompt up, removes it with its mask, and passes the entered text, even an empty one,
            // to the callback, whose caller then finishes.
            ep.ButtonAction = (bOK) =>{
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                if(bOK)
                {
                    string sEMail = ep.Email;
                    if(!string.IsNullOrEmpty(sEMail))
                    {
						Data.SetString("email", sEMail, this);
                    }

                    // translationY is absolute, so -300 dp puts the prompt 560 dp above the top
                    // (margin -260 plus -300), out of view before it is removed.
                    Android.Animation.ObjectAnimator animation = Android.Animation.ObjectAnimator.OfFloat(ep, "translationY", ((AppDelegate)Application).DPToPixels(-300));
                    animation.SetDuration(250);
                    animation.AnimationEnd += (a, b) =>
                    {
                        parent.RemoveView(vMask);
                        parent.RemoveView(ep);
                        EmailCallback(sEMail);

                    };
                    animation.Start();
                    return;
                }

                Android.Animation.ObjectAnimator animationClose = Android.Animation.ObjectAnimator.OfFloat(ep, "translationY", ((AppDelegate)Application).DPToPixels(-300));
                animationClose.SetDuration(250);
                animationClose.AnimationEnd += (a, b) =>
                {
                    Finish();
                };
                animationClose.Start();
            };
            parent.AddView(ep);

            Android.Animation.ObjectAnimator animationOpen = Android.Animation.ObjectAnimator.OfFloat(ep, "translationY", ((AppDelegate)Application).DPToPixels(320));
            animationOpen.SetDuration(250);
            animationOpen.Start();
            return true;
        }
	}

}
