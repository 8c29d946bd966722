/*
 * Shows a date header in the record list; ShowSingleRecord creates one for each new TimeTitle and
 * binds it to that RecordMessage.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// HeaderTime.xaml 的交互逻辑
    /// </summary>
    public partial class HeaderTime : UserControl
    {
        // 构造函数
        public HeaderTime()
        {
            this.InitializeComponent();
        }

        // 更新上下文
        public void UpdateContext(object context)
        {
            this.DataContext = context;
        }
    }
}
