using System.Collections.Generic;
using RaldeTro.Common;

namespace RaldeTro.Model
{
    /// <summary>
    /// 字幕另存为的文本：已结束的句子按到达顺序排成行，另记正在识别的一句。
    /// </summary>
    class Document
    {
        private List<string> sentences = new List<string>();
        private string currentText = string.Empty;

        public string FileName { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Stores a finished sentence without its leading punctuation, so it compares equal to the
        /// same sentence taken from the current text and cut the same way.
        /// </summary>
        public void SetList(string text, long id)
        {
            Logger.Debug("[Document] sentence id " + id);
            CutHeadPunctuation(text, out string head, out string rest);
            sentences.Add(rest);
        }

        public List<string> GetDocument()
        {
            return sentences;
        }

        /// <summary>
        /// 已结束句子的数目，也是下一句的行号。
        /// </summary>
        public int GetTextId()
        {
            return sentences.Count;
        }

        public string GetCurrentText()
        {
            return currentText;
        }

        public void SetCurrentText(string text)
        {
            currentText = text;
        }

        public void ClearList()
        {
            sentences.Clear();
            currentText = string.Empty;
        }

        /// <summary>
        /// Splits off the punctuation (and the spaces among it) the text starts with: ", abc" gives
        /// head ", " and rest "abc".
        /// </summary>
        public void CutHeadPunctuation(string text, out string head, out string rest)
        {
            int index = 0;
            while (index < text.Length && (char.IsPunctuation(text[index]) || char.IsWhiteSpace(text[index])))
            {
                index++;
            }
            head = text.Substring(0, index);
            rest = text.Substring(index);
        }
    }
}
