using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RaldeTro.Common
{
    /// <summary>
    /// Fits a window's design size to the primary screen's working area.
    /// </summary>
    public class ResolutionAndDPIAdapt
    {
        private const double DEFAULT_DPI = 96.0;

        public struct WndSetting
        {
            public int width;
            public int height;
        }

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// setting comes in as the design size in device-independent units and goes out shrunk,
        /// keeping its aspect, until it fits the working area; a size that fits is kept. dpi is the
        /// scale (1.0 = 96 DPI); when the caller does not know it yet (0), the system scale is
        /// filled in.
        /// </summary>
        public void HandleWndChange(ref WndSetting setting, ref double dpi)
        {
            if (dpi <= 0)
            {
                dpi = GetDpiForSystem() / DEFAULT_DPI;
            }
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            double scale = Math.Min(1, Math.Min(area.Width / dpi / setting.width, area.Height / dpi / setting.height));
            setting.width = (int)(setting.width * scale);
            setting.height = (int)(setting.height * scale);
            Logger.Debug("[ResolutionAndDPIAdapt]work area:" + area.Width + "x" + area.Height + " dpi:" + dpi + " scale:" + scale);
        }
    }
}
