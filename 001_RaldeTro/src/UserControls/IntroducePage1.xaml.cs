/*
 * Steps through a three-page introduction whose visible state lives in an IntroducePageData object
 * used as DataContext. Each Set*Page method rewrites button and section visibility, title,
 * description and icon, then records the step in pageIndex. NextPage and PreviousPage move one
 * step along the order minutes, subtitles, voice input, and CanNextPage and CanPrePage report the
 * ends of that order. The data object exists only between Loaded and Unloaded, so the page methods
 * need the control to be loaded.
 */
using RaldeTro.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// IntroducePage1.xaml 的交互逻辑
    /// </summary>
    public partial class IntroducePage1 : UserControl
    {
        /// <summary>
        /// The declaration order is the step order: NextPage and PreviousPage move between
        /// neighbouring values, and the first and last values bound the Can* checks.
        /// </summary>
        private enum PageIndex
        {
            AIMINUTES_PAGE = 0,
            AISUBTITLES_PAGE,
            VOICEINPUT_PAGE
        };

        /// <summary>
        /// Marker that SetVoiceInputDisplay cuts out of the voice-input text.
        /// </summary>
        string placeholder = "{0}";

        private IntroducePageData introducePageData;
        private PageIndex pageIndex;

        public IntroducePage1()
        {
            InitializeComponent();
        }

        #region 内部事件和数据处理函数

        public event EventHandler NextPageEvent;

        public event EventHandler PrePageEvent;

        /// <summary>
        /// Passes the routed args on to NextPageEvent subscribers with this control as sender, and
        /// does nothing when there are none.
        /// </summary>
        private void GoToNextPage(object sender, RoutedEventArgs e)
        {
            NextPageEvent?.Invoke(this, e);
        }

        private void GoToPrePage(object sender, RoutedEventArgs e)
        {
            PrePageEvent?.Invoke(this, e);
        }

        #endregion
        #region 外部接口

        /// <summary>
        /// 上一步
        /// </summary>
        public void PreviousPage()
        {
            // The first step has no predecessor, so the default branch leaves pageIndex unchanged.
            switch (pageIndex)
            {
                case PageIndex.AISUBTITLES_PAGE:
                    SetMinutesPage();
                    break;
                case PageIndex.VOICEINPUT_PAGE:
                    SetSubtitlesPage();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 下一步
        /// </summary>
        public bool CanNextPage()
        {
            return pageIndex != PageIndex.VOICEINPUT_PAGE;
        }

        /// <summary>
        /// 是否可以点上一步
        /// </summary>
        public bool CanPrePage()
        {
            return pageIndex != PageIndex.AIMINUTES_PAGE;
        }
        /// <summary>
        /// 下一步
        /// </summary>
        public void NextPage()
        {
            // On the last step the default branch does nothing, so repeated calls stay on voice
            // input.
            switch (pageIndex)
            {
                case PageIndex.AIMINUTES_PAGE:
                    SetSubtitlesPage();
                    break;
                case PageIndex.AISUBTITLES_PAGE:
                    SetVoiceInputPage();
                    break;
                default:
                    break;
            }
        }

        public void SetMinutesPage()
        {
            // The first step hides the previous button and the input section and shows the
            // description.
            introducePageData.PreButDisplay = Visibility.Collapsed;
            introducePageData.NextButDisplay = Visibility.Visible;
            introducePageData.DesDisplay = Visibility.Visible;
            introducePageData.InputDisplay = Visibility.Collapsed;
            introducePageData.Title = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONFERENCE_TRANSCRIPTION").ToString();
            introducePageData.Description = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SMART_AUDIO_WELCOME_PAGE_AIMINUTES").ToString();
            introducePageData.GuideIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/pic_minutes.png", UriKind.Absolute));
            pageIndex = PageIndex.AIMINUTES_PAGE;
        }

        public void SetSubtitlesPage()
        {
            introducePageData.PreButDisplay = Visibility.Visible;
            introducePageData.NextButDisplay = Visibility.Visible;
            introducePageData.DesDisplay = Visibility.Visible;
            introducePageData.InputDisplay = Visibility.Collapsed;
            introducePageData.Title = UITools.GetResourceValue("AVB_MESSAGE_TIPS_AI_SUBTITLE").ToString();
            introducePageData.Description = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SMART_AUDIO_WELCOME_PAGE_AISUBTITLES").ToString();
            introducePageData.GuideIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/pic_subtitles.png", UriKind.Absolute));
            pageIndex = PageIndex.AISUBTITLES_PAGE;
        }

        public void SetVoiceInputPage()
        {
            introducePageData.PreButDisplay = Visibility.Visible;
            introducePageData.NextButDisplay = Visibility.Visible;
            introducePageData.InputDisplay = Visibility.Visible;
            // This step shows the input section instead of the description, so Description keeps
            // the previous step's text but stays hidden.
            introducePageData.DesDisplay = Visibility.Collapsed;
            introducePageData.Title = UITools.GetResourceValue("AVB_MESSAGE_TIPS_VOICE_INPUT").ToString();
            introducePageData.GuideIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/pic_voiceInput.png", UriKind.Absolute));
            pageIndex = PageIndex.VOICEINPUT_PAGE;
        }

        private void SetVoiceInputDisplay()
        {
            // Literal backslash-n pairs in the resource become real line breaks. The text is cut
            // around the placeholder: "Say {0} now" gives textFront "Say " and textAfter " now".
            // Without the placeholder a debug line is logged and both blocks keep their text.
            string input = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SMART_AUDIO_WELCOME_PAGE_VOICEINPUT").ToString().Replace("\\n", Environment.NewLine);
            try
            {
                if (input.IndexOf(placeholder) < 0)
                {
                    Logger.Debug("The AVB_MESSAGE_TIPS_VOICE_INPUT_USAGE is not avaiable");
                    return;
                }

                textFront.Text = input.Substring(0, input.IndexOf(placeholder));
                textAfter.Text = input.Substring(input.IndexOf(placeholder) + placeholder.Length);
            }
            catch (Exception ex)
            {
                // Any failure while splitting is only logged, and the text blocks keep what they
                // had.
                Logger.Debug("[SetVoiceInputDisplay]error:message:" + ex.Message);
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new data object is built on every load, and SetMinutesPage fills it before it
            // becomes the DataContext, so bindings start on the minutes step.
            introducePageData = new IntroducePageData();
            this.SetMinutesPage();
            this.DataContext = introducePageData;
            this.SetVoiceInputDisplay();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // With the data object gone, a later reload starts again from the first step.
            introducePageData = null;
            this.DataContext = null;
        }

    }
}
