/*
 * At construction, fills four text blocks from one localized introduction sentence by cutting it
 * at the placeholders {0}, {1} and {2} in that order. The control also raises PrePageEvent when
 * asked to go back.
 */
using RaldeTro.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// IntroducePage2.xaml 的交互逻辑
    /// </summary>
    public partial class IntroducePage2 : UserControl
    {
        /// <summary>
        /// Every split must give exactly this many pieces, which means each placeholder occurs
        /// exactly once.
        /// </summary>
        private const int splitLength = 2;
        private const int firstIndex = 0;
        private const int secondIndex = 1;
        public IntroducePage2()
        {
            InitializeComponent();
            this.SetRichText();
        }

        #region 内部事件和数据处理函数

        public event EventHandler PrePageEvent;

        private void GoToPrePage(object sender, RoutedEventArgs e)
        {
            PrePageEvent?.Invoke(this, e);
        }

        private void SetRichText()
        {
            string text = "";
            text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SMART_AUDIO_INTRODUCE_2").ToString();
            if (text == "")
            {
                Logger.Debug("[introducepage2]introduce scentence get fail");
                return;
            }
            // Example: "A{0}B{1}C{2}D" gives str1 "A", str2 "B", str3 "C" and str4 "D".
            text = text.Replace("\\n", Environment.NewLine);

            string[] contentArray = text.Split(new string[] { "{0}" }, StringSplitOptions.None);
            // A missing or repeated placeholder makes the method log and return here. Blocks
            // filled by earlier steps keep their text.
            if (contentArray.GetLength(0) != splitLength)
            {
                Logger.Debug("[introducepage2]introduce scentence split %1%$ fail");
                return;
            }

            str1.Text = contentArray[firstIndex];
            string[] conArray = contentArray[secondIndex].Split(new string[] { "{1}" }, StringSplitOptions.None);
            if (conArray.GetLength(0) != splitLength)
            {
                Logger.Debug("[introducepage2]introduce scentence split %2%$ fail");
                return;
            }
            str2.Text = conArray[firstIndex];
            string[] con1Array = conArray[secondIndex].Split(new string[] { "{2}" }, StringSplitOptions.None);
            if (con1Array.GetLength(0) != splitLength)
            {
                Logger.Debug("[introducepage2]introduce scentence split %3%$ fail");
                return;
            }
            str3.Text = con1Array[firstIndex];
            str4.Text = con1Array[secondIndex];
        }
        #endregion
    }
}
