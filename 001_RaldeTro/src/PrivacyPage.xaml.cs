using RaldeTro.Common;
using RaldeTro.Views;
using System;
using System.Windows;
using System.Windows.Interop;

namespace RaldeTro
{
    /// <summary>
    /// Privacy consent, shown by WindowManager.IsAgreePrivacy while the stored consent is not YES.
    /// Agreeing stores it and opens the window type the page was shown for.
    /// </summary>
    public partial class PrivacyPage : WindowBase
    {
        private static PrivacyPage instance = null;
        private int windowType;

        private PrivacyPage()
        {
            InitializeComponent();
            // Leaving the page starts the idle exit, as closing a mode window does; agreeing opens
            // the mode window right after the close, which stops it again.
            Closed += (object sender, EventArgs e) =>
            {
                instance = null;
                GlobalTimeTrigger.GetInstance().StartTrigger();
            };
        }

        /// <summary>
        /// A closed window cannot be shown again, so a new page is made after each close.
        /// </summary>
        public static PrivacyPage GetInstance()
        {
            if (instance == null)
            {
                instance = new PrivacyPage();
            }
            return instance;
        }

        /// <summary>
        /// type is a WindowManager.WindowType value.
        /// </summary>
        public void SetWindowType(int type)
        {
            windowType = type;
        }

        private void AgreeClick(object sender, RoutedEventArgs e)
        {
            BaseHelper.SetCurUserPrivacyRegistInt(CommonResult.YES);
            Logger.Debug("[PrivacyPage]privacy agreed, open window type " + windowType);
            Close();
            WindowManager.GetInstance().CurrentWindow = (WindowManager.WindowType)windowType;
        }

        /// <summary>
        /// The statement opens over this page; its back button tears the browser down and closes it.
        /// </summary>
        private void PrivacyLinkClick(object sender, RoutedEventArgs e)
        {
            PrivacyWebPage webPage = new PrivacyWebPage((int)ActualHeight, (int)ActualWidth);
            webPage.BackClick += (object s, RoutedEventArgs args) =>
            {
                webPage.Url = null;
                webPage.Close();
            };
            webPage.Show();
            webPage.SetParent(new WindowInteropHelper(this).Handle, (int)Top, (int)Left);
            webPage.Url = Utils.sourcePath;
        }

        private void DisagreeClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[PrivacyPage]privacy not agreed");
            Close();
        }
    }
}
