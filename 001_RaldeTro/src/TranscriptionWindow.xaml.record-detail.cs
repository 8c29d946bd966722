/*
 * Drives the detail side of the transcription window. SetGridVisibility switches pages,
 * ShowRecordDetail loads a record's transcript segments into TransRichTextBox controls, and the
 * role methods maintain the record's speaker list. The window works on its own copy of a record in
 * recordParam: SaveRecordAudioInfo writes it to DataSaveHelper, and UpdateRecordParams puts a
 * fresh copy into recordParamList and reorders the cards. Callbacks from recognition
 * (ShowNonRealTimeResult, ErrorOccur) hand their work to the Dispatcher, and the reporters send
 * counts and error codes through DataReporter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using RaldeTro.Common;
using RaldeTro.Views;
using static RaldeTro.Common.DataSaveHelper;

namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑：页面切换、录音详情、说话人、转写文本分段与上报
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        private static long screenWidth;
        private static long screenHeight;
        private static readonly object refreshUI = new object();
        private readonly object hagLocker = new object();
        private string currentUserId = string.Empty;
        /// <summary>
        /// 上一次显示的页面名，ReturnToPreviousGrid 用它返回
        /// </summary>
        private string lastGrid;

        /// <summary>
        /// 属性逐个复制（同 DeepCopyObj），列表里放的和详情页用的是不同的对象
        /// </summary>
        public static class TransExpV2<TIn, TOut>
        {
            public static TOut Trans(TIn tIn)
            {
                return DeepCopyObj<TIn, TOut>.Trans(tIn);
            }
        }

        /// <summary>
        /// 显示名为 gridName 的页面并隐藏其它页面
        /// </summary>
        public void SetGridVisibility(string gridName)
        {
            Logger.Debug("[SetGridVisibility] " + gridName);
            // The dictionary is rebuilt on each call from the named page elements; a gridName that
            // isn't one of its keys collapses every page.
            Dictionary<string, UIElement> grids = new Dictionary<string, UIElement>
            {
                { "ContentPage", contentPage }, { "StartPage", StartPage }, { "LocalFile", LocalFile }, { "Local", Local },
                { "RecordDetail", RecordDetail }, { "NoSearchPage", NoSearchPage }, { "HagHomePage", HagMainPage }
            };
            string shownGrid = grids.FirstOrDefault(a => a.Value.Visibility == Visibility.Visible).Key;
            // Example: with RecordDetail showing, a call with "Local" sets lastGrid to
            // "RecordDetail"; a call for the page already shown leaves lastGrid alone, so lastGrid
            // never names the current page.
            if (shownGrid != null && shownGrid != gridName)
            {
                lastGrid = shownGrid;
            }
            foreach (KeyValuePair<string, UIElement> grid in grids)
            {
                grid.Value.Visibility = grid.Key == gridName ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 打开一条录音的详情：选中列表项，载入各段转写文本、音频和摘要按钮。
        /// isSaveCurrent 为 false 时调用方已保存了当前打开的文本。
        /// </summary>
        public void ShowRecordDetail(TableParam record, bool isSaveCurrent)
        {
            Logger.Debug("[ShowRecordDetail] id:" + record.Id);
            // The open segments are saved before anything else, because their boxes are cleared
            // and rebuilt further down.
            if (isSaveCurrent)
            {
                foreach (TransRichTextBox tran in richTextBoxList)
                {
                    tran.SaveDocumentSync(false);
                }
            }
            // The waiting view and the audio of the previous record are stopped before recordParam
            // switches to the new record.
            StopNonRealTimeWaiting();
            VideoPalyFront.StopAudioPlay();
            // From here recordParam is the object passed in; the callers below pass a copy made
            // with TransExpV2, except SingleDisplay, which passes its own argument on.
            recordParam = record;
            recordParam.IsSelect = true;
            DataContext = recordParam;
            ClearRecordParamsIsSelect();
            // The list entry with the same Id is marked after ClearRecordParamsIsSelect has run,
            // so that call can't undo it; a record missing from the list opens with no list
            // selection.
            TableParam listItem = recordParamList.FirstOrDefault(a => a.Id == record.Id);
            if (listItem != null)
            {
                listItem.IsSelect = true;
            }
            // 上传或转写未完成的导入文件显示等待页
            if (NonRealTimeTranStatus() == 0)
            {
                SetGridVisibility("Local");
                ShowNonRealTimeWaiting();
                // Returns before the segment boxes are cleared and loaded.
                return;
            }
            SetGridVisibility("RecordDetail");
            RealTime.Visibility = Visibility.Collapsed;
            VideoPaly.Visibility = Visibility.Visible;
            // The speaker button shows only for records made in multi-speaker mode (MulitModeUsed
            // 1).
            RoleButton.Visibility = recordParam.MulitModeUsed == 1 ? Visibility.Visible : Visibility.Collapsed;
            ShowSummaryButton(Visibility.Visible);
            SummaryButtonObj.Init(recordParam.SummaryButtonState, !string.IsNullOrEmpty(recordParam.SummaryData));
            // An empty list is needed because GetOrCreateRole and RemoveRole use RoleInfo without
            // a null check.
            if (recordParam.RoleInfo == null)
            {
                recordParam.RoleInfo = new List<UserInfo>();
            }
            // 本次运行中筛选过说话人的录音恢复其筛选
            if (allCheckedUsers.TryGetValue(recordParam.Id, out HashSet<string> checkedUsers))
            {
                // Speakers whose names aren't in the saved set become unselected.
                recordParam.RoleInfo.ForEach(a => a.IsSelect = checkedUsers.Contains(a.User));
            }
            ChangeRoleSelect();
            search.SetSearchKeyWord(searchWord);
            ClearRichTextBox();
            RichTextBoxList.Children.Clear();
            // The shared roleInfoDict is emptied before the new boxes load, so entries from the
            // previous record don't remain.
            TransRichTextBox.roleInfoDict.Clear();
            // 第 richNum 段文本存放在与第 0 段同目录的 {richNum}.xaml
            string textFolder = Path.GetDirectoryName(recordParam.FilePath ?? string.Empty) ?? string.Empty;
            string textPath = recordParam.FilePath;
            // Segment 0 always gets a box, even if its file is missing; later segments are added
            // while their file exists. Example: with the first file, 1.xaml and 2.xaml present,
            // boxes are made for richNum 0, 1 and 2, and the loop stops at 3 because 3.xaml is
            // missing.
            for (richNum = 0; richNum == 0 || File.Exists(textPath); richNum++)
            {
                TransRichTextBox rich = new TransRichTextBox(this, textPath, recordParam.Id);
                RichTextBoxList.Children.Add(rich);
                richTextBoxList.Add(rich);
                rich.LoadDocument(recordParam);
                textPath = Path.Combine(textFolder, (richNum + 1) + ".xaml");
            }
            // Brings richNum back to the last loaded segment (2 in that example), so the increment
            // in RealIngAddRichTextBoxList names the next file 3.xaml.
            richNum--;
            // Clearing Path first makes the next assignment a real change even when the audio path
            // equals the one already set.
            VideoPalyFront.Path = null;
            VideoPalyFront.Path = recordParam.AudioPath;
        }

        /// <summary>
        /// 从画廊打开一张卡片；打开本身不算编辑，不把卡片提到最前
        /// </summary>
        public void SingleDisplay(TableParam record)
        {
            // The flag is true only while ShowRecordDetail runs and is reset right after.
            isSingleCardDisplay = true;
            ShowRecordDetail(record, true);
            isSingleCardDisplay = false;
        }

        /// <summary>
        /// 实时转写结束后进入该录音的详情页
        /// </summary>
        private void IngToDetailPage()
        {
            // Opened with a copy, so the detail page and the list entry are different objects.
            ShowRecordDetail(TransExpV2<TableParam, TableParam>.Trans(recordParam), false);
        }

        /// <summary>
        /// 导入文件转写完成（识别线程调用）：结果写成该录音的第 0 段文本，存下说话人和首句，进入详情页
        /// </summary>
        public void ShowNonRealTimeResult(string result)
        {
            // Runs on the UI thread through Dispatcher.BeginInvoke, so this method returns at once
            // and the work happens later.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // 库里的记录已有转写ID和结果，列表与窗口里的副本还没有
                recordParam = dataOperationInstance.QueryValue(recordParam.Id);
                // The result goes into a box for the record's first file. The box is added to
                // richTextBoxList but not to the visible panel; IngToDetailPage then builds fresh
                // boxes for all segments.
                TransRichTextBox rich = new TransRichTextBox(this, recordParam.FilePath, recordParam.Id);
                richTextBoxList.Add(rich);
                rich.StartTextTrans(recordParam.MulitModeUsed == 1);
                // Each parsed sentence is appended as a final result with its speaker and its
                // bg/ed times.
                foreach (NonRealTimeData.ResultItem item in JsonUtils.MultiPersNonRealTimeDataPares(result).result)
                {
                    rich.AppendText(item.text, ASR_TYPE_FINAL, item.speaker, item.bg, item.ed);
                }
                rich.StopShowText();
                lstContent.IsEnabled = true;
                bottomAdd.IsEnabled = true;
                // The record is saved and the list entry refreshed before the detail page opens
                // from recordParam.
                SaveRecordAudioInfo();
                IngToDetailPage();
            }));
        }

        private void TipsTranscription_TipClick(object sender, RoutedEventArgs e)
        {
            TableParam record = (TableParam)(sender as TipsTranscription).DataContext;
            // 实时转写中先请用户停止；停止后 PopupButtonType 打开这条录音
            if (IsRealTranPage())
            {
                ShowHintPopUps(UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_TRANSCRIBE_TO_DETAILS").ToString(),
                    UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper(), record);
                return;
            }
            // A copy is opened, so edits on the detail page don't touch the list entry until
            // UpdateRecordParams copies them back; the open segments are saved first.
            ShowRecordDetail(TransExpV2<TableParam, TableParam>.Trans(record), true);
        }

        /// <summary>
        /// 把当前录音的改动同步到列表中的副本，并按访问时间重排
        /// </summary>
        private void UpdateRecordParams()
        {
            TableParam listItem = recordParamList.FirstOrDefault(a => a.Id == recordParam.Id);
            if (listItem == null)
            {
                Logger.Warn("[UpdateRecordParams] record is not in the list, id:" + recordParam.Id);
                return;
            }
            // A new copy replaces the list entry instead of changing it, so the list and
            // recordParam stay separate objects.
            recordParamList[recordParamList.IndexOf(listItem)] = TransExpV2<TableParam, TableParam>.Trans(recordParam);
            UpdateCardOrder();
        }

        /// <summary>
        /// 欢迎卡片在最前，其余按最近访问时间从新到旧
        /// </summary>
        public void UpdateCardOrder()
        {
            // Example: the welcome card, B accessed at 10:00 and C at 11:00 give the order
            // welcome, C, B.
            List<TableParam> ordered = recordParamList.OrderByDescending(a => a.IsWelcomeCard).ThenByDescending(a => a.LastAccessTime).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                // Items before i are already in place, so oldIndex is at least i and Move shifts
                // only items that are out of order; items keep their identity instead of being
                // replaced.
                int oldIndex = recordParamList.IndexOf(ordered[i]);
                if (oldIndex != i)
                {
                    recordParamList.Move(oldIndex, i);
                }
            }
        }

        /// <summary>
        /// 保存录音记录（时长、说话人、首句等）
        /// </summary>
        private void SaveRecordAudioInfo()
        {
            // Nothing is saved for a null record or for the welcome card, and the list isn't
            // updated either.
            if (recordParam == null || recordParam.IsWelcomeCard == 1)
            {
                return;
            }
            // The whole record is written, so every field of recordParam replaces the stored
            // value.
            dataOperationInstance.UpdateValue(recordParam);
            UpdateRecordParams();
        }

        /// <summary>
        /// 导出用的各段转写文本文件
        /// </summary>
        private List<string> GetRecordfilePaths()
        {
            // Paths come in the order the boxes were added, which is segment order: the first
            // file, then 1.xaml, 2.xaml and so on.
            return richTextBoxList.Select(a => a.mFilePath).ToList();
        }

        /// <summary>
        /// 实时转写中开始新的一段文本：上一段保存后停止显示，新的一段接收之后的识别结果
        /// </summary>
        private void RealIngAddRichTextBoxList(bool isTransing)
        {
            richTextBoxList.LastOrDefault()?.StopShowText();
            richNum++;
            // Uses the record's folder and the next segment number, e.g. richNum 2 becomes 3 and
            // the file 3.xaml; FilePath must not be null here, since Path.Combine throws on a null
            // folder.
            string textPath = Path.Combine(Path.GetDirectoryName(recordParam.FilePath), richNum + ".xaml");
            TransRichTextBox rich = new TransRichTextBox(this, textPath, recordParam.Id);
            RichTextBoxList.Children.Add(rich);
            richTextBoxList.Add(rich);
            if (isTransing)
            {
                // Multi-speaker mode comes from the mode combo box (index 1), not from the
                // record's MulitModeUsed.
                rich.StartTextTrans(ModeCombobox.SelectedIndex == 1);
            }
        }

        /// <summary>
        /// 说话人的颜色序号；新说话人加入当前录音，取未用过的下一个序号
        /// </summary>
        public int GetOrCreateRole(string user, bool isSelect, int userReplaced)
        {
            // Speakers are matched by exact name; an existing speaker keeps its colour number.
            UserInfo role = recordParam.RoleInfo.FirstOrDefault(a => a.User == user);
            if (role != null)
            {
                return role.UserColor;
            }
            // Example: with colours 0, 1 and 3 in use the new speaker gets 4, and the first
            // speaker of a record gets 0; numbers freed by RemoveRole below the highest aren't
            // reused.
            int color = recordParam.RoleInfo.Count == 0 ? 0 : recordParam.RoleInfo.Max(a => a.UserColor) + 1;
            AddRoleInfo(user, color, isSelect, userReplaced);
            return color;
        }

        /// <summary>
        /// userReplaced 为 1 表示改过名的说话人（排在前面）
        /// </summary>
        private void AddRoleInfo(string user, int userColor, bool isSelect, int userReplaced)
        {
            recordParam.RoleInfo.Add(new UserInfo { User = user, UserColor = userColor, IsSelect = isSelect, UserReplaced = userReplaced == 1 });
        }

        /// <summary>
        /// 文本中已没有该说话人的段落时把他从录音中去掉
        /// </summary>
        public void RemoveRole(string roleName)
        {
            UserInfo role = recordParam.RoleInfo.FirstOrDefault(a => a.User == roleName);
            if (role == null)
            {
                return;
            }
            // AddRoleInfo only changes recordParam, while a removal is written to the store at
            // once with UpdateValue, along with every other field of recordParam.
            recordParam.RoleInfo.Remove(role);
            ChangeRoleSelect();
            dataOperationInstance.UpdateValue(recordParam);
        }

        public void ClearRichTextBoxColor()
        {
            foreach (TransRichTextBox tran in richTextBoxList)
            {
                tran.ClearSeletionRange();
            }
        }

        /// <summary>
        /// 播放到 highlightAt 毫秒时高亮对应的字
        /// </summary>
        public void SetHighLightRichTextBox(int highlightAt)
        {
            // Boxes are checked in segment order; once one reports a highlight, the later boxes
            // aren't asked.
            foreach (TransRichTextBox tran in richTextBoxList)
            {
                if (tran.HighLightStrAtTime(highlightAt))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 识别出错（needStop：运行中的引擎报错，否则是启动失败）：实时转写页上结束转写，否则撤销这次启动。
        /// </summary>
        public void ErrorOccur(int businessErr, int winErr, bool needStop)
        {
            // The handling runs later on the UI thread through BeginInvoke, so this can be called
            // from any thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Error("[ErrorOccur] businessErr:" + businessErr + " winErr:" + winErr + " needStop:" + needStop);
                if (IsRealTranPage())
                {
                    StopRealTime();
                }
                else
                {
                    CloseBusinessModel();
                }
                // The TLS help popup replaces the network popup; otherwise the codes are appended,
                // e.g. businessErr 12 and winErr 5 add " (12:5)".
                if (Utils.IsNeedToShowTls(businessErr))
                {
                    ShowTlsFaqPopup();
                    return;
                }
                ShowNetworkTipPopup(UITools.GetResourceValue("AVB_MESSAGE_TIPS_ABOUT_FUNCTION_INTRODUCTION_WL").ToString() + " (" + businessErr + ":" + winErr + ")");
            }));
        }

        /// <summary>
        /// 实时转写中每 3 秒检查网络，断网则结束转写并提示
        /// </summary>
        private void GetNetStatus(object sender, EventArgs e)
        {
            // Does nothing while the network is connected or when the real-time page isn't
            // showing, so ticks on other pages are ignored.
            if (Utils.GetNetConStatus() || !IsRealTranPage())
            {
                return;
            }
            Logger.Error("[GetNetStatus] network is disconnected");
            // The failure is reported before StopRealTime runs.
            AbnormalDataReporter(((int)ErrorInRealTimeProcess.EPR_NETWORK_ERROE).ToString());
            StopRealTime();
            ShowNetworkTipPopup(UITools.GetResourceValue("AVB_MESSAGE_TIPS_ABOUT_FUNCTION_INTRODUCTION_WL").ToString());
        }

        /// <summary>
        /// 实时转写异常结束上报，code 为 ErrorInRealTimeProcess
        /// </summary>
        private void AbnormalDataReporter(string code)
        {
            // The UUID is TextRevArray[1], read only when the array has more than two items and
            // empty otherwise; code must be an integer string, or int.Parse throws.
            string uuid = recordParam.TextRevArray?.Count > 2 ? recordParam.TextRevArray[1] : "";
            DataReporter.OnRealTimeBuinessResult(BusinessResult.FAIL, int.Parse(code), uuid);
        }

        /// <summary>
        /// 上报上次上报以来新增的说话人数和转写时长
        /// </summary>
        private void StopUserNumDataReporter(int userNum)
        {
            // Example: userNum 5 after a previous report of 3 sends "2", and recordTime 90 after
            // lastTime 30 sends "60000".
            var param = new Dictionary<string, string>()
            {
                {"transModel", "0"},
                {"userNum", (userNum - lastUserNum).ToString()},
                {"timeLong", ((recordTime - lastTime) * 1000).ToString()},
                {"UUID", recordParam.TextRevArray?.Count > 2 ? recordParam.TextRevArray[1] : ""}
            };
            DataReporter.ReportMsg("646000104", param);
            // Moving the baselines makes the next report count only what is added after this one.
            lastUserNum = userNum;
            lastTime = recordTime;
        }

        /// <summary>
        /// 导入文件各阶段结果上报：stage "3" 上传，"4" 转写
        /// </summary>
        public void LocalStagesDataReporter(string stage, string result, string timeLong, string codeError)
        {
            var param = new Dictionary<string, string>()
            {
                {"offLineStage", stage},
                {"result", result},
                {"timeLong", timeLong},
                {"codeError", codeError}
            };
            // All four values are sent exactly as given, without checks.
            DataReporter.ReportMsg("646000115", param);
        }
    }
}
