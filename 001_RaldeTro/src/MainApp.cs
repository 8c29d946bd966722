/*
 * Entry point that runs the WPF app only when the SmartAudio feature is supported and no other
 * instance holds the named "RaldeTro" event. The last command-line argument first picks the
 * initial window name and the startup type to report. If an instance is already running, a launch
 * with no arguments or a sole "RaldeTroHomePage" argument asks it over IPC to show itself, and
 * this process exits. Otherwise it creates the "RaldeTro" and "RaldeTroIPCmessage" events,
 * subscribes OnPageOpenEvent to IPC show requests, starts the IPC monitor and runs the app.
 * Incoming page numbers are routed to the control center, the AI minutes page or an audio-key
 * toggle, with window work done on the main window's dispatcher.
 */
using System;
using SmartAudioModelWraper;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using System.Windows.Interop;
using System.Security;
using RaldeTro.Common;

namespace RaldeTro
{
    internal class MainApp
    {
        /// <summary>
        /// Its existence marks a running instance, so it is kept for the life of the process and
        /// released through DisposeEvent.
        /// </summary>
        static EventWaitHandle openEvent;
        static EventWaitHandle ipcEvent;
        /// <summary>
        /// Assigned only in UnpredictableOpen, which creates it initially owned under the name
        /// "RaldeTroSuggesstionPage".
        /// </summary>
        static Mutex mutex;
        private const int PARAM_INDEX = 1;
        
