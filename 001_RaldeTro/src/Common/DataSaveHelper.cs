/*
 * Keeps every recording record in one JSON file and serves it to the window. Each public call
 * takes the static fileLock, reads the whole array with ReadTable, and finds records by Id or by a
 * TextRevArray slot. When a call changes something, it writes the whole array back with
 * WriteTable. Single-field changes go through Update, which applies a lambda to the freshly read
 * record, so the read-modify-write steps of different threads don't interleave. GetInstance hands
 * out one shared helper whose file sits under the local application data folder, and Init must run
 * first so that folder exists before the first write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RaldeTro.Common
{
    /// <summary>
    /// 录音记录存储。所有用户的记录以一个 JSON 数组存放在应用数据目录的文件中，每次操作都读写整个文件，
    /// 所以读出的记录是副本，改动要经 UpdateValue 或 Update* 写回。
    /// </summary>
    public class DataSaveHelper
    {
        /// <summary>
        /// 说话人（角色）
        /// </summary>
        public class UserInfo
        {
            public string User { get; set; }
            /// <summary>
            /// Colour number handed out by GetOrCreateRole: 0 for a record's first speaker, then
            /// one above the highest in use.
            /// </summary>
            public int UserColor { get; set; }
            public bool IsSelect { get; set; }
            public bool UserReplaced { get; set; }
        }

        /// <summary>
        /// 一条录音记录（列表项、卡片）。TextRevArray 的位置：[0] 用户 ID，[1] UUID，[2] 非实时任务 ID
        /// （"0" 为实时），[3] 状态（"0" 未完成，"-1"），[4] 录音来源，[6] 非实时转写结果 JSON。
        /// </summary>
        public class TableParam : NotifyBase
        {
            private string titleName;
            private string estimatedTime;
            /// <summary>
            /// Json.NET ignores the public backing fields, so each value is stored once, under the
            /// MulitModeUsed or NoRealTimeTransMode property name, and survives a save and reload
            /// through those properties.
            /// </summary>
            [JsonIgnore]
            public int mulitModeUsed;
            [JsonIgnore]
            public int noRealTimeTransMode;

            /// <summary>
            /// Assigned by InsertValue as one above the largest stored Id; every lookup, update and
            /// delete matches on it.
            /// </summary>
            public long Id { get; set; }
            /// <summary>
            /// Only TitleName and EstimatedTime call DoNotify when set; the other properties are
            /// plain auto-properties.
            /// </summary>
            public string TitleName
            {
                get { return titleName; }
                set { titleName = value; DoNotify("TitleName"); }
            }
            /// <summary>
            /// Path of the first transcript segment; ShowRecordDetail and RealIngAddRichTextBoxList
            /// look for further segments 1.xaml, 2.xaml and so on in its folder.
            /// </summary>
            public string FilePath { get; set; }
            public string AudioPath { get; set; }
            public string FirstSenterce { get; set; }
            public string EstimatedTime
            {
                get { return estimatedTime; }
                set { estimatedTime = value; DoNotify("EstimatedTime"); }
            }
            public string Schedule { get; set; }
            /// <summary>
            /// Summary kept as a JSON string, written by UpdateSummaryData through JsonUtils and
            /// parsed again on every ContainKey call; empty means no summary, and ShowRecordDetail
            /// passes that to the summary button.
            /// </summary>
            public string SummaryData { get; set; }
            public int CardColorIndex { get; set; }
            /// <summary>
            /// 1 marks the welcome card: UpdateCardOrder keeps it first and SaveRecordAudioInfo
            /// never stores it.
            /// </summary>
            public int IsWelcomeCard { get; set; }
            /// <summary>
            /// Selection in the list; not stored, so every read returns unselected records.
            /// </summary>
            [JsonIgnore]
            public bool IsSelect { get; set; }
            public bool isTheFirstCard { get; set; }
            public bool IsAllRoleSelect { get; set; }
            /// <summary>
            /// Sort key for GetSortedTable, ReadSpecialUserTable and UpdateCardOrder.
            /// </summary>
            public DateTime LastAccessTime { get; set; }
            public DateTime MeetingCreatTime { get; set; }
            public int LastTimeLanUsed { get; set; }
            public int LastTimeModeUsed { get; set; }
            public int MulitModeUsed
            {
                get { return mulitModeUsed; }
                set { mulitModeUsed = value; }
            }
            public int NoRealTimeTransMode
            {
                get { return noRealTimeTransMode; }
                set { noRealTimeTransMode = value; }
            }
            public int RealTimeTransMode { get; set; }
            public int SingleModeUsed { get; set; }
            public int SelectCount { get; set; }
            public int SummaryButtonState { get; set; }
            public int SummaryFeedbackState { get; set; }
            public int SummaryIsModify { get; set; }
            public int TransDuration { get; set; }
            public List<int> RevArray { get; set; }
            /// <summary>
            /// Lookups check its length before indexing: GetOneByNonRealTimeId needs more than two
            /// items and ReadSpecialUserTable more than zero.
            /// </summary>
            public List<string> TextRevArray { get; set; }
            /// <summary>
            /// May be null after reading; ShowRecordDetail replaces null with an empty list before
            /// any speaker is added.
            /// </summary>
            public List<UserInfo> RoleInfo { get; set; }
            public List<UserInfo> SelectedRoleInfo { get; set; }

            /// <summary>
            /// 库模式搜索：标题或摘要（主题、正文、关键词）含有关键词即命中，区分大小写；空关键词全部命中。
            /// </summary>
            public bool ContainKey(string key)
            {
                // Example: key "plan" with TitleName "Weekly plan" returns here without parsing
                // the summary; a null or empty key also returns true.
                if (string.IsNullOrEmpty(key) || (TitleName != null && TitleName.Contains(key)))
                {
                    return true;
                }
                // The summary JSON is parsed on each call, and a missing or empty summary means no
                // further match; any summary part that is null counts as not containing the key.
                SummaryData summary = string.IsNullOrEmpty(SummaryData) ? null : JsonUtils.SummaryDataDeserialize(SummaryData);
                return summary != null && ((summary.subject?.Contains(key) ?? false) || (summary.summary?.Contains(key) ?? false)
                    || (summary.keyWords?.Any(a => a != null && a.Contains(key)) ?? false));
            }
        }

        private const string TAG = "[DataSaveHelper] ";
        /// <summary>
        /// Static, so every helper instance shares one lock even when instances point at different
        /// files; all reads and writes of the table happen inside it.
        /// </summary>
        private static readonly object fileLock = new object();
        private static readonly object instanceLock = new object();
        private static DataSaveHelper instance = null;
        private readonly string storePath;

        /// <summary>
        /// 存入非实时结果后 TextRevArray 的长度：结果在 [6]，长度不足时追加。
        /// </summary>
        public int nonRealResultIndex = 7;

        public DataSaveHelper(string storePath)
        {
            this.storePath = storePath;
        }

        /// <summary>
        /// Creation happens under instanceLock, so concurrent first calls still get the same
        /// object; the path is fixed here, and the public constructor can be used for other files.
        /// </summary>
        public static DataSaveHelper GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RaldeTro");
                    instance = new DataSaveHelper(Path.Combine(folder, "records.json"));
                }
            }
            return instance;
        }

        /// <summary>
        /// 创建存储目录
        /// </summary>
        public void Init()
        {
            // Must run before the first write: WriteTable doesn't create the folder,
            // File.WriteAllText fails when it is missing, and WriteTable logs that failure and
            // reports false.
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
        }

        /// <summary>
        /// Every caller holds fileLock. A missing file, an unreadable file or JSON that isn't an
        /// array all give an empty list (failures are logged), and a JSON null also becomes an
        /// empty list, so callers never get null.
        /// </summary>
        private List<TableParam> ReadTable()
        {
            try
            {
                if (File.Exists(storePath))
                {
                    return JsonConvert.DeserializeObject<List<TableParam>>(File.ReadAllText(storePath)) ?? new List<TableParam>();
                }
            }
            catch (Exception e)
            {
                Logger.Error(TAG + "read fail: " + e.Message);
            }
            return new List<TableParam>();
        }

        /// <summary>
        /// Rewrites the whole file as indented JSON; an exception is logged and turned into false.
        /// </summary>
        private bool WriteTable(List<TableParam> table)
        {
            try
            {
                File.WriteAllText(storePath, JsonConvert.SerializeObject(table, Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(TAG + "write fail: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 读出记录，交给 change 修改后写回；没有该记录时返回 false。
        /// </summary>
        private bool Update(long id, Action<TableParam> change)
        {
            lock (fileLock)
            {
                List<TableParam> table = ReadTable();
                TableParam record = table.FirstOrDefault(a => a.Id == id);
                if (record == null)
                {
                    Logger.Warn(TAG + "no record with id " + id);
                    return false;
                }
                // change runs while fileLock is held, on the record inside the table just read, so
                // only that record's fields change and every other record is written back as read.
                change(record);
                return WriteTable(table);
            }
        }

        /// <summary>
        /// 新增一条记录，返回新的 Id（写入失败返回 -1）。
        /// </summary>
        public long InsertValue(TableParam param)
        {
            lock (fileLock)
            {
                List<TableParam> table = ReadTable();
                // Example: stored Ids 1, 2 and 5 give 6, and an empty table gives 1. After the
                // record with the highest Id is deleted, that Id is handed out again.
                param.Id = table.Count == 0 ? 1 : table.Max(a => a.Id) + 1;
                table.Add(param);
                // param.Id is set even when the write fails; only the return value is -1 then.
                return WriteTable(table) ? param.Id : -1;
            }
        }

        /// <summary>
        /// 以 param 替换 Id 相同的记录
        /// </summary>
        public void UpdateValue(TableParam param)
        {
            lock (fileLock)
            {
                List<TableParam> table = ReadTable();
                int index = table.FindIndex(a => a.Id == param.Id);
                if (index < 0)
                {
                    Logger.Warn(TAG + "UpdateValue no record with id " + param.Id);
                    return;
                }
                // The stored record is replaced as a whole by the caller's object, so every stored
                // field takes the caller's values, including fields another call changed after the
                // caller read the record.
                table[index] = param;
                // A failed write is only logged by WriteTable; this method gives the caller no
                // result.
                WriteTable(table);
            }
        }

        /// <summary>
        /// 删除记录；不存在的记录也算删除成功，只有写入失败返回 false。
        /// </summary>
        public bool DeleteValueWithID(long id)
        {
            lock (fileLock)
            {
                List<TableParam> table = ReadTable();
                // RemoveAll drops every record with that Id; with no match the file is still
                // rewritten unchanged.
                table.RemoveAll(a => a.Id == id);
                return WriteTable(table);
            }
        }

        public TableParam QueryValue(long id)
        {
            lock (fileLock)
            {
                // Returns a new object read from the file, or null when no record has the Id.
                return ReadTable().FirstOrDefault(a => a.Id == id);
            }
        }

        public TableParam GetOneByNonRealTimeId(string nonRealTimeId)
        {
            lock (fileLock)
            {
                // Returns the first record whose TextRevArray[2] equals the task ID; records with
                // fewer than three items are skipped.
                return ReadTable().FirstOrDefault(a => a.TextRevArray != null && a.TextRevArray.Count > 2 && a.TextRevArray[2] == nonRealTimeId);
            }
        }

        /// <summary>
        /// 全部用户的记录，按最后访问时间排序；order 为 "DESC" 时最近的在前。
        /// </summary>
        public List<TableParam> GetSortedTable(string order)
        {
            lock (fileLock)
            {
                List<TableParam> table = ReadTable();
                // Any order other than exactly "DESC" sorts oldest first; OrderBy is stable, so
                // records with equal times keep their file order.
                return order == "DESC" ? table.OrderByDescending(a => a.LastAccessTime).ToList() : table.OrderBy(a => a.LastAccessTime).ToList();
            }
        }

        /// <summary>
        /// 某用户（TextRevArray[0]）的记录，最近访问的在前；count 为 0 时返回全部，否则最多 count 条。
        /// </summary>
        public List<TableParam> ReadSpecialUserTable(string userId, int count)
        {
            // Filtering runs after GetSortedTable has released the lock, on that call's own list.
            IEnumerable<TableParam> records = GetSortedTable("DESC").Where(a => a.TextRevArray != null && a.TextRevArray.Count > 0 && a.TextRevArray[0] == userId);
            // Example: with five matching records, count 3 gives the three most recently accessed
            // and count 0 gives all five.
            return (count == 0 ? records : records.Take(count)).ToList();
        }

        public void UpdateFirstSenterce(long id, string firstSenterce)
        {
            // Like the other single-field updates below, it changes one field of the stored record
            // and leaves the rest as stored; the bool from Update, false for an unknown Id or a
            // failed write, is dropped here.
            Update(id, record => record.FirstSenterce = firstSenterce);
        }

        public void UpdateLastAccessTime(long id, DateTime time)
        {
            Update(id, record => record.LastAccessTime = time);
        }

        public void UpdateSummaryButtonState(long id, int state)
        {
            Update(id, record => record.SummaryButtonState = state);
        }

        public bool UpdateSummaryData(long id, SummaryData data)
        {
            // The only single-field update that returns Update's result: false when no record has
            // the Id or when the write fails.
            return Update(id, record => record.SummaryData = JsonUtils.SummaryDataSerialize(data));
        }

        public void UpdateSummaryFeedbackState(long id, int state)
        {
            Update(id, record => record.SummaryFeedbackState = state);
        }

        public void UpdateSummaryIsModify(long id, int state)
        {
            Update(id, record => record.SummaryIsModify = state);
        }
    }
}
