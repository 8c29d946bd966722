/*
 * Writes parsed chat records out as a plain UTF-8 text file. ExportFile checks each input path,
 * copies the export flags into fields, parses the inputs into OriginalTuples and then filters them
 * into tuples. TransToTxt then picks the single or multi layout, and both layouts build the whole
 * text in strBuild before writing it in one go. BuildMultiStr and BuildSingleStr read mode and
 * isExportTime, so GetExportMode and the flag copy must run before them. After the write, Explorer
 * is opened with the output file selected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using RaldeTro.Common;
using RaldeTro.TxtParse;

namespace RaldeTro.Export
{
    internal class ExportTxt : IExport
    { 
        // private dataMember
        private bool isSingle;
        /// <summary>
        /// When set, each message gets a bracketed prefix built from Item6, and also Item7 when
        /// IsBetaVision is true.
        /// </summary>
        private bool isExportTime;
        private bool isExportUser;
        /// <summary>
        /// Byte width of the longest user name. It sets the name column: alignBytes is this value
        /// plus DEFAULT_SPACE_NUM.
        /// </summary>
        private int maxNameLen;
        private List<string> userNames;
        private ExportMode mode;
        private ExportMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }
        // 数据成员中用到的枚举
        private enum ExportMode
        {
            /// <summary>
            /// These values are chosen only by GetExportMode from isExportUser and isExportTime.
            /// Only the user bit changes the layout; time is applied separately through
            /// isExportTime.
            /// </summary>
            EXPORT_USERS_AND_TIME = 0x00,
            EXPORT_USERS_WITHOUT_TIME = 0x01,
            EXPORT_TIME_WITHOUT_USERS = 0x02,
            EXPORT_NONE
        }
        // const value/m_val
        private const int DEFAULT_SPACE_NUM = 4;
        // var
        private StringBuilder strBuild = new StringBuilder();

        // function: private

        // 1. TransToSingeTxt
        // 2. TransToMultiTxt
        // 3. TransToTxt

        /*
         * returnType: ExportErr
         * param:      outFilePath
         */
        private ExportErr TransToSingeTxt(string outFilePath)
        {
            ExportErr res = ExportErr.ERR_OK;
            // Any item with Item2 set stops the export with ERR_INVALID_PARAM before the file is
            // written. Text already appended to strBuild is discarded by the next ExportFile.
            foreach (Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item in tuples)
            {
                if (item.Item2 == true)
                {
                    res = ExportErr.ERR_INVALID_PARAM;
                    Logger.Debug("[Export] Should Export Single Mode, but the file contains Mulit People\r\n");
                    return res;
                }

                if (item.Item1 && !item.Item2)
                {
                    // Banner centring works on Encoding.Default byte counts, not characters. With
                    // MAX_LINE_BYTES of 40 and a 10-byte banner, (40-10)>>1 = 15 dashes go on each
                    // side. An odd gap loses one byte, and a banner longer than the limit gets no
                    // dashes.
                    byte[] bytes = Encoding.Default.GetBytes(item.Item3.Content);
                    int whiteSpaceBytes = Math.Max(0, MAX_LINE_BYTES - bytes.Length);
                    whiteSpaceBytes >>= 1;
                    string str = new string('-', whiteSpaceBytes);
                    string Content = str + item.Item3.Content + str;
                    strBuild.AppendFormat("{0}", Content + "\r\n");
                }
                else
                {
                    string head = "[" + item.Item6 + "]  ";
                    if (SmartAudioModelWraper.FeatureMgrW.IsBetaVision())
                    {
                        head = "[" + item.Item6 + " - " + item.Item7 + "]  ";
                    }
                    string Content = isExportTime ? head + item.Item5.Content : item.Item5.Content;
                    List<string> contents = GetDividedString(Content);
                    foreach (string str in contents)
                    {
                        strBuild.AppendFormat("{0}", str + "\r\n");
                    }
                }
            }
            // FileMode.Create replaces any existing file. The UTF-8 encoding from GetEncoding
            // writes a byte-order mark at the start.
            FileStream fs = new FileStream(outFilePath, FileMode.Create);
            StreamWriter wr = new StreamWriter(fs, Encoding.GetEncoding("utf-8"));
            wr.Write(strBuild.ToString());
            wr.Flush();
            wr.Close();
            fs.Close();
            return res;
        }

        private void GetExportMode()
        {
            if (isExportUser && isExportTime)
            {
                mode = ExportMode.EXPORT_USERS_AND_TIME;
                return;
            }
            else if (isExportUser && !isExportTime)
            {
                mode = ExportMode.EXPORT_USERS_WITHOUT_TIME;
                return;
            }
            else if (!isExportUser && isExportTime)
            {
                mode = ExportMode.EXPORT_TIME_WITHOUT_USERS;
                return; 
            }
            mode = ExportMode.EXPORT_NONE;
        }

        // 在多人模式下的一条普通item构建输出字符串
        private void BuildMultiStr(Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item, int alignBytes)
        {
            List<string> contents = new List<string>();
            // The bracketed prefix is built even when time export is off; it is used only when
            // isExportTime is set.
            string head = "[" + item.Item6 + "]  ";
            if (SmartAudioModelWraper.FeatureMgrW.IsBetaVision())
            {
                head = "[" + item.Item6 + " - " + item.Item7 + "]  ";
            }            
            // Empty content becomes a single space so the name line still has text after it,
            // because contents[0] is read unconditionally below.
            string Content = item.Item5.Content.Length == 0 ? " " : item.Item5.Content;
            Content = isExportTime ? head + Content : Content;
            contents = GetDividedString(Content);
 
            switch (mode)
            {
                case ExportMode.EXPORT_USERS_AND_TIME:
                case ExportMode.EXPORT_USERS_WITHOUT_TIME:
                    // The name is padded to alignBytes bytes. With maxNameLen 6, alignBytes is 10,
                    // so "Tom" (3 bytes) gets 7 spaces. Wrapped lines after the first are indented
                    // by the full 10 spaces so they line up under the text.
                    strBuild.AppendFormat("{0}{1}", item.Item4.Content + new string(' ', alignBytes - Encoding.Default.GetBytes(item.Item4.Content).Length),
                            contents[0] + "\r\n");
                    for (int i = 1; i < contents.Count; i++)
                    {
                        strBuild.AppendFormat("{0}{1}", new string(' ', alignBytes), contents[i] + "\r\n");
                    }
                    break;
                case ExportMode.EXPORT_TIME_WITHOUT_USERS:
                case ExportMode.EXPORT_NONE:
                    // Without user export, alignBytes is 0 and the name is left out, so lines are
                    // written flush left.
                    for (int i = 0; i < contents.Count; i++)  // 弃用用户名
                    {
                        strBuild.AppendFormat("{0}{1}", "", contents[i] + "\r\n");
                    }
                    break;
            }

        }

        // 在单人模式下的一条普通item构建输出字符串
        private void BuildSingleStr(Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item, int alignBytes)
        {
            List<string> contents = new List<string>();
            string head = "[" + item.Item6 + "]  ";
            if (SmartAudioModelWraper.FeatureMgrW.IsBetaVision())
            {
                head = "[" + item.Item6 + " - " + item.Item7 + "]  ";
            }
            string Content = isExportTime ? head + item.Item5.Content : item.Item5.Content;
            contents = GetDividedString(Content);
            switch (mode)
            {
                case ExportMode.EXPORT_USERS_AND_TIME:
                case ExportMode.EXPORT_USERS_WITHOUT_TIME:
                    // Single-person items have no name column, but they are still indented by
                    // alignBytes so their text lines up with multi-person messages.
                    for (int i = 0; i < contents.Count; i++)
                    {
                        strBuild.AppendFormat("{0}{1}", new string(' ', alignBytes), contents[i] + "\r\n");
                    }
                    break;
                case ExportMode.EXPORT_TIME_WITHOUT_USERS:
                case ExportMode.EXPORT_NONE:
                    for (int i = 0; i < contents.Count; i++)
                    {
                        strBuild.AppendFormat("{0}{1}", "", contents[i] + "\r\n");
                    }
                    break;
            }
        }
        private ExportErr TransToMultiTxt(string outFilePath)
        {
            ExportErr res = ExportErr.ERR_OK;
            // alignBytes is forced to 0 when users are not exported, matching the two modes that
            // drop the name.
            int alignBytes = maxNameLen + DEFAULT_SPACE_NUM;
            alignBytes = isExportUser ? alignBytes : 0;
            // This must run before the loop, because both Build methods switch on mode.
            GetExportMode();
            foreach (Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item in tuples)
            {
                // 多人聊天模式
                if (!item.Item1 && item.Item2)
                    BuildMultiStr(item, alignBytes);
                // 单人聊天模式
                else if (!item.Item1 && !item.Item2)
                    BuildSingleStr(item, alignBytes);
                // 闲聊模式
                if (item.Item1 && !item.Item2)
                {
                    byte[] bytes = Encoding.Default.GetBytes(item.Item3.Content);
                    // Adding alignBytes widens the banner to cover the name column as well as the
                    // text width, so it stays centred over the whole line.
                    int whiteSpaceBytes = Math.Max(0, alignBytes + MAX_LINE_BYTES - bytes.Length);
                    whiteSpaceBytes >>= 1;
                    string str = new string('-', whiteSpaceBytes);
                    string Content = str + item.Item3.Content + str;
                    strBuild.AppendFormat("{0}", Content + "\r\n");
                }
            }
            FileStream fs = new FileStream(outFilePath, FileMode.Create);
            StreamWriter wr = new StreamWriter(fs, Encoding.GetEncoding("utf-8"));
            wr.Write(strBuild.ToString());
            wr.Flush();
            wr.Close();
            fs.Close();
            return res;
        }
        private ExportErr TransToTxt(string outFilePath)
        {
            ExportErr res = ExportErr.ERR_OK;
            if (isSingle)
                res = TransToSingeTxt(outFilePath);
            else
                res = TransToMultiTxt(outFilePath);
            return res;
        }


        private ExportErr CheckExportParam(ExportParam param, string inputFilePath)
        {
            ExportErr res = ExportErr.ERR_OK;
            // Every check runs, and each failure overwrites res, so the last failing check decides
            // the code. A wrong type combined with a missing file returns ERR_FILE_NOT_EXIST.
            if (param.ExportType != ExportTypes.TXT)
            {
                res = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in TXT mode, the export type must be TXT\r\n");
            }
            if (param.IsExportAllUsers == false && param.UserList == null)
            {
                res = ExportErr.ERR_NULL_LIST;
                Logger.Error("[Export] in TXT mode, when we want to export partial user, the userList can't be null\r\n");
            }
            if (!File.Exists(inputFilePath))
            {
                res = ExportErr.ERR_FILE_NOT_EXIST;
                Logger.Debug("[Export] intputfile " + inputFilePath + "is not exist!\r\n");
            }
            return res;
        }

        // public: override

        /*
         * returnType: ExportErr
         * param: param
         *        inputFilePaths
         *        outFilePath
         */
        public override ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath)
        {
            ExportErr res = ExportErr.ERR_OK;
            // Every input path is checked before any parsing, and the first failing path stops the
            // loop. An empty path list skips the checks and goes straight to ParseFile.
            foreach (string str in inputFilePaths)
            {
                res = CheckExportParam(param, str);
                if (res != ExportErr.ERR_OK)
                {
                    break;
                }
            }
            if (res != ExportErr.ERR_OK)
            {
                return res;
            }
            isExportTime = param.IsExportTime;
            isExportUser = param.IsExportPerson;
            isSingle = param.IsSingle;
            // Both lists and the text are rebuilt on each export, so nothing from an earlier call is
            // carried over.
            strBuild.Clear();
            tuples = new List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string,string>>();
            OriginalTuples = new List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>>();
            res = parse.ParseFile(inputFilePaths, param.ExportType, OriginalTuples);
            if (res != ExportErr.ERR_OK)
            {
                Logger.Error("[Export] TXT Parse inputFile failed\r\n");
                return res;
            }
            // In partial export, only multi-person message items (Item1 false, Item2 true) whose
            // Item4 name is in UserList are kept. Banners and single-person items are dropped in
            // this mode.
            if (param.IsExportAllUsers == false)  // 部分用户导出 双层遍历消掉list
            {
                // userNames is a copy of the caller's list, so later changes to param.UserList do
                // not alter the width computed here.
                userNames = new List<string>(param.UserList);
                maxNameLen = GetMaxUserNameLen(userNames);
                foreach (Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item in OriginalTuples)
                {
                    if (!item.Item1 && item.Item2)
                    {
                        if (param.UserList.Contains(item.Item4.Content))  // 该用户是否需要导出
                        {
                            tuples.Add(item);
                        }
                    }
                }
            }
            else  // 全体用户导出
            {
                maxNameLen = parse.GetMaxLongUserName();
                // Here tuples and OriginalTuples are the same list object.
                tuples = OriginalTuples;
            }

            res = TransToTxt(outFilePath);
            if (res != ExportErr.ERR_OK)
            {
                Logger.Error("[Export] TransToTxt failed with info type: " + param.ExportType +
                    " IsExportPerson: " + param.IsExportPerson + " IsExportTime: " + param.IsExportTime
                    + " IsSingle: " + param.IsSingle + "\r\n");
            }
            // Explorer is launched even when TransToTxt returned an error. The process handle, if
            // one is returned, is disposed straight away.
            Process.Start("explorer.exe", "/select," + outFilePath)?.Dispose();
            return res;
        }
        
    }
}
