/*
 * Runs the main menu window, which opens the input, subtitle and transcription modes and can shut
 * the application down. When it loads, it asks DWM for rounded corners and switches to the round
 * close button if that works. It then places itself relative to the primary screen's working area
 * and hides the AI entry when the feature manager reports it unsupported. Each mode button hides
 * this window, reports the mode switch and asks WindowManager to open a named window. QuitProgram
 * stops IPC, the running business model and the managed windows before shutting down the
 * application.
 */
using RaldeTro.Common;
using RaldeTro.Model;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace RaldeTro
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Horizontal DIP-to-pixel scale of the window's composition target, e.g. 1.5 at 144 DPI.
        /// It stays 1 until MainWindowLoaded reads it, and it converts working-area pixels into
        /// device-independent units.
        /// </summary>
        private double currentDpi = 1;

        public MainWindow()
        {
            InitializeComponent();
            // QuitProgram detaches both handlers again; removing a newly created delegate works
            // because delegates compare equal by target and method.
            Loaded += new RoutedEventHandler(MainWindowLoaded);
            this.StateChanged += new EventHandler(MainWindowStateChanged);
        }

        private void InitWindows()
        {
            // EnsureHandle creates the Win32 handle if it does not exist yet, so the DWM call
            // always has a real window to act on.
            var windowHwnd = new WindowInteropHelper(GetWindow(this)).EnsureHandle();
            var attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            var preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
            var ret = WindowAccentCompositor.DwmSetWindowAttribute(windowHwnd, attribute, ref preference, sizeof(uint));
            Logger.Debug($"InitWindows ret:[{ret}];Environment.OSVersion.Version=[{Environment.OSVersion.Version}]");
            // DwmSetWindowAttribute returns an HRESULT, where 0 means the preference was accepted.
            // Only then does the round close button replace BtnClose; on any other result BtnClose
            // stays visible.
            if (ret == 0)
            {
                CloseMainButton.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                CloseMainButton.Width = 48;
                CloseMainButton.NormalImagePath = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_close_round_16.png";
                CloseMainButton.HoverImagePath = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/round_8_hover.png";
                CloseMainButton.PressImagePath = "pack://SiteOfOrigin:,,,/res/drawable/smartaudio/round_8_pressed.png";
            }
        }

        public void SetWindowsStatus()
        {
            var windowHwnd = new WindowInteropHelper(GetWindow(this)).EnsureHandle();
            ApiWraper.ShowWindow(windowHwnd, 1);  // 恢复窗口（还原最大化或最小化的窗口）
        }

        private void SetUnSupportAi()
        {
            if (SmartAudioModelWraper.FeatureMgrW.IsUnSupportAIMinutes())
            {
                AiGride.Visibility = Visibility.Collapsed;
                Thickness thickness = new Thickness();
                thickness.Left = 32;
                // Thickness is a struct, so this assignment copies it. Setting Left to 62
                // afterwards changes only InputGride, leaving VoiceGride with Left 32 and all
                // other sides 0.
                VoiceGride.Margin = thickness;                
                thickness.Left = 62;
                InputGride.Margin = thickness;
            }
        }

        public void SetRTL()
        {
            this.FlowDirection = FlowDirection.RightToLeft;
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            InitWindows();
            PresentationSource source = PresentationSource.FromVisual(this);
            double x = source.CompositionTarget.TransformToDevice.M11;
            double y = source.CompositionTarget.TransformToDevice.M22;
            currentDpi = x;

            //获得屏幕的尺寸。
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double screenWidth = SystemParameters.FullPrimaryScreenWidth;

            System.Drawing.Rectangle rec = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The working area is in device pixels, so it is divided by currentDpi before half the
            // screen and half the window are subtracted. E.g. at scale 1, with work area height
            // 1040, screen height 1080 and window height 400, Top = 1040 - 540 - 200 = 300.
            Top = rec.Height / currentDpi - screenHeight / 2 - ActualHeight / 2;
            Left = rec.Right / currentDpi - screenWidth / 2 - ActualWidth / 2;
            SetUnSupportAi();
        }

        private void BorderTitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseMenuButtonClick(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the window can be shown again; QuitProgram tears down
            // the trigger started here.
            Hide();
            GlobalTimeTrigger.GetInstance().StartTrigger();
            Logger.Debug("[mainwindow]close mainwindow begin wait 5 min for exit");
        }

        private void StoreOnlineTextClick(object sender, RoutedEventArgs e)
        {

        }

        private void FaceToFaceTranslateClick(object sender, RoutedEventArgs e)
        {

        }

        private void AiVoiceInputClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
            ShowInTaskbar = false;
            Logger.Debug("[mainwindow]mianpage hide and open inputpage");
            // GetModelBefore is evaluated before OpenSpecWindow runs, so the report carries the
            // window name that was current before this switch.
            DataReporter.OnBuinessSwitchMode(GetModelBefore(), WorkingMode.WM_INPUTMODE, SwitchingMode.SM_MENUPANEL);
            WindowManager.GetInstance().OpenSpecWindow("InputModel");
        }

        private void AiSublineClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
            ShowInTaskbar = false;
            Logger.Debug("[mainwindow]mianpage hide and open subtitlepage");
            DataReporter.OnBuinessSwitchMode(GetModelBefore(), WorkingMode.WM_SUBTITLEMODE, SwitchingMode.SM_MENUPANEL);
            WindowManager.GetInstance().OpenSpecWindow("SubtitleModel");
        }

        //保存点击最大化的阻塞
        private void MainWindowStateChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window, and maximizing is at once reverted to Normal, so the
            // window never stays maximized.
            if (this.WindowState == WindowState.Minimized)
            {
                this.Hide();
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Listeners go first, so window-show events stop reaching MainApp.OnPageOpenEvent. Then
        /// come the business model, the managed windows, this window's handlers and the trigger,
        /// and only then Close and Shutdown.
        /// </summary>
        public void QuitProgram(object sender, EventArgs e)
        {
            //停止IPC监听资源
            MainApp.DisposeEvent();
            Logger.Debug("[mainwindow]Dispose event finish");
            IPCHelper.GetInstance().StopMonitor();
            IPCHelper.GetInstance().OnRecvWndShowEvent -= MainApp.OnPageOpenEvent;
            Logger.Debug("[mainwindow]Stop IPC Monitor finish");
            //停止业务
            if (BusinessMgr.GetInstance().CurrentModel != null)
            {
                Logger.Debug("[mainwindow]Stop Business begin");
                long ret = BusinessMgr.GetInstance().CurrentModel.Stop();
                Logger.Debug($"[mainwindow]Stop Business finish, ret:{ret}");
            }
            //清理windows资源
            WindowManager.GetInstance().SafeQuitWindow();
            Logger.Debug($"[mainwindow]MenuItem Windows Close finish");
            this.Loaded -= new RoutedEventHandler(MainWindowLoaded);
            this.StateChanged -= new EventHandler(MainWindowStateChanged);
            GlobalTimeTrigger.GetInstance().UnInitTrigger();
            Close();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// This overload takes mouse-button arguments and closes the window outright, unlike the
        /// routed-event overload, which only hides it.
        /// </summary>
        private void CloseMenuButtonClick(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void AiConferenceTranscriptionClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
            ShowInTaskbar = false;
            Logger.Debug("[mainwindow]mianpage hide and open transcriptionpage");
            DataReporter.OnBuinessSwitchMode(GetModelBefore(), WorkingMode.WM_TRANSCRIPYIONMODE, SwitchingMode.SM_MENUPANEL);
            WindowManager.GetInstance().OpenSpecWindow("TranscriptionModel");
        }

        private WorkingMode GetModelBefore()
        {
            // If windowBase is null, ?. yields null, no case matches and WM_DEFAULT is returned;
            // an unlisted window name also ends at WM_DEFAULT.
            switch (WindowManager.GetInstance().windowBase?.CurrentWindowsName)
            {
                case "SubtitleModel": return WorkingMode.WM_SUBTITLEMODE;
                case "InputModel": return WorkingMode.WM_INPUTMODE;
                case "TranscriptionModel": return WorkingMode.WM_TRANSCRIPYIONMODE;
                default: return WorkingMode.WM_DEFAULT;
            }
        }

        /// <summary>
        /// BtnClose is the close button left visible when InitWindows could not set rounded
        /// corners.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
