/*
 * Supplies six fixed reminder lead times to an Android adapter view. The indexer returns each
 * choice as minutes before the event, and GetView shows a matching label for the same position.
 * The two switches and Count must stay in step when an option is added or changed.
 */
using Android.Content;
using Android.Graphics;

namespace ixnolor
{
    public class ReminderAdapter : Android.Widget.BaseAdapter<int>
    {
        Context m_context;

        public ReminderAdapter(Context context)
        {
            m_context = context;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int this[int position]
        {
            get
            {
                // Values are minutes: position 3 gives 60 (1 hour), 4 gives 360 (6 hours) and 5
                // gives 1440 (24 hours). Positions outside 0 to 5 give 0.
                switch (position)
                {
                    case 0:
                        return 5;
                    case 1:
                        return 15;
                    case 2:
                        return 30;
                    case 3:
                        return 60;
                    case 4:
                        return 360;
                    case 5:
                        return 1440;
                    default:
                        return 0;
                }
            }
        }

        public override int Count
        {
            get
            {
                // Must match the cases handled in the indexer and GetView.
                return 6;
            }
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {

            // Recycled views are TextViews created here, so the cast holds.
            Android.Widget.TextView item = (Android.Widget.TextView)convertView;

            if (item == null)
            {
                item = new Android.Widget.TextView(m_context);

                item.LayoutParameters = new Android.Widget.AbsListView.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                                                                                    Android.Views.ViewGroup.LayoutParams.MatchParent);


                item.SetBackgroundColor(Color.Transparent);
                item.SetTextColor(Color.Black);
                item.SetTextSize(Android.Util.ComplexUnitType.Dip, 20.0f);
                // Padding of 12 dp at the sides and 8 dp at top and bottom, converted to pixels by
                // the application's DPToPixels.
                item.SetPadding((int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12),
                                (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8), 
                                (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(12), 
                                (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(8));
                
            }
            
            // Labels follow the indexer's order. A position without a case keeps the recycled
            // view's previous text.
            switch (position)
            {
                case 0:
                    item.Text = "5 minutes ahead"; break;
                case 1:
                    item.Text = "15 minutes ahead"; break;
                case 2:
                    item.Text = "30 minutes ahead"; break;
                case 3:
                    item.Text = "1 hour ahead"; break;
                case 4:
                    item.Text = "6 hours ahead"; break;
                case 5:
                    item.Text = "24 hours ahead"; break;
                    
            }
            

            return item;
        }
    }
}
