/*
 * Handles the transcription window's search box, exporting the current record to a file, the error
 * and retry popup, and the display of remaining transcription time. A search rebuilds
 * recordParamList in place, either from the user's table or from the search results, then selects
 * and shows its first entry. Export takes a folder remembered in a per-user registry value, checks
 * free disk space, fills an ExportParam and runs the exporter on a background task; a failure is
 * reported back through the dispatcher. The time query tries GetAvailableTime up to three times,
 * then formats hour and minute strings. Text below TIME_ALARM_THRESHOLD may carry two '#' marks,
 * and SetAlrmModel colours the part between them. recordParam, recordParamList and the three
 * available-time fields are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using RaldeTro.Common;
using static RaldeTro.Common.DataSaveHelper;
using RaldeTro.Export;
using RaldeTro.Model;
using RaldeTro.Mp3Model;
using RaldeTro.ParseHagData;
using RaldeTro.Views;
using Microsoft.Win32;
using NAudio.Wave;
using SmartAudioModelWraper;

namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        /// <summary>
        /// Runs on every text change. When the summary feature is supported, the text is only
        /// copied into GalleryView's box and nothing else runs. Otherwise unchanged text returns
        /// early, so the list is not rebuilt and the checked users are not cleared for no reason.
        /// </summary>
        private void TbInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string word = ((TextBox)sender).Text;
                if (SmartAudioModelWraper.FeatureMgrW.IsSupportSummary())
                {
                    GalleryView.TbInput.Text = word;
                    return;
                }
                if (word == searchWord)
                {
                    return;
                }
                // Every set in allCheckedUsers is emptied but its key is kept, so no selection
                // from the previous result list remains.
                foreach (KeyValuePair<long, HashSet<string>> item in allCheckedUsers)
                {
                    item.Value.Clear();
                }
                searchWord = word;
                Common.Logger.Debug("TbInput_TextChanged key word  is " + word);
                // Each open rich text box is saved synchronously before the record list is rebuilt
                // and a different record is shown.
                foreach (TransRichTextBox transRichTextBox in richTextBoxList)
                {
                    transRichTextBox.SaveDocumentSync(false);
                }

                List<TableParam> searchResult = new List<TableParam>();
                // Empty text restores the user's full list, newest LastAccessTime first. Any other
                // text uses the search helper's results.
                if (string.IsNullOrEmpty(word))
                {
                    searchResult = dataOperationInstance.ReadSpecialUserTable(loginUserID, 0)?.OrderByDescending(t => t.LastAccessTime).ToList();
                }
                else
                {
                    searchResult = search.SearchKeyWord(word);
                }
                // The existing collection is cleared and refilled rather than replaced, and
                // GalleryView's collectionView is then reset to that collection's default view.
                recordParamList.Clear();
                foreach (TableParam record in searchResult)
                {
                    Common.Logger.Debug("tables id is : " + record.Id);
                    recordParamList.Add(record);
                }
                GalleryView.collectionView = (CollectionView)CollectionViewSource.GetDefaultView(recordParamList);
                // With results, the first record is marked selected and a converted copy is shown.
                // With no results, the NoSearchPage grid is shown and the search total is reset to
                // 0.
                if (recordParamList?.Count != 0)
                {
                    recordParamList[0].IsSelect = true;
                    ShowRecordDetail(TransExpV2<TableParam, TableParam>.Trans(recordParamList[0]), false);
                }
                else
                {
                    SetGridVisibility("NoSearchPage");
                    search.retData.TotalNum = 0;
                }

                // The list and the add button are enabled again whether or not anything was found.
                bottomAdd.IsEnabled = true;
                lstContent.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack trace and message and is not rethrown, so
                // a failed search leaves the UI as it was at the point of failure.
                Common.Logger.Debug("TbInput_TextChanged Exception=[" + ex.StackTrace + "];Message=[" + ex.Message + "]");
            }
        }

        private void TbInput_GotFocus(object sender, RoutedEventArgs e)
        {
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_LIST_SEARCH_BOX);
        }

        public void ClearColor(TransRichTextBox transRichTextBox)
        {
            // Resets every word background in the given box to white through the search helper.
            search.ReSetAllWordBackground(Colors.White, transRichTextBox);
        }

        public void ClearForeColor(TransRichTextBox transRichTextBox)
        {
            // Resets every word foreground in the given box to black through the search helper.
            search.ReSetAllWordForeground(Colors.Black, transRichTextBox);
        }

        public void SetScrollPosition()
        {
            // Scrolls to the bottom and forces the vertical scrollbar to be visible.
            RichTextBoxScroll.ScrollToEnd();
            RichTextBoxScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        }

        public void SetSearchScollPosition(double offset)
        {
            RichTextBoxScroll.ScrollToVerticalOffset(offset);
        }

        private void ExportCloseButton_Click(object sender, RoutedEventArgs e)
        {
            ExportPopup.IsOpen = false;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // ExportPopup.DataContext holds the chosen extension without a dot, such as "pdf". The
            // record title plus that extension becomes the suggested file name.
            string exportType = ExportPopup.DataContext as string;
            ExportPopup.IsOpen = false;
            OpenSaveFileDialog(recordParam.TitleName + "." + exportType);
        }

        /// <summary>
        /// 打开文件保存对话框
        /// </summary>
        /// <param name="name">默认文件名</param>
        private void OpenSaveFileDialog(string name)
        {
            Microsoft.Win32.SaveFileDialog sf = new Microsoft.Win32.SaveFileDialog();

            // The dialog opens in the last export folder when one is remembered, otherwise in the
            // Personal folder.
            sf.InitialDirectory = GetCurUserRegistRaldeTroPath();
            string exportType = ExportPopup.DataContext as string;
            sf.FileName = name;
            // For "pdf" the filter is ".pdf | *.pdf", a single entry that shows only files of the
            // chosen type.
            sf.Filter = "." + exportType + " | *." + exportType;
            if (sf.ShowDialog() == true)
            {
                // The extension is compared without its dot and case-insensitively, so "a.PDF"
                // matches "pdf". On a mismatch the chosen path is kept in
                // ExportTipPopup.DataContext so CloseExportButton_Click can reopen the dialog with
                // the same name.
                if (Path.GetExtension(sf.FileName).TrimStart('.').ToUpper() == exportType.ToUpper())
                {
                    Export(sf.FileName);
                }
                else
                {
                    ExportTipPopup.IsOpen = true;
                    ExportTipPopup.DataContext = sf.FileName;
                }
            }
        }

        string GetCurUserRegistRaldeTroPath()
        {
            // Defaults to the user's Personal folder. A registry value is used instead only if it
            // reads successfully, is not blank and names an existing directory.
            string hwPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            byte[] pData = new byte[256];
            bool isSuccess = Common.BaseHelper.GetCurUserRegistValue("\\SOFTWARE\\Galvorio\\PCManager\\RaldeTro\\setting", "RaldeTroPath", pData, 256);
            string tmpPath = string.Empty;
            if (isSuccess)
            {
                // The fixed 256-byte buffer is decoded as UTF-16 and all NUL characters are
                // removed, which strips the unused padding after the path.
                tmpPath = Encoding.Unicode.GetString(pData).Replace("\0", "");
            }
            if (!string.IsNullOrWhiteSpace(tmpPath) && Directory.Exists(tmpPath))
            {
                hwPath = tmpPath;
            }
            return hwPath;
        }

        private void Export(string fileName)
        {
            string hwPath = GetCurUserRegistRaldeTroPath();
            string exportType = ExportPopup.DataContext as string;

            // Folder part of the chosen file, e.g. "C:\Docs\a.pdf" gives "C:\Docs". It is written
            // to the registry only when it differs, so the next dialog opens there.
            string path = fileName.Substring(0, fileName.LastIndexOf("\\"));
            if (hwPath != path)
            {
                Common.BaseHelper.SetCurUserRegistValue("\\SOFTWARE\\Galvorio\\PCManager\\RaldeTro\\setting", "RaldeTroPath", Encoding.Unicode.GetBytes(path), 256);
            }

            // When space is short, the drive letter is taken from the root, e.g. "C:\" split at
            // ':' gives "C". It is placed in the message and the export stops.
            if (JudgmentSpaceInsufficient(path, exportType))
            {
                string diskInsufficient = Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_INSUFFICIENT_DISK_SPACE").ToString();
                string[] driveVolume = Path.GetPathRoot(path).Split(':');
                string sDrive = "";
                if (driveVolume.Count() > 0)
                {
                    sDrive = driveVolume[0];
                }
                ShowNetworkTipPopup(string.Format(diskInsufficient, sDrive));
                return;
            }

            ExportParam param = new ExportParam();
            // A record with mulitModeUsed 0 counts as single-person, and timestamps and role
            // labels are then always off. Otherwise they follow the two checkboxes.
            param.IsSingle = recordParam.mulitModeUsed == 0;
            param.IsExportTime = param.IsSingle ? false : TimestampCheckBox.IsChecked.Value;
            param.IsExportPerson = param.IsSingle ? false : RoleLabelCheckBox.IsChecked.Value;
            param.IsExportAllUsers = recordParam.IsAllRoleSelect;
            // Each selected role becomes its User text followed by " >".
            param.UserList = recordParam.SelectedRoleInfo.Select(t => t.User + " >").ToList();
            var inputFilePaths = GetRecordfilePaths();
            // Unknown extensions fall back to WORD. Only mp3 replaces the input paths, using the
            // record's audio file alone instead of the record files.
            switch (exportType)
            {
                case "doc":
                    param.ExportType = ExportTypes.WORD;
                    break;
                case "pdf":
                    param.ExportType = ExportTypes.PDF;
                    break;
                case "srt":
                    param.ExportType = ExportTypes.SRT;
                    break;
                case "txt":
                    param.ExportType = ExportTypes.TXT;
                    break;
                case "mp3":
                    param.ExportType = ExportTypes.AUDIO;
                    inputFilePaths = new List<string> { recordParam.AudioPath };
                    break;
                default:
                    param.ExportType = ExportTypes.WORD;
                    break;
            }

            // Every rich text box is saved synchronously before the background export starts.
            foreach (TransRichTextBox sourceTextBox in richTextBoxList)
            {
                sourceTextBox.SaveDocumentSync(false);
            }

            var exportFactory = new ExportFactory();
            var export = exportFactory.ExportFile(param.ExportType);
            // The export runs off the UI thread, and this method returns at once. Only a
            // non-SUCCESS result comes back, through Dispatcher.Invoke, because the popup touches
            // UI controls. Success shows nothing here.
            Task.Factory.StartNew(() =>
            {
                ExportErr err = export.ExportFile(param, inputFilePaths, fileName);
                if (err != ExportErr.SUCCESS)
                {
                    Dispatcher.Invoke(() =>
                    {
                        string exportMsg = Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_EXPORT_FAILED").ToString();
                        ShowNetworkTipPopup(exportMsg);
                    });
                }
            });

            // The click report tells audio apart from text. The format report is sent only for
            // text exports.
            DataReporter.OnBuinessClick(exportType == "mp3" ? ClickFunctionCode.CFP_EXPORT_AUDIO : ClickFunctionCode.CFP_EXPORT_TEXT);

            if (exportType != "mp3")
            {
                Dictionary<string, string> reportInfo = new Dictionary<string, string>();
                reportInfo["outFormat"] = exportType;
                DataReporter.ReportMsg("646000113", reportInfo);
            }
        }

        private void ShowNetworkTipPopup(string txt)
        {
            NetworkTipPopup.IsOpen = true;
            NetworkTipTextBlock.Text = txt;
            // Measures the message. If it is narrower than the block, it is centred so no empty
            // space shows on one side.
            FormattedText ft = Common.Utils.GetNormalStringWidth(NetworkTipTextBlock.Text, NetworkTipTextBlock, NetworkTipTextBlock.MaxHeight);
            //remove empty space
            if (ft.Width < NetworkTipTextBlock.Width)
            {
                NetworkTipTextBlock.TextAlignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// 检验转写条目对应的剩余空间是否足够导出
        /// </summary>
        /// <param name="path">导出保存路径</param>
        /// <param name="type">导出类型</param>
        /// <returns>true表示空间不足，false表示足够导出</returns>
        private bool JudgmentSpaceInsufficient(string path, string type)
        {
            // Appending "\\" lets GetPathRoot return a root even for a bare drive, e.g. "C:"
            // becomes "C:\".
            double freeSpace = Common.Utils.GetHardDiskSpace(Path.GetPathRoot(path + "\\"));
            if (type == "mp3")
            {
                FileInfo fileInfo = new FileInfo(recordParam.AudioPath);
                // For mp3, the audio file's length is divided by MB_TO_BYTE and subtracted from
                // the free space. Space counts as insufficient when the remainder is at or below
                // minMP3ExportSize.
                double fileSize = (double)fileInfo.Length / Common.Utils.MB_TO_BYTE;
                Logger.Debug($"[JudgmentSpaceInsufficient] mp3 sise:{freeSpace};fileSize:{fileSize}");
                if (freeSpace - fileSize <= minMP3ExportSize)
                {
                    return true;
                }
            }
            else
            {
                Logger.Debug($"[JudgmentSpaceInsufficient] text sise:{freeSpace}");
                // Text formats only compare the free space itself against minTextExportSize.
                if (freeSpace <= minTextExportSize)
                {
                    return true;
                }
            }
            return false;
        }

        private void ErrorCode_Click(object sender, RoutedEventArgs e)
        {
            // The tag "PromptBeforeStartup" is set by CanTranscription for the network warning. In
            // that case the button only closes the popup and clears the tag.
            ErrorCode.IsOpen = false;
            if (ErrorCode.Tag != null && ErrorCode.Tag.ToString().Equals("PromptBeforeStartup"))
            {
                ErrorCode.Tag = null;
                Logger.Debug("Tag is PromptBeforeStartup !");
                return;
            }
            // Otherwise this is a retry. The list and the add button stay disabled until the new
            // transcription flow re-enables them, and the start time is reset.
            lstContent.IsEnabled = false;
            bottomAdd.IsEnabled = false;
            localDateTime = DateTime.Now;
            //新页面上的重试处理
            if (nonRealModel.cancelTokenSource != null && nonRealModel.cancelTokenSource.IsCancellationRequested)
            {
                // After a cancelled non-real-time job whose TextRevArray[2] is not "0" and [3] is
                // "0", the local start page is shown again and nothing is deleted.
                if (recordParam?.TextRevArray?[2] != "0")
                {
                    if (recordParam?.TextRevArray?[3] == "0")
                    {
                        Local.Visibility = Visibility.Visible;
                        CancelStackPanel.Visibility = Visibility.Collapsed;
                        StartStackPanel.Visibility = Visibility.Visible;
                        RecordDetail.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
            }
            Local.Visibility = Visibility.Collapsed;
            LocalFile.Visibility = Visibility.Visible;
            //保存状态过的后面都会删掉
            TableParam tableParam = recordParamList.FirstOrDefault(a => a.Id == recordParam.Id);
            if (!DataSaveHelper.GetInstance().DeleteValueWithID(tableParam.Id))
            {
                Logger.Error("ErrorCode_Click failed");
                return;
            }
            // The failed entry leaves the list, card colours are rolled back, and AddNonRealTime
            // starts a new non-real-time entry.
            recordParamList.Remove(tableParam);
            RollbackGalleryCardColors();
            AddNonRealTime();
            return;
        }

        private void CloseErrorCode_Click(object sender, MouseButtonEventArgs e)
        {
            // Passes null for both arguments, which ErrorCode_Click does not read.
            ErrorCode_Click(null, null);
        }

        private void JumpOver_Click(object sender, RoutedEventArgs e)
        {
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_SKIP_BLANK_SNIPPET);
        }

        private bool CanTranscription()
        {
            // Checks run in order: network, then login, then disk space. The first failure shows
            // its own prompt and returns false.
            if (!Common.Utils.GetNetConStatus())
            {
                ErrorCode.IsOpen = true;
                ErrorCode.Tag = "PromptBeforeStartup";
                ErrorCodeText.Text = Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_ABOUT_FUNCTION_INTRODUCTION_WL").ToString();
                Common.Logger.Error("Network error. Check your network settings !");
                return false;
            }
            else if (!isLogin)
            {
                Common.IPCHelper.OpenLoginWindow();
                Common.Logger.Error("[CanTranscription] is not login.");
                return false;
            }
            else if (!OutOfDiskSpace())
            {
                return false;
            }
            return true;
        }

        private bool OutOfDiskSpace()
        {
            Logger.Debug("Enter OutofDiskSpace");
            try
            {
                // A null AudioPath and any exception both return true, so neither one blocks
                // transcription.
                if (recordParam.AudioPath == null)
                {
                    Logger.Error("OutofDiskSpace AudioPath  is null");
                    return true;
                }
                else
                {
                    // Free space on the audio file's drive below minSize shows the disk popup,
                    // with minSize put into the message, and returns false.
                    if (Utils.GetHardDiskSpace(Path.GetPathRoot(recordParam.AudioPath)) < minSize)
                    {
                        NetworkTipPopup.IsOpen = true;
                        NetworkTipTextBlock.Text = Common.UITools.GetMultiVarString(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_DISK").ToString(), new int[] { minSize });
                        Logger.Warn("DiskSpace is not enough");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("OutofDiskSpace error:" + e.HResult);
            }
            return true;
        }

        private void ReNamePopup_GotFocus(object sender, RoutedEventArgs e)
        {
            // The popup's content is hosted in its own window handle. That handle gets native
            // focus first so the rename box can take keyboard focus.
            var hw = (HwndSource)PresentationSource.FromVisual(ReNamePopup.Child);
            if (hw != null)
            {
                ApiWraper.SetFocus(hw.Handle);
                RenameTextBox.Focus();
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the start page and clears the current record's TextRevArray. It then
            // deletes the top list entry from storage and from the list.
            RollbackGalleryCardColors();
            SetGridVisibility("StartPage");
            lstContent.IsEnabled = true;
            bottomAdd.IsEnabled = true;
            recordParam.TextRevArray = null;
            if (recordParamList.Count == 0)
            {
                Logger.Error("recordParamList Count is 0.");
                return;
            }
            int paramListIndex = 0;                     //如果关闭的是新建按钮，需要删除下面一个条目
            // With a list of [welcome card, A, B], A is the entry deleted. A list holding only the
            // welcome card deletes nothing.
            if (recordParamList[paramListIndex].IsWelcomeCard == 1)
            {
                paramListIndex++;
                if (recordParamList.Count == 1)
                {
                    Logger.Error("only one WelcomeCard.");
                    return;
                }
            }
            var item = recordParamList[paramListIndex];
            dataOperationInstance.DeleteValueWithID(item.Id);

            recordParamList.Remove(item);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The hidden IsFocus text reads "0" while the window is inactive and "1" while it is
            // active.
            IsFocus.Text = "0";
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            IsFocus.Text = "1";
        }

        private void SureExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the extension-mismatch tip; no export happens.
            ExportTipPopup.IsOpen = false;
        }

        private void CloseExportButton_Click(object sender, RoutedEventArgs e)
        {
            ExportTipPopup.IsOpen = false;
            // Closes the tip and reopens the save dialog, suggesting the file-name part of the
            // path chosen before.
            OpenSaveFileDialog(Path.GetFileName(ExportTipPopup.DataContext.ToString()));
        }

        /// <summary>
        /// 麦克风或者扬声器模式
        /// </summary>
        private void MicOrSpeaker()
        {
            // TextRevArray[4] of "0", empty or missing (including a null array) selects the
            // microphone. "1" selects loopback speaker capture. Any other value uses loopback
            // capture with the REMIX record type.
            if (recordParam?.TextRevArray?[4] == "0" || string.IsNullOrEmpty(recordParam?.TextRevArray?[4]))
            {
                audioCaptureSrcW = AudioCaptureSrcW.MIC;
                m_recordType = NAudioRecordHelper.RecordType.MIC;
            }
            else if (recordParam?.TextRevArray[4] == "1")
            {
                audioCaptureSrcW = AudioCaptureSrcW.LOOPBACK;
                m_recordType = NAudioRecordHelper.RecordType.SPEAKER;

            }
            else
            {
                audioCaptureSrcW = AudioCaptureSrcW.LOOPBACK;
                m_recordType = NAudioRecordHelper.RecordType.REMIX;
            }
        }
        /// <summary>
        /// 剩余时长(含时间、次数)
        /// </summary>
        private void DisplayDurationForOldModel()
        {
            // Shows the single- and multi-person remaining time in both this window and
            // GalleryView, and hides the mix and abstract fields.
            RemainingTime.Visibility = Visibility.Visible;
            GalleryView.RemainingTime.Visibility = Visibility.Visible;
            string singlePackage = SetAvailabelDurationString(singleAvailableTime);
            singlePackage = string.Format(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_INDIVIDUAL_REMAINING_TIME").ToString(), singlePackage);
            if (singleAvailableTime < TIME_ALARM_THRESHOLD)
            {
                // Below the threshold, SetAlrmModel writes the text only when it holds exactly two
                // '#'. Otherwise the block keeps its previous text.
                SetAlrmModel(RemainingTime, singlePackage);
                SetAlrmModel(GalleryView.RemainingTime, singlePackage);
            }
            else
            {

                RemainingTime.Text = singlePackage;
                GalleryView.RemainingTime.Text = singlePackage;
            }
            MultiRemainingTime.Visibility = Visibility.Visible;
            GalleryView.MultiRemainingTime.Visibility = Visibility.Visible;
            string mutilPackage = SetAvailabelDurationString(mutilAvailableTime);
            mutilPackage = string.Format(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTIPLE_REMAINING_TIME").ToString(), mutilPackage);
            if (mutilAvailableTime < TIME_ALARM_THRESHOLD)
            {
                SetAlrmModel(MultiRemainingTime, mutilPackage);
                SetAlrmModel(GalleryView.MultiRemainingTime, mutilPackage);
            }
            else
            {
                MultiRemainingTime.Text = mutilPackage;
                GalleryView.MultiRemainingTime.Text = mutilPackage;
            }
            MixRemainingTime.Visibility = Visibility.Collapsed;
            AbstractRemainingTimes.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 显示剩余时长新页面（混说、摘要）
        /// </summary>
        private void DisplayDurationForNewModel()
        {
            // Shows the mix time, taken from singleAvailableTime, and the abstract count, and
            // hides the single and multi fields.
            MixRemainingTime.Visibility = Visibility.Visible;
            AbstractRemainingTimes.Visibility = Visibility.Visible;
            GalleryView.MixRemainingTime.Visibility = Visibility.Visible;
            GalleryView.AbstractRemainingTimes.Visibility = Visibility.Visible;
            string mix = SetAvailabelDurationString(singleAvailableTime);
            mix = string.Format(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_MIX_REMAINING_TIME").ToString(), mix);
            string suffix = Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_TIMES").ToString();
            // The abstract count is a number of times, not minutes. It is put into the times
            // suffix and is never drawn in the alarm style.
            string tempAbstract = Common.UITools.GetMultiVarString(suffix, new int[] { abstractAvailableTimes });
            string abstractRemainingTimes = string.Format(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_ABSTRACT_REMAINING_TIMES").ToString(), tempAbstract);
            if (singleAvailableTime < TIME_ALARM_THRESHOLD)
            {
                SetAlrmModel(MixRemainingTime, mix);
                SetAlrmModel(GalleryView.MixRemainingTime, mix);
            }
            else
            {
                MixRemainingTime.Text = mix;
                GalleryView.MixRemainingTime.Text = mix;
            }
            AbstractRemainingTimes.Text = abstractRemainingTimes;
            GalleryView.AbstractRemainingTimes.Text = abstractRemainingTimes;
            MultiRemainingTime.Visibility = Visibility.Collapsed;
            RemainingTime.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 查询单双人模式剩余时长（x次/y小时z分钟）
        /// </summary>
        public void QueryDurationForUser()
        {
            // Tries up to three times and sleeps 2 s after each failed try, so three failures
            // block the calling thread for about 6 s. A success, or a lost network, ends the loop
            // at once.
            int attemptTime = 3;
            bool queryAvailableFlag = false;
            do
            {
                queryAvailableFlag = HagProcess.GetInstance().GetAvailableTime(ref singleAvailableTime, ref mutilAvailableTime, ref abstractAvailableTimes);
                if (queryAvailableFlag || !Common.Utils.GetNetConStatus())
                {
                    //无论是否能查询到频道可用时长就直接显示 改为请求到时长值才显示频道时长 2020年9月12日 
                    break;
                }
                attemptTime--;
                Thread.Sleep(2000);
            }
            while (attemptTime > 0);

            // If no query succeeded, neither HagMainPage nor the labels are updated.
            if (!queryAvailableFlag)
            {
                Logger.Error("GetAvailableTime fail");
                return;
            }
            // HagMainPage is updated on the calling thread. The labels are updated asynchronously
            // on the application dispatcher, choosing the layout by product type.
            this.HagMainPage.UpdateAvailableTime(singleAvailableTime, mutilAvailableTime, abstractAvailableTimes);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
                {
                    DisplayDurationForOldModel();
                }
                else
                {
                    DisplayDurationForNewModel();
                }
            }));
        }

        /// <summary>
        /// 剩余可用转写时长
        /// </summary>
        /// <param name="minutes">剩余分钟数</param>
        private string SetAvailabelDurationString(int minutes)
        {
            // Splits the minutes into whole hours and a remainder using MINUTE_BY_HOUR. If it is
            // 60, 120 gives the hours text only, 125 gives the combined hours-and-minutes format,
            // and 45 or 0 takes the minutes-only branch.
            string ret = "";
            var tmpHours = new int[] { minutes / MINUTE_BY_HOUR };
            var tmpMinutes = new int[] { minutes % MINUTE_BY_HOUR };
            string tempHour = Common.UITools.GetMultiVarString(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_HOURS").ToString(), tmpHours);
            string tempMin = Common.UITools.GetMultiVarString(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_MINUTES").ToString(), tmpMinutes);
            if ((minutes / MINUTE_BY_HOUR) != 0 && (minutes % MINUTE_BY_HOUR) == 0)
            {
                ret = tempHour;
            }
            else if ((minutes % MINUTE_BY_HOUR) != 0 && (minutes / MINUTE_BY_HOUR) != 0)
            {
                ret = string.Format(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_HOURS_1").ToString(), tempHour, tempMin);
            }
            else
            {
                string min = Common.UITools.GetMultiVarString(Common.UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_MINUTES").ToString(), tmpMinutes);
                // Only the minutes-only branch under the threshold gets alarm marks. "5 minutes"
                // becomes "#5# minutes", which SetAlrmModel splits into "", "5" and " minutes".
                if (minutes < TIME_ALARM_THRESHOLD && min.Count() > 1)
                {
                    min = min.Insert(1, "#");
                    min = "#" + min;
                }
                ret = min;
            }
            return ret;
        }
        /// <summary>
        /// 根据数值#进行解析背景突出显示
        /// </summary>
        /// <param name="textBlock">生成TextBlock对象</param>
        /// <param name="content">以#标记突出部分的文本</param>
        private bool SetAlrmModel(TextBlock textBlock, string content)
        {
            // The content must split into exactly three parts on '#', otherwise false is returned
            // and the TextBlock is not touched.
            string[] contentList = content.Split('#');

            if (contentList.Count() != 3)
            {
                return false;
            }
            textBlock.Inlines.Clear();

            for (int i = 0; i < contentList.Count(); i++)
            {
                // Each part becomes a Run with the block's own foreground and font size. Only the
                // middle part gets the fixed alarm brush.
                Run run = new Run()
                {
                    Foreground = textBlock.Foreground,
                    FontSize = textBlock.FontSize,
                };
                if (i == 1)
                {
                    run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6E84026"));
                }
                run.Text = contentList.ElementAt(i);
                textBlock.Inlines.Add(run);
            }
            return true;
        }

        /// <summary>
        /// 每天0点开始定时请求可用时长
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryDurationAtFixedTime(object sender, EventArgs e)
        {
            // The query runs on the thread pool because its retries sleep, which would otherwise
            // freeze the UI.
            Task.Run(() =>
            {
                QueryDurationForUser();
            });
        }

        private bool IsHaveAvailableDuration(bool mode, bool start = false)
        {
            //进程启动时，需要等查询剩余时长请求回来之后才弹窗，因此会出现提示购买的弹框
            //这里增加一个有可用时长的判断，显示最新的弹窗
            if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
            {
                // Old products check the single pool when mode is true and the multi pool when it
                // is false. Newer products only check singleAvailableTime.
                if (mode && singleAvailableTime > 0)
                {
                    return true;
                }
                else if (!mode && mutilAvailableTime > 0)
                {
                    return true;
                }
            }
            else if (singleAvailableTime > 0)
            {
                return true;
            }
            // With no time in the needed pool, the tip depends on mode. If both pools are 0, the
            // no-time tip always wins.
            string tipsText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CHANNEL_PURCHASE_DURATION").ToString();
            if (mode)
            {
                tipsText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_OBTAIN_FREEDURATION_FIRST").ToString();

            }
            if (singleAvailableTime == 0 && mutilAvailableTime == 0)
            {
                tipsText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_NO_TIME_AVAILABLE").ToString();

            }
            else if (start)
            {
                return true;
            }
            string buttonText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
            ShowHintPopUps(tipsText, buttonText, "2");
            return false;
        }

        /// <summary>
        /// 跳转到频道所需函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RemainingTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the package page for currentUserId and reports which entrance was used.
            // isFromGalleryMode is cleared, so ReturnToPreviousGrid goes back through lastGrid.
            lstContent.IsEnabled = true;
            bottomAdd.IsEnabled = true;
            SetGridVisibility("HagHomePage");
            HagMainPage.ShowPakckageInfo(currentUserId);
            // A null sender is the gallery's entry (GalleryView passes null); a click here is the
            // upper-left one.
            PackageEntrance type = sender == null ? PackageEntrance.PE_GALLERY_MODE_ENTRY : PackageEntrance.PE_UPPER_LEFT_CORNER_ENTRY;
            MallEntranceDataReporter(type);
            isFromGalleryMode = false;
        }
        public void ReturnToPreviousGrid()
        {
            // Gallery mode takes priority. Otherwise a lastGrid of "ToastTip" or "HagHomePage" is
            // turned into "StartPage", so going back never lands on either of those. An empty
            // lastGrid also goes to StartPage.
            if (isFromGalleryMode)
            {
                isFromGalleryMode = false;
                SwitchToGalleryMode();
            }
            else
            {
                Logger.Debug("ReturnToPreviousGrid :" + lastGrid);
                if (!string.IsNullOrEmpty(lastGrid))
                {
                    if (lastGrid.Equals("ToastTip") || lastGrid.Equals("HagHomePage"))
                    {
                        lastGrid = "StartPage";
                    }
                    SetGridVisibility(lastGrid);
                }
                else
                {
                    SetGridVisibility("StartPage");
                }
            }
        }

        /// <summary>
        /// 展示提示文本
        /// </summary>
        /// <param name="tipsText">展示文本内容</param>
        /// <param name="buttonText">按钮显示文本内容</param>
        /// <param name="type">类型（0：历史记录转写错误、1：最新一条记录为空、2：无转写时长/需要完成专业模式实验/无可用人声包、3：历史记录完成实验入口）</param>
        public void ShowHintPopUps(string tipsText, string buttonText, object type)
        {
            // The type is stored in DurationTipPopup.DataContext, and the masking grid is shown
            // behind the popup.
            TipTextBlock.Text = tipsText;
            TipsSureButton.Content = buttonText;
            DurationTipPopup.DataContext = type;
            DurationTipPopup.IsOpen = true;
            gridMasking.Visibility = Visibility.Visible;
        }

        //非实时上传语音检查远程剩余时长是否足够
        private bool NonRealTimeIsSufficent(string fileName)
        {
            bool isMultiUser = (bool)LocalMultiPersonMode.IsChecked;
            long durationMs = nonRealModel.GetDurationMsOfAudio(fileName);
            // Milliseconds become whole minutes plus one, e.g. 90,000 ms gives 1 + 1 = 2 and
            // 30,000 ms gives 0 + 1 = 1. The available time must be strictly greater than this.
            durationMs = durationMs / 1000 / 60 + 1;//按照分钟计时
            bool timeSufficent = false;
            if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
            {
                // Old products check the pool that matches the multi-person checkbox. Newer
                // products always check singleAvailableTime.
                timeSufficent = isMultiUser ? (mutilAvailableTime > durationMs) : (singleAvailableTime > durationMs);
            }
            else
            {
                timeSufficent = singleAvailableTime > durationMs;
            }
            if (!timeSufficent)
            {
                string tipsText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_NO_TIME_AVAILABLE").ToString();
                string buttonText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONFIRM").ToString();
                ShowHintPopUps(tipsText, buttonText, "2");
            }
            return timeSufficent;
        }


        /// <summary>
        /// 频道入口埋点
        /// </summary>
        /// <param name="gotoModel">入口类型</param>
        private void MallEntranceDataReporter(PackageEntrance gotoModel)
        {
            // The entrance enum is reported as its integer value in text form.
            Dictionary<string, string> reportInfo = new Dictionary<string, string> { ["gotoModel"] = Convert.ToInt32(gotoModel).ToString() };
            DataReporter.ReportMsg("646000203", reportInfo);
        }

        /// <summary>
        /// 联系我们按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopQuestion_Click(object sender, RoutedEventArgs e)
        {
            // Sends "cn" for the zh-CN or zh_CN language setting and "en" for every other
            // language.
            string lang = "en";
            if (App.currentLang.Equals("zh-CN") || App.currentLang.Equals("zh_CN"))
            {
                lang = "cn";
            }
            SmartAudioModelWraper.AudioUtilsW.TopQuestionClick(lang);
        }

        /// <summary>
        /// 体验计划按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExperiencePlan_Click(object sender, RoutedEventArgs e)
        {
            MorePopup.IsOpen = false;
            ExperiencePage.GetInstance().SetParentShowFouse(this);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A maximize request is turned straight back into Normal, so the window never stays
            // maximized.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Marking the move as handled stops it from bubbling to parent elements.
            e.Handled = true;
        }

        private void ShowTlsFaqPopup()
        {
            // Fills the FAQ text from resources before the popup opens.
            TlsFaqText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_TUTORIAL_FAQ").ToString();
            TlsFaqPopup.IsOpen = true;
        }

        private void SureTlsButton_Click(object sender, RoutedEventArgs e)
        {
            // The FAQ URL is fetched once for the log and again for Openurl, then the popup
            // closes.
            Logger.Debug("GetJumpTlsFaqUrl :" + SmartAudioModelWraper.AudioUtilsW.GetJumpTlsFaqUrl());
            SmartAudioModelWraper.AudioUtilsW.Openurl(SmartAudioModelWraper.AudioUtilsW.GetJumpTlsFaqUrl());
            TlsFaqPopup.IsOpen = false;
        }

        private void CloseTlsButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the FAQ popup without opening anything.
            TlsFaqPopup.IsOpen = false;
        }

        private void CancelTls_Click(object sender, MouseButtonEventArgs e)
        {
            // Closing by mouse click works the same as the close button.
            TlsFaqPopup.IsOpen = false;
        }
    }
}
