/*
 * Builds an SRT subtitle file from parsed transcript entries. ExportFile checks the type and user
 * list, clears the shared builder and tuple lists, and passes OriginalTuples to parse.ParseFile.
 * It then keeps either every entry or only those whose Item4 content is in UserList, and calls
 * TransToSrt. TransToSrt writes the cues to a temporary file beside the output and moves it onto
 * the output path. Explorer is opened only after that move succeeds.
 */
using RaldeTro.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RaldeTro.Export
{
    internal class ExportSrt : IExport
    {
        StringBuilder strBuild = new StringBuilder();
        List<string> userNames;
        /// <summary>
        /// Each cue is its number, a "start --&gt; end" line from Item6 and Item7, the lines of
        /// Item5's content split by GetDividedString, and a blank line. The output path must
        /// contain a '.'.
        /// </summary>
        private ExportErr TransToSrt(string outFilePath)
        {
            int count = tuples.Count;
            #region 拆分
            string tmppath = outFilePath;
            // For "D:\out\a.srt" the temporary file is "D:\out\asrt_tmp_txt.txt".
            tmppath = tmppath.Substring(0, tmppath.LastIndexOf(".")) + "srt_tmp_txt.txt";
            FileStream fsw = new FileStream(tmppath, FileMode.Create);
            StreamWriter swt = new StreamWriter(fsw, Encoding.GetEncoding("utf-8"));
            for (int i = 0; i < count; i++)
            {
                // Entries with Item1 true and Item2 false get no cue.
                if (tuples[i].Item1 && !tuples[i].Item2)
                {
                    continue;
                }
                string str = tuples[i].Item6;
                str += " --> ";
                str += tuples[i].Item7;

                // The cue number is the entry's index plus one, so a skipped entry leaves its
                // number unused: if entry 0 is skipped, the first cue is numbered 2.
                strBuild.AppendFormat("{0}", (i + 1).ToString() + "\r\n");
                strBuild.AppendFormat("{0}", str + "\r\n");
                List<string> dividedStr = GetDividedString(tuples[i].Item5.Content);
                int dividedCount = dividedStr.Count;

                for (int j = 0; j < dividedCount; j++)
                {
                    strBuild.AppendFormat("{0}", dividedStr[j] + "\r\n");
                }
                strBuild.AppendFormat("{0}", "\r\n");

            }
            swt.Write(strBuild.ToString());
            swt.Flush();
            swt.Close();
            fsw.Close();
            #endregion

            // FileInfo.MoveTo(string) throws when the target exists, so an older output is deleted
            // first.
            if (File.Exists(outFilePath))
            {
                FileInfo fi = new FileInfo(outFilePath);
                fi.Delete();
            }

            FileInfo tmpFile = new FileInfo(tmppath);
            try
            {
                tmpFile.MoveTo(outFilePath);
            }
            catch (Exception ex)
            {
                Logger.Debug("[Export]  export srt failed!" + ex.ToString());
                return ExportErr.ERR_INVALID_PARAM;
            }
            return ExportErr.ERR_OK;

        }

        public override ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath)
        {
            ExportErr ret = ExportErr.ERR_OK;
            if (param.ExportType != ExportTypes.SRT)
            {
                ret = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in SRT mode, the export type must be SRT\r\n");
                return ret;
            }
            if (!param.IsExportAllUsers && param.UserList == null)
            {
                Logger.Error("[Export] in SRT mode, when we want to export partial user, the userList can't be null\r\n");
                return ExportErr.ERR_NULL_LIST;
            }

            // The builder and the lists are fields, so they are reset here for a reused instance.
            strBuild.Clear();
            tuples = new List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>>();
            OriginalTuples = new List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>>();

            ret = parse.ParseFile(inputFilePaths, param.ExportType, OriginalTuples);
            if (ret != ExportErr.ERR_OK)
            {
                Logger.Error("[Export] SRT Parse inputFile failed\r\n");
                return ret;
            }

            if (!param.IsExportAllUsers)
            {
                userNames = new List<string>(param.UserList);
                foreach (var item in OriginalTuples)
                {
                    // A kept entry needs Item1 false, Item2 true and Item4's content exactly
                    // matching a name in UserList.
                    if (item.Item1 == false && item.Item2 == true && param.UserList.Contains(item.Item4.Content))
                    {
                        tuples.Add(item);
                    }
                }
            }
            else
            {
                // Both fields then refer to the same list.
                tuples = OriginalTuples;
            }


            ret = TransToSrt(outFilePath);
            if (ret != ExportErr.ERR_OK)
            {
                return ret;
            }
            Process.Start("explorer.exe", "/select,\"" + outFilePath + "\"")?.Dispose();

            return ret;
        }

    }
}
