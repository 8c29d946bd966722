/*
 * Turns saved transcript files into rows for export. ParseFile loads each path as XML, walks the
 * top-level blocks of the FlowDocument, and appends one tuple per topic separator and per table
 * row. ParseRow takes the speaker name, the joined Run text, and the start and end times from the
 * word tags. The widest speaker name seen is kept for GetMaxLongUserName, which is only meaningful
 * after ParseFile.
 */
using RaldeTro.Common;
using RaldeTro.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RaldeTro.TxtParse
{
    /// <summary>
    /// Reads the transcript files of a record, the FlowDocument XAML that
    /// TransRichTextBox.SaveDocumentSync writes, into export items:
    /// a BlockUIContainer (the labelled separator of SetChangeModeLangText) gives a topic item,
    /// each row of a table gives a speech item (Tag "Multi" for a multi-speaker table).
    /// </summary>
    internal class TxtParser
    {
        // 角色按钮上名字后跟一个箭头，导出时写作 " >"（与TranscriptionWindow的UserList一致）
        private const string USER_NAME_SUFFIX = " >";
        /// <summary>
        /// Elements match only when they are in the WPF presentation XAML namespace; the Tag
        /// attributes have no namespace.
        /// </summary>
        private static readonly XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        /// <summary>
        /// Reset at the start of each ParseFile and raised only by multi-speaker rows.
        /// </summary>
        private int maxUserNameLen;

        /// <summary>
        /// Appends the items of every file to tuples. SRT times are "hh:mm:ss,fff", others "hh:mm:ss".
        /// </summary>
        public ExportErr ParseFile(List<string> inputFilePaths, ExportTypes type, List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>> tuples)
        {
            // Example: 83500 ms becomes "00:01:23,500" for SRT and "00:01:23" otherwise.
            string timeFormat = type == ExportTypes.SRT ? @"hh\:mm\:ss\,fff" : @"hh\:mm\:ss";
            maxUserNameLen = 0;
            foreach (string path in inputFilePaths)
            {
                // Parsing stops at the first missing or broken file; tuples from the files before
                // it stay in the list.
                if (!File.Exists(path))
                {
                    Logger.Error("[TxtParser] input file " + path + " is not exist\r\n");
                    return ExportErr.ERR_FILE_NOT_EXIST;
                }
                XElement document;
                try
                {
                    // Whitespace is kept so spaces inside Run text reach the exported content.
                    document = XElement.Load(path, LoadOptions.PreserveWhitespace);
                }
                catch (XmlException e)
                {
                    Logger.Error("[TxtParser] parse " + path + " failed: " + e.Message + "\r\n");
                    return ExportErr.ERR_INVALID_PARAM;
                }
                // Only direct children of the document are examined; blocks other than separators
                // and tables are skipped.
                foreach (XElement block in document.Elements())
                {
                    if (block.Name == ns + "BlockUIContainer")
                    {
                        string topic = string.Concat(block.Descendants(ns + "TextBlock").Select(GetText));
                        // Tuple layout: topic flag, multi-speaker flag, topic, speaker name,
                        // content, start time, end time; a topic item fills only the topic.
                        tuples.Add(Tuple.Create(true, false, new TextInfo { Content = topic },
                            new TextInfo { Content = "" }, new TextInfo { Content = "" }, "", ""));
                    }
                    else if (block.Name == ns + "Table")
                    {
                        // Tag must be exactly "Multi"; any other or missing value gives rows
                        // without speaker names.
                        bool isMulti = (string)block.Attribute("Tag") == "Multi";
                        foreach (XElement row in block.Descendants(ns + "TableRow"))
                        {
                            tuples.Add(ParseRow(row, isMulti, timeFormat));
                        }
                    }
                }
            }
            return ExportErr.ERR_OK;
        }

        /// <summary>
        /// The widest speaker name of the last ParseFile, in Encoding.Default bytes.
        /// </summary>
        public int GetMaxLongUserName()
        {
            return maxUserNameLen;
        }

        // 第一列为角色按钮，第二列为文字段落，段落Tag为 "len:start:end|..."（毫秒）
        private Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> ParseRow(XElement row, bool isMulti, string timeFormat)
        {
            List<XElement> cells = row.Elements(ns + "TableCell").ToList();
            string name = "";
            if (isMulti)
            {
                // Multi-speaker rows must have a first cell; its TextBlock texts joined plus the
                // suffix give a name such as "Speaker 1 >".
                name = string.Concat(cells[0].Descendants(ns + "TextBlock").Select(GetText)) + USER_NAME_SUFFIX;
                maxUserNameLen = Math.Max(maxUserNameLen, Encoding.Default.GetByteCount(name));
            }
            // A row with a single cell gives empty content and times of 0.
            List<XElement> paragraphs = cells.Count > 1 ? cells[1].Elements(ns + "Paragraph").ToList() : new List<XElement>();
            string content = string.Concat(paragraphs.SelectMany(p => p.Descendants(ns + "Run")).Select(GetText));
            // The Tags of all paragraphs are joined word by word; a paragraph without a Tag adds
            // text but no times.
            List<string[]> words = paragraphs.Select(p => (string)p.Attribute("Tag")).Where(tag => !string.IsNullOrEmpty(tag))
                .SelectMany(tag => tag.Split('|')).Select(word => word.Split(':')).ToList();
            // Example: tags "2:0:800|3:800:1500" give start 0 from the first word and end 1500
            // from the last, shown as "00:00:00" to "00:00:01" outside SRT; each word needs three
            // colon-separated integer parts, or the indexing or int.Parse throws.
            int start = words.Count > 0 ? int.Parse(words[0][1]) : 0;
            int end = words.Count > 0 ? int.Parse(words[words.Count - 1][2]) : 0;
            return Tuple.Create(false, isMulti, new TextInfo { Content = "" }, new TextInfo { Content = name },
                new TextInfo { Content = content }, TimeSpan.FromMilliseconds(start).ToString(timeFormat),
                TimeSpan.FromMilliseconds(end).ToString(timeFormat));
        }

        private static string GetText(XElement element)
        {
            // A Text attribute, as a TextBlock can carry, takes precedence over the element's
            // inner text.
            return (string)element.Attribute("Text") ?? element.Value;
        }
    }
}
