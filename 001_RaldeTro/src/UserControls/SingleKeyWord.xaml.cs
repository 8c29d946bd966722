/*
 * Code-behind that only loads the keyword control's XAML; its layout and bindings live in the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// SingleKeyWord.xaml 的交互逻辑
    /// </summary>
    public partial class SingleKeyWord : System.Windows.Controls.UserControl
    {
        public SingleKeyWord()
        {
            InitializeComponent();
        }
    }
}
