/*
 * Builds a card-style dialog view that asks for an email address, checks it and reports the user's
 * choice to the caller. The constructor runs Build at once. Build takes colors from the
 * application's AppDelegate, then stacks the prompt text, a single-line email field, a row with
 * the two buttons and a row with two links inside a vertical LinearLayout. Both buttons pass their
 * result to the Action<bool> set through ButtonAction: false for cancel, and true only after the
 * text passes a pattern check. The text and color properties store their value and update the
 * matching child view when it exists, so they still take effect after construction.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Util;
using Java.IO;
using Java.Util;
using Java.Lang;
using System;
using System.Text.RegularExpressions;
using ZXing.Mobile;
using ZXing.Common;
using ZXing;
using ZXing.QrCode;

namespace ixnolor
{
	public class EMailPrompt : Android.Support.V7.Widget.CardView {

        private Android.App.Activity m_context;
        private TextView m_tvTitle;
        private TextView m_tvPrompt;
        private TextView m_btnOk;
        private TextView m_btnCancel;
        private EditText m_EditText;

        /// <summary>
        /// Build reads these once while creating the views; later changes go through the
        /// properties, which also update the views.
        /// </summary>
        string m_sTitle = "Title Text";
        string m_sPrompt = "Prompt Text";
        string m_sPositiveText = "Continue";
        string m_sNegativeText = "Cancel";

        /// <summary>
        /// Build overwrites every one of these except m_TitleTextColor before any view reads them,
        /// so only the title color keeps its initial value here.
        /// </summary>
        Color m_TitleTextColor = Color.White;
        Color m_PromptTextColor = Color.White;
        Color m_BackgroundColor = Color.DarkGreen;
        Color m_BorderColor = Color.Red;
        Color m_EditTextBackgroundColor = Color.White;
        Color m_EditTextTextColor = Color.Black;
        Color m_ButtonTextColor = Color.Black;
        Color m_ButtonBackgroundColor = Color.LightGray;
        Color m_ButtonBorderColor = Color.Red;

        /// <summary>
        /// Stays null until ButtonAction is set, and both button handlers check for null before
        /// calling it.
        /// </summary>
        Action<bool> m_ButtonAction;

        TextView m_tvAdChoices;
        TextView m_tvPrivacy; 

        /// <summary>
        /// The context must be an Activity because the handlers use RunOnUiThread, CurrentFocus and
        /// StartActivity. Its ApplicationContext is cast to AppDelegate throughout.
        /// </summary>
        public EMailPrompt(Activity context)
            : base(context) {
            m_context = context;
            Build();
        }

        /// <summary>
        /// Each call adds another content layout, with its own handlers, to the card. The
        /// constructor already calls it once.
        /// </summary>
        public void Build() {

            // Every color comes from AppDelegate's hex-string helper. The cast assumes the
            // application object is an AppDelegate.
            m_BackgroundColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("E8D097");
            m_BorderColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000");
            m_PromptTextColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000");
            m_ButtonBackgroundColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("CCCCCC");
            m_ButtonTextColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000");
            m_ButtonBorderColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000");
            m_EditTextTextColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000");
            m_EditTextBackgroundColor = ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("FFFFFF");

            var layout = new LinearLayout(m_context);
            layout.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            layout.Orientation = Android.Widget.Orientation.Vertical;
            // 16 dp is converted to pixels through AppDelegate and used as padding on all four
            // sides of the content.
            var margin = (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(16));
            layout.SetPadding(margin, margin, margin, margin);
            layout.FocusableInTouchMode = true;
            this.AddView(layout);

            // Rounded, bordered background for the card itself. The BackgroundColor setter later
            // casts Background back to GradientDrawable, and that works because this is the
            // drawable installed here.
            GradientDrawable drawable = new GradientDrawable();
            drawable.SetColor((int)m_BackgroundColor);
            drawable.SetStroke((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(2)), m_BorderColor);
            drawable.SetCornerRadius((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(4)));
            SetBackgroundDrawable(drawable);

            // Empty Views of fixed height serve as vertical gaps: 10 dp above the prompt, 10 dp
            // before the field, 20 dp after the field and 20 dp after the buttons.
            var v = new View(m_context);
            v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(10)));
            layout.AddView(v);

            // Prompt
            m_tvPrompt = new TextView(m_context);
            m_tvPrompt.SetTextColor(m_PromptTextColor);
            m_tvPrompt.Text = m_sPrompt;
            m_tvPrompt.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            m_tvPrompt.TextAlignment = Android.Views.TextAlignment.Center;
            m_tvPrompt.Gravity = GravityFlags.Center;
            m_tvPrompt.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            layout.AddView(m_tvPrompt);

            v = new View(m_context);
            v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(10)));
            layout.AddView(v);
            
            // Edit Box
            GradientDrawable d = new GradientDrawable();
            d.SetColor((int)m_EditTextBackgroundColor);
            d.SetStroke((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(1)), m_BorderColor);

            m_EditText = new EditText(m_context);
            m_EditText.SetBackgroundDrawable(d);
            m_EditText.SetSingleLine(true);
            m_EditText.SetTextColor(m_EditTextTextColor);
            m_EditText.Gravity = GravityFlags.Center;
            m_EditText.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            m_EditText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // The email variation only changes the keyboard layout. The text is checked later, in
            // the OK handler.
            m_EditText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
            layout.AddView(m_EditText);

            v = new View(m_context);
            v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(20)));
            layout.AddView(v);
            
            //Buttons
            RelativeLayout l = new RelativeLayout(m_context);
            l.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            l.SetGravity(GravityFlags.Center);
            l.SetBackgroundColor(Color.Transparent);
            layout.AddView(l);
            
            // Each button gets its own GradientDrawable; a second one is built for OK rather than
            // sharing this instance.
            GradientDrawable bttonOutline = new GradientDrawable();
            bttonOutline.SetColor((int)m_ButtonBackgroundColor);
            bttonOutline.SetStroke((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(1)), m_ButtonBorderColor);
            var cornerRadiusInPixels = ((AppDelegate)m_context.ApplicationContext).DPToPixels(4);
            bttonOutline.SetCornerRadius(cornerRadiusInPixels);


            // Cancel Button
            m_btnCancel = new TextView(m_context);
            m_btnCancel.Clickable = true;
            m_btnCancel.SetTextColor(m_ButtonTextColor);
            m_btnCancel.SetBackgroundColor(m_ButtonBackgroundColor);
            // Assigning Background replaces the plain color set on the line before, so the outline
            // drawable is what shows.
            m_btnCancel.Background = bttonOutline;
            m_btnCancel.Text = m_sNegativeText;
            RelativeLayout.LayoutParams cancelParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            cancelParams.LeftMargin = 20;
            m_btnCancel.LayoutParameters = cancelParams;
            // Id 2000 is the anchor for OK's LeftOf rule. That rule puts OK to the left of Cancel
            // even though Cancel is added first.
            m_btnCancel.Id = 2000;
            m_btnCancel.SetAllCaps(false);
            m_btnCancel.SetPadding((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12),
                                   (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8),
                                   (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12),
                                   (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8));

            // Cancel reports false immediately. The keyboard is hidden 250 ms later, on the UI
            // thread.
            m_btnCancel.Click += (a, b) => {
                Java.Lang.Runnable closeDialog = new Java.Lang.Runnable(() => {
                    m_context.RunOnUiThread(() => {
                        var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)m_context.GetSystemService(Android.Content.Context.InputMethodService);
                        var view = m_context.CurrentFocus;
                        // When nothing has focus, a new View is created so the hide call still has
                        // a view to read WindowToken from.
                        if (view == null) {
                            view = new View(m_context);
                        }
                        inputMethodManager.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                    });
                });
                PostDelayed(closeDialog, 250);

                if (m_ButtonAction != null)
                    m_ButtonAction(false);
            };

            l.AddView(m_btnCancel);

            // Only when the field accepts focus is the soft keyboard requested, through this
            // view's PostDelayed with a 250 ms delay rather than at once.
            if (m_EditText.RequestFocus()) {
                Java.Lang.Runnable showKeyboard = new Java.Lang.Runnable(() => {
                    m_context.RunOnUiThread(() => {
                        var inputMethodManager = (InputMethodManager)m_context.GetSystemService(Android.Content.Context.InputMethodService);
                        inputMethodManager.ShowSoftInput(m_EditText, ShowFlags.Implicit);

                    });
                    
                });
                PostDelayed(showKeyboard, 250);
            }



            // Ok Button
            bttonOutline = new GradientDrawable();
            bttonOutline.SetColor((int)m_ButtonBackgroundColor);
            bttonOutline.SetStroke((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(1)), m_ButtonBorderColor);
            cornerRadiusInPixels = ((AppDelegate)m_context.ApplicationContext).DPToPixels(4);
            bttonOutline.SetCornerRadius(cornerRadiusInPixels);

            m_btnOk = new TextView(m_context);
            m_btnOk.Clickable = true;
            m_btnOk.SetTextColor(m_ButtonTextColor);
            m_btnOk.SetBackgroundColor(m_ButtonBackgroundColor);
            m_btnOk.Background = bttonOutline;
            m_btnOk.Text = m_sPositiveText;

            RelativeLayout.LayoutParams ok = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            // The 18 dp right margin is the gap between OK and the Cancel button to its right.
            int okRightMargin = (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(18));
            ok.RightMargin = okRightMargin;
            ok.AddRule(LayoutRules.LeftOf, 2000);
            m_btnOk.LayoutParameters = ok;
            m_btnOk.SetAllCaps(false);

            m_btnOk.SetPadding((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(16),
                               (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8),
                               (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(16),
                               (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8));

            // The text is read at click time, so a value assigned through Email counts the same as
            // typed input.
            m_btnOk.Click += (a, b) => {
                string sEmail = m_EditText.Text;
                
                // Empty text only changes the prompt and vibrates twice: 50 ms now and 50 ms again
                // after 150 ms. Unlike the invalid-address case, no timer resets the message
                // afterwards.
                if (string.IsNullOrEmpty(sEmail)) {
                    m_tvPrompt.Text = "An email address is required.";
                    var vib = (Android.OS.Vibrator)m_context.GetSystemService(Android.Content.Context.VibratorService);
                    vib.Vibrate(50);
                    Java.Lang.Runnable unvib = new Java.Lang.Runnable(() => {
                        vib.Vibrate(50);
                    });
                    
                    PostDelayed(unvib, 150);

                    return;
                }

                // When no ButtonAction is set, a non-empty address is neither checked nor
                // reported, and nothing visible happens.
                if (m_ButtonAction != null ){
                    Java.Util.Regex.Pattern regex = Java.Util.Regex.Pattern.Compile("^[a-zA-Z0-9!#$%&'*+\\-/=?^_`{|}~.]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,}$");

                    Java.Util.Regex.Matcher checkMail = regex.Matcher(sEmail);

                    if(checkMail.Matches()) {
                        // On a match, the true result is reported immediately. The keyboard is
                        // hidden and the field is removed from the layout 500 ms later, on the UI
                        // thread.
                        Java.Lang.Runnable closeDialog = new Java.Lang.Runnable(() => {
                            m_context.RunOnUiThread(() => {
                                var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)m_context.GetSystemService(Android.Content.Context.InputMethodService);
                                var view = m_context.CurrentFocus;
                                if (view == null) {
                                    view = new View(m_context);
                                }
                                inputMethodManager.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                                layout.RemoveView(m_EditText);
                            });
                        });
                        PostDelayed(closeDialog, 500);

                        if (m_ButtonAction != null)
                            m_ButtonAction(true);

                        // Runs after the callback returns, passing 0 and the activity.
                        Data.SendLogData(0, m_context);
                    }else {

                        // An invalid address turns the prompt light pink and shows an error. After
                        // 2500 ms the prompt goes back to m_PromptTextColor and m_sPrompt, so a
                        // Prompt or PromptTextColor set in between is what comes back.
                        m_tvPrompt.SetTextColor(Color.LightPink);
                        m_tvPrompt.Text = "That doesn't appear to be a valid email address. Please try again.";
                        Java.Lang.Runnable rePrompt = new Java.Lang.Runnable(() => { m_tvPrompt.SetTextColor(m_PromptTextColor);
                                                                                     m_tvPrompt.Text = m_sPrompt;
                                                    });
                        PostDelayed(rePrompt, 2500);

                        // Uses the same two-pulse vibration as the empty-text case.
                        Android.OS.Vibrator vib = (Android.OS.Vibrator)m_context.GetSystemService(Android.Content.Context.VibratorService);
                        vib.Vibrate(50);

                        Java.Lang.Runnable unvib = new Java.Lang.Runnable(() => 
                        {
                            vib.Vibrate(50);
                        });

                        PostDelayed(unvib, 150);
                    }
                }
            };

            l.AddView(m_btnOk);

            v = new View(m_context);
            v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(20)));
            layout.AddView(v);

            // Horizontal, centered row that holds the two links and the gap between them.
            LinearLayout linksLayout = new LinearLayout(m_context);
            linksLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            linksLayout.Orientation = Android.Widget.Orientation.Horizontal;
            linksLayout.SetGravity(GravityFlags.Center);
            layout.AddView(linksLayout);

            m_tvPrivacy = new TextView(m_context);
            m_tvPrivacy.SetBackgroundColor(Color.Transparent);
            m_tvPrivacy.Text = "Your Privacy";
            m_tvPrivacy.SetTextColor(Color.Yellow);
            m_tvPrivacy.SetAllCaps(false);
            m_tvPrivacy.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            m_tvPrivacy.SetPadding(0, 0, 0, 0);
            m_tvPrivacy.SetMinHeight(0);
            m_tvPrivacy.SetMinWidth(0); 

            m_tvPrivacy.Clickable = true;
            m_tvPrivacy.Click += (a, b) => {
                // Opens the privacy page in whichever app handles the VIEW action for that
                // address.
                Android.Net.Uri url = Android.Net.Uri.Parse("https://www.rewards-vendor.example/privacy-policy");
                Intent viewIntent;
                viewIntent = new Intent("android.intent.action.VIEW", url);
                m_context.StartActivity(viewIntent);
            };

            linksLayout.AddView(m_tvPrivacy);

            v = new View(m_context);
            // 24 dp wide gap between the two links; its height of 10 is in raw pixels.
            v.LayoutParameters = new LinearLayout.LayoutParams((int)(((AppDelegate)m_context.ApplicationContext).DPToPixels(24)), 10);
            linksLayout.AddView(v);

      
            m_tvAdChoices = new TextView(m_context);
            m_tvAdChoices.SetBackgroundColor(Color.Transparent);
            m_tvAdChoices.Text = "Ad Choices";
            m_tvAdChoices.SetTextColor(Color.Yellow);
            m_tvAdChoices.SetAllCaps(false);
            m_tvAdChoices.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            m_tvAdChoices.SetPadding(0, 0, 0, 0);
            m_tvAdChoices.SetMinHeight(0);
            m_tvAdChoices.SetMinWidth(0);

            m_tvAdChoices.Clickable = true;
            m_tvAdChoices.Click += (a, b) => {
                // Same page as Your Privacy, with a fragment that points to its ad-choices
                // section.
                var url = "https://www.rewards-vendor.example/privacy-policy#adchoices";
                Intent viewIntent;
                viewIntent = new Intent("android.intent.action.VIEW", Android.Net.Uri.Parse(url));
                m_context.StartActivity(viewIntent);
            };

           
            linksLayout.AddView(m_tvAdChoices);
        
        }

        /// <summary>
        /// The alignment setters do not store their value. It goes straight to the view when that
        /// view exists; otherwise nothing is applied.
        /// </summary>
        public GravityFlags TitleAlignment {
            set {
                if (m_tvTitle != null)
                    m_tvTitle.Gravity = value;
            }
        }

        public GravityFlags PromptAlignment {
            set {
                if (m_tvPrompt != null)
                    m_tvPrompt.Gravity = value;
            }
        }

        /// <summary>
        /// Recolors both links, which Build makes yellow by default.
        /// </summary>
        public Color PrivacyTextColor {
            set {
                if (m_tvAdChoices != null)
                    m_tvAdChoices.SetTextColor(value);

                if (m_tvPrivacy != null)
                    m_tvPrivacy.SetTextColor(value);
            }
        }

        /// <summary>
        /// Reads and writes the field directly. It keeps working after a successful OK removes the
        /// field from the layout, because the field reference is kept.
        /// </summary>
        public string Email {
            get {
                if(m_EditText != null)
                    return m_EditText.Text;

                return null;
            }
            set {
                if(m_EditText != null)
                    m_EditText.Text = value;
            }
        }

        /// <summary>
        /// Stores the text and shows it only when a title view exists.
        /// </summary>
        public string Title {
            get {
                return m_sTitle;
            }
            set {
                m_sTitle = value;

                if (m_tvTitle != null)
                    m_tvTitle.Text = value;
            }
        }

        /// <summary>
        /// The stored value is also the text that the invalid-address timer puts back.
        /// </summary>
        public string Prompt {
            get {
                return m_sPrompt;
            }
            set {
                m_sPrompt = value;

                if (m_tvPrompt != null)
                    m_tvPrompt.Text = value;
            }
        }

        public string PositiveText {
            get {
                return m_sPositiveText;
            }
            set {
                m_sPositiveText = value;

                if (m_btnOk != null)
                    m_btnOk.Text = value;
            }
        }

        public string NegativeText {
            get {
                return m_sNegativeText;
            }
            set {
                m_sNegativeText = value;

                if (m_btnCancel != null)
                    m_btnCancel.Text = value;
            }
        }

        /// <summary>
        /// Relies on the GradientDrawable installed by Build. If the card's background is replaced
        /// with another drawable type, this cast throws.
        /// </summary>
        public Color BackgroundColor {
            get {
                return m_BackgroundColor;
            }
            set {
                m_BackgroundColor = value;

                ((GradientDrawable)this.Background).SetColor(value);
            }
        }

        public Color TitleTextColor {
            get {
                return m_TitleTextColor;
            }
            set {
                m_TitleTextColor = value;

                if (m_tvTitle != null)
                    m_tvTitle.SetTextColor(value);
            }
        }

        /// <summary>
        /// The stored color is also the one the invalid-address timer restores.
        /// </summary>
        public Color PromptTextColor {
            get {
                return m_PromptTextColor;
            }
            set {
                m_PromptTextColor = value;

                if (m_tvPrompt != null)
                    m_tvPrompt.SetTextColor(value);
            }
        }

        /// <summary>
        /// Write-only. It can be set any time after construction, because both handlers read the
        /// field only when clicked.
        /// </summary>
        public Action<bool> ButtonAction {
            set {
                m_ButtonAction = value;
            }
        }

    }
}
