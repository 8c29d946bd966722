/*
 * Runs a single payment window that sits centred over the current TranscriptionWindow and hosts a
 * PaymentWeb window showing a payment URL. SetParentShowFouse first shows a mask over the
 * transcription window. It then positions and shows this window, links the two window handles, and
 * hands the URL to the embedded web window. CancelAbout_Click undoes these steps in reverse and
 * refreshes the main page's cloud info. Closing this window clears the cached instance, so the
 * next GetInstance call builds a fresh one.
 */
using RaldeTro.Common;
using SmartAudioModelWraper;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace RaldeTro.Views
{
    /// <summary>
    /// Logique d'interaction pour PaymentInterface.xaml
    /// </summary>
    public partial class PaymentInterface : WindowBase
    {
        /// <summary>
        /// Holds the shared instance that GetInstance returns. It is reset to null when the window
        /// closes.
        /// </summary>
        private static PaymentInterface paymentInterface;

        /// <summary>
        /// Creates the window lazily on first use. This is not synchronized, so it is meant for the
        /// UI thread only.
        /// </summary>
        public static PaymentInterface GetInstance()
        {
            if (null == paymentInterface)
            {
                paymentInterface = new PaymentInterface();
            }
            return paymentInterface;
        }

        /// <summary>
        /// A single web window is created with this instance and reused for every URL shown.
        /// </summary>
        private PaymentWeb paymentWeb = new PaymentWeb();

        private PaymentInterface()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs the window manager's current window to be a TranscriptionWindow. Otherwise it logs
        /// and shows nothing. Centring example: parent Left 100 and Width 800, with this Width 400,
        /// gives Left 100 + (800 - 400) / 2 = 300.
        /// </summary>
        public void SetParentShowFouse(string url)
        {
            TranscriptionWindow currentWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            if (null == currentWindow)
            {
                Logger.Error("currentWindow is null");
                return;
            }
            currentWindow.gridMasking.Visibility = Visibility.Visible;
            GetInstance().Left = currentWindow.Left + (currentWindow.Width - this.Width) / 2;
            GetInstance().Show();
            ApiWraper.SetWindowLong(new WindowInteropHelper(GetInstance()).Handle, -8, new WindowInteropHelper(currentWindow).Handle);
            // Top is set after Show. ShowWeb reads Top, so it must stay after this line.
            GetInstance().Top = currentWindow.Top + (currentWindow.Height - this.Height) / 2;
            ShowWeb(url);
        }

        private void ShowWeb(string url)
        {
            paymentWeb.Show();
            paymentWeb.InitWeb(url);
            // Places the web window 48 units below and 40 units to the right of this window's
            // top-left corner, and passes this window's handle to it.
            paymentWeb.SetParent(new WindowInteropHelper(this).Handle, (int)this.Top + 48, (int)this.Left + 40);
        }

        /// <summary>
        /// Also called from PaymentWeb with null arguments when the payment flow returns, so it
        /// must not use sender or e.
        /// </summary>
        public void CancelAbout_Click(object sender, MouseButtonEventArgs e)
        {
            TranscriptionWindow currentWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            if (null == currentWindow)
            {
                Logger.Error("currentWindow is null");
                return;
            }
            
            currentWindow.gridMasking.Visibility = Visibility.Hidden;
            // 隐藏内部页面
            paymentWeb.Hide();
            // 隐藏自身
            this.Hide();
            ApiWraper.SetFocus(new WindowInteropHelper(currentWindow).Handle);
            // Asks the main page to refresh its cloud info after the payment window closes, if
            // that page exists.
            currentWindow.HagMainPage?.UpdateCloudTestInfo();
        }

        /// <summary>
        /// Both Closing and Closed clear the cached instance, so GetInstance never returns a closed
        /// window.
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            Logger.Warn("Closing PaymentInterface Window");
            paymentInterface = null;
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Logger.Warn("Closed PaymentInterface Window");
            paymentInterface = null;
        }
    }
}
