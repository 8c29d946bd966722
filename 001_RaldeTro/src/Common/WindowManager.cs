/*
 * Tracks the single open mode window through a lazily created singleton. Setting CurrentWindow
 * leads to OpenSpecWindow, which reuses the running window when the same mode is requested.
 * Otherwise it closes that window through QuitWindow before the factory creates a new one. Opening
 * stops the global exit trigger and closing restarts it, and windowOpenFlag mirrors whether a
 * window is open. Privacy consent is checked before any mode window opens.
 */
using RaldeTro.Controls;
using System.Windows;

namespace RaldeTro.Common
{
    /// <summary>
    /// Lifecycle contract for windows: start, stop and report whether they are running.
    /// </summary>
    internal interface IWindowBase
    {
        bool Start();
        bool Stop();
        bool IsRunning();
    }

    internal class WindowManager
    {
        /// <summary>
        /// Guards creation of the single instance in GetInstance.
        /// </summary>
        private static readonly object locker = new object();
        private static WindowManager instance = null;
        /// <summary>
        /// Private so instances come only from GetInstance.
        /// </summary>
        private WindowManager() { }

        public enum WindowType
        {
            DEFAULE_NO_WINDOW = 0,
            MAIN_WINDOW,
            MENU_ITEM_WINDOW,
            MENU_ITEM_AI_MINUTES,
            SUGGESTION_PAGE,    // IPC page number that opens the home page (AI minutes)
        }

        WindowType currentWindow;
        public static string windowsName = "NoModel";
        /// <summary>
        /// The one open mode window, or null; OpenSpecWindow and QuitWindow are the paths here that
        /// replace or clear it.
        /// </summary>
        public WindowBase windowBase;
        /// <summary>
        /// True after a mode window opens and false after QuitWindow closes it.
        /// </summary>
        public bool windowOpenFlag;
        public MainWindow mainWindow;
        public bool isSmartAudioRunning;
        public bool isPlan;

