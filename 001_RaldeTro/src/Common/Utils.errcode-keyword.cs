using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldeTro.Common
{
    /// <summary>
    /// Error-code packing and keyword parsing, kept apart from the WPF and Win32 helpers of
    /// Utils.cs so that they build without them.
    /// </summary>
    partial class Utils
    {
        //获取大小端
        private static bool IsBigEndian()
        {
            // BitConverter writes in host byte order, so on a little-endian machine the first byte
            // of 1 is 1.
            byte[] bytes = BitConverter.GetBytes(1);
            return bytes[0] != 1;
        }

        //解析错误码
        public static void ParseAudioErr(long errCode, out int businessErr, out int winErr)
        {
            // Splits a packed 64-bit code. On little-endian hosts the high half is winErr and the
            // low half is businessErr, e.g. 0x0000000500000007 gives winErr 5 and businessErr 7.
            // The halves swap on big-endian hosts, matching CompositeAudioErr.
            if (IsBigEndian())
            {
                businessErr = (int)(errCode >> 32);
                // Shifting left then right keeps only the low 32 bits once cast to int.
                winErr = (int)((errCode << 32) >> 32);
            }
            else
            {
                winErr = (int)(errCode >> 32);
                businessErr = (int)((errCode << 32) >> 32);
            }
        }

        //组合错误码
        public static void CompositeAudioErr(int businessErr, int winErr, out long errCode)
        {
            if (IsBigEndian())
            {
                // The uint casts stop a negative value sign-extending into the other half:
                // businessErr -1 becomes 0xFFFFFFFF, not all 64 bits set.
                errCode = (long)((uint)businessErr) << 32;
                errCode |= (uint)winErr;
            }
            else
            {
                errCode = (long)((uint)winErr) << 32;
                errCode |= (uint)businessErr;
            }
        }

        /// <summary>
        /// 解析用户输入文本，转为list
        /// </summary>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        private static int KEY_WORD_MAX_COUNT = 10;
        /// <summary>
        /// Splits at ASCII and full-width commas and semicolons, at "、" and at "\n". Empty pieces
        /// are kept and pieces are not trimmed. Duplicates collapse before the cap of 10, e.g.
        /// "a,,b;a" gives ["a", "", "b"]. Null or empty input gives an empty list.
        /// </summary>
        public static List<string> ParseKeyWordToList(string keyWord)
        {
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(keyWord))
            {
                result = keyWord.Split(new string[] { "，", ",", "、", "；", ";", "\n" }, StringSplitOptions.None).Distinct().Take(KEY_WORD_MAX_COUNT).ToList();
            }
            return result;
        }
    }
}
