// Stand-in for the Android Support v4 DrawerLayout (Android.Support.V4.Widget): a child whose layout
// params have Left/Start or Right/End gravity is a drawer. As on Android, a closed drawer is
// Invisible (so the screen print and taps skip it); opening shows it, and the slide ends on the
// next UI turn.
using System;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (IsDrawerView(child) && !IsOpen(child))
            {
                child.Visibility = ViewStates.Invisible;
            }
        }

        public void OpenDrawer(View drawerView)
        {
            CheckDrawerView(drawerView);
            LayoutParams lp = (LayoutParams)drawerView.LayoutParameters;
            drawerView.Visibility = ViewStates.Visible;
            lp.Opening = true;
            // Unlike the library, nothing slides over time: the drawer counts as open from the
            // next posted turn, and a CloseDrawer called before then cancels the opening.
            Host.Post(() =>
            {
                if (lp.Opening)
                {
                    lp.Opened = true;
                }
            });
        }

        public void CloseDrawer(View drawerView)
        {
            CheckDrawerView(drawerView);
            LayoutParams lp = (LayoutParams)drawerView.LayoutParameters;
            lp.Opening = false;
            Host.Post(() =>
            {
                if (!lp.Opening)
                {
                    lp.Opened = false;
                    drawerView.Visibility = ViewStates.Invisible;
                }
            });
        }

        public void CloseDrawers()
        {
            foreach (View v in Children.Where(c => IsDrawerView(c) && c.Visibility == ViewStates.Visible).ToList())
            {
                CloseDrawer(v);
            }
        }

        public bool IsDrawerOpen(View drawer)
        {
            CheckDrawerView(drawer);
            return IsOpen(drawer);
        }

        public bool IsDrawerVisible(View drawer)
        {
            CheckDrawerView(drawer);
            return drawer.Visibility == ViewStates.Visible;
        }

        // What DrawerLayout does with the Back key: an open drawer closes and takes the key.
        internal bool HandleBack()
        {
            bool bOpen = Children.Any(c => IsDrawerView(c) && c.Visibility == ViewStates.Visible);
            if (bOpen)
            {
                CloseDrawers();
            }
            return bOpen;
        }

        private static bool IsOpen(View child)
        {
            LayoutParams lp = child.LayoutParameters as LayoutParams;
            return lp != null && lp.Opened;
        }

        private static bool IsDrawerView(View child)
        {
            LayoutParams lp = child.LayoutParameters as LayoutParams;
            int iHorizontal = lp == null ? 0 : lp.Gravity & 7;
            return iHorizontal == (int)GravityFlags.Left || iHorizontal == (int)GravityFlags.Right;
        }

        private void CheckDrawerView(View drawerView)
        {
            if (drawerView == null || !IsDrawerView(drawerView))
            {
                throw new ArgumentException("View " + drawerView + " is not a sliding drawer");
            }
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, int gravity) : base(width, height) { Gravity = gravity; }

            public int Gravity { get; set; }
            internal bool Opened;
            internal bool Opening;
        }
    }
}
