/*
 * Searches the saved transcription records for a keyword and highlights its matches in a
 * transcript view, using one shared instance. SearchKeyWord stores the keyword and returns the
 * current user's records whose files exist and whose title, or in multi-mode records a speaker
 * name, contains it. HighLightKeyWord must then be called with the same keyword. It scans the
 * document given to SetDocument, paints every match with the all-keyword color, marks the first
 * with the accent color and reports the position and count through retData. SetWindow must be
 * called before searching, because the user filter reads the window's login user ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Linq;
using RaldeTro.Views;
using RaldeTro.Common;

namespace RaldeTro
{
    class Search
    {
        /// <summary>
        /// Result of a highlight pass: the current match numbered from 1, the match count and a
        /// time stamp, each change raising PropertyChanged.
        /// </summary>
        public class HightLightData : NotifyBase
        {
            private int currentPosition;
            private int totalNum;
            private int timeStamp;

            public int CurrentPosition
            {
                get { return currentPosition; }
                set { currentPosition = value; DoNotify("CurrentPosition"); }
            }

            public int TotalNum
            {
                get { return totalNum; }
                set { totalNum = value; DoNotify("TotalNum"); }
            }

            public int TimeStamp
            {
                get { return timeStamp; }
                set { timeStamp = value; DoNotify("TimeStamp"); }
            }
        }

        private const string SEARCH_TAG = "HwAudio Search ";
        private static object instanceLock = new object();
        private string keyWord = "";
        /// <summary>
        /// Match ranges in the order found; the bool is the isContent flag passed to
        /// ColorizeKeyWords, and only true entries give a play time.
        /// </summary>
        private List<KeyValuePair<TextRange, bool>> searchList;
        private TransRichTextBox contentTextBox;
        private FlowDocument searchDocument;
        private static Search instance = null;
        private string searchKeyWord;
        private TransRichTextBox viewBox;
        private TranscriptionWindow window;
        private Color accentColor;
        private Color allKeyWordColor;
        private int currentPosition;
        private int matchKeyWordNum;
        /// <summary>
        /// HighLightKeyWord returns this same object each time, so a caller holding it sees later
        /// updates.
        /// </summary>
        public HightLightData retData = new HightLightData();

        public Search(Color accentColor, Color allKeyWordColor)
        {
            this.accentColor = accentColor;
            this.allKeyWordColor = allKeyWordColor;
        }

        /// <summary>
        /// Rows come from DataSaveHelper sorted with "DESC" and are kept only when their first
        /// TextRevArray element equals the window's login user ID, so window must already be set.
        /// </summary>
        private List<DataSaveHelper.TableParam> GetSortedTable()
        {
            Logger.Debug(SEARCH_TAG + "GetSortedTable start!");

            List<DataSaveHelper.TableParam> list = DataSaveHelper.GetInstance().GetSortedTable("DESC");
            String currentUserID = window.loginUserID;
            Logger.Debug(SEARCH_TAG + "current user name is " + currentUserID);

            List<DataSaveHelper.TableParam> retList = new List<DataSaveHelper.TableParam>();

            foreach (DataSaveHelper.TableParam tableParam in list)
            {
                if(String.Equals(tableParam.TextRevArray[0], currentUserID))
                {
                    retList.Add(tableParam);
                }
            }

            return retList;
        }

        /// <summary>
        /// Joins the values of all text nodes in document order with no separator:
        /// "&lt;a&gt;ab&lt;/a&gt;&lt;b&gt;cd&lt;/b&gt;" gives "abcd".
        /// </summary>
        private string GetTextContent(string path)
        {
            XmlTextReader reader = new XmlTextReader(path);
            // With a null resolver the reader does not fetch external DTDs or entities.
            reader.XmlResolver = null;
            string all = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Text)
                {
                    all += reader.Value;
                }
            }
            return all;
        }

        /// <summary>
        /// A role matches when its name contains the keyword ignoring case, or when both still
        /// match after all spaces are removed; keyword "annlee" matches user "Ann Lee" only through
        /// the second check.
        /// </summary>
        private bool IsContainSpecialRole(List<DataSaveHelper.UserInfo> roleInfos, string keyWord)
        {
            foreach (DataSaveHelper.UserInfo userInfo in roleInfos)
            {
                if (userInfo.User.IndexOf(keyWord, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }

                if ((userInfo.User.Replace(" ", "")).IndexOf(keyWord.Replace(" ", ""), StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 获得搜索命中的文件列表
        /// </summary>
        /// <param name="keyWord">查询的关键词</param>
        /// <returns></returns>
        private List<DataSaveHelper.TableParam> GetHittedItem(string keyWord)
        {
            // A row is kept when its file exists and either its title contains the keyword or,
            // with MulitModeUsed equal to 1, a role name matches; the count is also saved in
            // matchKeyWordNum.
            List<DataSaveHelper.TableParam> list = GetSortedTable();
            List<DataSaveHelper.TableParam> newList = new List<DataSaveHelper.TableParam>();
            foreach (DataSaveHelper.TableParam tableParam in list)
            {
                string title = tableParam.TitleName;
                if(System.IO.File.Exists(tableParam.FilePath)==false)
                {
                    Logger.Debug(SEARCH_TAG + "GetHittedItem not exit file " + tableParam.FilePath);
                    continue;
                }
                // string.Contains is ordinal and case-sensitive here, unlike the role check.
                if (title.Contains(keyWord))
                {
                    newList.Add(tableParam);
                    continue;
                }
                if (IsContainSpecialRole(tableParam.RoleInfo, keyWord) && tableParam.MulitModeUsed == 1)
                {
                    newList.Add(tableParam);
                    continue;
                }
            }
            Logger.Debug(SEARCH_TAG + " hitted num is " + newList.Count.ToString());
            matchKeyWordNum = newList.Count;
            return newList;
        }
        /// <summary>
        /// 获取单词所在位置的音频播放时间
        /// </summary>
        /// <returns>单词所在位置的音频播放时间</returns>
        private int GetKeyWordAudioPlayTime()
        {
            // Counts the characters from the document start to the current match and converts that
            // count through the view box, so a match preceded by 42 characters asks
            // GetVideoTimeByPosition(42); it returns 0 for non-content matches or when no view box
            // is set.
            int milliseconds = 0;
            if (searchList[currentPosition].Value)
            {
                //檫擦起点
                TextPointer start = contentTextBox.Document.ContentStart; 
                //截止于单词头
                TextPointer end = searchList[currentPosition].Key.Start;
                //记录起始点到单词头中间的所有字符
                TextRange tr = new TextRange(start, end);
                //获取长度
                int length = tr.Text.Length;
                if (viewBox != null)
                {
                    milliseconds = viewBox.GetVideoTimeByPosition(length);
                }
            }
            return milliseconds;
        }

        public void SetTranRichTextBox(TransRichTextBox box)
        {
            viewBox = box;
        }

        /// <summary>
        /// Positions come from searchDocument but are selected in richText, so the text box must
        /// show that document. IndexOf here is case-sensitive and uses the current culture. Each
        /// hit is added to searchList and painted, and any exception is logged and ends the scan
        /// with the matches found so far.
        /// </summary>
        private void ColorizeKeyWords(TransRichTextBox richText, bool isContent)
        {
            try
            {
                #region 单次高亮优化
                for (var pointer = searchDocument.ContentStart; pointer != null;
                    pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
                {
                    // 从document中查找所有文本
                    if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        var textRun = pointer.GetTextInRun(LogicalDirection.Forward);
                        var index = textRun.IndexOf(keyWord, 0);
                        if (index != -1)
                        {
                            var selectionStart = pointer.GetPositionAtOffset(index);
                            var selectionEnd = selectionStart.GetPositionAtOffset(keyWord.Length);
                            KeyValuePair<TextRange, bool> range = new KeyValuePair<TextRange, bool>(new TextRange(selectionStart, selectionEnd), isContent);
                            searchList.Add(range);
                            var selection = richText.Selection;
                            selection.Select(selectionStart, selectionEnd);
                            selection.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(allKeyWordColor));
                            // The pointer is moved past the match before the loop step advances it
                            // again.
                            pointer = selectionEnd.GetNextContextPosition(LogicalDirection.Forward);
                        }
                    }
                }
                #endregion 单次高亮优化
            }
            catch (Exception e)
            {
                Logger.Debug("[ColorizeKeyWords]error:message:" + e.Message);
            }
        }

        /// <summary>
        /// Paints only the match at currentPosition, so currentPosition must be a valid index into
        /// searchList.
        /// </summary>
        private void SetBackGround(Color color)
        {
            TextRange range = searchList[currentPosition].Key;
            range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(color));
        }

        private void ScrollKeyWordPosition()
        {
            if ((searchList[currentPosition].Value == true))
            {
                if (window == null)
                {
                    return;
                }

                TextPointer start = searchList[currentPosition].Key.Start;
                TextPointer end = searchList[currentPosition].Key.End;
            }
        }

        /// <summary>
        /// A null or empty keyword returns an empty list and leaves the stored keyword unchanged;
        /// otherwise retData is zeroed and the keyword is kept for HighLightKeyWord.
        /// </summary>
        public List<DataSaveHelper.TableParam> SearchKeyWord(string keyWord)
        {
            Logger.Debug(SEARCH_TAG + "Begin Search with key word " + keyWord);
            if (String.IsNullOrEmpty(keyWord))
            {
                Logger.Debug("keyword is empty!");
                return new List<DataSaveHelper.TableParam>();
            }
            retData.TotalNum = 0;
            retData.CurrentPosition = 0;
            retData.TimeStamp = 0;
            this.keyWord = keyWord;
            return GetHittedItem(keyWord);
        }

        public HightLightData HighLightKeyWord(string keyWord, TransRichTextBox contentTextBox)
        {
            Logger.Debug(SEARCH_TAG + "Begin hight key word!");

            retData.TotalNum = 0;
            retData.CurrentPosition = 0;
            retData.TimeStamp = 0;
            // The keyword must equal the one stored by the last SearchKeyWord call; otherwise
            // retData comes back all zero and nothing is highlighted.
            if (!String.Equals(this.keyWord, keyWord))
            {
                Logger.Error(SEARCH_TAG + "keyword is not match with [this.keyWord] " + this.keyWord + "[keyWord] " + keyWord);
                return retData;
            }
            this.contentTextBox = contentTextBox;
            // The list is created once and cleared afterwards, so matches from an earlier pass
            // don't remain.
            if (searchList == null)
            {
                searchList = new List<KeyValuePair<TextRange, bool>>();
            }
            else
            {
                searchList.Clear();
            }

            ColorizeKeyWords(contentTextBox, true);

            if (searchList != null && searchList.Count > 0)
            {
                currentPosition = 0;
                // The first match is repainted with the accent color over the all-keyword color.
                SetBackGround(accentColor);
                ScrollKeyWordPosition();
            }

            Logger.Debug(SEARCH_TAG + "End hight key word!");
            // The position is reported 1-based, so the first match is shown as 1; with no match it
            // is 0.
            retData.CurrentPosition = searchList.Count > 0 ? currentPosition + 1 : 0;
            retData.TotalNum = searchList.Count;
            return retData;
        }

        /// <summary>
        /// Resets the whole document background and also stores textBox as contentTextBox; the
        /// foreground reset below does not store its box.
        /// </summary>
        public void ReSetAllWordBackground(Color contentOriColor, TransRichTextBox textBox)
        {
            contentTextBox = textBox;
            if (contentTextBox != null)
            {
                TextRange range = new TextRange(contentTextBox.Document.ContentStart, contentTextBox.Document.ContentEnd);
                range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(contentOriColor));
            }
        }

        public void ReSetAllWordForeground(Color color, TransRichTextBox textBox)
        {
            if (textBox != null)
            {
                TextRange range = new TextRange(textBox.Document.ContentStart, textBox.Document.ContentEnd);
                range.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(color));
            }
        }

        public void SetWindow(TranscriptionWindow value)
        {
            window = value;
        }

        public void SetDocument(FlowDocument document)
        {
            searchDocument = document;
        }

        public void SetSearchKeyWord(string keyWord)
        {
            searchKeyWord = keyWord;
        }


        public string GetSearchKeyWord()
        {
            return searchKeyWord;
        }

        /// <summary>
        /// The instance is created once under instanceLock; colors passed after that are ignored
        /// and the same instance is returned.
        /// </summary>
        public static Search GetInstance(Color accentColor, Color allKeyWordColor)
        {
            if (instanceLock != null)
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new Search(accentColor, allKeyWordColor);
                        Logger.Debug(SEARCH_TAG + "Create Search object successed!");
                    }
                }
            }
            return instance;
        }

    }
}
