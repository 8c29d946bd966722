/*
 * Static helpers for the UI layer: disk and network checks, text measurement, and building
 * TextBlock content from a small bold and link markup with optional click actions. Registry,
 * network and language state together decide whether a TLS hint applies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace RaldeTro.Common
{
    partial class Utils
    {
        #region DllImport

        /// <summary>
        /// check if net is available
        /// </summary>
        /// <param name="dwFlag"></param>
        /// <param name="dwReserved"></param>
        /// <returns></returns>
        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        #endregion

        /// <summary>
        /// Bytes in one megabyte, 1024 × 1024, used to turn free space into whole megabytes.
        /// </summary>
        public static long MB_TO_BYTE = 1048576;

        /// <summary>
        /// get hard disk space
        /// </summary>
        /// <param name="diskName"></param>
        /// <returns></returns>
        public static long GetHardDiskSpace(string diskName)
        {
            // The name must match DriveInfo.Name exactly, such as C:\ with its trailing backslash;
            // with no match the result stays 0. Integer division drops partial megabytes, so
            // 1,572,864 free bytes give 1.
            long totalSize = 0;
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == diskName)
                {
                    totalSize = drive.TotalFreeSpace / MB_TO_BYTE;
                }
            }

            return totalSize;
        }

        public static bool GetNetConStatus()
        {
            bool status = true;
            int Desc = 0;
            // Only the return value is used; the connection flags written to Desc are ignored.
            if (!InternetGetConnectedState(ref Desc, 0))
            {
                status = false;
                Logger.Error("iNetStatus is false");
            }
            return status;
        }

        /// <summary>
        /// 获取普通字符串宽度
        /// </summary>
        /// <param name="content">字符串内容</param>
        /// <param name="textblock">显示组件</param>
        /// <returns></returns>
        public static FormattedText GetNormalStringWidth(String content, TextBlock textblock, double limitHeight)
        {
            // A null TextBlock yields null, so callers must check before reading the size.
            if (textblock == null)
            {
                return null;
            }
            Typeface typeface = null;
            try
            {
                // If the TextBlock's font properties cannot form a Typeface, the default
                // FontFamily is used with the same style, weight and stretch.
                typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
            }
            catch (Exception)
            {
                typeface = new Typeface(new FontFamily(), textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
            }

            // Measurement uses the current thread culture, left-to-right flow and the TextBlock's
            // DPI; the black brush does not affect size. MaxTextHeight caps the measured height at
            // limitHeight.
            FormattedText formattedText = new FormattedText(
                            content,
                            System.Threading.Thread.CurrentThread.CurrentCulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            textblock.FontSize,
                            Brushes.Black,
                            VisualTreeHelper.GetDpi(textblock).PixelsPerDip);
            formattedText.MaxTextHeight = limitHeight;
            return formattedText;
        }

        private static string boldPre = "<b>";
        private static string boldSuf = "</b>";
        private static string linkPre = "<a>";
        private static string linkSuf = "</a>";

        public static void SetTextBlockByBoldRun(string text, TextBlock textBlock, Action[] actions = null)
        {
            // Splitting on the opening tags leaves each later piece starting with tagged text. For
            // example, Read <b>this</b> or <a>terms</a>. splits into Read , this</b> or , and
            // terms</a>. which become a plain run, a bold run, a plain or, a link terms and a
            // plain period.
            string[] contentArray = text.Split(new string[] { boldPre, linkPre }, StringSplitOptions.None);
            int index = 0;
            foreach (string item in contentArray)
            {
                // A piece is checked for a closing bold tag first, and the text after the closing
                // tag is added as a plain run.
                if (item.Contains(boldSuf))
                {
                    textBlock.Inlines.Add(new Bold(new Run(item.Substring(0, item.IndexOf(boldSuf)))));
                    textBlock.Inlines.Add(new Run(item.Substring(item.IndexOf(boldSuf) + boldSuf.Length)));
                }
                else if (item.Contains(linkSuf))
                {
                    Run run = new Run(item.Substring(0, item.IndexOf(linkSuf)));
                    run.Foreground = new SolidColorBrush(Color.FromRgb(10, 89, 247));
                    // The index counts only links that received an action, so the n-th link is
                    // bound to actions[n]; links past the end of the array are colored but not
                    // clickable.
                    if (actions != null && actions.Length > index)
                    {
                        // Each link captures its own Action, so advancing index does not change
                        // which action an earlier link calls.
                        Action action = new Action(actions?[index]);
                        run.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e) 
                        {
                            OnActionInvoke(sender, e, action);
                        };
                        run.MouseEnter += delegate (object sender, MouseEventArgs e)
                        {
                            (sender as Run).TextDecorations = GetTextDecorations();
                        };
                        run.MouseLeave += delegate (object sender, MouseEventArgs e)
                        {
                            (sender as Run).TextDecorations = null;
                        };
                        index++;
                    }
                    textBlock.Inlines.Add(run);
                    textBlock.Inlines.Add(new Run(item.Substring(item.IndexOf(linkSuf) + linkSuf.Length)));
                }
                else
                {
                    textBlock.Inlines.Add(new Run(item));
                }
            }
        }

        public static TextDecorationCollection GetTextDecorations()
        {
            TextDecoration textDecoration = new TextDecoration();
            // The hover underline is the same blue as the link text, 0.5 thick in font-recommended
            // units.
            textDecoration.Pen = new Pen { Brush = new SolidColorBrush(Color.FromRgb(10, 89, 247)), Thickness = 0.5 };
            textDecoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
            return new TextDecorationCollection() { textDecoration };
        }

        private static void OnActionInvoke(object sender, MouseButtonEventArgs e, Action action)
        {
            if (action != null)
                action();
        }
        /// <summary>
        /// Resolved once from the working directory when the class is first used, not from the
        /// executable's location.
        /// </summary>
        public static string sourcePath = Directory.GetCurrentDirectory() + "\\..\\PCManager\\res\\drawable\\setting\\osl.html";

        /// <summary>
        /// 判断是否启用tls1.2
        /// </summary>
        /// <returns></returns>
        private static Boolean IsTls12Enabled()
        {
            string key = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            // SecureProtocols is a bit mask, and bit 0x0800 is the one tested; a missing or
            // unparsable value leaves 0, which reads as TLS 1.2 disabled.
            var registryValue = Microsoft.Win32.Registry.GetValue(key, "SecureProtocols", 0)?.ToString();
            var secureProtocols = 0;
            int.TryParse(registryValue, out secureProtocols);
            var tls12Enabled = (secureProtocols & 0x0800) == 0x0800;
            Logger.Warn("TLS 1.2 is enabled: " + tls12Enabled.ToString());
            return tls12Enabled;
        }

        /// <summary>
        /// 证书更新 tls1.2是否开启
        /// </summary>
        /// <returns></returns>
        public static Boolean IsNeedToShowTls(int bizErr)
        {
            // True only when TLS 1.2 is off, the network is up, bizErr equals 2004 and the current
            // language contains CN.
            Boolean ret = !IsTls12Enabled() && GetNetConStatus() && bizErr == 2004;
            ret = ret && App.currentLang.Contains("CN");
            return ret;
        }

        /// <summary>
        /// 将关键词list转换为Sting格式
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ParseKeyWordToString(List<string> list)
        {
            if (list == null)
            {
                return "";
            }
            // Entries are joined with semicolons, so [a, b] gives a;b and an empty list gives an
            // empty string.
            return string.Join(";", list);
        }
    }
}
