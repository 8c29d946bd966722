/*
 * Handles the transcription window's load-time setup, its window buttons and the start and stop of
 * its two transcription flows. Load-time setup covers localized and upper-cased text, combobox
 * items, text widths, size and centering. In the real-time flow, RealTimeStartClick checks rights
 * and remaining duration and may first show the experience popup, whose buttons resume through
 * PathSelect. RealTimeStart then prepares paths and the model, RealTimeRecord starts a one-second
 * timer that counts elapsed time and periodically rotates the audio file, and StopRealTime tears
 * all of this down. In the local flow, LocalStart and AddNonRealTime create the record, and a
 * later file drop starts nonRealModel. Both flows fill the shared recordParam, insert it to get
 * its Id, put it at the front of recordParamList and send a report.
 */
using RaldeTro.Common;
using static RaldeTro.Common.DataSaveHelper;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using SmartAudioModelWraper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RaldeTro.Views;

namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        /// <summary>
        /// 窗体加载
        /// </summary>
        private void Windows_Loaded(object sender, RoutedEventArgs e)
        {
            // The folder creation runs on a thread-pool task that is not awaited, so the rest of
            // this method does not wait for it; RealTimeStart and AddNonRealTime create their own
            // subfolders when they need them.
            Task.Run(() => baseHelperInstance.CreateSmartAudioRootPath());
            InitWindows();
            // Must run before SetTextMaxWidth, because that method measures StartText.Text, which
            // this call replaces with upper-case text that can be wider.
            SetTextToUpper();
            SetTextMaxWidth();
            // The resource text is used as a composite format string and gets two arguments, 20
            // and TIME_ALARM_THRESHOLD.
            SuperLongCharacter.Text = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUPER_LONG_CHARACTER").ToString(),
                                                    20, TIME_ALARM_THRESHOLD);
            SetPagCombobox();
            VideoDurationText.Text = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_AUDIO_AND_VIDEO_DURATION").ToString(), 5);
            VideoSizeText.Text = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_AUDIO_AND_VIDEO_SIZE").ToString(), 4);
            // Only the opening full-width bracket is passed here; SetTextToolTip formats the same
            // resource with the bracket plus a file name and progress.
            UploadText.Text = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_UPLOADING").ToString(), "（");

            // 英文字体大小修改10
            if (App.currentLang == "en_US")
            {
                // Applies only when currentLang is exactly "en_US"; every other language keeps the
                // sizes from the XAML, and the GalleryView copies are changed along with the main
                // ones.
                MixRemainingTime.FontSize = 10;
                AbstractRemainingTimes.FontSize = 10;
                RemainingTime.FontSize = 10;
                MultiRemainingTime.FontSize = 10;
                GalleryView.MixRemainingTime.FontSize = 10;
                GalleryView.AbstractRemainingTimes.FontSize = 10;
            }
            // Runs last so that the centering works on the final size, and the window is then
            // raised.
            SetWindownAdaptiveSize();
            SetThisWindowTop();
        }
        /// <summary>
        /// 窗口展示置顶
        /// </summary>
        public void SetThisWindowTop()
        {
            // Setting Topmost on and then off again brings the window in front of other windows
            // once and activates it, without leaving it pinned above them.
            this.Topmost = true;
            this.Activate();
            this.Topmost = false;
        }
        /// <summary>
        /// 设置窗口大小
        /// </summary>
        private void SetWindownAdaptiveSize()
        {
            // Must run first: it sets Width and Height and writes the dpi field through a ref
            // argument, and the centering below divides by that dpi.
            SetAdaptiveSize();
            // WorkingArea is the primary screen minus the taskbar, in device pixels; dividing by
            // dpi converts it to WPF units.
            Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The value is truncated to an integer for the check, so any dpi below 1 also skips
            // the centering. Example: dpi 1.25 and a working-area height of 1040 give 832 units,
            // so with ActualHeight 800 the Top is 16.
            if (Convert.ToInt64(dpi) != 0)
            {
                Top = (bounds.Height / dpi - ActualHeight) / 2;
                Left = (bounds.Right / dpi - ActualWidth) / 2;
            }
        }
        /// <summary>
        /// 转换字母大写
        /// </summary>
        private void SetTextToUpper()
        {
            // GetUpper uses the casing rules of App.currentLang, not those of the thread culture.
            EditButton.Content = GetUpper("AVB_MESSAGE_TIPS_RENAME");
            StartText.Text = GetUpper("AVB_MESSAGE_TIPS_START_TRANSCRIBING");
            LocalStartUsingText.Text = GetUpper("AVB_MESSAGE_TIPS_START_USING");
            StartUsingText.Text = GetUpper("AVB_MESSAGE_TIPS_START_USING");
            UploadAudioText.Text = GetUpper("AVB_MESSAGE_TIPS_UPLOAD_AUDIO");
            CancelUploadText.Text = GetUpper("AVB_MESSAGE_TIPS_CANCEL_UPLOAD");

            // These two upper-case the text already set in the XAML, using the current thread
            // culture.
            StopUserKnowText.Text = StopUserKnowText.Text.ToUpper();
            TipsCancelButton.Content = TipsCancelButton.Content.ToString().ToUpper();
        }
        /// <summary>
        /// 转大写异常捕获
        /// </summary>
        /// <param name="name">资源文件参数</param>
        /// <returns></returns>
        private string GetUpper(string name)
        {
            string upperString = UITools.GetResourceValue(name).ToString();
            try
            {
                // If building the culture or upper-casing throws, the error code and the key are
                // logged and the resource text is returned with its original casing, so the UI
                // still shows a label.
                return upperString.ToUpper(new CultureInfo(App.currentLang, false));
            }
            catch (Exception e)
            {
                Logger.Error($"GetUpper error:{e.HResult};name:{name}"); ;
            }
            return upperString;
        }
        /// <summary>
        /// 设置Pag 内容
        /// </summary>
        private void SetPagCombobox()
        {
            // Each item carries display text, a numeric value (0 or 1) and an icon loaded from the
            // site of origin, that is, from files next to the application rather than embedded
            // resources.
            var datas = new List<ImageItem>()
            {
                 new ImageItem(UITools.GetResourceValue("AVB_MESSAGE_TIPS_AI_SUBTITLE").ToString(), 0,new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/icon_3.png"))),
                 new ImageItem(UITools.GetResourceValue("AVB_MESSAGE_TIPS_VOICE_INPUT").ToString(), 1,new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/icon_4.png")))
            };
            // The same list instance is the source of both comboboxes, so both always show the
            // same items.
            PagCombobox.ItemsSource = datas;
            GalleryView.PagCombobox.ItemsSource = datas;
        }
        /// <summary>
        /// 设置主操作界面文字最大宽度
        /// </summary>
        public void SetTextMaxWidth()
        {
            // FileNameSTextBlock gets whatever panel width the measured start text and a fixed 136
            // leave over. Example: panel 600, text 200 gives a MaxWidth of 264.
            var formattedStartText = Utils.GetNormalStringWidth(StartText.Text, StartText, 36);
            FileNameSTextBlock.MaxWidth = StartStackPanel.Width - formattedStartText.Width - 136;

            var formattedUploadText = Utils.GetNormalStringWidth(UploadText.Text, UploadText, 36);
            // The file-name column may use the first column's maximum width minus the measured
            // upload text and minus the last column's maximum width.
            FileNameCTextBlock.MaxWidth = ColumnFirst.MaxWidth - formattedUploadText.Width - ColumnLast.MaxWidth;
        }
        /// <summary>
        /// 设置Tooltip文本
        /// </summary>
        /// <param name="fileName"></param>
        private void SetTextToolTip(string fileName)
        {
            // The single format argument joins the bracket, the file name without folder and
            // extension, and recordParam.Schedule. Example: "C:\a\talk.mp3" gives "（talk" followed
            // by the schedule value.
            FileNameCToolTip.Content = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_UPLOADING").ToString(), "（" + Path.GetFileNameWithoutExtension(fileName) + recordParam.Schedule);
        }
        /// <summary>
        /// 拖动窗体
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // drag is only started while it is pressed.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        /// <summary>
        /// 文本赋值
        /// </summary>
        private void SetText()
        {
            // Splits the localized sentence at the literal "{0}" so the two parts can surround the
            // rename input. The resource must contain that placeholder: without it the array has
            // one element and strs[1] throws.
            string[] strs = Regex.Split(UITools.GetResourceValue("AVB_MESSAGE_TIPS_RENAME_TO").ToString(), @"\{0\}");
            RenameFront.Text = strs[0];
            RenameBehind.Text = strs[1];
            RenameCheckBox.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CHB_RENAMER").ToString();
            TimestampCheckBox.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_TRANSCRIBE_TIMESTAMP").ToString();
            RoleLabelCheckBox.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTI_ROLE_LABEL").ToString();
        }
        /// <summary>
        /// 窗口隐藏
        /// </summary>
        public void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the window; it stays in the taskbar and is not hidden.
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 防抖
        /// </summary>
        public void Debounce(Object state)
        {
            // The signature fits a TimerCallback. The lock is held through the sleep, so
            // concurrent callers wait in turn and each still posts one SetAdaptiveSize, at least
            // REFRESH_UI_TIME apart; no call is dropped. Because it sleeps, it must not run on the
            // UI thread, or the posted resize could not run until the sleep ended.
            lock (refreshUI)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { SetAdaptiveSize(); }));
                Thread.Sleep(REFRESH_UI_TIME);
            }
        }
        /// <summary>
        /// 设置自适应
        /// </summary>
        private void SetAdaptiveSize()
        {
            // Starts from a 1280x800 design size; HandleWndChange adjusts the setting and the dpi
            // field through ref arguments, and the adjusted size is then applied to the window.
            var resolutionAndDPIAdapt = new ResolutionAndDPIAdapt();
            ResolutionAndDPIAdapt.WndSetting setting;
            setting.width = 1280;
            setting.height = 800;
            resolutionAndDPIAdapt.HandleWndChange(ref setting, ref dpi);
            this.Width = setting.width;
            this.Height = setting.height;
            Logger.Debug("SetAdaptiveSize Width:" + this.Width + ": Height: " + this.Height);
        }
        /// <summary>
        /// 退出程序
        /// </summary>
        public void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Enter to BtnClose click");
            // Closing is refused in three cases, checked in this order: a local upload is running
            // (confirmation popup), the real-time recording page is shown (confirmation popup), or
            // a summary is running (silent return).
            if (Local.Visibility == Visibility.Visible)
            {
                //非实时弹窗
                Logger.Debug("NonReal time is doing");
                string contentBusiness = UITools.GetResourceValue("AVB_MESSAGE_TIPS_UPLOADING_DELTE").ToString();
                string stopText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper();
                ShowHintPopUps(contentBusiness, stopText, "0");
                return;
            }
            if (IsRealTranPage())
            {
                //实时弹窗
                Logger.Debug("Real Time is doing");
                string contentBusiness = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_TRANSCRIBE_TO_CLOSE").ToString();
                string stopText = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper();
                ShowHintPopUps(contentBusiness, stopText, "0");
                return;
            }
            if (CheckSummaryRunning())
            {
                Logger.Debug("summary is running");
                return;
            }
            // 取消非实时的音视频转写，build录音文本页面直接关闭
            nonRealModel.SetIsCancelDownload(true);
            // The null-conditional covers the case where no local transcription ever created the
            // token source.
            nonRealModel.cancelTokenSource?.Cancel();
            isCan = false;
            // LocalStart disables the list, so it is enabled again before the window closes.
            lstContent.IsEnabled = true;
            Logger.Debug("End to Close Window");
            this.Close();
        }
        /// <summary>
        /// 设置
        /// </summary>
        public void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            MorePopup.IsOpen = true;
        }
        /// <summary>
        /// 已录音页面是否是实时转写
        /// </summary>
        /// <returns></returns>
        public bool IsRealTranPage()
        {
            // True only when the detail panel and the real-time panel are both visible, as
            // RealTimeRecord leaves them; a finished record shown in the detail panel does not
            // count.
            return RecordDetail.Visibility == Visibility.Visible && RealTime.Visibility == Visibility.Visible;
        }
        /// <summary>
        /// 获取录音文本非实时转写状态
        /// </summary>
        /// <returns>状态</returns>
        private int NonRealTimeTranStatus()
        {
            // Returns -1 when the current record is not in local-file mode or when there is no
            // model or record.
            if (nonRealModel == null || recordParam == null || recordParam.noRealTimeTransMode != 1)
            {
                Logger.Warn("Is not nonRealtime mode!");
                return -1;
            }
            // The status lives at index 3 of TextRevArray, so at least four entries are required.
            // Both start flows create six entries with "-1" at index 3.
            if (recordParam.TextRevArray == null || recordParam.TextRevArray.Count <= 3)
            {
                Logger.Warn("The textRevArray parameter is invailids!");
                return -1;
            }

            int nonRealTranStatus = -1;
            String status = recordParam.TextRevArray[3];
            // On a parse failure TryParse writes 0 to the out variable, so after logging the
            // method returns 0, not the -1 it was initialized with.
            if (!int.TryParse(status, out nonRealTranStatus))
            {
                Logger.Error("Try Parse Fail nonRealTimeStaus : " + status);
            }

            return nonRealTranStatus;
        }
        /// <summary>
        /// 拖拽音频
        /// </summary>
        private void FileDrop(object sender, DragEventArgs e)
        {
            // GetData returns null when the drop carries no file list. Only the first file is
            // used, and only while the LocalFile page is shown, the model reports 0 for its format
            // and NonRealTimeIsSufficent accepts it.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // A file dropped on the import page is transcribed into the record AddNonRealTime added.
            if (files == null || LocalFile.Visibility != Visibility.Visible || nonRealModel.IsSupportAudioAndVideo(files[0]) != 0 || !NonRealTimeIsSufficent(files[0]))
            {
                return;
            }
            nonRealModel.SetWindow(this);
            SetGridVisibility("Local");
            // The local copy fixes the record at drop time, so the background task keeps using it
            // even if the recordParam field is reassigned later.
            var record = recordParam;
            // The language comes from LastTimeLanUsed, which AddNonRealTime copied from
            // LocalLanguageCombobox, and multi-person mode comes from MulitModeUsed == 1.
            Task.Run(() => nonRealModel.StartLocalTrans(files[0], record, langs[record.LastTimeLanUsed], record.MulitModeUsed == 1, WindowManager.GetInstance().isPlan, currentUserId));
        }
        /// <summary>
        /// 重命名手绘按键
        /// </summary>
        /// <param name="button"></param>
        public void RoleButtonClick(Button button)
        {
            Logger.Debug("RoleButtonClick Start");
            roleButton = button;
            // The role name is read from the button's visual tree: Content must be a Border whose
            // Child is a StackPanel whose first child is a TextBlock. Any other shape turns a cast
            // into null and the member access throws. When names repeat, the first matching
            // RoleInfo entry wins.
            UserInfo user = recordParam.RoleInfo.FirstOrDefault(info => info.User == (((button.Content as Border).Child as StackPanel).Children[0] as TextBlock).Text);

            if (user == null)
            {
                Logger.Error("RoleButtonClick userInfo is null");
                return;
            }

            roleParam.User = user?.User;
            roleParam.UserColor = user.UserColor;
            // Every time it opens, the rename popup starts with the checkbox checked and an empty
            // text box; roleButton keeps the clicked button for use after the popup.
            RenameCheckBox.IsChecked = true;
            ReNamePopup.IsOpen = true;
            RenameTextBox.Text = "";
            Logger.Debug("RoleButtonClick End");
        }
        /// <summary>
        /// 重命名手绘按键
        /// </summary>
        private void RoleButton_Click(object sender, RoutedEventArgs e)
        {
            RolePopup.IsOpen = true;
        }
        /// <summary>
        /// 录音文本导出
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            OperateManagement.IsOpen = false;
            // The menu item's Name is the export format and travels to the popup as its
            // DataContext.
            string name = (sender as MenuItem).Name;
            ExportPopup.DataContext = name;
            // MP3 exports and single-person records skip the options popup and export at once with
            // null sender and arguments, so ExportButton_Click must work with nulls. Otherwise
            // both options start checked.
            if (name == "mp3" || recordParam.MulitModeUsed == 0)
            {
                ExportButton_Click(null, null);
                return;
            }
            TimestampCheckBox.IsChecked = true;
            RoleLabelCheckBox.IsChecked = true;
            ExportPopup.IsOpen = true;
        }
        /// <summary>
        /// 弹窗路径处理
        /// </summary>
        private void PathSelect()
        {
            // ShowExperiencePopup stores the tag. A null Tag makes the unboxing cast throw, and
            // any tag other than REALTIMETAG continues with the local flow.
            if ((ExperiencePopupTag)ExperiencePopup.Tag == ExperiencePopupTag.REALTIMETAG)
            {
                RealTimeStart();
                return;
            }
            LocalStart();
        }
        /// <summary>
        /// 同意改进
        /// </summary>
        private void AgreePlan_Click(object sender, RoutedEventArgs e)
        {
            // This handler and CancelPlan_Click differ only in the improvement value (1 or 0) and
            // in isPlan; both close the popup and then continue the start that was put on hold.
            gridMasking.Visibility = Visibility.Collapsed;
            ExperiencePopup.IsOpen = false;
            SaveIsShowTips(Tips.IsChecked == true);
            BaseHelper.SetCurUserExperienceImprovementRegistInt(1);
            WindowManager.GetInstance().isPlan = true;
            PathSelect();
        }
        /// <summary>
        /// 拒绝改进
        /// </summary>
        private void CancelPlan_Click(object sender, RoutedEventArgs e)
        {
            gridMasking.Visibility = Visibility.Collapsed;
            ExperiencePopup.IsOpen = false;
            SaveIsShowTips(Tips.IsChecked == true);
            BaseHelper.SetCurUserExperienceImprovementRegistInt(0);
            WindowManager.GetInstance().isPlan = false;
            PathSelect();
        }
        /// <summary>
        /// 改进计划提示弹窗
        /// </summary>
        public void ShowExperiencePopup(ExperiencePopupTag tag)
        {
            // The literal two-character sequence backslash-n in the resource is turned into a real
            // line break.
            var sentence = UITools.GetResourceValue("AVB_MESSAGE_IMPROVEMENT_PLAN_MODIFYING").ToString().Replace("\\n", Environment.NewLine);
            try
            {
                // If the placeholder is missing, the method returns without opening the popup. The
                // start handler has already returned after calling it, so the click then has no
                // effect.
                if (sentence.IndexOf(placeholder) < 0)
                {
                    Logger.Debug("The AVB_MESSAGE_IMPROVEMENT_PLAN_MODIFYING is not avaiable");
                    return;
                }
                // The text before the first placeholder goes to the front block and the text after
                // it to the back block; the placeholder itself is dropped. Example: "A{p}B" gives
                // "A" and "B".
                experienceTextFront.Text = sentence.Substring(0, sentence.IndexOf(placeholder));
                experienceTextAfter.Text = sentence.Substring(sentence.IndexOf(placeholder) + placeholder.Length);
            }
            catch (Exception ex)
            {
                // If splitting the text fails, the error is logged and the popup still opens.
                Logger.Debug("[SetUsageTips]error:message:" + ex.Message);
            }
            gridMasking.Visibility = Visibility.Visible;
            ExperiencePopup.IsOpen = true;
            ExperiencePopup.Tag = tag;
        }
        /// <summary>
        /// 再次提示设置
        /// </summary>
        /// <param name="tip"></param>
        private void SaveIsShowTips(bool tip)
        {
            // A checked box stores 0, and an unchecked or indeterminate box stores 1.
            if (tip)
            {
                BaseHelper.SetShowTipsAgainInt(0);
            }
            else
            {
                BaseHelper.SetShowTipsAgainInt(1);
            }
        }
        /// <summary>
        /// 设置实时录音参数
        /// </summary>
        private void SetRealTimeRecordParam()
        {
            // SingleModeUsed and MulitModeUsed are always set to opposite values from the same
            // checkbox.
            recordParam.SingleModeUsed = MultiPersonMode.IsChecked == true ? 0 : 1;
            recordParam.TransDuration = 0;
            recordParam.MulitModeUsed = MultiPersonMode.IsChecked == true ? 1 : 0;
            recordParam.IsWelcomeCard = 0;
            recordParam.NoRealTimeTransMode = 0;
            recordParam.LastTimeModeUsed = -1;
            recordParam.LastTimeLanUsed = LanguageCombobox.SelectedIndex;
            recordParam.LastAccessTime = DateTime.Now;
            recordParam.RoleInfo = new List<UserInfo>();
            recordParam.RevArray = new List<int>();
            // InsertValue returns the new row id, so the fields set after this line are not part
            // of the inserted row unless saved again later.
            recordParam.Id = dataOperationInstance.InsertValue(recordParam);
            recordParam.MeetingCreatTime = DateTime.Now;
            recordParam.CardColorIndex = cardColorIndex;
            recordParam.FirstSenterce = "";
            recordParam.SummaryData = "";
            recordParam.SummaryButtonState = 0;
            recordParam.SummaryFeedbackState = 0;
            recordParam.SummaryIsModify = 0;
            // The card color index cycles through 0 to 5: for example 3 becomes 4, and 5 becomes
            // 0.
            cardColorIndex = cardColorIndex + 1 > 5 ? 0 : cardColorIndex + 1;
        }
        /// <summary>
        /// 实时开始单击
        /// </summary>
        private void RealTimeStartClick(object sender, RoutedEventArgs e)
        {
            // The checks run in order: user rights, then remaining duration for the selected mode,
            // then the experience popup the first time. The popup path resumes later through
            // PathSelect.
            if (!CanTranscription() || GetUserRightFailed())
            {
                Logger.Error("Can not Transcription !");
                return;
            }
            if (!IsHaveAvailableDuration(MultiPersonMode.IsChecked == false, false))
            {
                Logger.Error("Have No Available Duration!");
                return;
            }
            if (WindowManager.GetInstance().IsShowTipsAgain())
            {
                ShowExperiencePopup(ExperiencePopupTag.REALTIMETAG);
                return;
            }
            RealTimeStart();
        }

        /// <summary>
        /// 实时开始
        /// </summary>
        private void RealTimeStart()
        {
            // The uuid links TextRevArray[1] with both reports. The timestamp title names both the
            // mp3 file and the text folder, so two starts within the same second share these
            // names.
            String uuid = System.Guid.NewGuid().ToString();
            String titleName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            Logger.Debug("[RealTimeStartClick] Start.");
            changeAllRoles.Clear();
            string path = baseHelperInstance.GetSmartAudioMediaSavePath() + $"{titleName}.mp3";
            string textPath = baseHelperInstance.GetSmartAudioTextSavePath() + $"{titleName}";
            // richNum starts the text files at 0.xaml, and audioNameIndex restarts the segment
            // numbering used by ReStartNewAudio.
            richNum = 0;
            audioNameIndex = 0;
            recordParam.FilePath = Path.Combine(textPath, $"{richNum}.xaml");
            recordParam.AudioPath = path;
            // The source and target languages are the same, taken from the selected language.
            srcLang = langs[LanguageCombobox.SelectedIndex];
            desLang = langs[LanguageCombobox.SelectedIndex];
            try
            {
                if (!Directory.Exists(textPath))
                {
                    Directory.CreateDirectory(textPath);
                }
            }
            catch (Exception e)
            {
                // Returns without starting; recordParam's file and audio paths have already been
                // changed by this point.
                Logger.Error($"CreateDirectory faile error : {e.HResult}");
                return;
            }
            transcriptionDateTime = DateTime.Now;
            recordParam.RealTimeTransMode = 1;
            // Six slots: user id, uuid, "0", "-1" for the local-mode status read by
            // NonRealTimeTranStatus, and two further "-1" values.
            recordParam.TextRevArray = new List<string> { loginUserID, uuid, "0", "-1", "-1", "-1" };
            // 获取用户选择的普通模型或者超高精度模型
            recordParam.TextRevArray[4] = Recordingtemplate.SelectedIndex.ToString();
            // StopRealTime also reads this index to choose the capture source: 0 means microphone,
            // anything else means speaker.
            Logger.Debug("RealTimeStartClick" + recordParam.TextRevArray[4]);
            // last time num duration clear 0
            lastUserNum = 0;
            lastTime = 0;
            MicOrSpeaker();

            // When the model update fails, the method returns before the page switches or any
            // record is inserted.
            if (!UpdateModel(audioCaptureSrcW, srcLang, desLang, false, true, MultiPersonMode.IsChecked.Value))
            {
                Logger.Error("UpdateModel Error");
                return;
            }

            // timeLong is the milliseconds since transcriptionDateTime was set above, so it
            // measures the setup time, including UpdateModel.
            var param = new Dictionary<string, string>()
            {
                {"transModel", "0"},
                {"timeLong",DateTimeDiffMilliseconds(DateTime.Now, transcriptionDateTime)},
                {"UUID",uuid}
            };
            DataReporter.ReportMsg("646000104", param);
            PathContent = path;

            RealTimeRecord(uuid, titleName);
        }
        /// <summary>
        /// 开始实时
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="titleName"></param>
        private void RealTimeRecord(String uuid, String titleName)
        {
            StopNonRealTimeWaiting();
            RecordDetail.Visibility = Visibility.Visible;
            RealTime.Visibility = Visibility.Visible;
            ShowSummaryButton(Visibility.Collapsed);

            VideoPaly.Visibility = Visibility.Collapsed;
            StartPage.Visibility = Visibility.Collapsed;
            RoleButton.Visibility = Visibility.Collapsed;
            recordTime = 0;
            // The timer first fires after one second and then every second on a thread-pool
            // thread; the callback ignores its state object.
            updateAudioRecordTimer = new System.Threading.Timer(new TimerCallback(UpdateAudioRecordCallBack), new AutoResetEvent(false), 1000, 1000);
            // insert event
            recordParam.IsSelect = true;
            recordParam.TitleName = titleName;
            SetRealTimeRecordParam();
            Logger.Debug("start this record id is : " + recordParam.Id);
            InsertRecordParamList(0, recordParam);
            ModeCombobox.SelectedIndex = MultiPersonMode.IsChecked == false ? 0 : 1;
            // 初始化后端识别语种
            LanguageCombobox.SelectedIndex = recordParam.LastTimeLanUsed;
            // 上报语言，上报个人-0,会议-1,上报模式，1开启，0不开启
            var param = new Dictionary<string, string>()
            {
                {"onLinePerson",recordParam.MulitModeUsed.ToString()},
                {"language",ReportDataLange(recordParam.LastTimeLanUsed)},
                {"UUID",uuid},
                {"transModel","0"},
                {"dataReflow",WindowManager.GetInstance().isPlan?"1":"0"}
            };

            DataReporter.ReportMsg("646000107", param);
            diskSizeTimer.Start();
            netTimer.Start();
            // Old text boxes are cleared before the first box is created for 0.xaml and this
            // record's Id; it is tracked in richTextBoxList after its transcription has started.
            RichTextBoxList.Children.Clear();
            ClearRichTextBox();
            var rich = new TransRichTextBox(this, recordParam.FilePath, recordParam.Id);
            RichTextBoxList.Children.Add(rich);
            rich.StartTextTrans(MultiPersonMode.IsChecked == true);
            // 设置电脑休眠状态
            CommonTools.SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED);
            richTextBoxList.Add(rich);
            Logger.Debug("[RealTimeStartClick] End.");
        }
        /// <summary>
        /// 初始化开始时间与结束时间
        /// </summary>
        /// <param name="endTime"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public string DateTimeDiffMilliseconds(DateTime endTime, DateTime startTime)
        {
            // The result is in whole milliseconds, truncated, and negative if endTime is earlier
            // than startTime. Example: 1.5 seconds gives "1500". Spans beyond int.MaxValue
            // milliseconds, about 24.8 days, do not convert to a meaningful value.
            TimeSpan resultTime = new TimeSpan(endTime.Ticks - startTime.Ticks);
            return ((int)resultTime.TotalMilliseconds).ToString();
        }
        private void TipTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so the toast is hidden once per start of the
            // timer.
            TipTimer.Stop();
            ToastTip.Visibility = Visibility.Collapsed;
        }
        public string ReportDataLange(int lang)
        {
            // Maps index 0 to "1" and 1 to "2"; 2 and above give "0", as does -1, while -2 gives
            // "-1".
            if (lang + 1 < 3)
            {
                return (lang + 1).ToString();
            }
            return "0";
        }

        /// <summary>
        /// 重启录音生成新音频文件
        /// </summary>
        private void ReStartNewAudio()
        {
            // Runs on its own background thread, started by UpdateAudioRecordCallBack: it stops
            // the current segment, starts a new one, merges the previous segment into the target
            // file and saves the record.
            Logger.Debug("Enter RestartNewAudio");
            // 1. 结束当前音频录制
            Recording(null, false);
            
            // 2. 根据mp3文件获取临时wav文件名并增加编号
            string newAudioPath = CombineFile.WavAndMp3FilePathToConvert(recordParam?.AudioPath, ".wav");
            // The wav path derived from the mp3 path gets the segment number added; for example,
            // index 0 is used for the first rotation and the counter then moves to 1.
            newAudioPath = CombineFile.GetTempFilePath(newAudioPath, audioNameIndex.ToString());
            audioNameIndex++;
            Logger.Debug("recordParam audio path is : " + newAudioPath);
            // 3. 开始新的录制
            Recording(newAudioPath, true);
            
            // 4. 合并旧的Auido到目标文件, 第一次暂停不合并
            if (currentAudioPath != recordParam?.AudioPath)
            {
                // Polls every 100 ms, so this thread blocks until the previous merge clears the
                // flag.
                while (isAudioMergeing)//可能存在上一次还在合并的情况，所以必须等待合并完成
                {
                    Logger.Debug("is audio merge ");
                    Thread.Sleep(100);
                }
                MergeAudio(currentAudioPath, recordParam?.AudioPath);
            }

            // The save is posted to the UI thread and does not run at once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SaveRecordAudioInfo();
            }));
            // Updated last, so the next rotation merges the segment started here.
            currentAudioPath = newAudioPath;
        }

        /// <summary>
        /// 实时录制回调
        /// </summary>
        private void UpdateAudioRecordCallBack(Object sender)
        {
            // isNeedNew is computed once per tick, so the UI action and the rotation thread agree.
            // Example: if realTimeMaxTimePeriod were 600, ticks 600, 1200 and so on would open a
            // new text box and rotate the audio.
            recordTime++;
            Logger.Debug("[UpdateAudioRecordCallBack] (MediaElement_MediaOpened)." + recordTime);
            bool isNeedNew = recordTime % realTimeMaxTimePeriod == 0;
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (isNeedNew) { RealIngAddRichTextBoxList(true); }
                    RealTime_Timing.Content = RecordTime.AddSeconds(recordTime).ToString("HH:mm:ss");
                    // The elapsed seconds are copied to the list entry with the same Id and to
                    // recordParam, and the loop stops at the first match.
                    for (int i = 0; i < recordParamList.Count; i++)
                    {
                        if (recordParamList[i].Id == recordParam.Id)
                        {
                            recordParamList[i].TransDuration = recordTime;
                            recordParam.TransDuration = recordTime;
                            break;
                        }
                    }
                }));
            if (isNeedNew)
            {
                // The rotation runs on a dedicated thread so the stop, start and merge do not
                // block the timer callback; as a background thread it does not keep the process
                // alive on exit.
                Thread t = new Thread(ReStartNewAudio);
                t.IsBackground = true;
                t.Start();
            }
        }
        /// <summary>
        /// 选择本地文件
        /// </summary>
        private void LocalStartClick(object sender, RoutedEventArgs e)
        {
            // Unlike the real-time start, this path checks only the remaining duration for the
            // selected mode, not user rights.
            if (!IsHaveAvailableDuration(LocalMultiPersonMode.IsChecked == false, false))
            {
                Logger.Error("Have no available duration!");
                return;
            }
            if (WindowManager.GetInstance().IsShowTipsAgain())
            {
                ShowExperiencePopup(ExperiencePopupTag.LOCALTAG);
                return;
            }
            LocalStart();
        }
        /// <summary>
        /// 上传本地音视频开始转写
        /// </summary>
        private void LocalStart()
        {
            //非实时按钮不可点击状态
            bottomAdd.IsEnabled = false;
            // The list stays disabled until BtnClose_Click enables it again.
            lstContent.IsEnabled = false;
            localDateTime = DateTime.Now;
            StartPage.Visibility = Visibility.Collapsed;
            LocalFile.Visibility = Visibility.Visible;
            // The record is created and inserted now, before any file is dropped; FileDrop later
            // transcribes into it.
            AddNonRealTime();
        }
        /// <summary>
        /// 本地文件转写
        /// </summary>
        private void AddNonRealTime()
        {
            recordParam.TransDuration = 0;
            recordParam.IsSelect = true;
            recordParam.TitleName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            recordParam.SingleModeUsed = LocalMultiPersonMode.IsChecked == true ? 0 : 1;
            recordParam.MulitModeUsed = LocalMultiPersonMode.IsChecked == true ? 1 : 0;
            // The text folder path ends with a backslash so the file name can be appended
            // directly. Unlike RealTimeStart, a failure to create the folder is not caught here.
            string textPath = baseHelperInstance.GetSmartAudioTextSavePath() + recordParam.TitleName + "\\";
            if (!Directory.Exists(textPath))
            {
                Directory.CreateDirectory(textPath);
            }
            // Directory.CreateDirectory also creates missing parent folders, so after the call
            // above this folder normally exists already.
            if (!Directory.Exists(baseHelperInstance.GetSmartAudioTextSavePath()))
            {
                Directory.CreateDirectory(baseHelperInstance.GetSmartAudioTextSavePath());
            }

            richNum = 0;
            recordParam.FilePath = textPath + richNum + ".xaml";
            // Local records store a .wav audio path, while real-time records use .mp3.
            recordParam.AudioPath = baseHelperInstance.GetSmartAudioMediaSavePath() + recordParam.TitleName + ".wav";
            recordParam.RealTimeTransMode = 0;
            recordParam.NoRealTimeTransMode = 1;
            recordParam.LastTimeModeUsed = -1;
            recordParam.IsWelcomeCard = 0;
            recordParam.LastTimeLanUsed = LocalLanguageCombobox.SelectedIndex;
            recordParam.LastAccessTime = DateTime.Now;
            recordParam.RoleInfo = new List<UserInfo>();
            recordParam.RevArray = new List<int>();
            var uuid = System.Guid.NewGuid().ToString();
            // Same layout as the real-time flow, but index 4 is empty instead of holding a model
            // selection.
            recordParam.TextRevArray = new List<string> { loginUserID, uuid, "0", "-1", "", "-1" };

            recordParam.Id = dataOperationInstance.InsertValue(recordParam);
            recordParam.MeetingCreatTime = DateTime.Now;
            recordParam.CardColorIndex = cardColorIndex;
            recordParam.FirstSenterce = "";
            recordParam.SummaryData = "";
            recordParam.SummaryButtonState = 0;
            recordParam.SummaryFeedbackState = 0;
            recordParam.SummaryIsModify = 0;
            cardColorIndex = cardColorIndex + 1 > 5 ? 0 : cardColorIndex + 1;
            InsertRecordParamList(0, recordParam);

            var param = new Dictionary<string, string>()
            {
                {"onLinePerson",recordParam.MulitModeUsed.ToString()},
                {"language",ReportDataLange(recordParam.LastTimeLanUsed)},
                {"UUID",uuid},
                {"transModel","1"},//0:实时,1:非实时
                {"dataReflow",WindowManager.GetInstance().isPlan?"1":"0"}
            };
            // Uses the same report event as the real-time start, with transModel "1".
            DataReporter.ReportMsg("646000107", param);
            Logger.Debug("[NonTimeStartClick] End.");
        }
        /// <summary>
        /// 列表选中状态
        /// </summary>
        public void ClearRecordParamsIsSelect()
        {
            foreach (var param in recordParamList)
            {
                param.IsSelect = false;
            }
        }
        /// <summary>
        /// 实时转写完成，进入文本界面
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[StopButton_Click] Start.");
            // ShowSummaryGuidance runs even when StopRealTime returns early after a failed model
            // update.
            StopRealTime();
            ShowSummaryGuidance();
            Logger.Debug("[StopButton_Click] End.");
        }
        /// <summary>
        /// 实时转写完成，进入文本界面
        /// </summary>
        private void StopRealTime()
        {

            ToEndButton.Visibility = Visibility.Collapsed;
            // Restores the capture source chosen by the recording template: index 0 means
            // microphone, anything else means speaker.
            if (Recordingtemplate.SelectedIndex == 0)
            {
                audioCaptureSrcW = AudioCaptureSrcW.SOURCE_MIC_ID;
            }
            else
            {
                audioCaptureSrcW = AudioCaptureSrcW.SOURCE_SPEAKER_ID;
            }
            // 彻底结束录音后，恢复电脑睡眠状态
            CommonTools.SetThreadExecutionState(ES_CONTINUOUS);
            MicOrSpeaker();
            changeAllRoles.Clear();
            diskSizeTimer.Stop();
            netTimer.Stop();
            // 关闭实时定时器
            if (updateAudioRecordTimer != null)
            {
                Logger.Debug("Enter to updateAudioRecordTimer");
                // 关闭实时定时器
                updateAudioRecordTimer.Dispose();
            }
            // When this fails, the timers and power state are already reset but the page stays on
            // the recording view.
            if (!UpdateModel(audioCaptureSrcW, srcLang, desLang, false, false, true))
            {
                Logger.Debug("UpdateModel Error");
                return;
            }
            // The last text box receives the pending text from textConext before every box is
            // switched to showing.
            if (richTextBoxList != null && richTextBoxList.Count > 0)
            {
                richTextBoxList.Last().StopShowText(textConext.Text);
                foreach (var item in richTextBoxList)
                {
                    item.mStatus = TransRichTextBox.Status.SHOWING;
                }
            }
            // save audio and tost
            SaveRecordAudioInfo();
            // Reports how many roles were found in this recording.
            StopUserNumDataReporter(recordParam.RoleInfo.Count());
            IngToDetailPage();
            ChangeRoleSelect();
        }
    }
}
