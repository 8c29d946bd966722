/*
 * The code-behind only loads the control's markup through InitializeComponent and declares a float
 * constant param of 2.5.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// VoiceAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class VoiceAnimation : UserControl
    {
        const float param = 2.5f;



        public VoiceAnimation()
        {
            InitializeComponent();
        }
    }
}
