using RaldeTro.Common;
using System.Windows;

namespace RaldeTro
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window is always created, hidden unless it is the one asked for: page-open
        /// messages run on its dispatcher and the idle exit goes through it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LoadLanguage();
            WindowManager windowManager = WindowManager.GetInstance();
            windowManager.mainWindow = new MainWindow();
            isNullWindow = false;
            Logger.Debug("[App]start up with " + WindowManager.windowsName + ", language " + currentLang);
            switch (WindowManager.windowsName)
            {
                case "MainWindow":
                    windowManager.CurrentWindow = WindowManager.WindowType.MAIN_WINDOW;
                    windowManager.mainWindow.Show();
                    break;
                case "MenuItemWindow":
                    windowManager.CurrentWindow = WindowManager.WindowType.MENU_ITEM_WINDOW;
                    break;
                case "AIMinutesWindow":
                    windowManager.CurrentWindow = WindowManager.WindowType.MENU_ITEM_AI_MINUTES;
                    break;
                default:
                    // Nothing to show: the program ends after the idle wait unless a page is opened.
                    GlobalTimeTrigger.GetInstance().StartTrigger();
                    break;
            }
        }
    }
}
