using RaldeTro.Common;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace RaldeTro
{
    /// <summary>
    /// Built and run by MainApp.LoadApp. Start-up loads the texts of the user's language and opens
    /// the window that WindowManager.windowsName names.
    /// </summary>
    public partial class App : Application
    {
        private const string DEFAULT_LANG = "en_US";

        /// <summary>
        /// Language code with '_', e.g. "en_US". A language without its Xaml/{lang}.xaml dictionary
        /// falls back to en_US, so texts and the language-named images match.
        /// </summary>
        public static string currentLang = DEFAULT_LANG;

        /// <summary>
        /// True until start-up has created the main window; IPC page-open messages that arrive
        /// earlier are dropped.
        /// </summary>
        public static bool isNullWindow = true;

        public void AddUIThreadTryCatch()
        {
            DispatcherUnhandledException += OnUIThreadException;
        }

        public void DeleteUIThreadTryCatch()
        {
            DispatcherUnhandledException -= OnUIThreadException;
        }

        /// <summary>
        /// An exception on the UI thread is logged and the program goes on.
        /// </summary>
        private void OnUIThreadException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("[App]UI thread exception: " + e.Exception);
            e.Handled = true;
        }

        private void LoadLanguage()
        {
            string lang = CultureInfo.CurrentUICulture.Name.Replace('-', '_');
            ResourceDictionary texts;
            try
            {
                texts = (ResourceDictionary)LoadComponent(new Uri("Xaml/" + lang + ".xaml", UriKind.Relative));
            }
            catch (IOException)
            {
                lang = DEFAULT_LANG;
                texts = (ResourceDictionary)LoadComponent(new Uri("Xaml/" + lang + ".xaml", UriKind.Relative));
            }
            Resources.MergedDictionaries.Add(texts);
            currentLang = lang;
        }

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
