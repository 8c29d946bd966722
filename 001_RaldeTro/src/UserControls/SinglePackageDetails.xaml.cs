/*
 * Package tile that shows a hover border while the pointer is over it. On left click it pushes its
 * bound PackageMessage into the transcription window's main page and marks the package selected. A
 * click does nothing unless the DataContext is a PackageMessage.
 */
using RaldeTro.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// SinglePackageDetails.xaml 的交互逻辑
    /// </summary>
    public partial class SinglePackageDetails : UserControl
    {
        public SinglePackageDetails()
        {
            InitializeComponent();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            HoverBorder.Visibility = Visibility.Visible;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Handle the context data binding with Model.
            if(DataContext is Model.DataBinding.PackageMessage package)
            {
                //Update button text and price.
                if(WindowManager.GetInstance().windowBase is TranscriptionWindow tranceWindow)
                {
                    // The main page is reached through the WindowManager singleton and is updated
                    // only when the current base window is a TranscriptionWindow; otherwise only
                    // SelectedState changes.
                    tranceWindow.HagMainPage.UpdateSelectState(package.SkuId, package.PriceGroupId, package.Amount, package.OriginalAmount);
                }
                //Update description for each right.
                if (WindowManager.GetInstance().windowBase is TranscriptionWindow tranceWindow1)
                {
                    tranceWindow1.HagMainPage.UpdateDescription(package.SkuName,package.RightNames,package.Description,package.RightCount);
                }

                package.SelectedState = true;               
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed takes the border out of layout again, undoing the Visible set on enter.
            HoverBorder.Visibility = Visibility.Collapsed;
        }
    }
}
