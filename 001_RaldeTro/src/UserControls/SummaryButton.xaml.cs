/*
 * Summary button whose look and click action follow one of three states: not created, loading and
 * created. SwitchBtn is the one place that changes state: it stores the state on the owning
 * TranscriptionWindow's record and rebuilds text, icon, brushes and the loading animation through
 * the bound SummaryButtonData. Clicks hand this button to the SummaryWindow singleton and open the
 * page that fits the state. SetTranscriptionWindow must run before Init or SwitchBtn, because both
 * log an error and return while no window is set. The UpdateList helpers keep the window's current
 * record and record list in step for one id.
 */
using RaldeTro.Common;
using SmartAudioModelWraper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static RaldeTro.UserControls.SummaryButton;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// SummaryButton.xaml 的交互逻辑
    /// </summary>
    public partial class SummaryButton : UserControl
    {
        public static List<Color> btnColors = new List<Color>
        {
            Color.FromRgb(100, 187, 92),
            Color.FromRgb(165, 214, 29),
            Color.FromRgb(172, 73, 245),
        };

        /// <summary>
        /// SetButtonImage indexes this list by the numeric value of SummaryButtonState, so the
        /// order must follow the enum; only the two static states read it, because loading frames
        /// come from the timer.
        /// </summary>
        public static List<string> btnImageSources = new List<string>
        {
            "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_btn_uncreate.png",
            "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/loading_dark/loading_dark_000.png",
            "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_btn_has.png",
        };

        /// <summary>
        /// Resource keys, not display text: SwitchBtn resolves the entry at the state's numeric
        /// value through UITools.GetResourceValue.
        /// </summary>
        public static List<string> btnTexts = new List<string>
        {
            "AVB_MESSAGE_TIPS_SUMMARY_START_BUTTON",
            "AVB_MESSAGE_TIPS_SUMMARY_LOADING_BUTTON",
            "AVB_MESSAGE_TIPS_SUMMARY_END_BUTTON",
        };

        /// <summary>
        /// One timer per button, so starting or stopping it in one button leaves the others alone.
        /// </summary>
        private DispatcherTimer loadingTimer = new DispatcherTimer()
        {
            Interval = new TimeSpan(0, 0, 0, 0, 30)
        };
        /// <summary>
        /// dataContext:new SummaryButtonData()
        /// </summary>
        public class SummaryButtonData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private Brush btnColor;
            /// <summary>
            /// Every setter raises PropertyChanged even when the value is unchanged, so each
            /// SwitchBtn call refreshes all bound properties.
            /// </summary>
            public Brush BtnColor
            {
                get { return btnColor; }
                set
                {
                    btnColor = value;
                    OnPropertyChanged();
                }
            }

            private ImageSource btnImage;
            public ImageSource BtnImage
            {
                get { return btnImage; }
                set
                {
                    btnImage = value;
                    OnPropertyChanged();
                }
            }

            private Brush fontColor;
            public Brush FontColor
            {
                get { return fontColor; }
                set
                {
                    fontColor = value;
                    OnPropertyChanged();
                }
            }

            private string btnText;
            public string BtnText
            {
                get { return btnText; }
                set
                {
                    btnText = value;
                    OnPropertyChanged();
                }
            }

            private Brush btnBorderColor;

            public Brush BtnBorderColor
            {
                get { return btnBorderColor; }
                set 
                { 
                    btnBorderColor = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// CallerMemberName supplies the calling property's name, so each setter calls this
            /// with no arguments.
            /// </summary>
            private void OnPropertyChanged([CallerMemberName] string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Set as DataContext in the constructor, so the XAML bindings read text, icon and brushes
        /// from this object.
        /// </summary>
        private SummaryButtonData btnData = new SummaryButtonData();
        /// <summary>
        /// Last state passed to SwitchBtn; Btn_Click reads it to choose the action.
        /// </summary>
        private SummaryButtonState btnState;
        private TranscriptionWindow transcriptionWindow;

        public SummaryButton()
        {
            InitializeComponent();
            // Each instance steps its frames only on its own timer.
            loadingTimer.Tick += TimerLoadingElapsed;
            //初始化自定义属性
            this.DataContext = btnData;
            // While no TranscriptionWindow is set this call logs an error and returns, so the
            // first visuals appear only after SetTranscriptionWindow and a later Init or
            // SwitchBtn.
            SwitchBtn(SummaryButtonState.UN_CREATE);
        }
        /// <summary>
        /// Not reset when the timer stops, so a later loading phase resumes from the frame where
        /// the last one stopped.
        /// </summary>
        private int picIndex = 1;
        /// <summary>
        /// picIndex cycles 1..72, so the three-digit frame number index-1 runs 000..071; picIndex 1
        /// gives loading_dark_000.png.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;
        /// <summary>
        /// Each 30 ms tick queues one frame and advances the index, so a full cycle of 72 frames
        /// takes about 2.16 s. The index is passed as the BeginInvoke argument, so the queued
        /// action uses its value at queue time even though picIndex moves on at once.
        /// </summary>
        private void TimerLoadingElapsed(object sender, EventArgs e)
        {
            Action<int> action = (index) =>
            {
                btnData.BtnImage = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/loading_dark/loading_dark_" + (index - 1).ToString("000") + ".png"));
            };
            this.Dispatcher.BeginInvoke(action, picIndex);
            picIndex++;
            if (picIndex > LOADING_PIC_TOTAL)
            {
                picIndex = 1;
            }
        }
        public void SetTranscriptionWindow(TranscriptionWindow window)
        {
            this.transcriptionWindow = window;
        }

        public TranscriptionWindow GetTranscriptionWindow()
        {
            return this.transcriptionWindow;
        }

        //外界调用检查
        public void Init(int state, bool isExitSummary)
        {
            // When the summary feature is unavailable nothing is switched, and the button keeps
            // its current look.
            if (!FeatureMgrW.IsSupportSummary()) {
                Logger.Error("Is Not SupportSummary");
                return;
            }

            if (this.transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }
            // A LOADING state is kept only if the SummaryWindow reports a summary is loading now.
            // Otherwise it falls back: with isExitSummary true LOADING becomes HAS_CREATE, and
            // with false it becomes UN_CREATE.
            if(state == (int)SummaryButtonState.LOADING)
            {
                if(CheckSummaryRunning() != SummaryWindow.SummaryErrorCode.ERROR_CURRENT_LOADING)
                {
                    //上次异常退出，切换到只展示详情界面
                    state = isExitSummary ? (int)SummaryButtonState.HAS_CREATE : (int)SummaryButtonState.UN_CREATE;
                }
            }
            SwitchBtn((SummaryButtonState)state);
        }
        //检查当前有没有内容正在生成
        public SummaryWindow.SummaryErrorCode CheckSummaryRunning()
        {
            // Delegates to the SummaryWindow singleton; Init compares the result with
            // ERROR_CURRENT_LOADING.
            return SummaryWindow.GetInstance().CheckSummaryRunning();
        }
        public void SwitchBtn(SummaryButtonState state)
        {
            if (this.transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }
            Logger.Debug("[summary]SwitchBtn btnState:" + state);
            // The state is stored before any visual changes, so Btn_Click acts on the new state.
            this.btnState = state;
            // Stores the state on the records with the current record's id; this update is queued
            // on the dispatcher and runs after SwitchBtn returns.
            this.UpdateListSummaryButtonState(this.transcriptionWindow.recordParam.Id, (int)state);
            btnData.BtnText = UITools.GetResourceValue(btnTexts[(int)state]).ToString();
            // For LOADING this starts the frame timer; for the other two states it stops the timer
            // and shows the static icon.
            SetButtonImage(state);

            //设置背景色
            SetButtonBkgBrush(state);
            //设置描边
            SetButtonThkBrush(state);
            //设置字体色
            SetButtonForeground(state);
        }

        public void UpdateListSummaryButtonState(long id,int btnState)
        {
            // The update is queued with BeginInvoke, so it runs later on this control's dispatcher
            // thread and the caller does not wait for it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.transcriptionWindow == null)
                {
                    Logger.Error("transcriptionWindow is null");
                    return;
                }
                // The current record and the matching list entry are both set. The loop stops at
                // the first entry with this id, so later entries with the same id keep their old
                // value.
                if (id == this.transcriptionWindow.recordParam.Id)
                {
                    this.transcriptionWindow.recordParam.SummaryButtonState = btnState;
                }
                foreach (DataSaveHelper.TableParam param in this.transcriptionWindow.recordParamList)
                {
                    if (id == param.Id)
                    {
                        param.SummaryButtonState = btnState;
                        break;
                    }
                }

            }));
        }

        public void UpdateListSummaryFeedbackState(long id,int feedbackState)
        {
            // Same pattern as UpdateListSummaryButtonState, applied to the feedback state.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.transcriptionWindow == null)
                {
                    Logger.Error("transcriptionWindow is null");
                    return;
                }
                if (id == this.transcriptionWindow.recordParam.Id)
                {
                    this.transcriptionWindow.recordParam.SummaryFeedbackState = feedbackState;
                }
                foreach (DataSaveHelper.TableParam param in this.transcriptionWindow.recordParamList)
                {
                    if (id == param.Id)
                    {
                        param.SummaryFeedbackState = feedbackState;
                        break;
                    }
                }
            }));
        }
        public void UpdateListSummaryIsModify(long id, int summaryIsModify)
        {
            // Same queued pattern, applied to the modified flag.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.transcriptionWindow == null)
                {
                    Logger.Error("transcriptionWindow is null");
                    return;
                }
                if (id == this.transcriptionWindow.recordParam.Id)
                {
                    this.transcriptionWindow.recordParam.SummaryIsModify = summaryIsModify;
                }

                foreach (DataSaveHelper.TableParam param in this.transcriptionWindow.recordParamList)
                {
                    if (id == param.Id)
                    {
                        param.SummaryIsModify = summaryIsModify;
                        break;
                    }
                }
            }));
        }
        public void UpdateListSummaryData(long id,SummaryData summaryData)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.transcriptionWindow == null)
                {
                    Logger.Error("transcriptionWindow is null");
                    return;
                }
                // Serialized once, so the current record and the list entry receive the same JSON
                // string.
                string json = JsonUtils.SummaryDataSerialize(summaryData);
                if (id == this.transcriptionWindow.recordParam.Id)
                {
                    this.transcriptionWindow.recordParam.SummaryData = json;
                }

                foreach (DataSaveHelper.TableParam param in this.transcriptionWindow.recordParamList)
                {
                    if (id == param.Id)
                    {
                        param.SummaryData = json;
                        break;
                    }
                }
            }));
        }

        /// <summary>
        /// Unlike the other UpdateList helpers this runs synchronously on the caller's thread. It
        /// then calls UpdateCardOrder so the window recomputes the card order after the access time
        /// changes.
        /// </summary>
        public void UpdateListLastAccessTime(long id,DateTime nowTime)
        {
            if (this.transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }

            if (id == this.transcriptionWindow.recordParam.Id)
            {
                this.transcriptionWindow.recordParam.LastAccessTime = nowTime;
            }
            foreach (DataSaveHelper.TableParam param in this.transcriptionWindow.recordParamList)
            {
                if (id == param.Id)
                {
                    param.LastAccessTime = nowTime;
                    break;
                }
            }
            this.transcriptionWindow.UpdateCardOrder();
        }

        private void SetButtonBkgBrush(SummaryButtonState state)
        {
            // Both points lie on the top edge, so the gradient runs left to right.
            LinearGradientBrush bkgBrush = new LinearGradientBrush();
            bkgBrush.StartPoint = new Point(0, 0);
            bkgBrush.EndPoint = new Point(1, 0);
            switch (state)
            {
                case SummaryButtonState.UN_CREATE:
                    // Both stops share one color, which gives a solid blue fill.
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 10, 89, 247), 0));
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 10, 89, 247), 1));
                    break;
                case SummaryButtonState.LOADING:
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 134, 193, 255), 0));
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 37, 79, 247), 1));
                    break;
                case SummaryButtonState.HAS_CREATE:
                    // An alpha of 26 out of 255 is about 10% opacity, a faint tint of the same
                    // blue.
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(26, 10, 89, 247), 0));
                    bkgBrush.GradientStops.Add(new GradientStop(Color.FromArgb(26, 10, 89, 247), 1));
                    break;
                default:
                    break;
            }
            btnData.BtnColor = bkgBrush;
        }
        private void SetButtonThkBrush(SummaryButtonState state)
        {
            // The default is a diagonal gradient from top-left to bottom-right; UN_CREATE
            // overrides it to horizontal.
            LinearGradientBrush thkBrush = new LinearGradientBrush();
            thkBrush.StartPoint = new Point(0, 0);
            thkBrush.EndPoint = new Point(1, 1);
            switch (state)
            {
                case SummaryButtonState.UN_CREATE:
                    thkBrush.EndPoint = new Point(1, 0);
                    thkBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 169, 133, 255), 0));
                    thkBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 91, 110, 255), 1));
                    break;
                case SummaryButtonState.LOADING:
                case SummaryButtonState.HAS_CREATE:
                    // The first stop at offset 0.3 keeps the first 30% of the border in the
                    // near-white color before it blends to light blue.
                    thkBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 247, 254, 255), 0.3));
                    thkBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 146, 219, 255), 1));
                    break;
                default:
                    break;
            }
            btnData.BtnBorderColor = thkBrush;
        }
        private void SetButtonForeground(SummaryButtonState state)
        {
            SolidColorBrush colorBrush = new SolidColorBrush();
            switch (state)
            {
                case SummaryButtonState.UN_CREATE:
                case SummaryButtonState.LOADING:
                    colorBrush.Color = Colors.White;
                    break;
                case SummaryButtonState.HAS_CREATE:
                    // The created state draws its text in the same blue that its background shows
                    // at about 10% opacity.
                    colorBrush.Color = Color.FromArgb(255, 10, 89, 247);
                    break;
                default:
                    break;
            }
            btnData.FontColor = colorBrush;
        }

        private void SetButtonImage(SummaryButtonState state)
        {
            switch (state)
            {
                case SummaryButtonState.UN_CREATE:
                case SummaryButtonState.HAS_CREATE:
                    loadingTimer.Stop();
                    btnData.BtnImage = new BitmapImage(new Uri(btnImageSources[(int)state]));
                    break;
                case SummaryButtonState.LOADING:
                    // The image is not replaced here; the previous image stays until the first
                    // tick, about 30 ms later, sets a loading frame.
                    loadingTimer.Start();
                    break;
                default:
                    break;
            }
        }


        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (this.transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }
            Logger.Debug("[summary]Btn_Click btnState:" + btnState);
            SummaryWindow summaryWindow = SummaryWindow.GetInstance();
            // The button registers itself with the shared SummaryWindow before acting, so the
            // singleton holds the clicked button when the page opens.
            summaryWindow.SetSummaryButton(this);
            switch (btnState)
            {
                case SummaryButtonState.UN_CREATE:
                    // When the network check fails, the method returns before the click is
                    // reported to DataReporter.
                    if (!this.transcriptionWindow.SummaryCheckNetwork())
                    {
                        Logger.Error("[summary] SummaryCheckNetwork");
                        return;
                    }
                    summaryWindow.FirstStart();
                    break;
                case SummaryButtonState.LOADING:
                    summaryWindow.ShowSummaryLoadPage();
                    break;
                case SummaryButtonState.HAS_CREATE:
                    summaryWindow.ShowSummarySuccessPage();
                    break;
                default:
                    Logger.Error("[summary] btnState is not define");
                    break;
            }
            // Reached in every case except a failed network check, including an undefined state.
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_CLICK_SMART_SUMMARY_BUTTON);
        }

        public void QuitSummaryWindow()
        {
            SummaryWindow.GetInstance().QuitSummaryWindow();
        }
        /// <summary>
        /// 正在生成内容提示窗
        /// </summary>
        /// <param name="isNeedStart"></param>
        public void SummaryRunningTip_Confirm(bool isNeedStart)
        {
            // Any running summary is stopped first. With isNeedStart true a new one is then
            // requested, so confirming the tip restarts generation.
            SummaryWindow summaryWindow = SummaryWindow.GetInstance();
            summaryWindow.SetSummaryButton(this);
            summaryWindow.StopSummary();
            if (isNeedStart)
            {
                summaryWindow.GetSummaryStart();
            }
        }
        /// <summary>
        /// 展示引导页面
        /// </summary>
        public void ShowGuidance()
        {
            int guidanceInt = 0;
            // A stored value of 1 means this user has already seen the guidance; WelcomPopupClosed
            // writes that value.
            BaseHelper.GetCurUserSummaryGuidanceInt(ref guidanceInt);
            if (guidanceInt == 1)
            {
                return;
            }
            Logger.Debug("[summary] Show Guidance");
            WelcomPopup.PlacementTarget = this.SummaryBtn;
            WelcomPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            // The variable is declared before the lambda is assigned, so the handler can
            // unsubscribe itself.
            EventHandler onOpened = null;
            onOpened = (sender, args) =>
            {
                // ActualHeight is read in Opened, once the text has been laid out. The popup is
                // centred on the button and moved up by half the text height plus 50; for example,
                // 40-pixel text gives an offset of -70. The handler then removes itself.
                WelcomPopup.VerticalOffset = -WelcomTextBlock.ActualHeight / 2 - 50;
                WelcomPopup.Opened -= onOpened;
            };
            WelcomPopup.Opened += onOpened;
            WelcomPopup.IsOpen = true;
        }

        private void WelcomPopupClosed(object sender, EventArgs e)
        {
            // Storing 1 makes ShowGuidance return early from then on.
            BaseHelper.SetCurUserSummaryGuidanceInt(1);
        }

        private void WelcomPopup_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsOpen to false closes the popup, which raises its Closed event.
            WelcomPopup.IsOpen = false;
        }
    }
}
