/*
 * Supplies localized text and object copies for the UI. Resource lookup falls back from the
 * application resources to the bundled en_US dictionary. Formatted strings are filled by a native
 * call into a fixed 1024-byte buffer for the current language. Deep copies go through a XAML round
 * trip.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;

namespace RaldeTro.Common
{
    /// <summary>
    /// 公共类
    /// </summary>
    public class UITools
    {
        #region DllImport
        /// <summary>
        /// get string from so dynamicly.
        /// </summary>
        [DllImport("MessageCenterICU.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern Boolean GetMultiVarStrForDotnet([MarshalAs(UnmanagedType.LPWStr)] string localStr, Int32[] nums, Int32 numsLength, [MarshalAs(UnmanagedType.LPWStr)] string language, [MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)]byte[] value, Int32 length = 1024);
        #endregion

        public static object GetResourceValue(object resourceKey)
        {
            // A key missing from the application resources is looked up in Xaml/en_US.xaml; if it
            // is missing there too, an empty string is returned rather than null.
            if (Application.Current.TryFindResource(resourceKey) == null)
            {
                var resource = Application.LoadComponent(new Uri("Xaml/en_US.xaml", UriKind.Relative)) as ResourceDictionary;
                if(resource == null || resource[resourceKey] == null)
                {
                    return "";
                }
                return resource[resourceKey];
            }
            return Application.Current.TryFindResource(resourceKey);
        }

        /// <summary>
        /// 获取格式化字符串
        /// </summary>
        /// <param name="format"></param>
        /// <param name="nums"></param>
        /// <returns></returns>
        public static string GetMultiVarString(string format, Int32[] nums)
        {
            byte[] value = new byte[1024];
            if (value == null)
            {
                Logger.Error("value is null");
                return "";
            }
            // The language tag uses hyphens, so a current language of en_US is passed as en-US.
            Boolean result = GetMultiVarStrForDotnet(format, nums, nums.Length, App.currentLang.Replace('_', '-'), value);
            if (!result)
            {
                Logger.Error("GetMultiVarStrForDotnet returns false");
                return "";
            }
            // The buffer is read as UTF-16, so 1024 bytes hold at most 512 characters, and the
            // text is cut at the first null character.
            string getResult = Encoding.Unicode.GetString(value);
            getResult = getResult.Substring(0, getResult.IndexOf('\0'));
            return getResult;
        }

        public static T DeepCopy<T>(T obj)
        {
            // The copy is built by serializing to XAML and parsing it back, so only what
            // XamlWriter can save is carried over.
            string xaml = XamlWriter.Save(obj);
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xaml));
            var result = (T)XamlReader.Load(ms);
            return result;
        }
    }
}
