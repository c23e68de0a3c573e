/*
 * Creates a preconfigured MessageBox that asks the user to choose a location. The caller adds it
 * to a layout and wires up its buttons.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using ZXing.Common;
using ZXing;
using ZXing.QrCode;
using Android.Util;

namespace ixnolor
{
    public class LocationRequired
    {
        /// <summary>
        /// The width is the display width from AppDelegate minus 100 pixels. The box is pinned to
        /// the top with a 100-pixel margin and centered horizontally, and these RelativeLayout
        /// rules apply only once it is added to a RelativeLayout.
        /// </summary>
        public static MessageBox LocationRequiredPrompt(Context context) {

            MessageBox questionBox = new MessageBox(context);
            RelativeLayout.LayoutParams questionLayout = new RelativeLayout.LayoutParams(((AppDelegate)context.ApplicationContext).DisplayWidth - 100, RelativeLayout.LayoutParams.WrapContent);
            questionLayout.AddRule(LayoutRules.AlignParentTop);
            questionLayout.AddRule(LayoutRules.CenterHorizontal);
            questionLayout.TopMargin = 100;
            questionBox.LayoutParameters = questionLayout;
            questionBox.OKButtonText = "Yes";
            questionBox.CancelButtonText = "Not Now";
            questionBox.MessageAlignment = GravityFlags.Center;
            questionBox.Message = "You must select a specific location before proceeding. Would you like to do that now?";

            return questionBox;
        }
    }
}
