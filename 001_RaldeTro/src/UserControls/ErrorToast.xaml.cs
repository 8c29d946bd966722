/*
 * Writes one message to both txt.Text and textTip.Content. GetMessage reads it back from txt, so
 * callers get whatever text ShowMessage last set.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// ErrorToast.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorToast : UserControl
    {
        public ErrorToast()
        {
            InitializeComponent();
        }

        public void ShowMessage(string message)
        {
            txt.Text = message;
            textTip.Content = message;
        }

        public string GetMessage()
        {
            return txt.Text;
        }
    }
}
