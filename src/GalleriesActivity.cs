/*
 * Shows the images of one gallery from an image module as a vertical list of full-width rows, with
 * a bottom-bar button that slides up a panel listing every gallery of the module. m_iCurrent picks
 * the gallery in m_im.Galleries. Choosing a panel entry finds that gallery by title, puts a new
 * GalleryAdapter into the list and relabels the bar button. The panel opens and closes by moving
 * it by its own height, 50dp per gallery, with m_bInAnimation set while each slide runs. The back
 * key closes an open panel before it closes the activity, and tapping a row whose image has a
 * YouTube ID opens that video's watch page.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ixnolor
{
	[Android.App.Activity (Label = "GalleriesActivity", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class GalleriesActivity : BaseActivity
	{
		/// <summary>
		/// Module whose Galleries list feeds both the list and the gallery panel.
		/// </summary>
		ImageModule m_im;
		StickyListHeaders.StickyListHeadersListView m_lv;
		/// <summary>
		/// Index into m_im.Galleries of the gallery on screen; it starts at 0, and only a panel
		/// entry changes it.
		/// </summary>
		int m_iCurrent;
		
		RelativeLayout m_menu;
		/// <summary>
		/// True from the start of a panel slide until its end action runs. The bar button ignores
		/// clicks meanwhile, because each slide moves the panel by a relative offset and a second
		/// slide started partway through would add to it.
		/// </summary>
		bool m_bInAnimation;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			string captioncolor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			string backgroundcolor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;
			
			int iTopMargin = (int)((AppDelegate)this.Application).DPToPixels(30);
			
			RelativeLayout rl = new RelativeLayout(this);
			rl.SetFitsSystemWindows(true);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(backgroundcolor));
			
			rl.AddView(CreateTitleBar(() => true));
			
			// The cast expects the module with m_sModuleID to be an ImageModule. It must be set
			// here, because the adapter and both menu builders below read its galleries.
			m_im = (ImageModule)((AppDelegate)this.Application).AppData.GetModuleById(m_sModuleID);
			
			m_lv = new StickyListHeaders.StickyListHeadersListView(this);
			RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			// Stretches the list between the views with ids 1 and 3, so the bars added to this
			// layout must keep those ids.
			rlp.AddRule(LayoutRules.Below, 1);
			rlp.AddRule(LayoutRules.Above, 3);
			m_lv.LayoutParameters = rlp;
			m_lv.Divider = new ColorDrawable(Color.Transparent);
			m_lv.DividerHeight = (int)((AppDelegate)this.Application).DPToPixels(2);
			
			GalleryAdapter ga = new GalleryAdapter(this, m_im.Galleries[m_iCurrent]);
			
			m_lv.Adapter = ga;
			
			// e.Position indexes the current gallery's Images, the same order GalleryAdapter shows
			// them in. Rows without a YouTube ID ignore taps; the others open the watch URL
			// through an ACTION_VIEW intent, and the system picks the app.
			m_lv.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e) {		
				Image img = m_im.Galleries[m_iCurrent].Images[e.Position];
				if (!String.IsNullOrEmpty(img.YouTubeID))
				{
					string url = "https://www.youtube.com/watch?v=" + img.YouTubeID;
					var uri = Android.Net.Uri.Parse(url);
					var intent = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				}
			};
			
			rl.AddView(m_lv);
			
			// CreateMenuMenu must run first, because the bar button's handler reads m_menu. Adding
			// the bar after the panel also draws the bar over it, so the panel seems to come out
			// from behind the bar.
			CreateMenuMenu(rl);
			CreateMenu (rl);
			
			SetContentView(rl);

		}

		/// <summary>
		/// With the panel open, back slides it down by its full height and hides it at the end; 4
		/// galleries, for example, give 200dp. Otherwise the activity finishes with the reverse
		/// slide transition.
		/// </summary>
		public override void OnBackPressed()
		{
			if (m_menu.Visibility == ViewStates.Visible)
			{
				int iSize = m_im.Galleries.Count;
				int iTotalHeight = (int)(iSize * ((AppDelegate)this.Application).DPToPixels(50));
				
				m_bInAnimation = true;
				m_menu.Animate().TranslationYBy(iTotalHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
				{
					m_bInAnimation = false;
					m_menu.Visibility = ViewStates.Gone;
				}));
			}
			else
			{
				Finish();
				OverridePendingTransition(Resource.Animation.anim_back_from_left, Resource.Animation.anim_back_to_right);
			}
		}

		/// <summary>
		/// Builds the bottom bar with one button labelled with the current gallery's title; id 5
		/// lets the panel entries find and relabel it.
		/// </summary>
		public void CreateMenu (RelativeLayout rl)
		{
			string captioncolor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			
			RelativeLayout rlBottom = CreateRelativeToolbar();
			
			Button MenuBtn = CreateBottomBarButton(true);
			MenuBtn.TextAlignment = Android.Views.TextAlignment.Center;
			MenuBtn.Text = m_im.Galleries[m_iCurrent].Title;
			MenuBtn.Id = 5;
			// Toggles the panel. iTotalHeight uses the same formula as the panel height in
			// CreateMenuMenu, so opening moves the panel from its parked offset up to 0 and
			// closing moves it back. The panel is made Visible before the upward slide, so the
			// movement is seen, and set to Gone only after the downward slide ends.
			MenuBtn.Click += (sender, e) => 
			{
				if (m_bInAnimation)
					return;
				
				int iSize = m_im.Galleries.Count;
				int iTotalHeight = (int)(iSize * ((AppDelegate)this.Application).DPToPixels(50));

				if (m_menu.Visibility == ViewStates.Gone)
				{
					m_bInAnimation = true;
					m_menu.Visibility = ViewStates.Visible;
					m_menu.Animate().TranslationYBy(0-iTotalHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_bInAnimation = false;
					}));
				}
				else
				{
					m_bInAnimation = true;
					m_menu.Animate().TranslationYBy(iTotalHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_bInAnimation = false;
						m_menu.Visibility = ViewStates.Gone;
					}));
				}
			};
			
			rlBottom.AddView(MenuBtn);

			rl.AddView(rlBottom);
		}

		/// <summary>
		/// Builds the gallery panel: half the display width, 50dp tall per gallery, aligned left
		/// above view id 3, with one button per gallery stacked in a vertical LinearLayout.
		/// </summary>
		public void CreateMenuMenu(RelativeLayout parent)
		{
			string captioncolor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			string toolbarcolor = null;
			
			// If reading the toolbar color throws, for instance when no theme entry has that key,
			// the fixed color #006600 is used instead.
			try {
				toolbarcolor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
			} catch (Exception) {
				toolbarcolor = "#006600";
			}
			
			RelativeLayout rl = new RelativeLayout(this);
			
			int iSize = m_im.Galleries.Count;
			
			int iTotalHeight = (int)(iSize * ((AppDelegate)this.Application).DPToPixels(50));
			
			// The panel height is the sum of its button heights, e.g. 3 galleries × 50dp = 150dp,
			// so every entry fits without scrolling.
			RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(((AppDelegate)this.Application).DisplayWidth/2, iTotalHeight);
            rlp.AddRule(LayoutRules.Above, 3);
            rlp.AddRule(LayoutRules.AlignParentLeft);
            rl.LayoutParameters = rlp;
			
			GradientDrawable shape = new GradientDrawable();
			
			float fRadius = ((AppDelegate)this.Application).DPToPixels(8);
			
			// GradientDrawable takes radius pairs for the top-left, top-right, bottom-right and
			// bottom-left corners, so only the top-right corner is rounded.
			shape.SetCornerRadii (new float[] { 0, 0, fRadius, fRadius, 0, 0, 0, 0});
            shape.SetColor((int)((AppDelegate)this.Application).GetColorFromRGB(toolbarcolor));
            rl.Background = shape;
            
			LinearLayout ll = new LinearLayout(this);			
			ll.Orientation = Orientation.Vertical;
			ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			
			rl.AddView (ll);

			foreach(ImageGallery sub in m_im.Galleries)
			{
				Button btn = new Button(this);
				rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)this.Application).DPToPixels(50));
	            btn.LayoutParameters = rlp;
				btn.SetBackgroundColor(Android.Graphics.Color.Transparent);
				btn.SetTextColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
				btn.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
	            btn.Text = sub.Title;
	            btn.SetPadding(12, 0, 0, 0);
	            btn.SetAllCaps(false);
	            btn.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;			
				// Picking a gallery closes the panel with the same downward slide as the back key,
				// then switches the list.
				btn.Click += (sender, e) => {
					m_bInAnimation = true;
					ViewPropertyAnimator anim = m_menu.Animate().TranslationYBy(iTotalHeight).SetDuration(250);
					anim.WithEndAction(new Java.Lang.Runnable(() => {
						m_bInAnimation = false;
						m_menu.Visibility = ViewStates.Gone;
					})); 
					
					string title = btn.Text;

					Button MenuBtn = FindViewById<Button>(5);
					MenuBtn.Text = title;
					
					// The gallery is matched by title, not by the button's index, so when titles
					// repeat the first gallery with that title is always chosen.
					for (int i = 0; i < m_im.Galleries.Count; i++)
					{
						if (m_im.Galleries[i].Title.Equals(title))
						{
							m_iCurrent = i;
							
							GalleryAdapter ga = new GalleryAdapter(this, m_im.Galleries[i]);
							
							m_lv.Adapter = ga;
							m_lv.DeferNotifyDataSetChanged();
							
							break;
						}
					}
				};
				
				ll.AddView(btn);
			}

			m_menu = rl;
			
			// The panel starts hidden and already shifted down by its own height, the offset that
			// the first open slides it back from.
			rl.Visibility = ViewStates.Gone;
			parent.AddView(rl);
			
			rl.Animate().TranslationY(iTotalHeight);
		}

		/// <summary>
		/// Lists one gallery's images. Every row shares header id 0 and every header view is zero
		/// height, so no header is seen.
		/// </summary>
		public class GalleryAdapter : BaseAdapter<Image>, StickyListHeaders.IStickyListHeadersAdapter
		{
			ImageGallery m_gallery;
			Android.App.Activity m_context;
			
			System.Collections.Generic.List<int> m_itemSection;
			int m_itemCount;

			public GalleryAdapter(Android.App.Activity context, ImageGallery gallery)
			{				
				m_gallery = gallery;

				m_context = context;
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public long GetHeaderId(int position)
			{
				return 0;
			}
			
			public override Image this[int position]
			{
				get { return m_gallery.Images[position]; }
			}

			public override int Count
			{
				get { return m_gallery.Images.Count;}
			}

			/// <summary>
			/// Walks the gallery to the image at position and scales its height to the display
			/// width. An 800×600 image on a 1080px display gets a factor of 1.35 and a row 810px
			/// tall. Width and Height are strings, and double.Parse throws on text that is not a
			/// number.
			/// </summary>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				RelativeLayout rl = (RelativeLayout)convertView;
				
				double imgWidth = 0, imgHeight = 0;
				string strTitle = null, strImage = null, strYouTube = null;

				bool bFound = false;
				
				int iCounter = 0;
				
				foreach(Image img in m_gallery.Images)
				{
					if (iCounter == position)
					{
						imgWidth = double.Parse(img.Width);
						imgHeight = double.Parse(img.Height);
						strTitle = img.Title?.Trim();
						strImage = img.Full;
						strYouTube = img.YouTubeID;
						
						double max = ((AppDelegate)m_context.Application).DisplayWidth / imgWidth;
						imgHeight = imgHeight * max;
						
						bFound = true;
					}
					
					iCounter++;
					
					if (bFound)
						break;
				}

				// When no recycled row is passed in, this builds one: a full-width image (id 100)
				// with a placeholder, a 72dp play icon (id 102) centred by equal margins, and a
				// 28dp half-transparent white caption strip (id 101) at the bottom. If 72dp is
				// 216px on a 1080px display, the side margins are (1080 − 216) / 2 = 432.
				if (rl == null)
				{
					rl = new RelativeLayout(m_context);
            		RelativeLayout.LayoutParams llp2 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)imgHeight);
            		rl.LayoutParameters = llp2;
            		
            		ImageView iVimg = new ImageView(m_context);
            		RelativeLayout.LayoutParams llp3 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)imgHeight);
			        llp3.AddRule(LayoutRules.AlignParentTop);
            		iVimg.LayoutParameters = llp3;
            		iVimg.SetScaleType(ImageView.ScaleType.FitXy);
            		iVimg.Id =  100;
            		iVimg.SetImageResource(Resource.Drawable.ic_action_picture);
            		rl.AddView(iVimg);
            		
            		ImageView imgControl = new ImageView(m_context);
            		int iYTSize = (int)((AppDelegate)m_context.Application).DPToPixels(72);
            		int iXMargin = (((AppDelegate)m_context.Application).DisplayWidth - iYTSize)/2;
            		int iYMargin = ((int)imgHeight - iYTSize) / 2;
            		llp3 = new RelativeLayout.LayoutParams(((int)((AppDelegate)m_context.Application).DPToPixels(72)), ((int)((AppDelegate)m_context.Application).DPToPixels(72)));
            		llp3.SetMargins(iXMargin, iYMargin, iXMargin, iYMargin);
            		imgControl.LayoutParameters = llp3;
            		imgControl.SetImageResource(Resource.Drawable.ytb);
            		imgControl.Id =  102;
            		rl.AddView(imgControl);
            		
            		TextView lbl = new TextView(m_context);
            		llp3 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, ((int)((AppDelegate)m_context.Application).DPToPixels(28)));
            		llp3.AddRule(LayoutRules.AlignParentBottom);
            		lbl.LayoutParameters = llp3;
            		lbl.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
            		lbl.Alpha = 0.5f;
            		lbl.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("000000"));
            		lbl.Id =  101;
            		lbl.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            		lbl.Text = strTitle;
            		rl.AddView(lbl);
				}
				
            	// A recycled row may come from an image of another height, so the row height, the
            	// image layout and the icon's vertical margins are set again on every call; the
            	// icon's horizontal margins keep their values from creation.
            	RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)imgHeight);
            	rl.LayoutParameters = rlp;
            	
				// The image is read from Personal/packages/<AppId>-v2/<Full> and decoded again on
				// each bind.
				string filename = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_context.Application).AppId + "-v2");		                   
				filename = System.IO.Path.Combine(filename, strImage);
				
				if (rl.FindViewById(100) != null)
				{
					RelativeLayout.LayoutParams llp3 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)imgHeight);
					llp3.AddRule(LayoutRules.AlignParentTop);
					rl.FindViewById<ImageView>(100).LayoutParameters = llp3;
					
					Bitmap bmp = BitmapFactory.DecodeFile(filename);
					rl.FindViewById<ImageView>(100).SetImageBitmap(bmp);
				}
				
				if (rl.FindViewById(102) != null)
				{
					RelativeLayout.LayoutParams llpYT = (RelativeLayout.LayoutParams)rl.FindViewById(102).LayoutParameters;
					llpYT.SetMargins(llpYT.LeftMargin, ((int)imgHeight - llpYT.Height) / 2, llpYT.RightMargin, ((int)imgHeight - llpYT.Height) / 2);

					if (!String.IsNullOrEmpty(strYouTube))
					{
						rl.FindViewById(102).Visibility = ViewStates.Visible;
					}
					else
					{
						rl.FindViewById(102).Visibility = ViewStates.Gone;
					}
				}
				
				if (rl.FindViewById(101) != null)
				{
					if (!String.IsNullOrEmpty(strTitle))
					{
						rl.FindViewById<TextView>(101).Text = " " + strTitle;
						
						rl.FindViewById(101).Visibility = ViewStates.Visible;
					}
					else
					{
						rl.FindViewById(101).Visibility = ViewStates.Gone;
					}
				}

				return rl;
			}
			
			public View GetHeaderView (int position, View convertView, ViewGroup parent)
			{
				View view = convertView;
				if (view == null) {
					view = new RelativeLayout (m_context);
					view.LayoutParameters = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, 0);
				}

				return view;
			}
		}
	}
}
