/*
 * Builds a rounded card dialog in code with a title, a message and a row of up to two centered
 * buttons. The constructor creates all views at once through BuildMessageBox and keeps them in
 * fields. The public properties then restyle, relabel or hide those views. OK reports true and
 * Cancel reports false to the one callback set through ButtonAction. Hiding OK also hides the gap
 * view kept in m_ButtonSpacer, so Cancel alone stays centered with no offset.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace ixnolor
{

    // This is used for two purposes: a custom message box and alert

    public class MessageBox : CardView
    {

        Context m_context;
        TextView m_tvTitle;
        TextView m_tvMessage;
        TextView m_btnOK;
        TextView m_btnCancel;
        /// <summary>
        /// Receives true for OK and false for Cancel. While it is null, clicks are ignored.
        /// </summary>
        Action<bool> m_ButtonAction;
        /// <summary>
        /// The gap view between OK and Cancel, kept so OKButtonVisible can hide it together with
        /// OK.
        /// </summary>
        View m_ButtonSpacer;

        /// <summary>
        /// Builds the views immediately, so every field is non-null by the time any property runs.
        /// </summary>
        public MessageBox(Context context) : base(context)
        {

            m_context = context;
            
            BuildMessageBox();

        } // end constructor


        /// <summary>
        /// Builds the column of title, spacer, message, spacer and a centered horizontal button
        /// row. The card's own background is set partway through, just before the buttons. The
        /// application context must be an AppDelegate; otherwise the `as` casts give null and
        /// DPToPixels throws.
        /// </summary>
        void BuildMessageBox()
        {

            LinearLayout _linearLayt_base = new LinearLayout(m_context);
            // MatchParent (-1) in both directions, using FrameLayout params because the card hosts
            // its child in a FrameLayout.
            FrameLayout.LayoutParams param = new FrameLayout.LayoutParams(-1, -1);
            _linearLayt_base.LayoutParameters = param;
            _linearLayt_base.Orientation = Orientation.Vertical;
            _linearLayt_base.SetBackgroundColor(Color.Transparent);
            // Raw pixel padding, unlike the DPToPixels sizes used everywhere else in this method.
            _linearLayt_base.SetPadding(24, 24, 24, 24);

            m_tvTitle = new TextView(m_context);
            m_tvTitle.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            m_tvTitle.SetBackgroundColor(Color.Transparent);
            m_tvTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);

            _linearLayt_base.AddView(m_tvTitle);

            View _viewSpacer = new View(m_context);
            _viewSpacer.LayoutParameters = new LinearLayout.LayoutParams(-1, (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(10));

            _linearLayt_base.AddView(_viewSpacer);

            m_tvMessage = new TextView(m_context);
            m_tvMessage.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            m_tvMessage.SetBackgroundColor(Color.Transparent);
            m_tvMessage.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            // The message gets an explicit text color here, while the title keeps the TextView
            // default until TitleColor is set.
            m_tvMessage.SetTextColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));

            _linearLayt_base.AddView(m_tvMessage);

            _viewSpacer = new View(m_context);
            _viewSpacer.LayoutParameters = new LinearLayout.LayoutParams(-1, (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(14));

            _linearLayt_base.AddView(_viewSpacer);

            LinearLayout _linearLayt_buttons = new LinearLayout(m_context);
            _linearLayt_buttons.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            _linearLayt_buttons.Orientation = Orientation.Horizontal;
            _linearLayt_buttons.SetGravity(GravityFlags.CenterHorizontal);

            _linearLayt_base.AddView(_linearLayt_buttons);

            // Computed once and used for the card and the OK drawable; the same value is computed
            // again before Cancel.
            float cornerRadius = (m_context.ApplicationContext as AppDelegate).DPToPixels(8);

            // The first drawable made under this name becomes the card's background. The variable
            // is then reassigned to a new drawable for each button.
            GradientDrawable buttonGradientDrawable = new GradientDrawable();
            buttonGradientDrawable.SetColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("E8D097"));
            buttonGradientDrawable.SetStroke((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(2), (m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
            buttonGradientDrawable.SetCornerRadius(cornerRadius);

            this.Background = buttonGradientDrawable;

            // A separate instance for OK, so changing the card's drawable through BackgroundColor
            // does not recolor the button.
            buttonGradientDrawable = new GradientDrawable();
            buttonGradientDrawable.SetColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("CCCCCC"));
            buttonGradientDrawable.SetStroke((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(2), (m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
            buttonGradientDrawable.SetCornerRadius(cornerRadius);

            m_btnOK = new TextView(m_context);

            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            m_btnOK.LayoutParameters = lp;

            m_btnOK.SetTextColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));

            m_btnOK.Background = buttonGradientDrawable;
            m_btnOK.SetPadding((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(12), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(8), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(12), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(8));
            m_btnOK.Clickable = true;
            // OK reports true; the callback field is read at click time.
            m_btnOK.Click += delegate
            {

                if (m_ButtonAction != null)
                    m_ButtonAction(true);

            };

            _linearLayt_buttons.AddView(m_btnOK);

            _viewSpacer = new View(m_context);
            // A gap of DPToPixels(30), wider than the 14 used in LocationBox. It is recorded in
            // m_ButtonSpacer so it can be hidden along with OK.
            _viewSpacer.LayoutParameters = new LinearLayout.LayoutParams((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(30), -1);
            _linearLayt_buttons.AddView(_viewSpacer);
            m_ButtonSpacer = _viewSpacer;

            // Cancel also gets its own drawable, so OKButtonBackground and CancelButtonBackground
            // can give the two buttons different looks.
            buttonGradientDrawable = new GradientDrawable();
            buttonGradientDrawable.SetColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("CCCCCC"));
            buttonGradientDrawable.SetStroke((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(2), (m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
            cornerRadius = (m_context.ApplicationContext as AppDelegate).DPToPixels(8);
            buttonGradientDrawable.SetCornerRadius(cornerRadius);

            m_btnCancel = new TextView(m_context);

            lp = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            m_btnCancel.LayoutParameters = lp;

            m_btnCancel.SetTextColor((m_context.ApplicationContext as AppDelegate).GetColorFromRGB("000000"));

            m_btnCancel.Background = buttonGradientDrawable;
            m_btnCancel.SetPadding((int)(m_context.ApplicationContext as AppDelegate).DPToPixels(12), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(8), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(12), (int)(m_context.ApplicationContext as AppDelegate).DPToPixels(8));
            m_btnCancel.Clickable = true;
            // Cancel reports false.
            m_btnCancel.Click += delegate
            {

                if (m_ButtonAction != null)
                    m_ButtonAction(false);

            };

            _linearLayt_buttons.AddView(m_btnCancel);

            this.AddView(_linearLayt_base);

        } // end func

        public GravityFlags TitleAlignment
        {
            set
            {
                if (m_tvTitle != null)
                    m_tvTitle.Gravity = value;
            }

        }// end public method

        public GravityFlags MessageAlignment
        {
            set
            {
                if (m_tvMessage != null)
                    m_tvMessage.Gravity = value;
            }

        }// end public method

        /// <summary>
        /// Replaces any earlier callback, so only the last value set is called.
        /// </summary>
        public Action<bool> ButtonAction
        {
            set
            {
                m_ButtonAction = value;
            }

        } // end public method


        public string Title
        {
            set
            {

                if (m_tvTitle != null)
                    m_tvTitle.Text = value;

            }

            get
            {
                // Returns the TextView's current text, which is empty until Title is set.
                return m_tvTitle != null ? m_tvTitle.Text : null;
            }

        }// end public method

        public string Message
        {
            set
            {

                if (m_tvMessage != null)
                    m_tvMessage.Text = value;

            }

            get
            {
                return m_tvMessage != null ? m_tvMessage.Text : null;
            }


        }// end public method

        /// <summary>
        /// Sets the title's text color, which BuildMessageBox leaves at the default.
        /// </summary>
        public Color TitleColor
        {
            set
            {

                if (m_tvTitle != null)
                    m_tvTitle.SetTextColor(value);

            }

        }// end public method

        public Color MessageColor
        {
            set
            {
                if (m_tvMessage != null)
                    m_tvMessage.SetTextColor(value);

            }

        }// end public method


        /// <summary>
        /// Casts whatever the current background is, so after Gradient has replaced it, this call
        /// recolors the caller's drawable object in place.
        /// </summary>
        public Color BackgroundColor
        {
            set
            {
                ((GradientDrawable)this.Background).SetColor(value);
            }

        }// end public method


        /// <summary>
        /// Write-only. It replaces the whole card background, corners and stroke included, with the
        /// given drawable, and BackgroundColor then edits that drawable.
        /// </summary>
        public GradientDrawable Gradient
        {
            set
            {
                this.Background = value;
            }

        }// end public method


        /// <summary>
        /// Sets OK's background to the caller's drawable as given. Passing the same instance to
        /// CancelButtonBackground makes both buttons share one mutable object.
        /// </summary>
        public GradientDrawable OKButtonBackground
        {
            set
            {
                if (m_btnOK != null && m_btnCancel != null)
                {
                    m_btnOK.Background = value;
                }

            }

        }// end public method

        /// <summary>
        /// Sets Cancel's background to the given drawable, leaving OK's unchanged.
        /// </summary>
        public GradientDrawable CancelButtonBackground
        {
            set
            {
                if (m_btnOK != null && m_btnCancel != null)
                {
                    m_btnCancel.Background = value;
                }

            }

        }// end public method

        /// <summary>
        /// Gives both buttons one shared new drawable with rounded corners and no stroke, replacing
        /// the separate drawables and their borders made during building.
        /// </summary>
        public Color ButtonBackgroundColor
        {
            set
            {
                if (m_btnOK != null && m_btnCancel != null)
                {

                    m_btnOK.SetBackgroundColor(value);
                    m_btnCancel.SetBackgroundColor(value);

                    GradientDrawable gradientDrawable = new GradientDrawable();

                    float cornerRadius = (m_context.ApplicationContext as AppDelegate).DPToPixels(8);
                    // Four corners, each with an equal x and y radius, which gives uniformly
                    // rounded corners.
                    float[] radii = new float[8] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius };

                    gradientDrawable.SetCornerRadii(radii);
                    gradientDrawable.SetColor(value);

                    m_btnOK.Background = gradientDrawable;
                    m_btnCancel.Background = gradientDrawable;

                }

            }

        }// end public method

        /// <summary>
        /// Recolors both button labels together.
        /// </summary>
        public Color ButtonTextColor
        {
            set
            {
                if (m_btnOK != null && m_btnCancel != null)
                {

                    m_btnOK.SetTextColor(value);
                    m_btnCancel.SetTextColor(value);
                }
            }

        }// end public method

        /// <summary>
        /// Uses Gone rather than Invisible, so OK and the gap take no space and Cancel moves to the
        /// middle of the centered row. For example, setting this to false while Cancel is visible
        /// leaves one centered button.
        /// </summary>
        public bool OKButtonVisible
        {
            set
            {
                if (value)
                {
                    m_btnOK.Visibility = ViewStates.Visible;
                    m_ButtonSpacer.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_btnOK.Visibility = ViewStates.Gone;
                    m_ButtonSpacer.Visibility = ViewStates.Gone;
                }
            }
        } // end func

        /// <summary>
        /// Hides only Cancel. The gap stays unless OKButtonVisible hides it too.
        /// </summary>
        public bool CancelButtonVisible
        {
            set
            {

                if (value)
                    m_btnCancel.Visibility = ViewStates.Visible;
                else
                    m_btnCancel.Visibility = ViewStates.Gone;
            }

        }// end func

        /// <summary>
        /// Both button labels start empty, so callers set them before showing the box.
        /// </summary>
        public string OKButtonText
        {
            set
            {

                if (m_btnOK != null)
                    m_btnOK.Text = value;

            }

            get
            {
                return m_btnOK != null ? m_btnOK.Text : null;
            }

        }// end public method

        /// <summary>
        /// Reads and writes Cancel's label directly on its TextView.
        /// </summary>
        public string CancelButtonText
        {
            set
            {

                if (m_btnCancel != null)
                    m_btnCancel.Text = value;

            }

            get
            {
                return m_btnCancel != null ? m_btnCancel.Text : null;
            }

        }// end public method


    }

} // end namespace
