/*
 * Handles the transcription window's role filter, the "new recording" entry with free-package
 * claiming, deleting a record and choosing the next selection, switching language, mode and
 * window, and showing account details. In the new-product path, Add_Click leads to
 * TryToClaimFreePackage. That method waits on the queryFreePackage task and may open
 * FreePackageClaimTipPopup, whose claim and close handlers both end in TryGoToStartPage. Deletion
 * first opens a confirmation popup whose DataContext holds the record. The confirm handler then
 * calls DeleteRecordParam, which uses GetDelParamAndNextSelectParam to pick a neighbour in the
 * gallery view. The methods share the current recordParam, recordParamList, allCheckedUsers (keyed
 * by record Id) and the free-package flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using RaldeTro.Common;
using RaldeTro.Converters;
using RaldeTro.Views;
using SmartAudioModelWraper;

namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        /// <summary>
        /// Copies the "all" checkbox state onto every role of the current record, then reloads
        /// documents and playback through RoleSelectChange(true). If the sender is not a CheckBox,
        /// the roles are left alone but the reload still runs; any exception is only logged.
        /// </summary>
        private void AllUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug("[TS window] AllUser_Click");
                DataReporter.OnBuinessClick(ClickFunctionCode.CFP_ROLE_FILTERING);
                var item = sender as CheckBox;
                if (item != null)
                {
                    foreach (var user in recordParam.RoleInfo)
                    {
                        user.IsSelect = (bool)item.IsChecked;
                    }
                }
                RoleSelectChange(true);
            }
            catch (Exception ex)
            {
                Logger.Debug("[AllUser_Click]error:message:" + ex.Message);
            }
        }

        /// <summary>
        /// Marks every role selected and refreshes through ChangeRoleSelect without reloading
        /// documents. It then drops this record's saved selection, so the next RoleSelectChange
        /// records a fresh snapshot.
        /// </summary>
        private void SetAllUsersSelect()
        {
            try
            {
                foreach (var user in recordParam.RoleInfo)
                {
                    user.IsSelect = true;
                }
                ChangeRoleSelect();
                if (allCheckedUsers.ContainsKey(recordParam.Id))
                {
                    allCheckedUsers.Remove(recordParam.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("[SetAllUsersSelect]error:message:" + ex.Message + "StackTrace:" + ex.StackTrace);
            }
        }
        /// <summary>
        /// When isSave is false, this only refreshes the selection and snapshots it. When it is
        /// true, it also reloads all documents and rebuilds the player's word list from the roles
        /// now selected.
        /// </summary>
        private void RoleSelectChange(bool isSave)
        {
            ChangeRoleSelect();
            // True only when every role is selected: 3 of 3 gives true, 2 of 3 gives false.
            // Playback uses this flag to tell a full selection from a filtered one.
            var roleSelectAll = recordParam.RoleInfo.FindAll(a => a.IsSelect).Count
                == recordParam.RoleInfo.Count;
            // Only the first snapshot per record Id is kept, because Add runs only when the key is
            // missing. Later changes do not overwrite it until SetAllUsersSelect removes the
            // entry.
            if (!allCheckedUsers.ContainsKey(recordParam.Id))
            {
                allCheckedUsers.Add(recordParam.Id,
                    recordParam.SelectedRoleInfo.Select(t => t.User).ToHashSet());
            }
            if (isSave)
            {
                // roleInfoDict is reached through the type name, so it is shared by all boxes. It
                // is emptied before any box reloads so that the reload starts from an empty
                // dictionary.
                TransRichTextBox.roleInfoDict.Clear();
                foreach (var item in richTextBoxList)
                {
                    // Each box saves its current content first, then is put back to INIT and
                    // reloaded from recordParam, so edits survive the reload.
                    item.SaveDocumentSync(false);
                    item.mStatus = TransRichTextBox.Status.INIT;
                    item.LoadDocument(recordParam, 0);
                }
                var tempWordInfoList = new List<TransRichTextBox.WordInfo>();
                foreach (var tran in richTextBoxList)
                {
                    // Union merges the word lists of all boxes and drops entries that compare
                    // equal under WordInfo's equality.
                    tempWordInfoList = tempWordInfoList.Union(tran.wordInfoListRecord).ToList();
                }
                // The player gets the merged words and the all-selected flag. It is then paused,
                // playFlag is set, and the normal-play handler is invoked with null arguments.
                // When no words remain, for example because no role is selected, the player is
                // disabled.
                VideoPalyFront.RoleControlPlayback(tempWordInfoList, roleSelectAll);
                VideoPalyFront.Media_Element.Pause();
                VideoPalyFront.playFlag = true;
                VideoPalyFront.Recorder_play_norm_Click(null, null);
                VideoPalyFront.IsEnabled = tempWordInfoList.Count != 0;
            }
        }
        /// <summary>
        /// [单击]新建按钮模块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Add_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[Add_Click] Start");
            // Continues only if transcription is possible and the user-right check did not fail.
            // The old product checks duration itself here, while the new product goes through the
            // free-package step.
            if (CanTranscription() && !GetUserRightFailed())
            {
                if (FeatureMgrW.IsOldProduct())
                {
                    if (IsHaveAvailableDuration(false, true))
                    {
                        TryGoToStartPage();
                    }
                    else
                    {
                        Logger.Error("Have no available duration!");
                    }
                }
                else
                {
                    Logger.Debug("New model ,try to claim free package.");
                    TryToClaimFreePackage();
                }
            }
        }

        private void TryToClaimFreePackage()
        {
            // Blocks the calling thread on the pending query, if there is one, so the have-free
            // flags are final before they are read.
            Logger.Debug("Try to claim free package,now singleAvailableTime is :"
                    + singleAvailableTime + "abstractAvailableTimes is :" + abstractAvailableTimes);
            queryFreePackage?.GetAwaiter().GetResult();
            // A claim is needed for a package type only when its remaining amount is 0 and a free
            // one exists. For example, singleAvailableTime 0 with haveFreeMixPackage true sets
            // needClaimFreeMixPackage. If either flag is set, the masked claim popup opens;
            // otherwise the flow goes straight to the start page.
            needClaimFreeMixPackage = singleAvailableTime == 0 && haveFreeMixPackage;
            needClaimFreeSummaryPackage = abstractAvailableTimes == 0 && haveFreeSummaryPackage;
            if (needClaimFreeMixPackage || needClaimFreeSummaryPackage)
            {
                Logger.Debug("Have no availabletime or no abstractAvailableTimes");
                gridMasking.Visibility = Visibility.Visible;
                FreePackageClaimTipPopup.IsOpen = true;
                Logger.Debug("Have available free package and open the FreePackageClaimTipPopup");
            }
            else
            {
                TryGoToStartPage();
            }
        }

        /// <summary>
        /// Query for free package.
        /// </summary>
        public void QueryFreePackage()
        {
            Logger.Debug("Start to QueryFreePackage.");
            try
            {
                // Both flags are reset before the ref call, so a thrown exception leaves "no free
                // package" instead of values from an earlier query.
                haveFreeMixPackage = false;
                haveFreeSummaryPackage = false;
                ParseHagData.HagProcess.GetInstance().QueryFreePackage(ref haveFreeMixPackage, ref haveFreeSummaryPackage);
            }
            catch (Exception ex)
            {
                Logger.Error("Query for free package failed ,the exception message is " + ex.ToString());
            }
        }

        private void NewModelUnavailableDurationTips()
        {
            Logger.Debug("New model and do not have available duration");
            string message = UITools.GetResourceValue("AVB_MESSAGE_TIPS_NO_TIME_AVAILABLE").ToString();
            string confirmButton = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
            // Shows the no-time hint with popup type "2".
            ShowHintPopUps(message, confirmButton, "2");
        }

        private void TryGoToStartPage()
        {
            // In the new product, a singleAvailableTime of 0 stops here with a tip and the start
            // page is not shown. This check also runs after the claim popup closes.
            if (!FeatureMgrW.IsOldProduct() && singleAvailableTime == 0)
            {
                Logger.Debug("Have no singleAvailableTime.");
                NewModelUnavailableDurationTips();
                return;
            }
            Logger.Debug("Go to start page");
            if (isGalleryMode)
            {
                GalleryView.GalleryModeOtherView();
            }

            gridMasking.Visibility = Visibility.Hidden;
            // 初始化按钮状态
            isCan = false;
            // If nonRealModel or its token source is null, the comparison is false and this branch
            // is entered, but the null-conditional Cancel then does nothing. A source that is
            // already cancelled is not cancelled again.
            if (!(nonRealModel?.cancelTokenSource?.IsCancellationRequested == true))
            {
                nonRealModel?.cancelTokenSource?.Cancel();
            }
            // Clears the input text, closes the media, resets the timer label and clears the
            // selection flags before the start page is shown.
            TbInput.Text = "";
            VideoPalyFront.Media_Element.Close();
            RealTime_Timing.Content = "00:00:00";
            ClearRecordParamsIsSelect();
            SetGridVisibility("StartPage");
            Logger.Debug("[Add_Click] End");
        }

        private void CloseFreePackageClaimTipPopup(object sender, RoutedEventArgs e)
        {
            // Closing the popup without claiming still tries the start page. If
            // singleAvailableTime is still 0 in the new product, the no-time tip appears instead.
            FreePackageClaimTipPopup.IsOpen = false;
            gridMasking.Visibility = Visibility.Hidden;
            TryGoToStartPage();
        }

        private void OneClickToClaimFreePackage(object sender, RoutedEventArgs e)
        {
            // Claims only the package types flagged by TryToClaimFreePackage. The re-query runs on
            // a background task and is not awaited, so the log and TryGoToStartPage below read
            // whatever singleAvailableTime holds at that moment.
            ParseHagData.HagProcess.GetInstance().ClaimFreePackage(needClaimFreeMixPackage, needClaimFreeSummaryPackage);
            FreePackageClaimTipPopup.IsOpen = false;
            gridMasking.Visibility = Visibility.Hidden;
            Task.Run(() => QueryFreePackage());
            Logger.Debug("After oneclick claiming free package singleAvailableTime is :"
                    + singleAvailableTime + "abstractAvailableTimes is :" + abstractAvailableTimes);
            TryGoToStartPage();
        }

        private void MultiPersonMode_Click(object sender, RoutedEventArgs e)
        {
            FreeTimeRealBorder.Visibility = Visibility.Hidden;
            // Fills the toast text from the resource with the fixed argument 6. The toast is
            // hidden first, so unchecking the box leaves it hidden and only a checked box shows
            // it.
            FreeTimeRealBorderText.Text = string.Format(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTIPLAYER_MODE_TOAST").ToString(),
                6);
            if ((bool)MultiPersonMode.IsChecked)
            {
                FreeTimeRealBorder.Visibility = Visibility.Visible;
            }
        }

        private void LocalMultiPersonMode_Click(object sender, RoutedEventArgs e)
        {
            FreeTimeNoBorder.Visibility = Visibility.Hidden;
            // Same as the real-time toggle, but for the non-real-time toast elements.
            FreeTimeNoBorderText.Text = string.Format(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTIPLAYER_MODE_TOAST").ToString(),
                6);
            if ((bool)LocalMultiPersonMode.IsChecked)
            {
                FreeTimeNoBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ToastTip提示框
        /// </summary>
        public void ShowToastTip(string message)
        {
            Logger.Debug("[ShowToastTip] :" + message);
            // While TipTimer is running, a new message is dropped rather than replacing the toast
            // that is already shown.
            if (TipTimer.IsEnabled)
            {
                Logger.Error("[ShowToastTip] : TipTimer.IsEnabled");
                return;
            }
            // The text, visibility and timer start are set together under hagLocker.
            lock (hagLocker)
            {
                Logger.Debug("[ShowToastTip] : hagLocker");
                ToastTipText.Text = message;
                ToastTip.Visibility = Visibility.Visible;
                TipTimer.Start();
            }
        }
        /// <summary>
        /// 判断非实时是否可以直接删除，非实时中是否有上传任务
        /// </summary>
        private bool DeleteInNonRealMode()
        {
            // Returns false for any status other than 0 or 2, which lets the caller go on with the
            // normal delete. For 0 or 2 it opens TipPopup with the stop prompt instead and returns
            // true, and status 2 swaps in the in-transcription text.
            int curStatus = NonRealTimeTranStatus();
            if (curStatus != 0 && curStatus != 2)
            {
                Logger.Debug("Not Delete In NonRealMode !");
                return false;
            }
            TipText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_UPLOADING").ToString();
            LeftButtonText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper();
            if (curStatus == 2)
            {
                TipText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_ISTRANSCRIPTION").ToString();
            }
            TipPopup.IsOpen = true;
            return true;
        }
        public void TipsTranscription_DeleteClick(object sender, RoutedEventArgs e)
        {
            try
            {

                // On the real-time page, deletion is refused with a masked notice. Next, a busy
                // non-real-time task is handled by DeleteInNonRealMode. Only when neither applies
                // does the masked confirmation open, bound to the clicked card's record.
                if (IsRealTranPage())
                {
                    NetworkTipPopup.IsOpen = true;
                    NetworkTipTextBlock.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DELETE_TIP").ToString();
                    gridMasking.Visibility = Visibility.Visible;
                    Logger.Debug("Delete In RealTranscription Page!");
                    return;
                }
                if (DeleteInNonRealMode())
                {
                    Logger.Debug("Delete In NonReal Mode!");
                    return;
                }
                TipPopupOperate.IsOpen = true;
                gridMasking.Visibility = Visibility.Visible;
                TipPopupOperate.DataContext = (DataSaveHelper.TableParam)(sender as TipsTranscription).DataContext;
                // The confirmation text depends on whether summary is supported.
                TipTextOperate.Text = FeatureMgrW.IsSupportSummary() ? UITools.GetResourceValue("AVB_MESSAGE_TIPS_DELETE_SUMMARY_TIPS").ToString() : UITools.GetResourceValue("AVB_MESSAGE_TIPS_DELETE_AUDIO").ToString();
                LeftButtonOperate.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
            }
            catch (Exception ex) { Logger.Debug("[TipsTranscription_DeleteClick] failed to delete  result : " + ex.Message); }
        }
        private void DeleteRecordParam(bool toPage, long id)
        {
            // Whether the deleted record is the one on screen decides later whether the detail
            // view moves to a neighbour.
            bool isDeleteSelectedRecord = recordParam.Id == id;
            var (deleteParam, nextSelectParam)
                = GetDelParamAndNextSelectParam(id, isDeleteSelectedRecord);
            // A welcome card is not removed from storage; the per-user welcome-card setting is set
            // to 1 instead. For any other record, a failed storage delete returns before the lists
            // or the UI are touched.
            if (deleteParam.IsWelcomeCard == 1)
            {
                BaseHelper.SetCurUserWelcomeCardInt(1);
            }
            else if (!dataOperationInstance.DeleteValueWithID(id))
            {
                return;
            }
            // 删除录音列表
            recordParamList.Remove(deleteParam);
            DeleteGalleryCard();
            var clickCode = isGalleryMode ? ClickFunctionCode.CFP_GALLERY_MODE_CARD_DELETE : ClickFunctionCode.CFP_DELETE_LIST_ITEM;
            DataReporter.OnBuinessClick(clickCode);
            // If the start page is showing and no records are left, the content page is shown and
            // nothing else is done.
            if (StartPage.Visibility == Visibility.Visible && recordParamList.Count == 0)
            {
                // 跳转到录制主页
                SetGridVisibility("ContentPage");
                return;
            }
            // Without a page to refresh, only recordParam is replaced: with the TransExpV2 result
            // for nextSelectParam, or with an empty TableParam when there is none. When the
            // deleted record was not selected, nextSelectParam is the current recordParam.
            if (!toPage)
            {
                if (nextSelectParam != null)
                    recordParam = TransExpV2<DataSaveHelper.TableParam, DataSaveHelper.TableParam>.Trans(nextSelectParam);
                else
                    recordParam = new DataSaveHelper.TableParam();
                return;
            }
            // Deleting the record that is live on the real-time page switches back to the playback
            // view and resets the thread execution state. It then calls UpdateModel and disposes
            // the record timer if there is one.
            if (IsRealTranPage() && id == recordParam.Id)
            {
                RealTime.Visibility = Visibility.Hidden;
                VideoPaly.Visibility = Visibility.Visible;
                CommonTools.SetThreadExecutionState(ES_CONTINUOUS);         // 恢复息屏
                if (!UpdateModel(audioCaptureSrcW, srcLang, desLang, false, false, true))
                {
                    Logger.Debug("UpdateModel Error");
                }
                if (updateAudioRecordTimer != null)
                {
                    Logger.Debug("Enter to updateAudioRecordTimer");
                    updateAudioRecordTimer.Dispose();
                }
                Logger.Debug(string.Format("[DeleteRecordParam:{0}", id));
            }
            // The detail view moves to the neighbour only if the deleted record was the selected
            // one. The token source is set to null first. An empty list instead clears both input
            // boxes and shows the content page.
            if (recordParamList.Count != 0 && lstContent.HasItems
                && isDeleteSelectedRecord && nextSelectParam != null)
            {
                nonRealModel.cancelTokenSource = null;
                ShowRecordDetail(TransExpV2<DataSaveHelper.TableParam, DataSaveHelper.TableParam>.Trans(nextSelectParam), true);
            }
            else if (recordParamList.Count == 0)
            {
                TbInput.Text = "";
                GalleryView.TbInput.Text = "";
                SetGridVisibility("ContentPage");
            }
        }

        /// <summary>
        /// Scans GalleryView.collectionView in view order for the id. The next selection is the
        /// item after it, else the item before it, else null if it was the only item. For [A,B,C]:
        /// deleting B gives C, deleting C gives B, and deleting the only item A gives null. If the
        /// deleted record is not the selected one, recordParam is returned unchanged.
        /// </summary>
        private (DataSaveHelper.TableParam deleteParam, DataSaveHelper.TableParam nextSelectParam) GetDelParamAndNextSelectParam(long id, bool isDeleteSelectedRecord)
        {
            // 获取待删除的录音和下一个要选中的的录音
            DataSaveHelper.TableParam deleteParam = null;
            DataSaveHelper.TableParam newSelectedParam = recordParam;
            int deleteParamIndex = 0;
            // If the id is not found, deleteParam stays null and deleteParamIndex ends equal to
            // Count.
            for (; deleteParamIndex < GalleryView.collectionView.Count; deleteParamIndex++)
            {
                var tempRecordParam = GalleryView.collectionView.GetItemAt(deleteParamIndex) as DataSaveHelper.TableParam;
                if (tempRecordParam.Id == id)
                {
                    deleteParam = tempRecordParam;
                    break;
                }
            }
            if (isDeleteSelectedRecord)
            {
                if (deleteParamIndex + 1 < GalleryView.collectionView.Count)
                {
                    newSelectedParam = GalleryView.collectionView.GetItemAt(deleteParamIndex + 1) as DataSaveHelper.TableParam;
                }
                else if (deleteParamIndex - 1 >= 0)
                {
                    newSelectedParam = GalleryView.collectionView.GetItemAt(deleteParamIndex - 1) as DataSaveHelper.TableParam;
                }
                else if (deleteParamIndex == 0 && GalleryView.collectionView.Count == 1)
                {
                    newSelectedParam = null;
                }
            }
            return (deleteParam, newSelectedParam);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only closes TipPopup; the mask is not changed here.
            TipPopup.IsOpen = false;

        }

        private void Determine_Click(object sender, RoutedEventArgs e)
        {
            // Takes the record from the popup's DataContext; this local shadows the recordParam
            // field. The record is deleted with toPage true.
            var recordParam = (DataSaveHelper.TableParam)TipPopup.DataContext;
            TipPopup.IsOpen = false;
            DeleteRecordParam(true, recordParam.Id);
        }

        private void LanguageCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the index equals the stored language. This also stops the reverting
            // assignment further down from starting a second switch.
            if (LanguageCombobox.SelectedIndex == recordParam.LastTimeLanUsed)
            {
                Logger.Debug("LanguageCombobox_SelectionChanged lang not change");
                return;
            }
            // Source and target language are both set to the same langs entry.
            srcLang = langs[LanguageCombobox.SelectedIndex];
            desLang = langs[LanguageCombobox.SelectedIndex];

            var eventDict = new Dictionary<string, string>();
            eventDict["beforeLanguage"] = ReportDataLange(recordParam.LastTimeLanUsed);
            eventDict["afterLanguage"] = ReportDataLange(LanguageCombobox.SelectedIndex);
            // The UUID is the second TextRevArray entry, but only when the array has more than 2
            // entries; otherwise it is empty.
            eventDict["UUID"] = recordParam.TextRevArray.Count > 2 ? recordParam.TextRevArray[1] : "";
            DataReporter.ReportMsg("646000110", eventDict);
            // 重置录音参数
            MicOrSpeaker();
            // old product需要判断单人模式下提示模型包剩余时长，new产品不需要
            if (!UpdateModel(audioCaptureSrcW, srcLang, desLang, false, true, recordParam.SingleModeUsed == 0))
            {
                LanguageCombobox.SelectedIndex = recordParam.LastTimeLanUsed;
                Logger.Debug("UpdateModel Error");
                return;
            }
            // The duration is refreshed for the new model, and a note about the language switch is
            // added to the last text box.
            recordParam.TransDuration = int.Parse(nonRealModel.GetDurationOfAudio(recordParam.AudioPath).ToString());
            StopUserNumDataReporter(recordParam.RoleInfo.Count());
            richTextBoxList.Last().SetChangeModeLangText(
                string.Format(
                    UITools.GetResourceValue("AVB_MESSAGE_TIPS_SWITCH_SOUND_SOURCE_LANGUAGE").ToString(),
                    Int2LanStringConverter.lansWords[LanguageCombobox.SelectedIndex]), ModeCombobox.SelectedIndex);
            // The access time and the new language are saved, then the record list is refreshed.
            recordParam.LastAccessTime = DateTime.Now;
            recordParam.LastTimeLanUsed = LanguageCombobox.SelectedIndex;
            dataOperationInstance.UpdateValue(recordParam);
            UpdateRecordParams();
        }

        private void ModeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flow goes on only when SelectedIndex equals SingleModeUsed. Index 0 is single
            // mode and SingleModeUsed is 1 for single mode, so the two are equal exactly when the
            // choice differs from the stored mode. Stored single (1) with multi chosen (1) goes
            // on; choosing single (0) returns.
            if (ModeCombobox.SelectedIndex != recordParam.SingleModeUsed)
            {
                Logger.Debug("ModeCombobox_SelectionChanged mode not change");
                return;
            }
            var eventDict = new Dictionary<string, string>();
            eventDict["onLinePerson"] = ModeCombobox.SelectedIndex.ToString();
            eventDict["UUID"] = recordParam.TextRevArray.Count > 2 ? recordParam.TextRevArray[1] : "";
            DataReporter.ReportMsg("646000109", eventDict);
            // 重置录音参数
            MicOrSpeaker();
            // old product需要判断单人模式下提示模型包剩余时长，new产品不需要
            if (!UpdateModel(audioCaptureSrcW, srcLang, desLang, false, true, ModeCombobox.SelectedIndex == 1))
            {
                // On failure the index is set to the opposite of SingleModeUsed, which is the
                // stored mode. The event that this fires then returns at the check above.
                ModeCombobox.SelectedIndex = recordParam.SingleModeUsed == 0 ? 1 : 0;
                Logger.Debug("UpdateModel Error");
                return;
            }
            recordParam.TransDuration = int.Parse(nonRealModel.GetDurationOfAudio(recordParam.AudioPath).ToString());
            StopUserNumDataReporter(recordParam.RoleInfo.Count());
            string modeChangeStr = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SINGLE_MODE").ToString();
            if (ModeCombobox.SelectedIndex > 0)
            {
                modeChangeStr = UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTIPLAYER_MODE").ToString();
            }
            richTextBoxList.Last().SetChangeModeLangText(
                string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_SWITCHING_MODE").ToString(),
                modeChangeStr), ModeCombobox.SelectedIndex);
            recordParam.LastAccessTime = DateTime.Now;
            // LastTimeModeUsed takes the mode being left, and SingleModeUsed becomes 1 only for
            // index 0. MulitModeUsed is set to 1 once multi mode is chosen and is not cleared
            // here.
            recordParam.LastTimeModeUsed = recordParam.SingleModeUsed > 0 ? 0 : 1;
            recordParam.SingleModeUsed = ModeCombobox.SelectedIndex > 0 ? 0 : 1;
            if (ModeCombobox.SelectedIndex > 0)
            {
                recordParam.MulitModeUsed = 1;
            }
            dataOperationInstance.UpdateValue(recordParam);
            UpdateRecordParams();
        }

        /// <summary>
        /// 跳转 字幕模式和转写模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PagCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored only when both the window's combo and the gallery's combo have no selection.
            if (PagCombobox.SelectedIndex == -1 && GalleryView.PagCombobox.SelectedIndex == -1)
            {
                Logger.Debug("the selectd index is invalids");
                return;
            }
            // While real-time transcription runs, the window is not switched; a stop prompt of
            // type "1" is shown instead.
            if (IsRealTranPage())
            {
                string message = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_TRANSCRIBE_TO_CHANGE").ToString();
                string confirmButton = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper();
                ShowHintPopUps(message, confirmButton, "1");
                return;
            }
            // If the detail page is open, every document is saved before this window is hidden.
            if (RecordDetail.Visibility == Visibility.Visible)
            {
                foreach (var item in richTextBoxList)
                {
                    item.SaveDocumentSync(false);
                }
            }
            ChangeModel();
        }

        private void ChangeModel()
        {
            // Hides this window and takes it off the taskbar before opening the target. Each
            // branch checks the window's combo or the gallery's combo, and index 0 is tested
            // before 1.
            Hide();
            ShowInTaskbar = false;
            var targetWindowMode = WorkingMode.WM_DEFAULT;
            if (PagCombobox.SelectedIndex == 0 || GalleryView.PagCombobox.SelectedIndex == 0)
            {
                Logger.Debug("[TranscriptionWindow]TranscriptionWindow hide and open transcriptionpage");
                WindowManager.GetInstance().OpenSpecWindow("SubtitleModel");
                targetWindowMode = WorkingMode.WM_SUBTITLEMODE;
            }
            else if (PagCombobox.SelectedIndex == 1 || GalleryView.PagCombobox.SelectedIndex == 1)
            {
                Logger.Debug("[TranscriptionWindow]TranscriptionWindow hide and open subtitlepage");
                WindowManager.GetInstance().OpenSpecWindow("InputModel");
                targetWindowMode = WorkingMode.WM_INPUTMODE;
            }
            // The switch is reported even if neither index matched, with WM_DEFAULT as the target.
            DataReporter.OnBuinessSwitchMode(WorkingMode.WM_TRANSCRIPYIONMODE, targetWindowMode, SwitchingMode.SM_TOPLEFTCORNER);
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            OperateManagement.IsOpen = true;
        }
        /// <summary>
        /// 删除的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The menu closes and recordParam becomes the last record in the list with IsSelect
            // set. If none is selected, recordParam stays as it was.
            OperateManagement.IsOpen = false;
            foreach (var record in recordParamList)
            {
                if (record.IsSelect == true)
                    recordParam = record;
            }
            // Opens the same confirmation as the card delete, but without showing the mask.
            // recordTime is reset to 0.
            TipPopupOperate.IsOpen = true;
            TipPopupOperate.DataContext = recordParam;
            TipTextOperate.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DELETE_AUDIO").ToString();
            LeftButtonOperate.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
            recordTime = 0;
        }
        private void MoreRealTime_Click(object sender, RoutedEventArgs e)
        {
            OperateManagement.IsOpen = true;
        }

        private void DetermineOperate_Click(object sender, RoutedEventArgs e)
        {
            TipPopupOperate.IsOpen = false;
            var recordParam = (DataSaveHelper.TableParam)TipPopupOperate.DataContext;
            if (recordParam != null)
            {
                // The page is refreshed after deletion when the detail, local file or local view
                // is visible. The mask is hidden whether or not a record was bound.
                DeleteRecordParam((RecordDetail.Visibility == Visibility.Visible
                    || LocalFile.Visibility == Visibility.Visible
                    || Local.Visibility == Visibility.Visible), recordParam.Id);
                Logger.Debug(string.Format("[DetermineOperate_Click] End:ID:{0}", recordParam.Id));
            }
            gridMasking.Visibility = Visibility.Hidden;
        }
        private void CancelOperate_Click(object sender, RoutedEventArgs e)
        {
            TipPopupOperate.IsOpen = false;
            gridMasking.Visibility = Visibility.Hidden;
        }
        private void Account_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IPCHelper.OpenLoginWindow();
        }

        /// <summary>
        /// 获取到新功能之后，触发本函数来刷新界面上的账号相关信息。
        /// </summary>
        /// <param name="newFunc"></param>
        private void OnRecvNewFuncEvent(MessageAccountFun newFunc)
        {
            // The event may arrive off the UI thread, so the update is queued with BeginInvoke and
            // runs later. The lambda uses the captured newFunc, which is the same object it is
            // passed.
            Action<MessageAccountFun> act = (message) =>
            {
                Logger.Debug("OnRecv NewFunc Event Received.");
                SetAccountInfo(newFunc);
            };
            this.Dispatcher.BeginInvoke(act, newFunc);
        }

        private static BitmapImage GetImage(string imagePath)
        {
            Logger.Debug("Get User Picture Image.");
            BitmapImage bitMap = new BitmapImage();
            BinaryReader binaryReader = null;
            // A missing file or any exception returns the new BitmapImage without an image loaded.
            if (File.Exists(imagePath))
            {
                Logger.Debug("User Picture Image Path Exist.");
                try
                {
                    // The whole file is read into memory and the reader is closed in finally, so
                    // the file is not held open.
                    binaryReader = new BinaryReader(File.Open(imagePath, FileMode.Open));
                    FileInfo fileInfo = new FileInfo(imagePath);
                    byte[] bytes = binaryReader.ReadBytes((int)(fileInfo.Length));
                    if (bytes == null)
                    {
                        Logger.Debug("Bytes is Null.");
                        return bitMap;
                    }
                    bitMap.BeginInit();
                    MemoryStream memoryStream = new MemoryStream(bytes);
                    _ = memoryStream.Seek(0, SeekOrigin.Begin);
                    bitMap.StreamSource = memoryStream;
                    // OnLoad decodes the image during EndInit, so the memory stream is not needed
                    // afterwards. Freeze makes the bitmap read-only, so other threads can use it.
                    bitMap.CacheOption = BitmapCacheOption.OnLoad;
                    bitMap.EndInit();
                    bitMap.Freeze();
                }
                catch (Exception ex)
                {
                    Logger.Debug("GetImage Exception" + ex.Message);
                }
                finally
                {
                    if (binaryReader != null)
                    {
                        binaryReader.Close();
                    }
                }
            }
            return bitMap;
        }

        private void SetAccountInfoToShow(string userName, ImageSource source)
        {
            // Both the window and the gallery view get the same name and image. A null source uses
            // the bundled default avatar.
            userID.Text = userName;
            GalleryView.userID.Text = userName;
            if (source != null)
            {
                userHeadImage.Source = source;
                GalleryView.userHeadImage.Source = source;
            }
            else
            {
                var defaultUserHeaderSource = new BitmapImage(
                   new System.Uri(@"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/ic_account_user_new_1.png"));
                userHeadImage.Source = defaultUserHeaderSource;
                GalleryView.userHeadImage.Source = defaultUserHeaderSource;
            }
        }
        /// <summary>
        /// 设置账号登陆之后界面元素
        /// </summary>
        /// <param name="isLogin"></param>
        private void SetUiStatusForAccount(bool isLogin)
        {
            // 已退出登录，界面元素隐藏
            if (!isLogin)
            {
                // On logout, the remaining-time elements are hidden in both views. Logging in does
                // not show them again here.
                MixRemainingTime.Visibility = Visibility.Hidden;
                AbstractRemainingTimes.Visibility = Visibility.Hidden;
                RemainingTime.Visibility = Visibility.Hidden;
                MultiRemainingTime.Visibility = Visibility.Hidden;
                GalleryView.MixRemainingTime.Visibility = Visibility.Hidden;
                GalleryView.AbstractRemainingTimes.Visibility = Visibility.Hidden;
                GalleryView.RemainingTime.Visibility = Visibility.Hidden;
                GalleryView.MultiRemainingTime.Visibility = Visibility.Hidden;
            }
            // When logged in, the user panel stacks vertically and the logged-out flag is
            // collapsed in both views.
            UserIdStackPanel.Orientation = isLogin ? Orientation.Vertical : Orientation.Horizontal;

            loggedOutFlag.Visibility = isLogin ? Visibility.Collapsed : Visibility.Visible;
            GalleryView.loggedOutFlag.Visibility = isLogin ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
