/*
 * Displays one order record row bound to the RecordMessage given to UpdateContext.
 * ShowSingleRecord adds one row per record after any header, and DropBorder is visible only while
 * the mouse is over the hooked border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// RecordDetails.xaml 的交互逻辑
    /// </summary>
    public partial class RecordDetails : UserControl
    {
        // 构造函数
        public RecordDetails()
        {
            this.InitializeComponent();
        }
        // 更新上下文
        public void UpdateContext(object context)
        {
            this.DataContext = context;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            this.DropBorder.Visibility = Visibility.Visible;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DropBorder.Visibility = Visibility.Hidden;
        }
    }
}
