/*
 * Shows a URL in a WPF WebBrowser window, with a loading animation, an error panel and a BackClick
 * routed event. Setting Url drives everything. A null value tears down the browser, the animation
 * and the connectivity poll. Any other value builds a new browser, starts the animation,
 * navigates, and starts polling connectivity every second. The browser, the poll timer and the
 * animation timer are static, so they are shared by all instances. SetGridVisibility switches
 * among the LoadPage, ErrPage and MyWebPag panels.
 */
using RaldeTro.Common;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace RaldeTro.Views
{
    /// <summary>
    /// Logique d'interaction pour PrivacyWebPage.xaml
    /// </summary>
    public partial class PrivacyWebPage : WindowBase
    {
        private const int LOADING_PIC_TOTAL = 72;
        /// <summary>
        /// Holds the current connectivity-poll timer. It is shared by all instances, and each new
        /// Url disposes the previous one.
        /// </summary>
        private static Timer timer;
        private int picIndex = 1;
        /// <summary>
        /// Holds the most recently created browser across all instances. Only this browser is
        /// disposed when Url is set to null.
        /// </summary>
        private static WebBrowser myWeb;
        /// <summary>
        /// Drives the loading animation every 30 ms. This timer is shared by all instances.
        /// </summary>
        private static DispatcherTimer loadingTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 30) };

        public PrivacyWebPage(int height, int width)
        {
            InitializeComponent();
            this.Height = height;
            this.Width = width;
            // Each instance adds another Tick handler to the shared static loadingTimer and
            // removes it again when it closes.
            loadingTimer.Tick += new EventHandler(TimerLoadingElapsed);
            Closed += (object sender, EventArgs e) => loadingTimer.Tick -= TimerLoadingElapsed;
            // A newly created window shows the loading panel until content arrives.
            SetGridVisibility("LoadPage");
        }

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            nameof(Url),
            typeof(string),
            typeof(PrivacyWebPage),
            new PropertyMetadata(string.Empty, OnUrlChanged));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PrivacyWebPage page = d as PrivacyWebPage;
            // Setting Url to null releases the browser and both timers.
            if (null == e.NewValue)
            {
                myWeb?.Dispose();
                loadingTimer.Stop();
                timer?.Dispose();
            }
            else
            {
                // A new WebBrowser is built for each Url value; the old one is disposed and removed
                // from the panel here.
                foreach (UIElement child in page.MyWebPag.Children)
                {
                    (child as WebBrowser)?.Dispose();
                }
                page.MyWebPag.Children.Clear();
                // Every non-null value, including an empty string, takes this branch.
                loadingTimer.Start();
                page.SetGridVisibility("LoadPage");
                myWeb = new WebBrowser();
                myWeb.LoadCompleted += page.MyWeb_LoadCompleted;
                SuppressScriptErrors(myWeb, true);
                page.MyWebPag.Children.Add(myWeb);
                // Only values beginning with "http" (which also covers "https") get the zoom
                // invoker.
                if (e.NewValue.ToString().StartsWith("http"))
                {
                    WebBrowserZoomInvoker.AddZoomInvoker(myWeb);
                }
                // The value must parse as an absolute URI, or the Uri constructor throws here.
                myWeb.Navigate(new Uri(e.NewValue.ToString()));

                // Polls connectivity every second from 1000 ms; on loss it shows ErrPage and stops
                // itself. It keeps running while online, until a newer Url replaces it.
                timer?.Dispose();
                // Captures this timer in a local variable so that the callback disposes its own
                // timer, not whichever timer the static field holds later.
                Timer netTimer = null;
                // The callback runs on a thread-pool thread. For that reason, every UI change is
                // sent through the page's Dispatcher.
                timer = netTimer = new System.Threading.Timer(delegate (object state)
                {
                    if (!Utils.GetNetConStatus())
                    {
                        // 如果发现断网，timer通知UI超时页面的显示
                        page.Dispatcher.InvokeAsync(() =>
                        {
                            loadingTimer.Stop();
                            page.SetGridVisibility("ErrPage");
                            netTimer.Dispose();
                        });
                    }
                },
                new AutoResetEvent(false), 1000, 1000);
            }
        }

        /// <summary>
        /// Adds a Navigating handler that, on every navigation, reads WebBrowser's private
        /// _axIWebBrowser2 field through reflection and sets its Silent property to hide. If the
        /// field or its value is missing, the handler logs and leaves the setting unchanged.
        /// </summary>
        private static void SuppressScriptErrors(WebBrowser webBrowser, bool hide)
        {
            // 禁用webbrowser控件的脚本错误提示
            webBrowser.Navigating += new NavigatingCancelEventHandler((object s, NavigatingCancelEventArgs e) =>
            {
                FieldInfo _axIWebBrowser2FieldInfo = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_axIWebBrowser2FieldInfo == null)
                {
                    Logger.Debug("The control is not obtained");
                    return;
                }
                object _axIWebBrowser2 = _axIWebBrowser2FieldInfo.GetValue(webBrowser);
                if (_axIWebBrowser2 == null)
                {
                    Logger.Debug("Field not found");
                    return;
                }
                _axIWebBrowser2.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, _axIWebBrowser2, new object[] { hide });
            });
        }

        /// <summary>
        /// Registered with Button as the owner type. WPF rejects a second registration of the same
        /// name for the same owner.
        /// </summary>
        public static readonly RoutedEvent backClickEvent = EventManager.RegisterRoutedEvent(
            "BackClick",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Button));

        public event RoutedEventHandler BackClick
        {
            add { AddHandler(backClickEvent, value); }
            remove { RemoveHandler(backClickEvent, value); }
        }

        /// <summary>
        /// Re-raises the back click as a bubbling BackClick event with this window as its source.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(backClickEvent, this);
            RaiseEvent(args);
        }
        /// <summary>
        /// 加载校验的定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerLoadingElapsed(object sender, EventArgs e)
        {
            // Each instance's handler steps its own picIndex, but all handlers fire on the one
            // shared timer.
            Action<int> action = (index) =>
            {
                PathLoading.Fill = new ImageBrush(new BitmapImage(new Uri($"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/Loading/loading_24dp_{index}.png")));
            };
            this.Dispatcher.BeginInvoke(action, picIndex);
            picIndex++;
            if (picIndex > LOADING_PIC_TOTAL)
            {
                picIndex = 1;
            }
        }

        /// <summary>
        /// Acts only on direct child Grids of WebGrid that sit in row 1. It shows the one whose
        /// Name matches and hides the rest. A name with no match hides all of them.
        /// </summary>
        private void SetGridVisibility(string name)
        {
            foreach (UIElement gridChild in WebGrid.Children)
            {
                Grid grid = gridChild as Grid;
                if (grid != null && Grid.GetRow(grid) == 1)
                {
                    if (grid.Name != name)
                    {
                        grid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        grid.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the animation. The page is shown only while online, so otherwise the current panel
        /// (loading or error) stays visible.
        /// </summary>
        private void MyWeb_LoadCompleted(object sender, NavigationEventArgs e)
        {
            loadingTimer.Stop();
            if (Utils.GetNetConStatus())
            {
                SetGridVisibility("MyWebPag");
            }
        }

        /// <summary>
        /// Links this window to the given handle, then moves it to the given screen position. The
        /// parameters are in the order top, then left.
        /// </summary>
        public new void SetParent(IntPtr intPtr, int top, int left)
        {
            ApiWraper.SetWindowLong(new System.Windows.Interop.WindowInteropHelper(this).Handle, -8, intPtr);
            this.Left = left;
            this.Top = top;
        }
    }
}
