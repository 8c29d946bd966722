using System.Windows;

namespace RaldeTro.Common
{
    /// <summary>
    /// Base of the mode windows that WindowManager holds in windowBase, and root element of
    /// PaymentInterface.xaml and PrivacyWebPage.xaml. WindowManager calls Start after Show and
    /// asks IsRunning before it reuses a window.
    /// </summary>
    public class WindowBase : Window, IWindowBase
    {
        private bool isRunning;

        /// <summary>
        /// "InputModel", "SubtitleModel" or "TranscriptionModel"; set by WindowManager after Start.
        /// </summary>
        public string CurrentWindowsName { get; set; }

        public virtual bool Start()
        {
            isRunning = true;
            return true;
        }

        public virtual bool Stop()
        {
            isRunning = false;
            return true;
        }

        public virtual bool IsRunning()
        {
            return isRunning;
        }
    }
}
