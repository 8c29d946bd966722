/*
 * Hosts a WebView2 browser that shows a payment page, with an animated loading image until the
 * first navigation completes. InitWeb may run before the asynchronous browser setup has finished.
 * If so, the URL is stored and InitializeAsync navigates to it once the core is ready. Any
 * navigation that does not start with https is cancelled. When a new document starting with the
 * jump-page URL loads, the payment window is closed and the result is reported as success or
 * failure from that URL.
 */
using RaldeTro.Common;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using SmartAudioModelWraper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RaldeTro.Views
{
    /// <summary>
    /// Logique d'interaction pour PaymentWeb.xaml
    /// </summary>
    public partial class PaymentWeb : Window
    {

        // 加载动画的相关控制
        private const int LOADING_PIC_TOTAL = 72;
        /// <summary>
        /// Holds the next loading frame to draw, cycling from 1 to LOADING_PIC_TOTAL.
        /// </summary>
        private int picIndex = 1;
        /// <summary>
        /// This timer is static and shared by every PaymentWeb, and each constructor adds its own
        /// Tick handler. At 30 ms per frame, one cycle of 72 frames takes about 2.16 s.
        /// </summary>
        private static DispatcherTimer loadingTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 30) };

        // Web2页面相关
        private const string BROWSER_ARGS_RENDER = "--disable-features=RendererCodeIntegrity";
        /// <summary>
        /// Used both to reject non-https navigations and as the prefix of the jump-page URL.
        /// </summary>
        private const string WEB_HEADER = "https://";
        /// <summary>
        /// If the final URL contains this text, the purchase is reported as SUCCESS. Any other
        /// final URL is reported as FAIL.
        /// </summary>
        private const string SUCCESS_TAG = "returnCode=0&errMsg=success";
        /// <summary>
        /// One control is kept for the whole life of the window and added back to MyWebPag on every
        /// InitWeb.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2 webView2Ctrl = new Microsoft.Web.WebView2.Wpf.WebView2();
        /// <summary>
        /// Set when InitWeb finds no core yet. InitializeAsync then navigates to initUrl after
        /// setup completes.
        /// </summary>
        private bool initFail = false;
        private string initUrl = "";

        public PaymentWeb()
        {
            InitializeComponent();
            loadingTimer.Tick += new EventHandler(TimerLoadingElapsed);
            this.webView2Ctrl.NavigationStarting += EnsureHttps;
            // Runs as async void and is not awaited, so the constructor returns before the browser
            // core exists.
            InitializeAsync();
        }

        async void InitializeAsync()
        {
            string webviewArg = " --disable-features=RendererCodeIntegrity";
            var options = new CoreWebView2EnvironmentOptions(null, null, null, false)
            {
                AdditionalBrowserArguments = webviewArg
            };
            // Browser data is kept in a Temp folder under the local application data directory.
            CoreWebView2Environment webviewEnv = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PCManager\\Temp"), options);

            await this.webView2Ctrl.EnsureCoreWebView2Async(webviewEnv);
            if (this.webView2Ctrl.CoreWebView2 != null)
            {
                Logger.Debug("this.webView2Ctrl.CoreWebView2 != null");
                // Catches up on an InitWeb call that ran before the core existed. It navigates to
                // the stored URL and attaches the same handlers that InitWeb would have attached.
                if (initFail)
                {
                    this.webView2Ctrl.CoreWebView2.Navigate(initUrl);
                    // Removing each handler before adding it keeps exactly one subscription,
                    // however many times this setup runs.
                    this.webView2Ctrl.CoreWebView2.NavigationCompleted -= NavigationCompleted1;
                    this.webView2Ctrl.CoreWebView2.NavigationCompleted += NavigationCompleted1;
                    this.webView2Ctrl.CoreWebView2.SourceChanged -= SourceChanged;
                    this.webView2Ctrl.CoreWebView2.SourceChanged += SourceChanged;
                }
            }

        }

        private void SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (this.webView2Ctrl == null)
            {
                Logger.Error("webView2Ctrl is null");
                return;
            }
            Uri uri = this.webView2Ctrl.Source;
            if (uri == null)
            {
                Logger.Error("uri is null");
                return;
            }
            string urlsource = this.webView2Ctrl.Source.ToString();

            // Reacts only when a new document loads, not to changes within the same document such
            // as fragment or history updates.
            if (!e.IsNewDocument)
            {
                Logger.Error("Is Not New Document");
                return;
            }

            if (!uri.IsAbsoluteUri)
            {
                Logger.Error("uri is not absoluteUri");
                return;
            }

            if (urlsource.StartsWith(WEB_HEADER + AudioUtilsW.GetPayJumpPageUrl()))
            {
                PaymentInterface.GetInstance().CancelAbout_Click(null, null);

                // 埋点上报
                DataReporter.PurchaseDataReporter(urlsource.Contains(SUCCESS_TAG) ? BusinessResult.SUCCESS : BusinessResult.FAIL);
            }

            Logger.Debug($"[HAG-SOURCE] : {urlsource}" + "IsNewDocument : " + e.IsNewDocument.ToString());
        }


        private void EnsureHttps(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            string uri = e.Uri;
            if (!uri.StartsWith(WEB_HEADER))
            {
                // Serializing the message gives a quoted, escaped JSON string literal, which can
                // be placed directly as the alert argument.
                string message = JsonConvert.SerializeObject($"{uri} is not safe, try an https link");
                this.webView2Ctrl.CoreWebView2.ExecuteScriptAsync($"alert({message})");
                e.Cancel = true;
            }
        }
        public void InitWeb(string url)
        {
            // Starts the loading animation. LoadPage stays visible and the page stays hidden until
            // NavigationCompleted1 swaps them.
            loadingTimer.Start();
            // Removes the control from the panel before adding it back, so it never has two
            // parents.
            MyWebPag.Children.Clear();

            LoadPage.Visibility = Visibility.Visible;
            MyWebPag.Visibility = Visibility.Hidden;
            this.initUrl = url;

            // 设置URL地址
            MyWebPag.Children.Add(this.webView2Ctrl);
            // A null core means the asynchronous setup has not finished. The URL is then left in
            // initUrl for InitializeAsync to use.
            if (this.webView2Ctrl.CoreWebView2 != null)
            {
                this.webView2Ctrl.CoreWebView2.Navigate(url);
                this.webView2Ctrl.CoreWebView2.NavigationCompleted -= NavigationCompleted1;
                this.webView2Ctrl.CoreWebView2.NavigationCompleted += NavigationCompleted1;
                this.webView2Ctrl.CoreWebView2.SourceChanged -= SourceChanged;
                this.webView2Ctrl.CoreWebView2.SourceChanged += SourceChanged;
                this.initFail = false;
            }
            else
            {
                Logger.Error("webView2Ctrl.CoreWebView2 is null");
                this.initFail = true;
            }
        }

        /// <summary>
        /// Shows the page once any navigation completes, whether it succeeded or not.
        /// </summary>
        private void NavigationCompleted1(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {

            LoadPage.Visibility = Visibility.Hidden;
            MyWebPag.Visibility = Visibility.Visible;
            Logger.Debug("NavigationCompleted finished");
        }

        /// <summary>
        /// 加载校验的定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerLoadingElapsed(object sender, EventArgs e)
        {
            // The frame number is passed as an argument to the queued action. Later increments of
            // picIndex therefore do not change the frame being drawn.
            Action<int> action = (index) =>
            {
                PathLoading.Fill = new ImageBrush(new BitmapImage(new Uri($"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/Loading/loading_24dp_{index}.png")));
            };
            this.Dispatcher.BeginInvoke(action, picIndex);
            picIndex++;
            // Wraps around. After frame 72 is queued, picIndex becomes 73 and is reset to 1.
            if (picIndex > LOADING_PIC_TOTAL)
            {
                picIndex = 1;
            }
        }
        /// <summary>
        /// Links this window to the given handle, then moves it to the given screen position. The
        /// parameters are in the order top, then left.
        /// </summary>
        public void SetParent(IntPtr intPtr, int top, int left)
        {
            ApiWraper.SetWindowLong(new WindowInteropHelper(this).Handle, -8, intPtr);
            this.Left = left;
            this.Top = top;
        }
    }
}
