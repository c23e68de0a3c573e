/*
 * Makes a RecyclerView with a LinearLayoutManager, horizontal or vertical, page one card at a
 * time. FindSnapView picks the first visible card, FindTargetSnapPosition picks that card or the
 * next after a fling, and CalculateDistanceToFinalSnap scrolls the chosen card's leading edge to
 * the padding. OnRecycleScrollListener separately reports when the first visible card changes.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace ixnolor
{
	/// <summary>
	/// Snaps the start of a card to the start of the list, one card a page
	/// </summary>
	public class StartSnapHelper : SnapHelper
	{
		public override int[] CalculateDistanceToFinalSnap(RecyclerView.LayoutManager layoutManager, View targetView)
		{
			if (layoutManager.CanScrollHorizontally())
			{
				// For example, a card at Left 250 with PaddingLeft 16 needs a 234-pixel scroll; a
				// negative result scrolls back.
				return new int[] { targetView.Left - layoutManager.PaddingLeft, 0 };
			}
			return new int[] { 0, targetView.Top - layoutManager.PaddingTop };
		}

		public override View FindSnapView(RecyclerView.LayoutManager layoutManager)
		{
			LinearLayoutManager llm = layoutManager as LinearLayoutManager;
			if (llm == null)
			{
				return null;
			}
			int iFirst = llm.FindFirstVisibleItemPosition();
			if (iFirst == RecyclerView.NoPosition)
			{
				return null;
			}
			return llm.FindViewByPosition(iFirst);
		}

		public override int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY)
		{
			LinearLayoutManager llm = layoutManager as LinearLayoutManager;
			if (llm == null)
			{
				return RecyclerView.NoPosition;
			}
			int iFirst = llm.FindFirstVisibleItemPosition();
			int iVelocity = llm.CanScrollHorizontally() ? velocityX : velocityY;
			// Any positive velocity advances one card. Zero or negative velocity stays on the
			// first visible card, which, when moving backwards, is the partly shown previous one.
			// The result is clamped to 0 through ItemCount-1.
			int iTarget = iVelocity > 0 ? iFirst + 1 : iFirst;
			return Math.Max(0, Math.Min(iTarget, llm.ItemCount - 1));
		}
	}

	/// <summary>
	/// Raises ItemChanged when the first visible card changes
	/// </summary>
	public class OnRecycleScrollListener : RecyclerView.OnScrollListener
	{
		private LinearLayoutManager m_llm;
		/// <summary>
		/// Starts at 0, so scrolling while position 0 stays first raises nothing.
		/// </summary>
		private int m_iFirst = 0;

		public event Action ItemChanged;

		public OnRecycleScrollListener(LinearLayoutManager llm)
		{
			m_llm = llm;
		}

		public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
		{
			base.OnScrolled(recyclerView, dx, dy);
			int iFirst = m_llm.FindFirstVisibleItemPosition();
			if (iFirst != m_iFirst)
			{
				m_iFirst = iFirst;
				if (ItemChanged != null)
				{
					ItemChanged();
				}
			}
		}
	}
}
