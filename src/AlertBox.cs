/*
 * Builds two card-style popups entirely in code: AlertBox shows a message above a row holding one
 * tappable button, and StatusBox shows a title and a message with an optional spinner. Each
 * constructor stores the context and builds the whole view tree at once, so the child views the
 * properties touch exist from construction on. The properties are thin, mostly write-only setters
 * that act directly on those child views. AlertBox passes a tap to whatever action was assigned
 * most recently, and an empty button text swaps the button for a spinner.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace ixnolor
{
	public class AlertBox : CardView
	{
		/// <summary>
		/// Kept so that later setters can create views and reach the DPToPixels and GetColorFromRGB
		/// helpers through the application object cast to AppDelegate.
		/// </summary>
		Context m_context;
		TextView m_tvMessage;
		TextView m_btnOK;
		LinearLayout m_bl;

		/// <summary>
		/// Invoked on each button tap; while it is null a tap does nothing.
		/// </summary>
		Action m_ButtonAction;

		public AlertBox(Context context) : base(context)
		{
			m_context = context;
			BuildAlertBox();
		}

		void BuildAlertBox()
		{
			// The root uses FrameLayout parameters because CardView is a FrameLayout. From top to
			// bottom it stacks a 10 dp spacer, the message, a 14 dp spacer and the button row.
			LinearLayout ll = new LinearLayout(m_context)
			{
				LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent,
																FrameLayout.LayoutParams.MatchParent),
				Orientation = Orientation.Vertical
			};

			ll.SetBackgroundColor(Color.Transparent);
			// This padding is in raw pixels, unlike the spacers and button padding, which go
			// through DPToPixels.
			ll.SetPadding(24, 24, 24, 24);

			View v = new View(m_context);
			v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(10));
			ll.AddView(v);

			m_tvMessage = new TextView(m_context);
			m_tvMessage.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			m_tvMessage.SetBackgroundColor(Color.Transparent);
			m_tvMessage.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			ll.AddView(m_tvMessage);

			v = new View(m_context);
			v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(14));
			ll.AddView(v);

			LinearLayout ll2 = new LinearLayout(m_context);
			ll2.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			ll2.Orientation = Orientation.Horizontal;
			ll2.SetGravity(GravityFlags.CenterHorizontal);
			ll.AddView(ll2);
			// Kept so OKButtonText can later add a spinner to this row.
			m_bl = ll2;

			GradientDrawable gd = new GradientDrawable();
			float radiusMI = ((AppDelegate)m_context.ApplicationContext).DPToPixels(4);
			gd.SetCornerRadius(radiusMI);
			gd.SetColor(Color.LightGray);

			m_btnOK = new TextView(m_context);
			m_btnOK.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
			m_btnOK.Clickable = true;
			m_btnOK.SetPadding((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12), (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8),
							                   (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12), (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8));

			// This replaces the LightGray fill set above, so the button ends up with a CCCCCC
			// fill, a 2 dp black outline and 4 dp rounded corners.
			gd.SetColor((int)((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("CCCCCC"));
			gd.SetStroke((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(2), ((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000"));
			m_btnOK.SetTextColor(((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("000000"));
			m_btnOK.Background = gd;
			// The field is read when the tap happens, so an action assigned after construction
			// still takes effect.
			m_btnOK.Click += (a,b) => { m_ButtonAction?.Invoke(); };
			ll2.AddView(m_btnOK);

			AddView(ll);
		}

		public Android.Views.GravityFlags MessageAlignment
		{
			set { if (m_tvMessage != null) m_tvMessage.Gravity = value; }
		}

		public Action ButtonAction
		{
			set
			{
				m_ButtonAction = value;
			}
		}

		public string Message
		{
			// The view is created in the constructor, so in practice this returns the current
			// text.
			get { return (m_tvMessage != null) ? m_tvMessage.Text : null; }
			set { if (m_tvMessage != null) m_tvMessage.Text = value; }
		}

		public Android.Graphics.Color MessageColor
		{
			set { if (m_tvMessage != null) m_tvMessage.SetTextColor(value);	}
		}

		public Android.Graphics.Color BackgroundColor
		{
			set {  SetCardBackgroundColor(value); }
		}

		
		/// <summary>
		/// The final background is a new rounded drawable with only this fill. The 2 dp outline
		/// from construction is therefore dropped, and the earlier SetBackgroundColor result is
		/// replaced at once by the drawable.
		/// </summary>
		public Android.Graphics.Color ButtonBackgroundColor
		{
			set 
			{
				if (m_btnOK != null)
				{
					m_btnOK.SetBackgroundColor(value);
					GradientDrawable gd = new GradientDrawable();
					float radiusMI = ((AppDelegate)m_context.ApplicationContext).DPToPixels(4);
					gd.SetCornerRadius(radiusMI);
					gd.SetColor(value);
					m_btnOK.Background = gd;
				}
			}
		}

		public Android.Graphics.Color ButtonTextColor
		{
			set { if (m_btnOK != null) m_btnOK.SetTextColor(value); }
		}

		public string OKButtonText
		{
			get { return (m_btnOK != null) ? m_btnOK.Text : null; }
			set
			{
				if (m_btnOK != null)
					m_btnOK.Text = value;

				// Null or empty text hides the button and appends a 24 dp spinner tinted CCCCCC to
				// the row. A later non-empty value sets the text but neither shows the button
				// again nor removes the spinner, and each further empty value adds one more
				// spinner.
				if (string.IsNullOrEmpty(value))
				{
					m_btnOK.Visibility = ViewStates.Gone;
					ProgressBar pb = new ProgressBar(m_context);
					pb.LayoutParameters = new LinearLayout.LayoutParams((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(24), (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(24));
					pb.SetBackgroundColor(Color.Transparent);
					pb.IndeterminateDrawable.SetColorFilter(((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("CCCCCC"), PorterDuff.Mode.SrcIn);
					m_bl.AddView(pb);
				}
			}
		}
	}

	/// <summary>
	/// A card with a title, a centered message and, when bShowPB is true, a spinner. It has no
	/// button and no tap handling.
	/// </summary>
	public class StatusBox : CardView
	{
		Context m_context;
		TextView m_tvTitle;
		TextView m_tvMessage;

		public StatusBox(Context context, bool bShowPB) : base(context)
		{
			m_context = context;
			BuildAlertBox(bShowPB);
		}

		void BuildAlertBox(bool bShowPB)
		{
			GradientDrawable gd = new GradientDrawable();
			float radiusMI = ((AppDelegate)m_context.ApplicationContext).DPToPixels(12);
			gd.SetCornerRadii(new float[] { radiusMI, radiusMI, radiusMI, radiusMI, radiusMI, radiusMI, radiusMI, radiusMI });
			gd.SetColor(Color.DarkGray);
			// The card stays dark gray until BackgroundColor is set.
			SetCardBackgroundColor(Color.DarkGray);

			LinearLayout ll = new LinearLayout(m_context)
			{
				LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent,
																FrameLayout.LayoutParams.MatchParent),
				Orientation = Orientation.Vertical
			};

			ll.SetBackgroundColor(Color.Transparent);
			ll.SetPadding(24, 24, 24, 24);

			m_tvTitle = new TextView(m_context);
			m_tvTitle.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			m_tvTitle.SetBackgroundColor(Color.Transparent);
			// The title is 20 sp, slightly larger than the 16 sp message below it.
			m_tvTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
			ll.AddView(m_tvTitle);

			View v = new View(m_context);
			v.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(10));
			ll.AddView(v);

			m_tvMessage = new TextView(m_context);
			m_tvMessage.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			m_tvMessage.Gravity = GravityFlags.Center;
			m_tvMessage.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
			ll.AddView(m_tvMessage);

			// The spinner is decided only here; no property adds or removes it after construction.
			if (bShowPB)
			{
				ProgressBar pb = new ProgressBar(m_context);
				pb.Indeterminate = true;
				// A 36 by 36 dp box with a 24 dp gap above it, centered horizontally in the
				// vertical layout.
				LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(36), (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(36));
				lp.TopMargin = (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(24);
				lp.Gravity = GravityFlags.CenterHorizontal;
				pb.LayoutParameters = lp;
				pb.SetMinimumWidth((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(4));
				// SrcIn keeps the spinner's shape and replaces its colors with CCCCCC.
				pb.IndeterminateDrawable.SetColorFilter(((AppDelegate)m_context.ApplicationContext).GetColorFromRGB("CCCCCC"), PorterDuff.Mode.SrcIn);
				ll.AddView(pb);
			}

			AddView(ll);
		}

		public Android.Views.GravityFlags TitleAlignment
		{
			set { if (m_tvTitle != null) m_tvTitle.Gravity = value; }
		}

		public Android.Views.GravityFlags MessageAlignment
		{
			set { if (m_tvMessage != null) m_tvMessage.Gravity = value; }
		}

		public string Title
		{
			get { return (m_tvTitle != null) ? m_tvTitle.Text : null; }
			set { if (m_tvTitle != null) m_tvTitle.Text = value; }
		}

		public string Message
		{
			get { return (m_tvMessage != null) ? m_tvMessage.Text : null; }
			set { if (m_tvMessage != null) m_tvMessage.Text = value; }
		}

		public Android.Graphics.Color TitleColor
		{
			set { if (m_tvTitle != null) m_tvTitle.SetTextColor(value); }
		}

		public Android.Graphics.Color MessageColor
		{
			set { if (m_tvMessage != null) m_tvMessage.SetTextColor(value); }
		}

		public Android.Graphics.Color BackgroundColor
		{
			set { SetCardBackgroundColor(value); }
		}
	}

}
