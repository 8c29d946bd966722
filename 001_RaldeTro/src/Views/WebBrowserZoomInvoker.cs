/*
 * Scales pages in a WPF WebBrowser to the monitor's DPI. After every completed load, it reads the
 * control's non-public ActiveX browser object by reflection and sends it an optical-zoom command,
 * with the DPI scale given as a percentage.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using RaldeTro.Common;

namespace RaldeTro.Views
{
    /// <summary>
    /// 网页按系统DPI缩放：WebBrowser控件自身不随DPI放大页面
    /// </summary>
    public static class WebBrowserZoomInvoker
    {
        /// <summary>
        /// OLECMDID_OPTICAL_ZOOM
        /// </summary>
        private const int OPTICAL_ZOOM = 63;
        /// <summary>
        /// OLECMDEXECOPT_DONTPROMPTUSER
        /// </summary>
        private const int DONT_PROMPT_USER = 2;

        public static void AddZoomInvoker(WebBrowser browser)
        {
            // Each loaded page is zoomed again: a navigation resets the zoom.
            browser.LoadCompleted += (s, e) =>
            {
                // The null-conditional call means a missing property and a null value both reach
                // the debug log, and the page is not zoomed.
                object axIWebBrowser2 = typeof(WebBrowser).GetProperty("AxIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(browser);
                if (axIWebBrowser2 == null)
                {
                    Logger.Debug("AddZoomInvoker: browser not obtained");
                    return;
                }
                // DpiScaleX is 1.0 at 96 DPI, so a scale of 1.5 gives a zoom of 150. The cast
                // truncates, so 1.25 gives 125.
                int zoom = (int)(VisualTreeHelper.GetDpi(browser).DpiScaleX * 100);
                axIWebBrowser2.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, axIWebBrowser2,
                                                       new object[] { OPTICAL_ZOOM, DONT_PROMPT_USER, zoom, null });
            };
        }
    }
}