        [DllImport("USER32.DLL")]
        public static extern void SwitchToThisWindow(IntPtr hwnd, bool fAltTab);
        [STAThread]
        public static void Main(string[] args)
        {
            // This check runs first, so on unsupported machines no crash handler, event or window
            // is created.
            if (!FeatureMgrW.IsSupportSmartAudio())
            {
                Common.Logger.Warn("[MainApp]not support SmartAudio feature");
                return;
            }

            // Failures while registering the crash handler are swallowed and startup continues.
            try
            {
                HwDumpFile.CPPDLL.RegisterCrashHandler(FeatureMgrW.IsBetaVision(), false, 1);
                Common.Logger.Debug("[MainApp]App StartUp");
            }
            catch (Exception)
            {
                //do nothing
            }

            if (args.Length < 0)
            {
                Common.Logger.Error(string.Format("Invalid parameter length : {0}", args.Length));
                return;
            }

            // 验证参数
            VerifyingParameters(args);

            try
            {
                // OpenExisting throws WaitHandleCannotBeOpenedException when no event has this
                // name, which is the normal first-instance path handled in the catch block.
                if (EventWaitHandle.OpenExisting("RaldeTro") != null)
                {
                    // 执行这里，说明 openEvent 已存在了
                    Common.Logger.Warn("[MainApp]SmartAudio Already running.");
                    // && binds tighter than ||, so this means no arguments, or exactly one
                    // argument equal to "RaldeTroHomePage"; any other argument list exits without
                    // contacting the running instance.
                    if (args.Length == 0 || args.Length == 1 && args[args.Length - 1] == "RaldeTroHomePage")
                    {
                        IPCHelper.GetInstance().OpenSmartAudioFromIpc();
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // 如果程序正常启动，执行这里的代码
                if (ex.GetType() == typeof(WaitHandleCannotBeOpenedException))
                {
                    Common.Logger.Debug("[MainApp]not exsisting EventHandle : " + ex.HResult);
                }
                else
                {
                    // Any other exception while opening the event, such as an access error, ends
                    // startup here.
                    return;
                }
            }

            // 系统内的唯一事件，只要系统内只启动一个实例，则可以确保事件唯一，启动后只需要触发事件即可
            if (!CreateSystemEvent("RaldeTro", out openEvent))
            {
                return;
            }
            Common.Logger.Warn("[MainApp]start RaldeTro monitor success");
            // The handler is attached before StartMonitor is called, so it is in place when
            // monitoring begins.
            IPCHelper.GetInstance().OnRecvWndShowEvent += new IPCHelper.OnRecvWndShowEventHandler(OnPageOpenEvent);
            IPCHelper.GetInstance().StartMonitor();

            // IPC 事件
            if (!CreateSystemEvent("RaldeTroIPCmessage", out ipcEvent))
            {
                // The open event is released as well, so a later launch no longer sees a running
                // instance.
                DisposeEvent();
                return;
            }
            Common.Logger.Warn("[MainApp]start RaldeTroIPCmessage success");

            LoadApp();
        }

        /// <summary>
        /// Only the last argument is checked. With no arguments MainWindow is chosen and an OTHER
        /// startup is reported; an unrecognised last argument leaves windowsName unchanged and
        /// reports nothing.
        /// </summary>
        private static void VerifyingParameters(string[] args) //验证参数
        {
            if (args.Length == 0)
            {
                WindowManager.windowsName = "MainWindow";
                DataReporter.OnStartUp(StartUpType.OTHER);
                Common.Logger.Warn("[MainApp]start other success");
                return;
            }

            switch (args[args.Length - 1])
            {
                case "RaldeTro":
                    WindowManager.windowsName = "MainWindow";
                    DataReporter.OnStartUp(StartUpType.MSGCENTER_UI);
                    Common.Logger.Warn("[MainApp]start success");
                    return;
                case "RaldeTroMenuOpen":
                    WindowManager.windowsName = "MenuItemWindow";
                    DataReporter.OnStartUp(StartUpType.AUDIO_KEY);
                    Common.Logger.Warn("[MainApp]start menu success");
                    return;
                case "RaldeTroHomePage":
                    WindowManager.windowsName = "AIMinutesWindow";
                    DataReporter.OnStartUp(StartUpType.HOME_PAGE);
                    Common.Logger.Warn("[MainApp]start home page success");
                    return;
                default:
                    break;
            }
        }

        private static bool UnpredictableOpen()
        {
            // 该参数用于解决按下音频X键迅速多次按键会起多个"suggestionpage"事件
            WindowManager.windowsName = "SuggestionPage";
            bool createNew;
            // The mutex is requested initially owned; createNew is false when another holder
            // already has the name, and the method then returns false.
            mutex = new Mutex(true, "RaldeTroSuggesstionPage", out createNew);
            if (createNew == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Run blocks until the application shuts down; the UI-thread exception hook is removed
        /// only after a normal return, because an InvalidOperationException from Run returns early.
        /// </summary>
        private static void LoadApp()
        {
            App app = new App();
            app.InitializeComponent();
            app.AddUIThreadTryCatch();
            try
            {
                app.Run();
            }
            catch (InvalidOperationException ex)
            {
                Common.Logger.Warn("app run error " + ex.HResult);
                return;
            }
            app.DeleteUIThreadTryCatch();
        }

        /// <summary>
        /// Returns true only when this call created the event; when the name already exists it
        /// returns false even though outEventHandle then refers to the existing event.
        /// </summary>
        static private bool CreateSystemEvent(string eventName, out EventWaitHandle outEventHandle)
        {
            try
            {
                // 创建事件
                bool isCreated;
                // The event is auto-reset and starts unsignalled; isCreated is false when another
                // process already owns a handle with this name.
                outEventHandle = new EventWaitHandle(false,
                    EventResetMode.AutoReset,
                    eventName,
                    out isCreated);

                if (!isCreated)
                {
                    Common.Logger.Warn("[MainApp]createEventHandle false:"+eventName);
                    return false;
                }
            }
            catch (Exception e)
            {
                Common.Logger.Debug("[MainApp]createEventHandle false" + e.HResult + eventName);
                outEventHandle = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A repeated call does nothing, since each field is set to null after it is disposed.
        /// </summary>
        static public void DisposeEvent()
        {
            // 系统内的唯一事件，本端使用有责任去关闭事件
            if (openEvent != null)
            {
                openEvent.Dispose();
                openEvent = null;
                Common.Logger.Debug("[MainApp]dispose OpenEvent");
            }

            // IPC 事件
            if (ipcEvent != null)
            {
                ipcEvent.Dispose();
                ipcEvent = null;
                Common.Logger.Debug("[MainApp]dispose IpcEvent");
            }
        }

        /// <summary>
        /// Called with page numbers from the IPC monitor. MAIN_WINDOW and SUGGESTION_PAGE have
        /// fixed routes and every other value is treated as a page opened by the audio key; nothing
        /// happens while the app reports no window.
        /// </summary>
        static public void OnPageOpenEvent(int pageNum)
        {
            if (App.isNullWindow)
            {
                Common.Logger.Error("[MainApp]OnPageOpenEvent mainWindow is null");
                return;
            }
            // 码流数据回灌会触发码流暂停，所以按下音频X键，一定要停掉计时触发器
            Common.GlobalTimeTrigger.GetInstance().StopTrigger();

            switch (pageNum)
            {
                case (int)WindowManager.WindowType.MAIN_WINDOW:  // 设置到控制中心
                    OpenWithControlCenter();
                    break;
                case (int)WindowManager.WindowType.SUGGESTION_PAGE:
                    OpenWithHomePage();
                    break;
                default:
                    OpenWithAudioKey(pageNum);
                    break;
            }
        }

        /// <summary>
        /// The startup is reported on the calling thread, while the switch to the AI minutes page
        /// runs asynchronously on the main window's dispatcher.
        /// </summary>
        private static void OpenWithHomePage()
        {
            DataReporter.OnStartUp(StartUpType.HOME_PAGE);
            WindowManager.GetInstance().mainWindow.Dispatcher.InvokeAsync(() =>
            {
                WindowManager.GetInstance().CurrentWindow = WindowManager.WindowType.MENU_ITEM_AI_MINUTES;
                Common.Logger.Debug("[MainApp]Open AI Minutes Page");
            });
        }

        /// <summary>
        /// Works as a toggle: with no window open, the page whose WindowType value equals pageNum
        /// is shown; with a window open, it is quit instead.
        /// </summary>
        private static void OpenWithAudioKey(int pageNum)
        {
            DataReporter.OnStartUp(StartUpType.AUDIO_KEY);
            WindowManager.GetInstance().mainWindow.Dispatcher.InvokeAsync(() =>
            {
                // 此时若消息中心已打开，重复按键则退出消息中心，关闭自身的 SmartAudio
                if (WindowManager.GetInstance().windowOpenFlag == false)
                {
                    WindowManager.GetInstance().CurrentWindow = (WindowManager.WindowType)pageNum;
                    Common.Logger.Debug("[MainApp]Open recent use");
                }
                else
                {
                    WindowManager.GetInstance().SafeQuitWindow();
                    Common.Logger.Debug("[MainApp]Audio key close window");
                }
            });
        }

        private static void OpenWithControlCenter()
        {
            DataReporter.OnStartUp(StartUpType.MSGCENTER_UI);
            // CurrentWindow is set on the calling thread, before the dispatched block runs.
            WindowManager.GetInstance().CurrentWindow = WindowManager.WindowType.MAIN_WINDOW;
            WindowManager.GetInstance().mainWindow.Dispatcher.InvokeAsync(() =>
            {
                if (WindowManager.GetInstance().mainWindow != null)
                {
                    IntPtr handle = new WindowInteropHelper(WindowManager.GetInstance().mainWindow).Handle;
                    // A zero handle means the window has no native window behind it, so a new
                    // MainWindow is built and EnsureHandle creates its handle without showing it.
                    if (handle == IntPtr.Zero)
                    {
                        WindowManager.GetInstance().mainWindow = new MainWindow();
                        handle = new WindowInteropHelper(WindowManager.GetInstance().mainWindow).EnsureHandle();
                    }
                    // The result of forcing the window to the foreground is only logged; the
                    // window is shown either way.
                    bool ret = CommonTools.ForceSetForegroundWindow(handle);
                    Common.Logger.Debug("[MainApp]force foreground ret" + ret.ToString());
                    WindowManager.GetInstance().mainWindow.Show();
                    WindowManager.GetInstance().mainWindow.SetWindowsStatus();
                    WindowManager.GetInstance().mainWindow.ShowInTaskbar = true;
                }
            });
        }
    }
}
