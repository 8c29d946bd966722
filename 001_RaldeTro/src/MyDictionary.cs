/*
 * Supplies a fixed list of language choices for a combo box, plus a concurrent dictionary with two
 * shorthand lookups. GetList builds a new list on each call, so a caller can change its copy
 * without affecting others. MyDictionary holds no state of its own and forwards to
 * ConcurrentDictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RaldeTro
{
    public class ComboboxKeyValue
    {
        public static List<ComboboxLanguage> GetList()
        {
            // Each SelectId equals its list index, 0 to 7. Same-language entries have IsTranslate
            // false, while ids 5 to 7 go from en, ja or ko to zh.
            var list = new List<ComboboxLanguage>()
            {
                 new ComboboxLanguage(){ SelectId=0,SrcLan="zh_en",DesLan="zh_en",IsTranslate=false},
                 new ComboboxLanguage(){ SelectId=1,SrcLan="zh",DesLan="zh",IsTranslate=false},
                 new ComboboxLanguage(){ SelectId=2,SrcLan="en",DesLan="en",IsTranslate=false},
                 new ComboboxLanguage(){ SelectId=3,SrcLan="ja",DesLan="ja",IsTranslate=false},
                 new ComboboxLanguage(){ SelectId=4,SrcLan="ko",DesLan="ko",IsTranslate=false},
                 new ComboboxLanguage(){ SelectId=5,SrcLan="en",DesLan="zh",IsTranslate=true},
                 new ComboboxLanguage(){ SelectId=6,SrcLan="ja",DesLan="zh",IsTranslate=true},
                 new ComboboxLanguage(){ SelectId=7,SrcLan="ko",DesLan="zh",IsTranslate=true},
            };
            return list;
        }        
    }

    public class ComboboxLanguage
    {
        public int SelectId { get; set; }
        public string SrcLan { get; set; }
        public string DesLan { get; set; }
        public bool IsTranslate { get; set; }
    }
}

namespace RaldeTro.Common
{
    /// <summary>
    /// Thread-safe dictionary with the lookups the transcript views use.
    /// </summary>
    public class MyDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// Returns the value for key, first adding defaultValue when the key is missing.
        /// </summary>
        public TValue GetAndSetDefault(TKey key, TValue defaultValue)
        {
            // When the key exists, GetOrAdd returns the stored value and ignores defaultValue;
            // otherwise it stores defaultValue and returns it.
            return GetOrAdd(key, defaultValue);
        }

        public bool GetValue(TKey key, out TValue value)
        {
            // When the key is missing this returns false and sets value to default(TValue).
            return TryGetValue(key, out value);
        }
    }
}
