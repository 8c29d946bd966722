using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldeTro.Common
{
    /// <summary>
    /// Keyword parsing, kept apart from the WPF and Win32 helpers of Utils.cs so that it builds
    /// without them.
    /// </summary>
    partial class Utils
    {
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
