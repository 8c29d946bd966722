/*
 * Shows a text in a popup centred on a target element and shifted above it, or below it when the
 * element sits near the top of the screen. CloseToolTips hides it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RaldeTro.UserControls
{
    public partial class Tooltips : UserControl 
    {
        const int HEIGHT_FROM_THE_TOP_OF_SCREEN = 60;
        const int HEIGHT_FROM_TARGET_CONTROL = 35;
        public Tooltips()
        {
            InitializeComponent();
        }

        public void ShowTooltips(UIElement element, string tooltips)
        {
            txtTooltips.Text = tooltips;

            this.UpdateLayout();
            popupTooltips.PlacementTarget = element;

            popupTooltips.Placement = PlacementMode.Center;
            Point elementAbsPostion = element.PointToScreen(new Point(0, 0));
            // The default offset is -45, which places the tip above. An element at screen Y 40 is
            // under 60, so the offset becomes 35 and the tip goes below.
            popupTooltips.VerticalOffset = -HEIGHT_FROM_TARGET_CONTROL - 10;
            //if elementAbsPostion is lower than HEIGHT_FROM_THE_TOP_OF_SCREEN, set tooltips display below the element
            if (elementAbsPostion.Y < HEIGHT_FROM_THE_TOP_OF_SCREEN)
            {
                popupTooltips.VerticalOffset = HEIGHT_FROM_TARGET_CONTROL;
            }
            popupTooltips.IsOpen = true;
        }

        public void CloseToolTips()
        {
            popupTooltips.IsOpen = false;
        }
    }
}