        /// <summary>
        /// Setting this opens windows as a side effect, even when the value is unchanged.
        /// MENU_ITEM_WINDOW reopens the mode last used, and the shortcut switch is reported before
        /// the window opens. Without privacy consent the privacy page opens instead, and agreeing
        /// there sets this again.
        /// </summary>
        public WindowType CurrentWindow
        {
            get => currentWindow;
            set
            {
                currentWindow = value;
                switch (currentWindow)
                {
                    case WindowType.DEFAULE_NO_WINDOW:
                        Logger.Warn("NO windows open");
                        break;
                    case WindowType.MENU_ITEM_WINDOW:
                        if (!IsAgreePrivacy((int)currentWindow)) break;
                        GetRegKeyValue getRegKeyValue = new GetRegKeyValue();
                        string modeName = getRegKeyValue.GetRecentUse();
                        KeyStartDataReporter(modeName);
                        OpenSpecWindow(modeName);
                        break;
                    case WindowType.MENU_ITEM_AI_MINUTES:
                        if (!IsAgreePrivacy((int)currentWindow)) break;
                        // The AI minutes entry always opens the transcription mode, whatever was
                        // used last.
                        OpenSpecWindow("TranscriptionModel");
                        break;
                    // MAIN_WINDOW only stores the value and opens nothing.
                    case WindowType.MAIN_WINDOW:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true when consent reads as YES. Any other value, including one left at the
        /// initial 0, shows and starts the privacy page with the requested window type and returns
        /// false.
        /// </summary>
        public bool IsAgreePrivacy(int type)
        {
            int isAgree = 0;
            BaseHelper.GetCurUserPrivacyRegistInt(ref isAgree);
            if (isAgree != CommonResult.YES)
            {
                PrivacyPage.GetInstance().SetWindowType(type);
                PrivacyPage.GetInstance().Show();
                PrivacyPage.GetInstance().Start();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Consent to experience improvement counts only when the stored value is exactly YES, and
        /// nothing is shown when it is not.
        /// </summary>
        public bool IsAgreeExperience()
        {
            int isAgree = 0;
            BaseHelper.GetCurUserExperienceImprovementRegistInt(ref isAgree);
            if (isAgree != CommonResult.YES)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts at 1, so tips show unless the stored value reads as 0.
        /// </summary>
        public bool IsShowTipsAgain()
        {
            int isAgain = 1;
            BaseHelper.GetShowTipsAgainInt(ref isAgain);
            if (isAgain != 0)
            {
                return true;
            }
            return false;
        }

        public void KeyStartDataReporter(string modeName)
        {
            // Names other than the three known modes are reported as WM_DEFAULT; every report is a
            // switch from WM_DEFAULT by shortcut key.
            WorkingMode mode = WorkingMode.WM_DEFAULT;
            switch (modeName)
            {
                case "InputModel":
                    mode = WorkingMode.WM_INPUTMODE;
                    break;
                case "SubtitleModel":
                    mode = WorkingMode.WM_SUBTITLEMODE;
                    break;
                case "TranscriptionModel":
                    mode = WorkingMode.WM_TRANSCRIPYIONMODE;
                    break;
            }
            DataReporter.OnBuinessSwitchMode(WorkingMode.WM_DEFAULT, mode, SwitchingMode.SM_SHORTKEY);
        }

        public static WindowManager GetInstance()
        {
            // Double-checked locking: the unlocked check skips the lock once the instance exists,
            // and the second check inside stops two threads from both creating one.
            if (instance != null)
            {
                return instance;
            }
            lock (locker)
            {
                if (instance != null)
                {
                    return instance;
                }
                else
                {
                    instance = new WindowManager();
                    return instance;
                }
            }
        }

        public void OpenSpecWindow(string modeName)
        {
            // With no window, one is created, shown and started; a failed creation is logged and
            // leaves windowBase null and the exit trigger running.
            if (windowBase == null)
            {
                //create window
                windowBase = WindowCreateFactory.CreateWindow(modeName);
                if (windowBase == null)
                {
                    Logger.Error("[windowManage]get windowBase fail!");
                    return;
                }
                windowBase.Show();
                windowBase.Start();
                windowBase.CurrentWindowsName = modeName;
                Logger.Warn("[windowManage]window open before null");
                // The exit trigger stays stopped while a mode window is open.
                GlobalTimeTrigger.GetInstance().StopTrigger();
                Logger.Debug("[WindowManager]open spec page: " + modeName + "and stop exit trigger");
                windowOpenFlag = true;
            }
            else
            {
                // A running window of the same mode is reused; the transcription window is also
                // raised to the top, and any window is restored from minimized.
                if (windowBase.IsRunning() && windowBase.CurrentWindowsName == modeName)
                {
                    if (windowBase.CurrentWindowsName == "TranscriptionModel")
                    {
                        (windowBase as TranscriptionWindow)?.SetThisWindowTop();
                    }
                    GlobalTimeTrigger.GetInstance().StopTrigger();
                    Logger.Debug("[WindowManager]current window is running open spec page: " + modeName + "and stop exit trigger");
                    windowOpenFlag = true;
                    windowBase.WindowState = WindowState.Normal;
                    return;
                }
                else
                {
                    // Any other open window is closed first, which restarts the exit trigger until
                    // the new window stops it again; if creation then fails, no window remains
                    // open.
                    QuitWindow();
                    //create window
                    windowBase = WindowCreateFactory.CreateWindow(modeName);
                    if (windowBase == null)
                    {
                        Logger.Error("[windowManage]get windowBase fail!");
                        return;
                    }
                    windowBase.Show();
                    windowBase.Start();
                    windowBase.CurrentWindowsName = modeName;
                    Logger.Warn("[windowManage]recent use window open spec page: " + modeName);
                    GlobalTimeTrigger.GetInstance().StopTrigger();
                    windowOpenFlag = true;
                }
            }
        }

        public void SafeQuitWindow()
        {
            if (windowBase == null) return;
            // Known modes close through their own close handlers with null sender and arguments,
            // so each window runs its own shutdown; other names are closed directly.
            switch (windowBase.CurrentWindowsName)
            {
                case "InputModel":
                    InputWindow inputWindow = windowBase as InputWindow;
                    inputWindow.CloseMenuButtonClick(null, null);
                    break;
                case "SubtitleModel":
                    SubTitlesWindow subTitlesWindow = windowBase as SubTitlesWindow;
                    subTitlesWindow.CloseAISublineButtonClick(null, null);
                    break;
                case "TranscriptionModel":
                    TranscriptionWindow transcriptionWindow = windowBase as TranscriptionWindow;
                    transcriptionWindow.BtnClose_Click(null, null);
                    break;
                default:
                    QuitWindow();
                    break;
            }
        }

        public void QuitWindow()
        {
            if (windowBase != null)
            {
                // Clearing windowBase makes the next OpenSpecWindow create a fresh window, and the
                // exit trigger stopped on opening is started again.
                windowBase.Close();
                windowBase = null;
                BaseHelper.GetInstance().ClearMemory();
                GlobalTimeTrigger.GetInstance().StartTrigger();
                Logger.Warn("[windowManage]spec window is closed, close mainwindow begin wait 5 min for exit");
                windowOpenFlag = false;
            }
        }
    }
}
