/*
 * Shows a generated summary of the current recording (subject, summary text and keywords) in one
 * reusable WPF window docked beside the TranscriptionWindow reached through summaryButton.
 * GetSummaryStart hands recognition parameters to the SummaryModel singleton. Results come back
 * through OnSuccess, OnError, OnReloadError and OnRunningError, which post UI work to the
 * dispatcher and switch between the loading, detail and error panels via SwitchPageVisibility.
 * Edits, like or step-on feedback and the modified flag are written both to the list held by
 * summaryButton and to DataSaveHelper, keyed by the record Id from GetRecordParam. A Win32 hook
 * resizes the window when the resolution or DPI changes, and holds its position while its top is
 * at the screen edge.
 */
using System;
using System.CodeDom;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RaldeTro.Common;
using RaldeTro.Model;
using RaldeTro.UserControls;
using RaldeTro.Views;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using static RaldeTro.Common.SummaryData;


namespace RaldeTro
{
    /// <summary>
    /// SummaryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SummaryWindow : Window
    {
        /// <summary>
        /// OnError and OnReloadError treat a businessErr from AUDIO_RECOGNIZE_ERR_BASE up to but
        /// not including AUDIO_INPUT_ERR_BASE, that is 2000 to 2999, as a network failure.
        /// </summary>
        public const int AUDIO_RECOGNIZE_ERR_BASE = 2000;
        public const int AUDIO_INPUT_ERR_BASE = 3000;
        public const int AUDIO_GET_TASK_ID_FAIL_FROM_HAG = 7000;
        /// <summary>
        /// winErr is inspected only when businessErr equals LLM_RESPONSE_ERR, and then it is
        /// matched against the 12000-range SummaryErrorCode values.
        /// </summary>
        public const int LLM_RESPONSE_ERR = 8000;
        /// <summary>
        /// ShowRightLocationWindow subtracts this so the summary window's right edge sits this many
        /// units inside the TranscriptionWindow's right edge.
        /// </summary>
        public const int WINDOW_POSITION_LEFT_OFFSET = 48;
        /// <summary>
        /// Lazily created singleton; QuitSummaryWindow and Window_Closed set it back to null so
        /// that the next GetInstance builds a fresh window.
        /// </summary>
        private static SummaryWindow instance = null;
        private static object locker = new object();
        /// <summary>
        /// Held by Debounce, so only one queued resize request runs at a time.
        /// </summary>
        private static object refreshUI = new object();
        /// <summary>
        /// Drives the 72-frame loading animation; each 30 ms tick shows the next frame, so one full
        /// cycle takes 72 × 30 = 2160 ms.
        /// </summary>
        private DispatcherTimer loadingTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 30) };
        private SummaryButton summaryButton = null;
        private ProposeFeedbackPage proposeFeedbackPage = ProposeFeedbackPage.GetInstance();
        private SummaryModel summaryModel = SummaryModel.GetInstance();
        /// <summary>
        /// True while the current request came from RegenerateButton; a cancel from the close tip
        /// uses it to return the button to HAS_CREATE instead of UN_CREATE, and GetIsReload exposes
        /// it.
        /// </summary>
        private bool isReload = false;
        /// <summary>
        /// Set when SummaryText gets focus and cleared by OnSuccess; SummaryText_TextChanged uses
        /// it to choose the watermark and the SummaryIsModify value it stores.
        /// </summary>
        private bool isUserChangeText = false;
        /// <summary>
        /// Selects which panel SwitchPageVisibility shows; PAGE_SECURITY has no case there and
        /// falls into the loading default.
        /// </summary>
        public enum SummaryPageState
        {
            PAGE_LOAD = 0,
            PAGE_SUCCESS = 1,
            PAGE_ERROR = 2,
            PAGE_SECURITY = 3
        }
        /// <summary>
        /// Negative values are local states that CheckSummaryRunning returns and OnRunningError
        /// handles; values from 12000 up are winErr codes matched in HandleLLMError and
        /// HandleLLMReloadError.
        /// </summary>
        public enum SummaryErrorCode
        {
            ERROR_OTHER = -4,
            ERROR_USER_STOP = -3,
            ERROR_CURRENT_LOADING = -2,
            ERROR_OTHER_LOADING = -1,
            IS_OK = 0,
            ERROR_LARGE_MODE_DEFAULT = 12000,
            ERROR_LARGE_MODE_REQUEST_CHECK = 12001,
            ERROR_LARGE_MODE_TIME_OUT = 12002,
            ERROR_LARGE_MODE_REQUEST_LLM = 12003,
            ERROR_LARGE_MODE_RISK_CONTROL = 12005,
            ERROR_LARGE_MODE_INPUT_LENGTH_LESS = 12006,
            ERROR_LARGE_MODE_INPUT_LENGTH_MORE = 12007
        }

        /// <summary>
        /// Stored as its integer value (NO = 0, LIKE = 1, STEP_ON = 2) in SummaryFeedbackState;
        /// once the stored value is anything but NO, IsFeedback blocks further feedback.
        /// </summary>
        public enum SummaryFeedbackResult
        {
            NO,
            LIKE,
            STEP_ON
        }

        /// <summary>
        /// Stored as 0 or 1 in SummaryIsModify; ShowSummarySuccessPage treats any non-zero value as
        /// modified, while HandleReloadErrorWaterMark checks only for YES.
        /// </summary>
        public enum SummaryIsModifyResult
        {
            NO,
            YES
        }

        /// <summary>
        /// Chooses the watermark line under the summary; both tip types show the login user id with
        /// its middle masked, and NO_SHOW clears both texts.
        /// </summary>
        public enum WaterMarkType
        {
            NO_SHOW,
            SUMMARY_TIPS,
            SUMMARY_BE_MODIFIED_TIPS
        }

        /// <summary>
        /// The frame files are numbered loading_24dp_1 to loading_24dp_72; TimerLoadingElapsed
        /// wraps picIndex back to 1 after this value.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;
        private const string ERROR_RISK_CONTROL_IMAGE = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/SummaryRiskControl.png";
        private const string ERROR_NETWORK_IMAGE = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/SearchingWifi.png";
        private const string ERROR_DEFAULT_IMAGE = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/EorrorNetwork.png";
        private int picIndex = 1;
        int REFRESH_UI_TIME = 1000; // 刷新时间 1s once
        int SCALE_RATIO = 96;  // dpi伸缩比
        /// <summary>
        /// Window messages and the SWP flag used by WndProc; SWP_NOMOVE is OR-ed into
        /// WINDOWPOS.flags so that the window keeps its current position.
        /// </summary>
        const int WM_DISPLAYCHANGE = 0x007e;
        const int WM_DPIOCHANGED = 0x02E0;
        const int WM_WINDOWPOSCHANGING = 0x0046;
        const uint SWP_NOMOVE = 0x0002;
        /// <summary>
        /// Last known primary-screen size; HandleDisPlayChange compares each new size against it
        /// and skips messages that leave the resolution unchanged.
        /// </summary>
        long screenWidth;
        long screenHeight;
        const int WND_HEIGHT = 800;
        const int WND_WIDTH = 540;
        const int VALUE_RIGHT_SHIFT = 16;
        /// <summary>
        /// Current scale factor, for example 1.0 at 96 DPI and 1.5 at 144 DPI; a DPI-change message
        /// updates it, and it is passed by reference to ResolutionAndDPIAdapt.HandleWndChange.
        /// </summary>
        double dpi;

        public SummaryWindow()
        {
            // WndProc and HandleDisPlayChange compare against the starting dpi and screen size
            // read below before they queue a resize.
            InitializeComponent();
            // Each window has its own loadingTimer, so a closed window's handler is not kept.
            loadingTimer.Tick += new EventHandler(TimerLoadingElapsed);
            // 获取DPI
            dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            // 显示器分辨率
            screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            Logger.Debug("[SummaryWindow] End.");
        }

        /// <summary>
        /// Double-checked locking: the outer null test avoids taking locker once the window exists,
        /// and the inner test stops two threads that both saw null from each creating a window.
        /// </summary>
        public static SummaryWindow GetInstance()
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new SummaryWindow();
                    }
                }
            }
            return instance;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook needs the window's HwndSource, which exists only after the source is
            // initialized, so it is attached here and not in the constructor.
            base.OnSourceInitialized(e);
            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            hwndSource?.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// 窗口通过RefreshElementSIze动态适配指定分辨率和dpi
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_DISPLAYCHANGE carries the new resolution in lParam. The DPI-change message
            // carries the new DPI in the low word of wParam, for example 144 / 96 = 1.5, and a
            // resize is queued only when that ratio differs from dpi.
            if (msg == WM_DISPLAYCHANGE)
            {
                HandleDisPlayChange((long) lParam);
            }
            else if (msg == WM_DPIOCHANGED)
            {
                // 低位LOWORD = DPI 值
                int lowPart = wParam.ToInt32() & 0xFFFF;
                // 换为百分比dpi
                double dpiValue = lowPart / (double) SCALE_RATIO;
                if (dpiValue != dpi)
                {
                    dpi = dpiValue;
                    Logger.Warn("DPI change, DPI:" + dpi);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Debounce));
                }
            }
            else if (msg == WM_WINDOWPOSCHANGING)
            {
                // 窗口位置变化
                if (Mouse.LeftButton != MouseButtonState.Pressed && this.Top <= 0)
                {
                    // 拷贝内存 ptr->WINDOWPOS
                    var position = (WINDOWPOS) Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                    // 添加上或运算 = Top 不再置0
                    position.flags |= SWP_NOMOVE;
                    // strcpy WINDOWPOS->ptr 
                    Marshal.StructureToPtr(position, lParam, false);
                }
            }
            // Returning IntPtr.Zero without setting handled leaves every message to normal
            // processing. In the position-changing branch, when Top is at or above 0 and the left
            // button is not held, the WINDOWPOS in lParam is rewritten with SWP_NOMOVE. The move
            // is then dropped while size changes still apply; a drag keeps the button pressed and
            // is not affected.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It posts SetAdaptiveSize to the UI dispatcher and then
        /// keeps refreshUI locked for REFRESH_UI_TIME (1 s). A burst of resolution or DPI messages
        /// therefore posts at most one resize per second, and each waiting item posts its own
        /// resize once the previous one releases the lock.
        /// </summary>
        public void Debounce(object state)
        {
            lock (refreshUI)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(SetAdaptiveSize));
                Thread.Sleep(REFRESH_UI_TIME);
            }
        }

        private void SetAdaptiveSize()
        {
            // Every call starts from the fixed 540 × 800 design size, so repeated calls do not
            // compound earlier scaling; HandleWndChange may rewrite the width, height and dpi it
            // receives by reference, and its results become the window size.
            ResolutionAndDPIAdapt adapterInstance = new ResolutionAndDPIAdapt();
            ResolutionAndDPIAdapt.WndSetting wndSetting = new ResolutionAndDPIAdapt.WndSetting();
            wndSetting.width = WND_WIDTH;
            wndSetting.height = WND_HEIGHT;

            adapterInstance.HandleWndChange(ref wndSetting, ref dpi);
            this.Width = wndSetting.width;
            this.Height = wndSetting.height;
            Logger.Debug("SetAdaptiveSize Width:" + Width + ": Height: " + Height);

        }

        private void HandleDisPlayChange(long lParam)
        {
            // lParam packs the width in the low 16 bits and the height in the high 16 bits; for
            // 0x03840640 the width is 0x0640 = 1600 and the height is 0x0384 = 900.
            Logger.Debug("WndProc disply change");
            // 低 16位
            long width = (65535L & lParam);
            // 高 16位 (ref:lParam = 60 4B 38 04 -> height = 38 04 -> 900)
            long height = ((lParam & 0xffff0000) >> VALUE_RIGHT_SHIFT);
            Logger.Debug("disply width:" + width + " height:" + height + " DPI:" + dpi);
            // An unchanged resolution returns early; otherwise the new size is stored and a resize
            // is queued through Debounce.
            if (screenWidth == width && screenHeight == height)
            {
                return;
            }
            Logger.Debug("WndProc disply change");
            screenWidth = width;
            screenHeight = height;
            Logger.Debug("WndProc disply change main window is show");
            ThreadPool.QueueUserWorkItem(new WaitCallback(Debounce));
        }

        public void UpdateSummaryViewData(SummaryData summaryData)
        {
            // A null summary clears all three text boxes so that text from a previous record does
            // not stay on screen.
            if (summaryData == null)
            {
                Logger.Error("summaryData is null");
                ClearSummaryViewData();
                return;
            }
            SubjectText.Text = summaryData.subject;
            SummaryText.Text = summaryData.summary;
            // Keywords arrive as a collection and Utils.ParseKeyWordToString flattens them to one
            // string; SummaryText_TextChanged reverses this with ParseKeyWordToList.
            KeyWordText.Text = Utils.ParseKeyWordToString(summaryData.keyWords);
        }

        public void ClearSummaryViewData()
        {
            SubjectText.Text = "";
            SummaryText.Text = "";
            KeyWordText.Text = "";
        }

        public void OnSuccess(SummaryData summaryData)
        {
            Logger.Warn("[summary] OnSuccess");
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            // Both flags are reset on the calling thread before the UI work is posted, so text
            // changes handled from here on see isUserChangeText as false until SummaryText gets
            // focus again.
            isReload = false;
            isUserChangeText = false;
            // Inside the posted action, SwitchPageVisibility first queues the feedback icons for
            // the stored record state. The ShowSummaryFeedButtonBlue(NO) queued after it then runs
            // last, so a fresh summary ends with both icons empty.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SummaryCloseTipPopup.IsOpen = false;
                GridMasking.Visibility = Visibility.Collapsed;
                UpdateSummaryViewData(summaryData);
                SwitchPageVisibility(SummaryPageState.PAGE_SUCCESS);
                summaryButton.SwitchBtn(SummaryButtonState.HAS_CREATE);
                ShowSummaryFeedButtonBlue(SummaryFeedbackResult.NO);
            }));
            // Runs without waiting for the posted action and resets the stored feedback for this
            // record to NO, in the list and in DataSaveHelper.
            SaveSummaryFeedbackState(SummaryFeedbackResult.NO);
        }

        public void OnError(int businessErr, int winErr)
        {
            Logger.Warn($"[summary]OnError. businessErr：{businessErr} winErr:{winErr}");
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SummaryCloseTipPopup.IsOpen = false;
                GridMasking.Visibility = Visibility.Collapsed;
                // For example, businessErr 2500 shows the network image with a retry button and
                // 8000 defers to HandleLLMError with winErr; anything else, such as 3000 or 7000,
                // shows the default error with retry.
                if (businessErr >= AUDIO_RECOGNIZE_ERR_BASE && businessErr < AUDIO_INPUT_ERR_BASE)
                {
                    UpdateErrorPageElements(ERROR_NETWORK_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_NETWORK_ERROR", Visibility.Visible);
                }
                else if (businessErr == LLM_RESPONSE_ERR)
                {
                    HandleLLMError(winErr);
                }
                else
                {
                    UpdateErrorPageElements(ERROR_DEFAULT_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_DEFAULT_ERROR", Visibility.Visible);
                }
                SwitchPageVisibility(SummaryPageState.PAGE_ERROR);
                summaryButton.SwitchBtn(SummaryButtonState.UN_CREATE);
            }));
        }

        /// <summary>
        /// Risk control (12005) and input too short or too long (12006, 12007) share the
        /// risk-control image and hide the retry button; every other winErr gets the default image
        /// and keeps retry visible.
        /// </summary>
        private void HandleLLMError(int winErr)
        {
            switch (winErr)
            {
                case (int)SummaryErrorCode.ERROR_LARGE_MODE_RISK_CONTROL:
                    UpdateErrorPageElements(ERROR_RISK_CONTROL_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_RISK_CONTROL_ERROR", Visibility.Collapsed);
                    break;
                case (int)SummaryErrorCode.ERROR_LARGE_MODE_INPUT_LENGTH_LESS:
                    UpdateErrorPageElements(ERROR_RISK_CONTROL_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_INPUT_LESS_ERROR", Visibility.Collapsed);
                    break;
                case (int)SummaryErrorCode.ERROR_LARGE_MODE_INPUT_LENGTH_MORE:
                    UpdateErrorPageElements(ERROR_RISK_CONTROL_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_INPUT_MORE_ERROR", Visibility.Collapsed);
                    break;
                default:
                    UpdateErrorPageElements(ERROR_DEFAULT_IMAGE, "AVB_MESSAGE_TIPS_SUMMARY_DEFAULT_ERROR", Visibility.Visible);
                    break;
            }
        }

        /// <summary>
        /// The text parameter is a resource key, not display text; UITools.GetResourceValue
        /// resolves it before it is shown.
        /// </summary>
        private void UpdateErrorPageElements(string imagePath, string text, Visibility retryButtonShow)
        {
            ErrorImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
            ErrorText.Text = UITools.GetResourceValue(text).ToString();
            RetryButton.Visibility = retryButtonShow;
        }

        /// <summary>
        /// Used when a regeneration fails. The previous summary stays on the success page, the
        /// watermark is rebuilt from the stored modified flag, and the reason appears in a toast
        /// that hides after 3 s.
        /// </summary>
        public void OnReloadError(int businessErr, int winErr)
        {
            Logger.Warn($"[summary]OnReloadError. businessErr：{businessErr} winErr:{winErr}");
            isReload = false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SummaryCloseTipPopup.IsOpen = false;
                GridMasking.Visibility = Visibility.Collapsed;
                HandleReloadErrorWaterMark();
                SwitchPageVisibility(SummaryPageState.PAGE_SUCCESS);
                summaryButton.SwitchBtn(SummaryButtonState.HAS_CREATE);
                ErrorToastBox.Visibility = Visibility.Visible;
                if (businessErr >= AUDIO_RECOGNIZE_ERR_BASE && businessErr < AUDIO_INPUT_ERR_BASE)
                {
                    ErrorToastText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_RELOAD_NETWORK_ERROR").ToString();
                }
                else if (businessErr == LLM_RESPONSE_ERR)
                {
                    HandleLLMReloadError(winErr);
                }
                else
                {
                    ErrorToastText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_RELOAD_DEFAULT_ERROR").ToString();
                }
                CloseErrorToast();
            }));
        }

        /// <summary>
        /// Restores isUserChangeText from the stored SummaryIsModify, so later edits keep the
        /// modified or unmodified state the record already had.
        /// </summary>
        private void HandleReloadErrorWaterMark()
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                Logger.Error("[summary] record is null.");
                return;
            }
            if (recordParam.SummaryIsModify == (int)SummaryIsModifyResult.YES)
            {
                isUserChangeText = true;
                ShowWaterMarkText(WaterMarkType.SUMMARY_BE_MODIFIED_TIPS);
                return;
            }
            isUserChangeText = false;
            ShowWaterMarkText(WaterMarkType.SUMMARY_TIPS);
        }

        /// <summary>
        /// Only the input-length codes get their own toast text; unlike in HandleLLMError, risk
        /// control (12005) falls to the default reload message along with every other code.
        /// </summary>
        private void HandleLLMReloadError(int winErr)
        {
            switch (winErr)
            {
                case (int)SummaryErrorCode.ERROR_LARGE_MODE_INPUT_LENGTH_LESS:
                    ErrorToastText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_RELOAD_INPUT_LESS_ERROR").ToString();
                    break;
                case (int)SummaryErrorCode.ERROR_LARGE_MODE_INPUT_LENGTH_MORE:
                    ErrorToastText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_RELOAD_INPUT_MORE_ERROR").ToString();
                    break;
                default:
                    ErrorToastText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_RELOAD_DEFAULT_ERROR").ToString();
                    break;
            }
        }

        /// <summary>
        /// Being async void, it does not block the caller. Each call waits on its own delay, so
        /// when toasts overlap, the box is hidden when the first delay ends.
        /// </summary>
        private async void CloseErrorToast()
        {
            // 错误提示框3s后自动关闭
            await Task.Delay(3000);
            ErrorToastBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles a start request that meets an existing run. A run on the current record reopens
        /// the loading page; a run on another record asks the TranscriptionWindow to show its
        /// running tip with titleName.
        /// </summary>
        public void OnRunningError(SummaryErrorCode errorCode, string titleName)
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (errorCode)
                {
                    case SummaryErrorCode.ERROR_CURRENT_LOADING:
                        ShowSummaryLoadPage();
                        break;
                    case SummaryErrorCode.ERROR_OTHER_LOADING:
                        TranscriptionWindow transcriptionWindow = summaryButton.GetTranscriptionWindow();
                        if (transcriptionWindow == null)
                        {
                            Logger.Error("[summary] transcriptionWindow is null");
                            return;
                        }
                        transcriptionWindow.OpenSummaryRunningTips(titleName);
                        break;
                    default:
                        Logger.Error($"not define. error code：{errorCode}");
                        break;
                }
            }));
        }

        /// <summary>
        /// InitSummaryFeedbackState runs for every state, so the like and step-on icons follow the
        /// current record before any panel changes. Afterwards exactly one of DetailPage, ErrorPage
        /// and LoadingPage is visible, and the loading animation runs only in the default loading
        /// branch.
        /// </summary>
        private void SwitchPageVisibility(SummaryPageState pageState)
        {
            //初始化反馈状态
            InitSummaryFeedbackState();
            switch (pageState)
            {
                case SummaryPageState.PAGE_SUCCESS:
                    StopSummaryCreateAni();
                    DetailPage.Visibility = Visibility.Visible;
                    ErrorPage.Visibility = Visibility.Collapsed;
                    LoadingPage.Visibility = Visibility.Collapsed;
                    RegenerateButton.Visibility = Visibility.Visible;
                    FeedBackBox.Visibility = Visibility.Visible;
                    break;
                case SummaryPageState.PAGE_ERROR:
                    StopSummaryCreateAni();
                    ShowWaterMarkText(WaterMarkType.NO_SHOW);
                    DetailPage.Visibility = Visibility.Collapsed;
                    ErrorPage.Visibility = Visibility.Visible;
                    LoadingPage.Visibility = Visibility.Collapsed;
                    RegenerateButton.Visibility = Visibility.Collapsed;
                    FeedBackBox.Visibility = Visibility.Collapsed;
                    break;
                default:     //初始化页面为load
                    StartSummaryCreateAni();
                    ShowWaterMarkText(WaterMarkType.NO_SHOW);
                    DetailPage.Visibility = Visibility.Collapsed;
                    ErrorPage.Visibility = Visibility.Collapsed;
                    LoadingPage.Visibility = Visibility.Visible;
                    RegenerateButton.Visibility = Visibility.Collapsed;
                    FeedBackBox.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public void SetSummaryButton(SummaryButton button)
        {
            summaryButton = button;
        }

        /// <summary>
        /// 重新生成按钮
        /// </summary>
        private void RegenerateButton_Click(object sender, RoutedEventArgs e)
        {
            // isReload is set before the start, so a cancel from the close tip knows an older
            // summary still exists.
            isReload = true;
            GetSummaryStart();
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_SUMMARY_REGENERATION);
        }

        /// <summary>
        /// 重试按钮
        /// </summary>
        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // A retry after a failure counts as a first generation, not a regeneration.
            isReload = false;
            GetSummaryStart();
        }

        /// <summary>
        /// 响应用户改变输入内容，写数据库
        /// </summary>
        private void SummaryText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Logger.Debug("[summary] SummaryText_TextChanged.");
            // Builds the full SummaryData from all three boxes on every change, so the stored
            // subject and keywords are rewritten along with the summary text.
            SummaryData summaryData = new SummaryData();
            summaryData.subject = SubjectText.Text;
            summaryData.summary = SummaryText.Text;
            summaryData.keyWords = Utils.ParseKeyWordToList(KeyWordText.Text);
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                Logger.Error("[summary] record is null.");
                return;
            }
            // The in-memory list is updated before the database. The modified flag reaches the
            // database only when UpdateSummaryData reports success, so the flag is never stored
            // there without its text.
            UpdateListSummaryData(recordParam.Id, summaryData);
            WaterMarkType type = WaterMarkType.SUMMARY_TIPS;
            SummaryIsModifyResult summaryIsModifyResult = SummaryIsModifyResult.NO;
            // isUserChangeText is true after SummaryText_GotFocus, or when the record was already
            // marked modified; otherwise the change is saved as unmodified and keeps the plain
            // watermark.
            if (isUserChangeText)
            {
                type = WaterMarkType.SUMMARY_BE_MODIFIED_TIPS;
                summaryIsModifyResult = SummaryIsModifyResult.YES;
            }
            ShowWaterMarkText(type);
            UpdateListSummaryIsModify(recordParam.Id, (int)summaryIsModifyResult);
            bool result = DataSaveHelper.GetInstance().UpdateSummaryData(recordParam.Id, summaryData);
            if (result)
            {
                DataSaveHelper.GetInstance().UpdateSummaryIsModify(recordParam.Id, (int)summaryIsModifyResult);
            }
        }

        /// <summary>
        /// Reaches the record through summaryButton and its TranscriptionWindow and returns null
        /// when either link is missing; callers treat null as nothing to update.
        /// </summary>
        public DataSaveHelper.TableParam GetRecordParam()
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return null;
            }
            TranscriptionWindow transcriptionWindow = summaryButton.GetTranscriptionWindow();
            if (transcriptionWindow == null)
            {
                Logger.Error("[summary] transcriptionWindow is null");
                return null;
            }
            return transcriptionWindow.recordParam;
        }

        public TranscriptionWindow GetTranscriptionWindow()
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return null;
            }
            return summaryButton.GetTranscriptionWindow();
        }

        public void UpdateListSummaryButtonState(long id, int btnState)
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            summaryButton.UpdateListSummaryButtonState(id, btnState);
        }

        public void UpdateListSummaryIsModify(long id, int summaryIsModify)
        {
            summaryButton.UpdateListSummaryIsModify(id, summaryIsModify);
        }

        public void UpdateListSummaryData(long id, SummaryData summaryData)
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            summaryButton.UpdateListSummaryData(id, summaryData);
        }

        public void UpdateListLastAccessTime(long id, DateTime nowTime)
        {
            // Dispatcher.Invoke is synchronous, so a caller on a worker thread waits until the
            // list has been updated on the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                if (summaryButton == null)
                {
                    Logger.Error("[summary] summaryButton is null");
                    return;
                }
                summaryButton.UpdateListLastAccessTime(id, nowTime);
            }));
        }

        public void FirstStart()
        {
            isReload = false;
            GetSummaryStart();
        }

        /// <summary>
        /// The checks run in order: summaryButton, TranscriptionWindow, remaining uses through
        /// NoAvailableTimes, then recordParam. Any failure logs and returns without changing the
        /// page or button.
        /// </summary>
        public void GetSummaryStart()
        {
            Logger.Warn("GetSummaryStart enter.");
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            TranscriptionWindow transcriptionWindow = summaryButton.GetTranscriptionWindow();
            if (transcriptionWindow == null)
            {
                Logger.Error("[summary] transcriptionWindow is null");
                return;
            }
            if (transcriptionWindow.NoAvailableTimes())
            {
                Logger.Error("[summary] No Times Left");
                return;
            }
            if (transcriptionWindow.recordParam == null)
            {
                Logger.Error("[summary] recordParam is null");
                return;
            }
            // The parameters carry the transcription result file, the login user, large mode,
            // translation and the experience-plan flag; they are assigned to summaryModel before
            // Start is called.
            var recognizeParams = new SmartAudioModelWraper.AudioRecParamsW();
            recognizeParams.SetIsTranslate(true);
            recognizeParams.SetFilePath(transcriptionWindow.GetTranscriptionModelResult());
            recognizeParams.SetUserId(transcriptionWindow.loginUserID);
            recognizeParams.SetAudioModel(SmartAudioModelWraper.AudioModelW.MODE_LARGE);
            // Any non-zero value from BaseHelper.GetCurUserExperienceImprovementRegistInt turns
            // the experience plan on; 0, including the initial value when nothing is written,
            // turns it off.
            int value = 0;
            BaseHelper.GetCurUserExperienceImprovementRegistInt(ref value);
            recognizeParams.SetExperiencePlan(value != 0);
            summaryModel.RecognizeParams = recognizeParams;
            summaryModel.Start();
        }

        /// <summary>
        /// Cancels the model run and stops the loading animation; the caller sets the button state
        /// and page, as SummaryCloseTip_Confirm does.
        /// </summary>
        public void StopSummary()
        {
            summaryModel.StopByUser();
            StopSummaryCreateAni();
        }

        /// <summary>
        /// 窗口贴在base窗口右方
        /// </summary>
        public void ShowRightLocationWindow()
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            TranscriptionWindow transcriptionWindow = summaryButton.GetTranscriptionWindow();
            SummaryWindow window = GetInstance();
            // The size is adapted first so that the Width and Height used below are final; the
            // window is hidden while Left and Top change and is shown again afterwards.
            SetAdaptiveSize();
            window.Hide();
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Aligns the right edges minus the offset: Left 100, Width 1000 and a summary Width of
            // 540 give 100 + 460 − 48 = 512. Top aligns the bottoms: Top 50, Height 900 and a
            // summary Height of 800 give 150.
            window.Left = transcriptionWindow.Left + (transcriptionWindow.Width - window.Width) - WINDOW_POSITION_LEFT_OFFSET; // 窗口差，正常窗口差是8。
            window.Top = transcriptionWindow.Top + (transcriptionWindow.Height - window.Height);
            window.Show();
            // 增加GWLP_HWNDPARENT父窗口
            ApiWraper.SetWindowLong(new WindowInteropHelper(window).Handle, -8, new WindowInteropHelper(transcriptionWindow).Handle);
        }

        /// <summary>
        /// Posted to the dispatcher so it can be called from any thread; the button shows LOADING
        /// while the loading page is up.
        /// </summary>
        public void ShowSummaryLoadPage()
        {
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SwitchPageVisibility(SummaryPageState.PAGE_LOAD);
                summaryButton.SwitchBtn(SummaryButtonState.LOADING);
                ShowRightLocationWindow();
            }));
        }

        /// <summary>
        /// Reads the current record's stored summary JSON and its modified flag before posting,
        /// then shows them again without calling the model.
        /// </summary>
        public void ShowSummarySuccessPage()
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                Logger.Error("[summary] record is null.");
                return;
            }
            SummaryData summaryData = JsonUtils.SummaryDataDeserialize(recordParam.SummaryData);
            // Any non-zero SummaryIsModify marks the text as user-edited, so later edits keep the
            // modified watermark.
            isUserChangeText = recordParam.SummaryIsModify == 0 ? false : true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateSummaryViewData(summaryData);
                SwitchPageVisibility(SummaryPageState.PAGE_SUCCESS);
                ShowRightLocationWindow();
            }));
        }

        private void CloseBtn_click(object sender, RoutedEventArgs e)
        {
            Logger.Debug($"CloseBtn_click:{CheckSummaryRunning()}");
            // While the current record is still generating, closing only opens the confirmation
            // popup and mask. The window stays open until SummaryCloseTip_Confirm or
            // SummaryCloseTip_Cance runs.
            if (CheckSummaryRunning() == SummaryErrorCode.ERROR_CURRENT_LOADING)
            {
                SummaryCloseTipPopup.IsOpen = true;
                GridMasking.Visibility = Visibility.Visible;
                return;
            }
            GetInstance().Hide();
            StopSummaryCreateAni();
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_CLICK_SMART_SUMMARY_CLOSE);
        }

        /// <summary>
        /// 结束父窗口时调用
        /// </summary>
        public void HideSummaryWindow()
        {
            // Works on the static instance, so it does nothing when no window exists or the window
            // is already hidden; an open feedback page is closed along with it.
            if (instance == null || !instance.IsVisible)
            {
                Logger.Warn("[summary]instance is null or no visible");
                return;
            }
            instance.Hide();
            StopSummaryCreateAni();
            if (ProposeFeedbackPage.GetInstance().IsVisible)
            {
                ProposeFeedbackPage.GetInstance().Close();
            }
        }

        /// <summary>
        /// Clears instance after Close so that the next GetInstance creates a new window;
        /// Window_Closed clears it as well.
        /// </summary>
        public void QuitSummaryWindow()
        {
            StopSummaryCreateAni();
            GetInstance().Close();
            instance = null;
        }

        private void SummaryCloseTip_Confirm(object sender, RoutedEventArgs e)
        {
            Logger.Warn("[summary]summary close tips confirm");
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            GetInstance().Hide();
            // Cancelling a regeneration leaves the button in HAS_CREATE, since the earlier summary
            // still exists. Cancelling a first generation leaves it in UN_CREATE.
            SummaryButtonState summaryButtonState = isReload == true ? SummaryButtonState.HAS_CREATE : SummaryButtonState.UN_CREATE;
            summaryButton.SwitchBtn(summaryButtonState);
            // StopSummary runs after the button state is set, and isReload is reset so that a
            // later cancel starts from a first-generation state.
            StopSummary();
            isReload = false;
            SummaryCloseTipPopup.IsOpen = false;
            GridMasking.Visibility = Visibility.Collapsed;
        }

        private void SummaryCloseTip_Cance(object sender, RoutedEventArgs e)
        {
            SummaryCloseTipPopup.IsOpen = false;
            GridMasking.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 查询当前正在生成摘要的录音id
        /// </summary>
        public long GetRunningRecordId()
        {
            // -1 is the idle value, and it is also returned when summaryModel is null.
            if (summaryModel != null)
            {
                return summaryModel.currentRecordId;
            }
            return -1;
        }

        /// <summary>
        /// Maps the model's running record to a state: currentRecordId -1 or any missing link gives
        /// IS_OK. Otherwise, with currentRecordId 42, a window showing record 42 gives
        /// ERROR_CURRENT_LOADING and one showing record 7 gives ERROR_OTHER_LOADING.
        /// </summary>
        public SummaryErrorCode CheckSummaryRunning()
        {
            Logger.Warn("[summary] CheckSummaryRunning enter");
            if (summaryModel == null || summaryModel.currentRecordId == -1)
            {
                Logger.Warn("[summary] CheckSummaryRunning summaryModel or currentRecordId is null");
                return SummaryErrorCode.IS_OK;
            }
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return SummaryErrorCode.IS_OK;
            }
            TranscriptionWindow transcriptionWindow = summaryButton.GetTranscriptionWindow();
            if (transcriptionWindow == null || transcriptionWindow.recordParam == null)
            {
                Logger.Warn("[summary] CheckSummaryRunning transcriptionWindow or recordParam is null");
                return SummaryErrorCode.IS_OK;
            }
            long noteId = transcriptionWindow.recordParam.Id;
            if (noteId == summaryModel.currentRecordId)
            {
                return SummaryErrorCode.ERROR_CURRENT_LOADING;
            }
            return SummaryErrorCode.ERROR_OTHER_LOADING;
        }

        private void ShowWaterMarkText(WaterMarkType waterMarkType)
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                Logger.Error("[summary] record is null.");
                return;
            }
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            // The user id shown is the TranscriptionWindow's loginUserID, masked by
            // ReplaceWithSpecialChar for both tip types; NO_SHOW empties both the tip text and the
            // user text.
            String showTipText;
            String showUserText = summaryButton.GetTranscriptionWindow().loginUserID;
            switch (waterMarkType)
            {
                case WaterMarkType.SUMMARY_TIPS:
                    showTipText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_WATER_MARK").ToString();
                    showUserText = ReplaceWithSpecialChar(showUserText);
                    break;
                case WaterMarkType.SUMMARY_BE_MODIFIED_TIPS:
                    showTipText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_MODIFIED_WATER_MARK").ToString();
                    showUserText = ReplaceWithSpecialChar(showUserText);
                    break;
                default:
                    showTipText = "";
                    showUserText = "";
                    break;
            }
            waterMarktTipText.Text = showTipText;
            waterMarkUserText.Text = showUserText;
        }

        /// <summary> 
        /// 替换指定起始、结束位置以外的字符为特定字符串
        /// </summary>
        /// <param name="value">原值</param>
        /// <param name="startLen">起始保留长度</param>
        /// <param name="endLen">结束保留长度</param>
        /// <param name="specialChar">替换字符</param>
        /// <returns></returns>
        private static string ReplaceWithSpecialChar(string value, int startLen = 6, int endLen = 6, char specialChar = '*')
        {
            // Keeps the first startLen and last endLen characters and masks the rest:
            // "abcdefghijklmnop" (16 characters) gives len 4 and "abcdef****klmnop". Values of 12
            // or fewer characters come back unchanged. A null value throws inside the try, is
            // logged, and null is returned.
            try
            {
                int len = (value.Length - startLen - endLen);
                if (value.Length <= 0 || len <= 0)
                {
                    return value;
                }
                string content = value.Substring(startLen, len);
                string newContent = string.Empty;
                for (int i = 0; i < content.Length; i++)
                {
                    newContent += specialChar.ToString();
                }
                value = value.Replace(content, newContent);
            }
            catch (Exception e)
            {
                Logger.Error($"[summary] ReplaceWithSpecialChar is error:{e.Message}");
            }
            return value;
        }


        private void StartSummaryCreateAni()
        {
            // Send is the highest dispatcher priority, so this runs ahead of queued UI work; if
            // the storyboard resource is missing, neither the storyboard nor the frame timer
            // starts.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                Storyboard story = Resources["SummaryCreateAniStory"] as Storyboard;
                if (story == null) { return; }
                story.Begin();
                loadingTimer.Start();//以同样的速度开始加载帧动画
            }));
        }

        private void StopSummaryCreateAni()
        {
            // The timer stops here but picIndex is not reset, so the next start continues from the
            // frame where it stopped.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                Storyboard story = Resources["SummaryCreateAniStory"] as Storyboard;
                if (story == null) { return; }
                story.Stop();
                loadingTimer.Stop();//终止加载帧动画
            }));
        }

        //创建loading加载图片
        private void TimerLoadingElapsed(object sender, EventArgs e)
        {
            // Each tick posts the frame change with the current picIndex and then advances it; for
            // example, 72 becomes 73 and wraps to 1.
            Action<int> actionTarget = (index) =>
            {
                SummaryAniRect.Fill = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/Loading/loading_24dp_" + index + ".png")));
            };
            Dispatcher.BeginInvoke(actionTarget, picIndex);
            picIndex++;
            if (picIndex > LOADING_PIC_TOTAL)
            {
                picIndex = 1;//重新播放
            }
        }

        /// <summary>
        /// 是否为点击"再次生成"按钮，而不是"摘要"按钮
        /// </summary>
        public bool GetIsReload()
        {
            return isReload;
        }

        private void SummaryStepOn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // IsFeedback blocks a second vote on a record that already has LIKE or STEP_ON stored;
            // without a network connection, a toast is shown instead.
            if (IsFeedback())
            {
                return;
            }
            if (!Utils.GetNetConStatus())
            {
                ShowFeedToast("AVB_MESSAGE_TIPS_SUMMARY_FEEDBACK_NETWORK_ERROR");
                return;
            }
            Logger.Debug("MouseLeftButtonUp");
            // Step-on only opens the feedback page; the icon and stored state change later, in
            // SummaryFeedCallBack, and only when it reports success.
            proposeFeedbackPage.SetParentShowFouse();
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_STEPPING_BUTTON);
        }

        private void SummaryLike_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsFeedback())
            {
                return;
            }
            if (!Utils.GetNetConStatus())
            {
                ShowFeedToast("AVB_MESSAGE_TIPS_SUMMARY_FEEDBACK_NETWORK_ERROR");
                return;
            }
            // A like is recorded at once: the icons change first, then the list and the database.
            ShowSummaryFeedButtonBlue(SummaryFeedbackResult.LIKE);
            SaveSummaryFeedbackState(SummaryFeedbackResult.LIKE);

            ShowFeedToast("AVB_MESSAGE_TIPS_SUMMARY_FEEDBACK");
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_LIKE_BUTTON);
        }

        /// <summary>
        /// On failure the stored state stays NO, so the user can vote again; only the failure toast
        /// is shown.
        /// </summary>
        public void SummaryFeedCallBack(bool result)
        {
            if (result)
            {
                ShowSummaryFeedButtonBlue(SummaryFeedbackResult.STEP_ON);
                SaveSummaryFeedbackState(SummaryFeedbackResult.STEP_ON);
            }
            ShowFeedToast(result ? "AVB_MESSAGE_TIPS_SUMMARY_FEEDBACK" : "AVB_MESSAGE_TIPS_SUMMARY_FEEDBACK_FAIL");
        }

        private void ShowFeedToast(string result)
        {
            Dispatcher.InvokeAsync(new Action(() =>
            {
                ErrorToastBox.Visibility = Visibility.Visible;
                ErrorToastText.Text = UITools.GetResourceValue(result).ToString();
                CloseErrorToast();
            }));
        }

        /// <summary>
        /// LIKE and STEP_ON each fill their own icon and set the No cursor on both icons; NO and
        /// any out-of-range value fall to the else branch, with both icons empty and Hand cursors.
        /// </summary>
        private void ShowSummaryFeedButtonBlue(SummaryFeedbackResult summaryFeedbackState)
        {
            Logger.Debug($"[summary]show summary feedButton blue:{summaryFeedbackState}");
            Dispatcher.InvokeAsync(new Action(() =>
            {
                if (summaryFeedbackState == SummaryFeedbackResult.LIKE)
                {
                    SummaryLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_like_filled.png"));
                    SummaryStepOn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_stomping.png"));
                    SummaryLike.Cursor = Cursors.No;
                    SummaryStepOn.Cursor = Cursors.No;
                }
                else if (summaryFeedbackState == SummaryFeedbackResult.STEP_ON)
                {
                    SummaryLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_like.png"));
                    SummaryStepOn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_stomping_filled.png"));
                    SummaryLike.Cursor = Cursors.No;
                    SummaryStepOn.Cursor = Cursors.No;
                }
                else
                {
                    SummaryLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_like.png"));
                    SummaryStepOn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_stomping.png"));
                    SummaryLike.Cursor = Cursors.Hand;
                    SummaryStepOn.Cursor = Cursors.Hand;
                }
            }));
        }

        private void SaveSummaryFeedbackState(SummaryFeedbackResult summaryFeedbackState)
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                Logger.Error("[summary] record is null.");
                return;
            }
            if (summaryButton == null)
            {
                Logger.Error("[summary] summaryButton is null");
                return;
            }
            // The list is updated first, then the database, both keyed by the record Id.
            summaryButton.UpdateListSummaryFeedbackState(recordParam.Id, (int)summaryFeedbackState);
            DataSaveHelper.GetInstance().UpdateSummaryFeedbackState(recordParam.Id, (int)summaryFeedbackState);
        }

        private void InitSummaryFeedbackState()
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            if (recordParam == null)
            {
                ShowSummaryFeedButtonBlue(SummaryFeedbackResult.NO);
                return;
            }
            Logger.Debug($"[summary] Init Summary FeedbackState:{recordParam.SummaryFeedbackState}");
            // The stored integer is cast straight to the enum; a value outside 0 to 2 shows as no
            // feedback through the else branch of ShowSummaryFeedButtonBlue.
            ShowSummaryFeedButtonBlue((SummaryFeedbackResult)recordParam.SummaryFeedbackState);
        }

        private bool IsFeedback()
        {
            DataSaveHelper.TableParam recordParam = GetRecordParam();
            // A missing record counts as no feedback, so the like and step-on handlers go on to
            // their network check.
            if (recordParam == null || recordParam.SummaryFeedbackState == (int)SummaryFeedbackResult.NO)
            {
                return false;
            }
            Logger.Debug($"[summary] has feed back. state:{recordParam.SummaryFeedbackState}");
            return true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Logger.Warn("[summary] Window_Closed");
            // Runs on every close path, so GetInstance creates a new window after any close.
            instance = null;
        }

        private void SummaryText_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any focus, even without typing, marks later changes to SummaryText as user edits.
            isUserChangeText = true;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held; because the button stays pressed during the
            // drag, WndProc does not add SWP_NOMOVE.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Sequential layout, with the same field order as the native WINDOWPOS, lets
        /// Marshal.PtrToStructure and StructureToPtr read and rewrite the message data at lParam in
        /// place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }
    }
}
