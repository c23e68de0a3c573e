/*
 * Shows the items of the first menu in a RecyclerView, one cell per item, each rendered as an HTML
 * page in a WebView. When GroupID is null or empty, every item of every group counts, in group
 * order; otherwise only items of groups whose UID equals GroupID count. ItemCount and
 * OnBindViewHolder walk the items in that same order, so a position lands on the same item in
 * both. Setting GroupID refreshes the list. Each cell has a transparent view over its WebView that
 * takes taps and raises ItemTapped.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace ixnolor
{
	public class SpecialDataAdapter : RecyclerView.Adapter
	{
		Activity m_context;
		/// <summary>
		/// Only m_menus[0] is read, so the list must hold at least one menu.
		/// </summary>
		List<Menu> m_menus;
		string m_sGroupID;
		LinearLayoutManager m_llm;

		public delegate void TapEventHandler();

		/// <summary>
		/// Raised with no arguments when any cell is tapped. It is invoked without a null check, so
		/// a handler must be attached before the first tap.
		/// </summary>
		public event TapEventHandler ItemTapped;

		public SpecialDataAdapter(Activity context, List<Menu> menu, LinearLayoutManager llm)
		{
			m_context = context;
			m_llm = llm;
			m_menus = menu;
		}

		/// <summary>
		/// Setting the filter calls NotifyDataSetChanged, so the list recounts and rebinds under
		/// the new filter.
		/// </summary>
		public String GroupID 
		{
			get 
			{	
				return m_sGroupID;
			}
			set
			{
				m_sGroupID = value;
				NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Counts the items the filter admits. Groups A with 3 items and B with 2 give 5 when
		/// GroupID is empty and 2 when it equals B's UID; if several groups share that UID, they
		/// are all counted.
		/// </summary>
		public override int ItemCount
		{
			get
			{
				int iCount = 0;

				if (String.IsNullOrEmpty(m_sGroupID))
				{
					foreach(MenuItemGroup group in m_menus[0].MenuItemGroups)
					{
						foreach (MenuItem item in group.MenuItems)
						{
							iCount++;
						}
					}
				}
				else
				{
					foreach(MenuItemGroup group in m_menus[0].MenuItemGroups)
					{
						if (group.UID.Equals(m_sGroupID))
						{
							foreach (MenuItem item in group.MenuItems)
							{
								iCount++;
							}
						}
					}
				}

				return iCount;
			}
		}

		/// <summary>
		/// Maps position back to an item by counting items in ItemCount's order until iCounter
		/// reaches position, then renders that item and stops. Unfiltered, position 3 with groups
		/// of 3 and 2 items lands on the second group's first item. A position past the end binds
		/// nothing.
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{			
			bool bFound = false;
			int iCounter = 0;

			if (String.IsNullOrEmpty(m_sGroupID))
			{
				foreach(MenuItemGroup group in m_menus[0].MenuItemGroups)
				{
					foreach(MenuItem item in group.MenuItems)
					{
						if (iCounter == position)
						{
							// Template for items with an image: the image across the full width on
							// top, then the name, the group and a description cut to three lines
							// by -webkit-line-clamp, inside a block padded 10px.
							string html = "<style>" + 
								"body {" + 
								"    margin: 0;" + 
								"    padding: 0;" +
								"    font-family: Helvetica, Arial, 'sans-serif';" +
								"    display: flex;" +
								"}" +
								"p {" +
								"    padding: 0px;" +
								"    margin: 0px;" +
								"}" +
								".container .image {" + 
								"    display: flex;" +
								"    width:100%;" + 
								"    justify-content: center;" +
								"    align-content: center;" +
								"    align-items: center;" +
								"}" + 
								" /* OLD .image {" +
								" height:30vh;" +
								" overflow: hidden;" +
								" } */" + 
								"    .image img {" + 
								"        width:100%;" + 
								"        height:auto;" + 
								"    }" +
								".name {" +
								"    width: 100%;" + 
								"    font-size: 1.4em;" +
								"    font-weight: bold;" +
								"    margin-top: 0;" +
								"}" +
								".group {" +
								"    width: 100%;" + 
								"    font-size: 1em;" +
								"    font-weight: bold;" +
								"    margin-top: -4px;" +
								"}" +
								".desc {" +
								"    width: 100%;" + 
								"    font-size: 1em;" +
								"    line-height: 1.3em;" +
								"    margin-top: 10px;" +
								"}" +
								".line-clamp-3 {" + 
								"    display: -webkit-box;" + 
								"    -webkit-line-clamp: 3;" + 
								"    -webkit-box-orient: vertical;" +
								"    overflow: hidden;" +
								"}" +
								".body-content {" + 
								"    padding: 10px;" + 
								"}" + 
								"</style>" + 
								"<body>" + 
								"<div class='container'>" + 
								"  <div class='image'>{{image}}</div>" + 
								"  <div class='body-content'>" + 
								"    <div class='name'>{{name}}</div>" + 
								"    <div class='group'>{{group}}</div>" + 
								"    <div class='desc'>" + 
								"      <p class='line-clamp-3'>{{description}}</p>" + 
								"    </div>" + 
								"  </div>" + 
								"</div>" + 
								"</body>";
														 
							// Template for items without an image: the whole body is padded 10px
							// and the description is not clamped.
							string html_wo_img = "<style>" +
								"body {" +
								"margin: 0;" +
								"padding: 10px;" +
								"font-family: Helvetica, Arial, 'sans-serif';" +
								"}" +
								"p {" +
								"padding: 0px;" +
								"margin: 0px;" +
								"}" +
								".container .image {" +
								"display: flex;" +
								"justify-content: center;" +
								"align-content: center;" +
								"align-items: center;" +
								"}" +
								".image {" +
								"height:30vh;" +
								"overflow: hidden;" +
								"}" +
								".image > img {" +
								"height: auto;" +
								"width: 100%;" +
								"}" +
								".name {" +
								"width: 100%;" +
								"font-size: 1.4em;" +
								"font-weight: bold;" +
								"margin-top: 10px;" +
								"}" +
								".group {" +
								"width: 100%;" +
								"font-size: 1em;" +
								"font-weight: bold;" +
								"margin-top:-4px;" +
								"}" +
								".desc {" +
								"width: 100%;" +
								"font-size: 1em;" +
								"line-height:1.3em;" +
								"margin-top:10px;" +
								"}" +
								"</style>" +
								"<body>" +
								"<div class='container'>" +
								"<div class='image'>{{image}}</div>" +
								"<div class='name'>{{name}}</div>" +
								"<div class='group'>{{group}}</div>" +
								"<div class='desc'>{{description}}</div>" +
								"</div>" + 
								"</body>";
							
							// Choosing the template by image count needs MenuItemImages to be
							// non-null.
							string s = item.MenuItemImages.Count == 0 ? html_wo_img : html;
								
							// String.Replace with a null value removes the placeholder, so a null
							// name or description leaves that block empty; a null or empty group
							// description also becomes empty text.
							string s_final = s
								.Replace("{{name}}", item.MenuItemName)
								.Replace("{{group}}", String.IsNullOrEmpty(group.MenuGroupDescription) ? "" : group.MenuGroupDescription)
								.Replace("{{description}}", item.MenuItemDescription)
								.Replace("{{price}}", (!String.IsNullOrEmpty(item.MenuItemPrice)) ? item.MenuItemPrice : "");
							
							if (item.MenuItemImages != null && item.MenuItemImages.Count > 0)
							{
								// Only the first image is shown, inlined as a data URI built from
								// its type and Base64 text; type png, for example, gives
								// data:image/png;base64, followed by the data.
								s_final = s_final.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + item.MenuItemImages[0].Base64Type + ";base64, " + item.MenuItemImages[0].Base64 + "' />");
							}
							else
							{
								s_final = s_final.Replace("{{image}}", "");
							}
							
							DataViewHolder vh = (DataViewHolder)holder;
							// The page is loaded as a string with no base URL, so everything it
							// shows must be inline, as the data URI image is.
							vh.wv.LoadDataWithBaseURL(null, s_final, "text/html", "utf-8", null);
							bFound = true;
							break;
						}
						iCounter++;
					}
					
					if (bFound) 
						break;
				}
			}
			else
			{
				// Filtered: iCounter advances only inside groups whose UID matches, as in
				// ItemCount, so position 0 is the first item of the first matching group. The
				// templates and filling below are the same as in the unfiltered branch.
				foreach(MenuItemGroup group in m_menus[0].MenuItemGroups)
				{
					if (group.UID.Equals(m_sGroupID))
					{
						foreach(MenuItem item in group.MenuItems)
						{
							if (iCounter == position)
							{
								string html = "<style>" + 
									"body {" + 
									"    margin: 0;" + 
									"    padding: 0;" +
									"    font-family: Helvetica, Arial, 'sans-serif';" +
									"    display: flex;" +
									"}" +
									"p {" +
									"    padding: 0px;" +
									"    margin: 0px;" +
									"}" +
									".container .image {" + 
									"    display: flex;" +
									"    width:100%;" + 
									"    justify-content: center;" +
									"    align-content: center;" +
									"    align-items: center;" +
									"}" + 
									" /* OLD .image {" +
									" height:30vh;" +
									" overflow: hidden;" +
									" } */" + 
									"    .image img {" + 
									"        width:100%;" + 
									"        height:auto;" + 
									"    }" +
									".name {" +
									"    width: 100%;" + 
									"    font-size: 1.4em;" +
									"    font-weight: bold;" +
									"    margin-top: 0;" +
									"}" +
									".group {" +
									"    width: 100%;" + 
									"    font-size: 1em;" +
									"    font-weight: bold;" +
									"    margin-top: -4px;" +
									"}" +
									".desc {" +
									"    width: 100%;" + 
									"    font-size: 1em;" +
									"    line-height: 1.3em;" +
									"    margin-top: 10px;" +
									"}" +
									".line-clamp-3 {" + 
									"    display: -webkit-box;" + 
									"    -webkit-line-clamp: 3;" + 
									"    -webkit-box-orient: vertical;" +
									"    overflow: hidden;" +
									"}" +
									".body-content {" + 
									"    padding: 10px;" + 
									"}" + 
									"</style>" + 
									"<body>" + 
									"<div class='container'>" + 
									"  <div class='image'>{{image}}</div>" + 
									"  <div class='body-content'>" + 
									"    <div class='name'>{{name}}</div>" + 
									"    <div class='group'>{{group}}</div>" + 
									"    <div class='desc'>" + 
									"      <p class='line-clamp-3'>{{description}}</p>" + 
									"    </div>" + 
									"  </div>" + 
									"</div>" + 
									"</body>";
								
								string html_wo_img = "<style>" +
									"body {" +
									"margin: 0;" +
									"padding: 10px;" +
									"font-family: Helvetica, Arial, 'sans-serif';" +
									"}" +
									"p {" +
									"padding: 0px;" +
									"margin: 0px;" +
									"}" +
									".container .image {" +
									"display: flex;" +
									"justify-content: center;" +
									"align-content: center;" +
									"align-items: center;" +
									"}" +
									".image {" +
									"height:30vh;" +
									"overflow: hidden;" +
									"}" +
									".image > img {" +
									"height: auto;" +
									"width: 100%;" +
									"}" +
									".name {" +
									"width: 100%;" +
									"font-size: 1.4em;" +
									"font-weight: bold;" +
									"margin-top: 10px;" +
									"}" +
									".group {" +
									"width: 100%;" +
									"font-size: 1em;" +
									"font-weight: bold;" +
									"margin-top:-4px;" +
									"}" +
									".desc {" +
									"width: 100%;" +
									"font-size: 1em;" +
									"line-height:1.3em;" +
									"margin-top:10px;" +
									"}" +
									"</style>" +
									"<body>" +
									"<div class='container'>" +
									"<div class='image'>{{image}}</div>" +
									"<div class='name'>{{name}}</div>" +
									"<div class='group'>{{group}}</div>" +
									"<div class='desc'>{{description}}</div>" +
									"</div>" +
									"</body>";
								
								string s = item.MenuItemImages.Count == 0 ? html_wo_img : html;
									
								string s_final = s
									.Replace("{{name}}", item.MenuItemName)
									.Replace("{{group}}", String.IsNullOrEmpty(group.MenuGroupDescription) ? "" : group.MenuGroupDescription)
									.Replace("{{description}}", item.MenuItemDescription)
									.Replace("{{price}}", (!String.IsNullOrEmpty(item.MenuItemPrice)) ? item.MenuItemPrice : "");
								
								if (item.MenuItemImages != null && item.MenuItemImages.Count > 0)
								{
									s_final = s_final.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + item.MenuItemImages[0].Base64Type + ";base64, " + item.MenuItemImages[0].Base64 + "' />");
								}
								else
								{
									s_final = s_final.Replace("{{image}}", "");
								}
								
								DataViewHolder vh = (DataViewHolder)holder;
								vh.wv.LoadDataWithBaseURL(null, s_final, "text/html", "utf-8", null);
								bFound = true;
								break;
							}
							iCounter++;
						}
						
						if (bFound) 
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sizes each cell from the parent's drawing rectangle, inset 5% on every side. A 1000×2000
		/// parent gives offsets of 50 and 100 and a 900×1800 WebView placed at (50, 100). The outer
		/// layout matches the parent, so each cell is as large as the list.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			Rect bounds = new Rect();
			parent.GetDrawingRect(bounds);

			float xOffset = 0.05f;
			float yOffset = 0.05f;

			int iOffsetWidth = (int)(bounds.Width() * xOffset);
			int iOffsetHeight = (int)(bounds.Height() * yOffset);

			RelativeLayout rl = new RelativeLayout(m_context);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor(Color.Transparent);

			WebView wv = new WebView(m_context);
			wv.SetBackgroundColor(Color.White);
			RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(bounds.Width() - (2 * iOffsetWidth), bounds.Height() - (2 * iOffsetHeight));
			rlp.LeftMargin = iOffsetWidth;
			rlp.TopMargin = iOffsetHeight;
			wv.LayoutParameters = rlp;
			// Id 1 is the id DataViewHolder looks up to find this WebView.
			wv.Id = 1;

			rl.AddView(wv);

			// A transparent clickable view with the same layout parameters as the WebView. It is
			// added after the WebView, so it lies on top and takes the taps that raise ItemTapped
			// instead of the page.
			View viewMiddle = new View(m_context);
			viewMiddle.SetBackgroundColor(Color.Transparent);
			viewMiddle.LayoutParameters = rlp;
			viewMiddle.Clickable = true;
			viewMiddle.Click += (sender, e) =>
			{
				int iPosition = m_llm.FindFirstVisibleItemPosition();
				ItemTapped();
			};

			rl.AddView(viewMiddle);

			DataViewHolder holder = new DataViewHolder(rl);
			return holder;
		}
	}
}
