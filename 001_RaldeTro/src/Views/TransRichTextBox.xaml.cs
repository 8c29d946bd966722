/*
 * Shows a speech transcript as tables of two-cell rows: a speaker button cell and a content
 * paragraph whose Tag packs each word's character count and times as
 * "len:start:end|len:start:end". Live results arrive through AppendText and are added to the
 * current row group; LoadDocument instead parses a saved XAML document, hides rows of deselected
 * speakers while keeping every row in rowsIndexList, and shows the result on a deferred dispatcher
 * tick. SaveDocumentSync writes a copy of the document with the hidden rows put back, either when
 * StopShowText forces it or from the periodic timer. Playback and caret lookups turn times into
 * character ranges, and back, by walking the Tag lists in document order.
 */
using RaldeTro.Common;
using RaldeTro.Converters;
using RaldeTro.DataProcessModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace RaldeTro.Views
{
    /// <summary>
    /// RichTextBox
    /// </summary>
    public partial class TransRichTextBox : RichTextBox, IDisposable
    {
        /// <summary>
        /// One recognised word: strLen characters of the content paragraph's text plus its start
        /// and end time. UpdateWordInfoTag writes a list of these into a paragraph Tag and
        /// GetWordInfoList reads it back. UpdateWordInfo treats the sum of strLen over a paragraph
        /// as that paragraph's text length before an edit.
        /// </summary>
        public class WordInfo
        {
            public int strLen;
            public int startTime;
            public int endTime;
            public WordInfo(int strLen, int startTime, int endTime)
            {
                this.strLen = strLen;
                this.startTime = startTime;
                this.endTime = endTime;
            }
        }

        /// <summary>
        /// A table plus the row indexes to remove from it once block iteration has finished; the
        /// indexes are kept in descending order so each RemoveAt leaves the positions of the
        /// remaining ones unchanged.
        /// </summary>
        public class TableListNum
        {
            public Table Etable { get; set; }

            public List<int> RowNum { get; set; }
        }

        /// <summary>
        /// All rows of the table at block Index, including rows hidden by the role filter.
        /// </summary>
        public class RowsIndex
        {
            /// <summary>
            /// Position of the table among Document.Blocks, counting every kind of block.
            /// SaveDocumentSync, RemoveRow and GetRemoveIndex all match an entry to its table
            /// through this number.
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Copied from lastIsSingle when the entry is made.
            /// </summary>
            public bool IsSingle { get; set; }

            /// <summary>
            /// Live TableRow objects of the shown document; a row removed from the visible table
            /// stays here, which is how saving puts it back.
            /// </summary>
            public List<TableRow> Rows { get; set; }
        }

        /// <summary>
        /// Speaker of a shown row and its time span "start:end".
        /// </summary>
        public class RowRoleTime
        {
            /// <summary>
            /// The role entry whose name matched the row's button and which is marked selected.
            /// </summary>
            public DataSaveHelper.UserInfo RoleInfo { get; set; }

            /// <summary>
            /// First word start and last word end of the row, for example "1200:5600".
            /// </summary>
            public string TimeStr { get; set; }
        }

        /// <summary>
        /// A table of the document and its block index.
        /// </summary>
        public class TableNum
        {
            /// <summary>
            /// Counts every block, in the same way as RowsIndex.Index, so the two can be compared.
            /// </summary>
            public int Index { get; set; }

            public Table Table { get; set; }
        }

        /// <summary>
        /// INIT at construction, TRANSING while live results are appended (set by AppendText and
        /// StartTextTrans), SHOWING after StopShowText or a successful load. Paragraph editing and
        /// playback highlighting work only in SHOWING.
        /// </summary>
        public enum Status
        {
            INIT = 0,
            TRANSING = 1,
            COMPLETE = 2,
            SHOWING = 3,
        }

        /// <summary>
        /// RichTextBox_TextChanged runs its undo check and word bookkeeping only while the value is
        /// DEFAULT, so each programmatic change to the document sets another value around the
        /// change and restores DEFAULT afterwards.
        /// </summary>
        public enum AppendTextStatus
        {
            DEFAULT = 0,
            REMOVE_TMP = 1,
            APPEND_TMP = 2,
            APPEND_FINAL = 3,
            APPEND_ROW = 4,
            CLEAR_TABLE = 5,
            LOAD_DOC = 6,
            REMOVE_ROW = 7,
        }

        /// <summary>
        /// BEFORE and AFTER are cast to 0 and 1 and added to a row index in InsertBeforeOrAfterRow;
        /// INIT means the caret is inside a paragraph rather than at one of its ends.
        /// </summary>
        private enum EnterLocation
        {
            INIT = -1,
            BEFORE = 0,
            AFTER = 1,
        }

        /// <summary>
        /// Selects the name prefix returned by GetPrefixOfParagraphName.
        /// </summary>
        private enum TypeOfParagraph
        {
            User = 0,
            Content = 1,
        }

        //状态变量
        public Status mStatus = Status.INIT;

        /// <summary>
        /// Guard read by RichTextBox_TextChanged; DEFAULT means the current change came from the
        /// user.
        /// </summary>
        private AppendTextStatus appendTextStatus = AppendTextStatus.DEFAULT;
        /// <summary>
        /// Tag of a temporary inline; RemoveLastRun removes the last inline only when it carries
        /// this tag.
        /// </summary>
        private const string APPEND_TEXT_TMP_TAG = "TMPTEXT";
        /// <summary>
        /// Both paragraphs of a row are named with a prefix plus one shared timestamp suffix; role
        /// paragraphs are recognised by containing "name" and content paragraphs by containing or
        /// starting with "word".
        /// </summary>
        private const string APPEND_PARAGRAPH_NAME_TAG = "name";
        private const string APPEND_PARAGRAPH_WORD_TAG = "word";
        /// <summary>
        /// Separators inside a word tag: the colon splits the three numbers of one entry, the
        /// vertical line splits entries.
        /// </summary>
        private const char WORD_INFO_SPLIT_COLON = ':';
        private const char WORD_INFO_SPLIT_VERTICAL_LINE = '|';

        //当Cursor位于开始位置时， 偏移量为-1
        private const int OFFSET_FROM_START_WHEN_COUSOR_AT_START = -1;

        //当Cursor位于末尾位置时， 偏移量为1
        private const int OFFSET_TO_END_WHEN_COUSOR_AT_END = 1;

        private const int LENGTH_OF_BLANK_TEXT = 0;
        private const int BLANK_PARAGRAPH_TIME_INTERVAL = 1;

        // 是否为空段落判断依据
        private const int PARAGRAPH_INVISIBLE_TEXT_LENGTH = 2;

        private const int START_TIME_OR_INDEX = 0;
        /// <summary>
        /// Font size of the single run that SaveDocumentSync writes for each content paragraph.
        /// </summary>
        private const int CONTENT_FONT_SIZE = 14;
        private const int TIME_REQUEST_INTERVAL = 1;
        private const int ERROR_INDEX = -1;

        /// <summary>
        /// Only results of this type add text; other result types still set TRANSING and may start
        /// a new row.
        /// </summary>
        private const string ASR_TYPE_FINAL = "final";
        private const int MIDDLE_TEXT_TIMESTAMP = 1000;
        private const int LINE_HEIGHT_OF_PARAGRAPH = 24;

        /// <summary>
        /// Static, so it is shared by every TransRichTextBox: maps a role name to every button
        /// showing that name in any box. When a name's set becomes empty, RemoveRoleButton removes
        /// the name and tells the window to drop the role.
        /// </summary>
        public static MyDictionary<string, HashSet<Button>> roleInfoDict = new MyDictionary<string, HashSet<Button>>();

        /// <summary>
        /// Symbol offset from the last content paragraph's start to the end of its last final run,
        /// moved by UpdateFinalStrLen on each edit; CheckRedoWhenEdit treats changes past this
        /// point during live transcription as edits to undo.
        /// </summary>
        public int finalElementLen = 0;
        /// <summary>
        /// True from the moment an Undo is scheduled until it has run, so the text changes caused
        /// by that Undo are not processed again.
        /// </summary>
        public bool isRedoing = false;

        /// <summary>
        /// Append targets for live results: set by AppendRow, cleared by StartTextTrans, and
        /// recomputed by SetLastParagraphAndTableRow when an edit touches the last row.
        /// </summary>
        private Paragraph lastUserNameParagraph = null;
        private Paragraph lastWordParagraph = null;

        private TableRow lastTableRow = null;
        private string lastSpeaker = null;
        private Button lastRoleButton = null;
        /// <summary>
        /// Lets the first focused edit ask the window to clear colours, once, in
        /// RichTextBox_TextChanged.
        /// </summary>
        public bool needChangeColor = true;
        public string mFilePath = null;
        public long mId = -1;
        private TranscriptionWindow window = null;

        /// <summary>
        /// True when the current table is in single-speaker mode, marked by a first column 0 px
        /// wide; role buttons go into roleInfoDict only in multi-speaker mode.
        /// </summary>
        public bool lastIsSingle = false;
        /// <summary>
        /// Offset that GetTime adds to every incoming timestamp; a load or role change with a
        /// nonzero videoTime replaces it.
        /// </summary>
        public int mStartDuration = 0;
        //记录下删除的wordInfoTag的信息
        public List<TransRichTextBox.WordInfo> wordInfoListRecord = new List<TransRichTextBox.WordInfo>();

        /// <summary>
        /// Set by edits and by failed writes and cleared just before a write; outside live
        /// transcription a save goes ahead only while it is set.
        /// </summary>
        public bool isNeedSave = false;

        /// <summary>
        /// Range last coloured by HighLightSelectStr; CutContentToNewParag measures the split point
        /// against it.
        /// </summary>
        private TextRange mSelectionRange = null;
        /// <summary>
        /// Paragraph, word index and character offset inside that word at the caret, set on
        /// selection change and read by UpdateWordInfo and CutContentToNewParag; null or -1 means
        /// no current word.
        /// </summary>
        private Paragraph mParagraph = null;
        private int mWordIndex = -1;
        private int mCharIndex = -1;

        /// <summary>
        /// Static lock that makes GetStrNowTime callers in any instance take turns.
        /// </summary>
        private readonly static object timeLock = new object();
        /// <summary>
        /// Static, so one box's paragraph edit also suppresses TextChanged and SelectionChanged
        /// handling in every other box.
        /// </summary>
        private static bool isInEditParag = false;

        /// <summary>
        /// One entry per table holding all of its rows, including those hidden by the role filter;
        /// SaveDocumentSync writes these lists instead of the visible rows.
        /// </summary>
        public List<RowsIndex> rowsIndexList = new List<RowsIndex>();

        /// <summary>
        /// Row group that AppendRow adds to; AddDocumentTable and loading replace it with the
        /// newest table's group.
        /// </summary>
        TableRowGroup tableRowGroup = new TableRowGroup();
        /// <summary>
        /// Zero-interval timer used to put a loaded document on screen on the next dispatcher pass.
        /// </summary>
        private DispatcherTimer xamlShow = new DispatcherTimer();
        private EventHandler xamlShowTick = null;

        /// <summary>
        /// First role button in the caret's paragraph, recorded by SetRoleButton and unregistered
        /// by CheckRedoWhenEdit when it removes that role row.
        /// </summary>
        private Button doRoleButton = new Button();
        public int maxDocumentNum = 10;
        /// <summary>
        /// False while a load is running so that a non-forced save cannot write a half-loaded
        /// document; OnTimedEvent or a load failure sets it back.
        /// </summary>
        private bool isCanSave = true;

        //定时保存文件线程
        private Timer saveTimer;
        /// <summary>
        /// Five minutes plus 25 seconds, 325000, used as both the first delay and the period of
        /// saveTimer.
        /// </summary>
        private const int AUTO_SAVE_DOC_TIME = 1000 * 60 * 5 + 1000 * 25;

        public TransRichTextBox(TranscriptionWindow value, string fileName, long id)
        {
            InitializeComponent();
            // With AcceptsReturn false the box never inserts a paragraph on Enter by itself;
            // EnterKeyDown does all splitting and row insertion.
            AcceptsReturn = false;
            // Live recognition results reach this box's AppendText through the
            // RealTimeAsrDataProcess singleton.
            RealTimeAsrDataProcess.GetInstance().SetAppendTextHandler(new RealTimeAsrDataProcess.AppendTextHandler(AppendText));
            window = value;
            mFilePath = fileName;
            mId = id;
            // The callback runs on a thread-pool thread, which is why SaveDocument marshals the
            // save to the dispatcher; the AutoResetEvent passed as state is not read by the
            // callback.
            saveTimer = new Timer(SaveDocument, new AutoResetEvent(false), AUTO_SAVE_DOC_TIME, AUTO_SAVE_DOC_TIME);
            // Every paste goes through OnPaste, which accepts only plain text.
            DataObject.AddPastingHandler(this, OnPaste);
        }

        /// <summary>
        /// Returns the incoming timestamp plus mStartDuration; for example "1500" with an offset of
        /// 60000 gives 61500. Null or empty input gives 0 with no offset added, and non-numeric
        /// input lets int.Parse throw FormatException to the caller.
        /// </summary>
        private int GetTime(string speechTime)
        {
            int time = 0;
            Logger.Debug("speechTime is : " + speechTime);
            if (speechTime != null && !speechTime.Equals("") && mStartDuration != 0)
            {
                time = int.Parse(speechTime) + mStartDuration;
                Logger.Debug("mStartDuration is not 0, endTime is : " + time);
            }
            else if (speechTime != null && !speechTime.Equals(""))
            {
                time = int.Parse(speechTime) + mStartDuration;
                Logger.Debug("mStartDuration is 0, endtime is : " + time);
            }
            else
            {
                Logger.Error("SpeechTime cannot get a right endTime");
            }
            return time;
        }

        /// <summary>
        /// Inverse of GetWordInfoList: the entries (3,0,500) and (4,500,900) become
        /// "3:0:500|4:500:900", and an empty list writes an empty string.
        /// </summary>
        private void UpdateWordInfoTag(Block block, List<WordInfo> wordInfoList)
        {
            int count = wordInfoList.Count;
            Logger.Debug("Enter UpdateWordInfoTag tag count is : " + count);
            string tag = "";
            for (int index = 0; index < count; index++)
            {
                if (index > 0)
                {
                    tag += WORD_INFO_SPLIT_VERTICAL_LINE;
                }
                int strLen = wordInfoList[index].strLen;
                int startTime = wordInfoList[index].startTime;
                int endTime = wordInfoList[index].endTime;
                tag = tag + strLen.ToString() + WORD_INFO_SPLIT_COLON + startTime.ToString() + WORD_INFO_SPLIT_COLON + endTime.ToString();
            }
            block.Tag = tag;
            Logger.Debug("UpdateWordInfoTag tag is : " + tag);
        }

        /// <summary>
        /// Never returns null: a null or empty tag yields an empty list. A malformed entry stops
        /// parsing but keeps the entries already read, so "3:0:500|x" yields one entry.
        /// </summary>
        private List<WordInfo> GetWordInfoList(string paragTag)
        {
            Logger.Debug("GetWordInfoList " + paragTag);
            List<WordInfo> wordInfoList = new List<WordInfo>();
            try
            {
                if (paragTag != null && paragTag.Length != 0)
                {
                    string[] wordInfoStrs = paragTag.Split(WORD_INFO_SPLIT_VERTICAL_LINE);
                    foreach (string wordInfoStr in wordInfoStrs)
                    {
                        string[] values = wordInfoStr.Split(WORD_INFO_SPLIT_COLON);
                        WordInfo wordInfo = new WordInfo(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
                        wordInfoList.Add(wordInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("[GetWordInfoList]error:message:" + ex.Message);
            }
            return wordInfoList;
        }

        /// <summary>
        /// isMustSave skips only the isCanSave guard; the dirty check below still applies.
        /// </summary>
        public void SaveDocumentSync(bool isMustSave = false)
        {
            try
            {
                Logger.Debug("mId is : " + mId + ";mFilePath is : " + mFilePath);
                Logger.Debug(string.Format("isCanSave:[{0}];isMustSave:[{1}];isNeedSave:[{2}];mStatus:[{3}]", isCanSave, isMustSave, isNeedSave, mStatus));
                if (!isCanSave && !isMustSave)
                {
                    Logger.Debug("SaveDocumentSync cannot save.");
                    return;
                }
                // Outside live transcription nothing is written unless an edit or a failed write
                // has marked the document dirty.
                if (mStatus != Status.TRANSING && !isNeedSave)
                {
                    Logger.Debug("SaveDocumentSync needn't save.");
                    return;
                }
                // The live document is copied through a XAML round trip so that the row rewriting
                // below never touches what is on screen.
                string documentXaml = XamlWriter.Save(Document);
                MemoryStream documentStream = new MemoryStream(Encoding.UTF8.GetBytes(documentXaml));
                RichTextBox richTextBoxCopy = new RichTextBox((FlowDocument)XamlReader.Load(documentStream));
                int blockIndex = 0;
                List<TableNum> tableNums = new List<TableNum>();
                // Every block is counted so the indexes match RowsIndex.Index.
                foreach (Block block in richTextBoxCopy.Document.Blocks)
                {
                    if (block is Table)
                    {
                        tableNums.Add(new TableNum() { Index = blockIndex, Table = (Table)block });
                    }
                    blockIndex++;
                }
                Logger.Debug(string.Format("SaveDocumentSync save. count:[{0}]", rowsIndexList.Count));
                foreach (TableNum tableNum in tableNums)
                {
                    // Rows hidden by the role filter exist only in rowsIndexList, so using its
                    // list writes them back in their original order.
                    RowsIndex rowsIndex = rowsIndexList.FirstOrDefault(a => a.Index == tableNum.Index);
                    if (rowsIndex == null)
                    {
                        // A table with no entry keeps the rows it already has in the copy.
                        rowsIndex = new RowsIndex() { Rows = new List<TableRow>() };
                        foreach (TableRow row in tableNum.Table.RowGroups[0].Rows)
                        {
                            rowsIndex.Rows.Add(row);
                        }
                    }
                    tableNum.Table.RowGroups[0].Rows.Clear();
                    foreach (TableRow row in rowsIndex.Rows)
                    {
                        // The rows in rowsIndexList belong to the live document, so each one is
                        // cloned through XAML before it is added to the copy.
                        string rowXaml = XamlWriter.Save(row);
                        MemoryStream rowStream = new MemoryStream(Encoding.UTF8.GetBytes(rowXaml));
                        TableRow rowCopy = (TableRow)XamlReader.Load(rowStream);
                        // Cell 1 is the content cell. Its inlines are joined into one black run,
                        // dropping highlight colours and run boundaries, while the paragraph's Tag
                        // with its word entries stays as it was.
                        Paragraph contentParagraph = rowCopy.Cells[1]?.Blocks?.FirstBlock as Paragraph;
                        string contentText = string.Empty;
                        if (contentParagraph != null)
                        {
                            foreach (Inline inline in contentParagraph.Inlines)
                            {
                                if (inline is Run run)
                                {
                                    contentText += run.Text;
                                }
                            }
                            contentParagraph.Inlines.Clear();
                            contentParagraph.Inlines.Add(new Run()
                            {
                                Text = contentText,
                                FontSize = CONTENT_FONT_SIZE,
                                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
                            });
                        }
                        tableNum.Table.RowGroups[0].Rows.Add(rowCopy);
                    }
                }
                documentXaml = XamlWriter.Save(richTextBoxCopy.Document);
                // The flag is cleared before the file is written. If the write fails, the catch
                // sets it again so a later save writes that content.
                isNeedSave = false;
                Logger.Debug("SaveDocumentSync fileName:" + mFilePath + ";data:" + documentXaml);
                if (mFilePath == null)
                {
                    Logger.Debug("SaveDocumentSync mFilePath is null.");
                    return;
                }
                using FileStream fileStream = new FileStream(mFilePath, FileMode.Create, FileAccess.ReadWrite);
                using StreamWriter streamWriter = new StreamWriter(fileStream);
                streamWriter.WriteLine(documentXaml);
                streamWriter.Close();
                fileStream.Close();
            }
            catch (Exception ex)
            {
                isNeedSave = true;
                Logger.Debug("[SaveDocumentSync]error:message:" + ex.Message + "StackTrace:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Plain text of the whole document as a TextRange reports it.
        /// </summary>
        public string GetAllText()
        {
            TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            return textRange.Text;
        }

        /// <summary>
        /// Applies the active search keyword again after the document changed; without a keyword it
        /// only hands the document to the search helper.
        /// </summary>
        private void SearchWithRoslChange()
        {
            Search.GetInstance(Colors.Red, Colors.Yellow).SetDocument(Document);
            string keyWord = Search.GetInstance(Colors.Red, Colors.Yellow).GetSearchKeyWord();
            if (string.IsNullOrEmpty(keyWord))
            {
                return;
            }
            Search.GetInstance(Colors.Red, Colors.Yellow).SetTranRichTextBox(this);
            Search.GetInstance(Colors.Red, Colors.Yellow).SetSearchKeyWord(keyWord);
            Search.GetInstance(Colors.Red, Colors.Yellow).HighLightKeyWord(keyWord, this);
            Search.GetInstance(Colors.Red, Colors.Yellow).SetWindow(window);
        }

        /// <summary>
        /// Walks the parsed document before it is shown: records each table's rows in
        /// rowsIndexList, applies the role filter and picks the append targets.
        /// </summary>
        private void LoadDetailDoc(FlowDocument document, Common.DataSaveHelper.TableParam tableParam, List<RowRoleTime> rowRoleTimes)
        {
            Logger.Debug("Enter to load detail doc, tableParam id is : " + tableParam.Id);
            BlockCollection blocks = document.Blocks;
            rowsIndexList = new List<RowsIndex>();
            List<TableListNum> tableListNums = new List<TableListNum>();
            Table table = new Table();
            int blockIndex = 0;
            foreach (Block block in blocks)
            {
                Logger.Warn("after load ShowText.Document.Blocks:" + block);
                List<int> rowNums = new List<int>();
                if (block is Table)
                {
                    table = (Table)block;
                    // A zero-pixel first column is how AddDocumentTable(false) marks a
                    // single-speaker table.
                    lastIsSingle = table.Columns[0]?.Width == new GridLength(0, GridUnitType.Pixel);
                    // With a role filter active, a single-speaker table is hidden whole; Insert(0)
                    // keeps the queued indexes in descending order, for example [2,1,0].
                    if (!tableParam.IsAllRoleSelect && lastIsSingle)
                    {
                        for (int rowIndex = 0; rowIndex < table.RowGroups[0].Rows.Count; rowIndex++)
                        {
                            rowNums.Insert(0, rowIndex);
                        }
                        tableListNums.Add(new TableListNum() { Etable = table, RowNum = rowNums });
                        AddRowsIndexs(blockIndex, table);
                    }
                    else
                    {
                        if (!lastIsSingle)
                        {
                            // Multi-speaker tables are filtered row by row by role, and their
                            // buttons get click handlers and are registered.
                            AddMultiButtonEvent(table, tableParam, rowNums, blockIndex, rowRoleTimes);
                        }
                        else
                        {
                            AddRowsIndexs(blockIndex, table);
                        }
                        tableListNums.Add(new TableListNum() { Etable = table, RowNum = rowNums });
                    }
                    int rowCount = table.RowGroups[0].Rows.Count;
                    if (rowCount > 0)
                    {
                        Block lastContentBlock = table.RowGroups[0].Rows.ElementAt(rowCount - 1).Cells.ElementAt(1).Blocks.ElementAt(0);
                    }
                    // After the loop these hold the last table's row group and last content
                    // paragraph, so later appends land at the end.
                    tableRowGroup = table.RowGroups[0];
                    if (tableRowGroup.Rows.Count > 0 && tableRowGroup.Rows[tableRowGroup.Rows.Count - 1].Cells.Count > 1)
                    {
                        lastWordParagraph = (Paragraph)tableRowGroup.Rows[tableRowGroup.Rows.Count - 1].Cells[1].Blocks.LastBlock;
                    }
                }
                blockIndex++;
            }
            // Rows are removed only after block iteration and in descending order: with rows 1 and
            // 3 hidden the list is [3,1], so RemoveAt(3) runs before RemoveAt(1) and both hit the
            // intended rows.
            foreach (TableListNum tableListNum in tableListNums)
            {
                foreach (int rowNum in tableListNum.RowNum)
                {
                    tableListNum.Etable.RowGroups[0].Rows.RemoveAt(rowNum);
                }
            }
        }

        /// <summary>
        /// Clears the shown document, parses the file, filters rows and hands the document to
        /// XamlShowTimer, which shows it on the next dispatcher pass and allows saving again. A
        /// missing file returns an empty list at once; a nonzero videoTime replaces mStartDuration.
        /// </summary>
        public List<RowRoleTime> LoadDocument(Common.DataSaveHelper.TableParam tableParam, int videoTime = 0)
        {
            List<RowRoleTime> rowRoleTimes = new List<RowRoleTime>();
            isCanSave = false;
            Document.Blocks.Clear();
            if (videoTime != 0)
            {
                mStartDuration = videoTime;
            }
            Logger.Debug("LoadDocument _fileName:" + mFilePath + " videoTime:" + videoTime);
            if (!File.Exists(mFilePath))
            {
                isCanSave = true;
                Logger.Debug("LoadDocument " + mFilePath + " is not exists.");
                return rowRoleTimes;
            }
            try
            {
                // LOAD_DOC keeps RichTextBox_TextChanged from treating the load as a user edit.
                appendTextStatus = AppendTextStatus.LOAD_DOC;
                using FileStream fileStream = new FileStream(mFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                FlowDocument document = (FlowDocument)XamlReader.Load(fileStream);
                appendTextStatus = AppendTextStatus.DEFAULT;
                fileStream.Close();
                // Filtering runs on the parsed document before it becomes Document.
                LoadDetailDoc(document, tableParam, rowRoleTimes);
                XamlShowTimer(document);
                mStatus = Status.SHOWING;
            }
            catch (Exception ex)
            {
                isCanSave = true;
                appendTextStatus = AppendTextStatus.DEFAULT;
                Logger.Debug("[LoadDocument]error:message:" + ex.Message);
            }
            return rowRoleTimes;
        }

        /// <summary>
        /// Filters the document already on screen again after the role selection changed, removing
        /// rows of deselected roles from multi-speaker tables. rowsIndexList is not rebuilt here,
        /// so SaveDocumentSync still writes the removed rows. Returns the time span of each row
        /// whose role is selected.
        /// </summary>
        public List<RowRoleTime> RemoveRowByChangeRole(Common.DataSaveHelper.TableParam tableParam, int videoTime = 0)
        {
            List<RowRoleTime> rowRoleTimes = new List<RowRoleTime>();
            try
            {
                BlockCollection blocks = Document.Blocks;
                List<TableListNum> tableListNums = new List<TableListNum>();
                Table table = new Table();
                foreach (Block block in blocks)
                {
                    List<int> rowNums = new List<int>();
                    if (block is Table)
                    {
                        table = (Table)block;
                        lastIsSingle = table.Columns[0]?.Width == new GridLength(0, GridUnitType.Pixel);
                        if (!lastIsSingle)
                        {
                            List<TableRow> tableRows = new List<TableRow>();
                            for (int rowIndex = 0; rowIndex < table.RowGroups[0].Rows.Count; rowIndex++)
                            {
                                tableRows.Add(table.RowGroups[0].Rows[rowIndex]);
                                Paragraph roleParagraph = (Paragraph)table.RowGroups[0].Rows[rowIndex].Cells[0].Blocks.FirstBlock;
                                foreach (Inline inline in roleParagraph.Inlines)
                                {
                                    Button button = (Button)(inline as InlineUIContainer)?.Child;
                                    if (button != null)
                                    {
                                        JudgmentDisplayRole(tableParam, button, table, rowNums, rowIndex, rowRoleTimes);
                                    }
                                }
                            }
                        }
                        tableListNums.Add(new TableListNum() { Etable = table, RowNum = rowNums });
                        tableRowGroup = table.RowGroups[0];
                        if (tableRowGroup.Rows.Count > 0 && tableRowGroup.Rows[tableRowGroup.Rows.Count - 1].Cells.Count > 1)
                        {
                            lastWordParagraph = (Paragraph)tableRowGroup.Rows[tableRowGroup.Rows.Count - 1].Cells[1].Blocks.LastBlock;
                        }
                    }
                }
                foreach (TableListNum tableListNum in tableListNums)
                {
                    foreach (int rowNum in tableListNum.RowNum)
                    {
                        tableListNum.Etable.RowGroups[0].Rows.RemoveAt(rowNum);
                    }
                }
                mStatus = Status.SHOWING;
                if (videoTime != 0)
                {
                    mStartDuration = videoTime;
                }
                SearchWithRoslChange();
            }
            catch (Exception ex)
            {
                Logger.Debug("[LoadDocumentByChangeRole]error:message:" + ex.Message);
            }
            return rowRoleTimes;
        }

        /// <summary>
        /// Records every row of the table in a new RowsIndex entry before any removal, queues rows
        /// of deselected roles, gives each button its click handlers and, in multi mode, registers
        /// it in roleInfoDict.
        /// </summary>
        private void AddMultiButtonEvent(Table table, Common.DataSaveHelper.TableParam tableParam, List<int> rows, int index, List<RowRoleTime> rowRoleTimes)
        {
            try
            {
                List<TableRow> tableRows = new List<TableRow>();
                RowsIndex rowsIndex = new RowsIndex() { Index = index, IsSingle = lastIsSingle };
                wordInfoListRecord = new List<WordInfo>();
                for (int rowIndex = 0; rowIndex < table.RowGroups[0].Rows.Count; rowIndex++)
                {
                    tableRows.Add(table.RowGroups[0].Rows[rowIndex]);
                    Paragraph roleParagraph = (Paragraph)table.RowGroups[0].Rows[rowIndex].Cells[0].Blocks.FirstBlock;
                    foreach (Inline inline in roleParagraph.Inlines)
                    {
                        Button button = (Button)(inline as InlineUIContainer)?.Child;
                        if (button != null)
                        {
                            JudgmentDisplayRole(tableParam, button, table, rows, rowIndex, rowRoleTimes);
                            SetButtonEvent(button);
                            if (!lastIsSingle)
                            {
                                AddRoleButton(roleInfoDict, button);
                            }
                        }
                    }
                }
                rowsIndex.Rows = tableRows;
                rowsIndexList.Add(rowsIndex);
            }
            catch (Exception ex)
            {
                Logger.Debug("[AddMultiButtonEvent]error:message:" + ex.Message);
            }
        }

        /// <summary>
        /// A click forwards the button to window.RoleButtonClick; right-button-up is marked handled
        /// so it goes no further up the element tree.
        /// </summary>
        private void SetButtonEvent(Button button)
        {
            button.Click += (sender, e) =>
            {
                if (sender is Button roleButton)
                {
                    window.RoleButtonClick(roleButton);
                }
            };
            button.MouseRightButtonUp += (sender, e) =>
            {
                e.Handled = true;
            };
        }

        /// <summary>
        /// Reads the role name from the button's TextBlock. Rows of deselected roles are queued for
        /// removal (descending). Selected roles produce a "start:end" string from the first word of
        /// the first block and the last word of the last block.
        /// </summary>
        private void JudgmentDisplayRole(Common.DataSaveHelper.TableParam tableParam, Button button, Table table, List<int> rows, int rowIndex, List<RowRoleTime> rowRoleTimes)
        {
            // The name comes from the button layout built by GetRoleBorder: Border, then
            // StackPanel, with the TextBlock as first child.
            string name = (((button.Content as Border).Child as StackPanel).Children[0] as TextBlock).Text;
            Common.DataSaveHelper.UserInfo unselectedRole = tableParam.RoleInfo.FirstOrDefault(a => a.User == name && !a.IsSelect);
            Common.DataSaveHelper.UserInfo selectedRole = tableParam.RoleInfo.FirstOrDefault(a => a.User == name && a.IsSelect);
            if (unselectedRole != null)
            {
                // Insert(0) keeps the queued indexes descending for the later RemoveAt pass.
                rows.Insert(0, rowIndex);
            }
            if (selectedRole != null)
            {
                BlockCollection contentBlocks = table.RowGroups[0].Rows[rowIndex].Cells[1].Blocks;
                WordInfo firstWordInfo = GetWordInfoList(contentBlocks?.FirstBlock.Tag?.ToString())[0];
                // With a first word starting at 1200 and a last word ending at 5600 the string
                // becomes "1200:5600".
                string timeStr = firstWordInfo?.startTime.ToString() + ":";
                List<WordInfo> wordInfoList = GetWordInfoList(contentBlocks?.FirstBlock.Tag?.ToString());
                foreach (WordInfo wordInfo in wordInfoList)
                {
                    wordInfoListRecord.Add(wordInfo);
                }
                WordInfo lastWordInfo = GetWordInfoList(contentBlocks?.LastBlock.Tag?.ToString()).Last();
                timeStr = timeStr + lastWordInfo?.endTime.ToString();
                rowRoleTimes.Add(new RowRoleTime() { RoleInfo = selectedRole, TimeStr = timeStr });
            }
        }

        /// <summary>
        /// Records every row of the table under its block index without any filtering.
        /// </summary>
        private void AddRowsIndexs(int index, Table table)
        {
            List<TableRow> tableRows = new List<TableRow>();
            RowsIndex rowsIndex = new RowsIndex() { Index = index, IsSingle = lastIsSingle };
            foreach (TableRow row in table.RowGroups[0].Rows)
            {
                tableRows.Add(row);
            }
            rowsIndex.Rows = tableRows;
            rowsIndexList.Add(rowsIndex);
        }

        /// <summary>
        /// For the first content paragraph whose last word ends at or after videoPlayTime,
        /// highlights the first word ending at or after it. With "2:0:500|3:500:1200" and time 700,
        /// the first word ends too early, strStart becomes 2, and characters 2 to 4 are coloured
        /// and scrolled into view.
        /// </summary>
        private bool HighLightStrInRow(TableRow row, int videoPlayTime)
        {
            foreach (TableCell cell in row.Cells)
            {
                foreach (Block block in cell.Blocks)
                {
                    Logger.Debug("OnVideoPlay show:" + block.Name + " " + block.Tag);
                    if (block.Name.StartsWith(APPEND_PARAGRAPH_WORD_TAG))
                    {
                        List<WordInfo> wordInfoList = GetWordInfoList((string)block.Tag);
                        if (wordInfoList.Count <= 0 || videoPlayTime <= wordInfoList.Last().endTime)
                        {
                            int strStart = 0;
                            foreach (WordInfo wordInfo in wordInfoList)
                            {
                                Logger.Debug("OnVideoPlay startTime:" + wordInfo.startTime + " strStart:" + strStart + " videoPlayTime:" + videoPlayTime);
                                if (videoPlayTime <= wordInfo.endTime)
                                {
                                    HighLightSelectStr(block, strStart, wordInfo.strLen, false);
                                    return true;
                                }
                                strStart += wordInfo.strLen;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works only in SHOWING; scans rows in document order and stops at the first row that
        /// highlighted a word.
        /// </summary>
        public bool HighLightStrAtTime(int videoPlayTime)
        {
            Logger.Debug("HighLightStrAtTime " + videoPlayTime);
            if (mStatus != Status.SHOWING)
            {
                return false;
            }
            try
            {
                BlockCollection blocks = Document.Blocks;
                foreach (Block block in blocks)
                {
                    if (block is Table)
                    {
                        Table table = (Table)block;
                        foreach (TableRowGroup rowGroup in table.RowGroups)
                        {
                            foreach (TableRow row in rowGroup.Rows)
                            {
                                bool isHighLight = HighLightStrInRow(row, videoPlayTime);
                                if (isHighLight)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("[HighLightStrAtTime]error:message:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// curLen is shared across rows through ref, so position counts characters of all content
        /// paragraphs in document order.
        /// </summary>
        private WordInfo GetVideoTimeInRow(TableRow row, int position, ref int curLen)
        {
            foreach (TableCell cell in row.Cells)
            {
                foreach (Block block in cell.Blocks)
                {
                    Logger.Debug("GetVideoTimeInRow:" + block.Name + " " + block.Tag);
                    if (block.Name.StartsWith(APPEND_PARAGRAPH_WORD_TAG))
                    {
                        List<WordInfo> wordInfoList = GetWordInfoList((string)block.Tag);
                        foreach (WordInfo wordInfo in wordInfoList)
                        {
                            curLen = curLen + wordInfo.strLen;
                            Logger.Debug("GetVideoTimeInRow curLen:" + curLen + " startTime:" + wordInfo.startTime + " position:" + position);
                            if (curLen > position)
                            {
                                Logger.Debug("GetVideoTimeInRow find wordInfo:" + wordInfo.startTime + " endTime:" + wordInfo.endTime + " strLen:" + wordInfo.strLen);
                                return wordInfo;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a character position to the start time of the word that contains it. With words of
        /// 3 and 4 characters, position 5 reaches the second word because the running length 7
        /// first exceeds 5; positions past all words return 0.
        /// </summary>
        public int GetVideoTimeByPosition(int position)
        {
            int curLen = 0;
            BlockCollection blocks = Document.Blocks;
            foreach (Block block in blocks)
            {
                if (block is Table)
                {
                    Table table = (Table)block;
                    foreach (TableRowGroup rowGroup in table.RowGroups)
                    {
                        foreach (TableRow row in rowGroup.Rows)
                        {
                            WordInfo wordInfo = GetVideoTimeInRow(row, position, ref curLen);
                            if (wordInfo != null)
                            {
                                return wordInfo.startTime;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Clearing the caret word makes UpdateWordInfo do nothing until a new selection change
        /// finds a word.
        /// </summary>
        private void RichTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Logger.Debug("RichTextBox_LostFocus " + IsFocused.ToString());
            mParagraph = null;
            mWordIndex = -1;
        }

        private void RichTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Logger.Debug("RichTextBox_GotFocus " + IsFocused.ToString());
        }
    }
}
