/*
 * Handles the account side of the transcription window. An incoming account message is read under
 * a lock, its avatar file is loaded and then deleted, and the UI update is posted to the
 * dispatcher, where the login or logout branch resets state and reloads the user's record list.
 * That list is a single ObservableCollection shared by the list view and the gallery; a welcome
 * card can be pinned at index 0, and a color index cycles through six values for the next card.
 * Title editing, role renaming and the tip popups change the current record, persist it and
 * refresh the list. Closing the window saves open documents, unhooks events and empties the
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using SmartAudioModelWraper;
using RaldeTro.Common;
using RaldeTro.Model;
using RaldeTro.ParseHagData;
using RaldeTro.UserControls;
using RaldeTro.Views;
using static RaldeTro.Common.DataSaveHelper;
using static RaldeTro.Common.UITools;

namespace RaldeTro
{
    public partial class TranscriptionWindow : WindowBase
    {
        /// <summary>登陆账号成功之后的操作</summary>
        private void LoginInSuccess(MessageAccountFun message, ImageSource source)
        {
            // The user id is stored here and also handed to HagProcess, so later work in both
            // places uses the same account.
            currentUserId = message.UserId;
            HagProcess.GetInstance().SetCurrentUserId(currentUserId);
            // Both queries run in order on one pool thread and never block the UI. The returned
            // task is kept in queryFreePackage, so other code can wait on it or check it.
            queryFreePackage = Task.Run(() =>
            {
                QueryDurationForUser();
                QueryFreePackage();
            });
            SetAccountInfoToShow(message.NickName, source);
            SetUiStatusForAccount(true);
            DataReporter.AccountStatusReporter(AccountStatus.LOGIN_IN);
        }

        /// <summary>退出账号成功之后的操作</summary>
        private void LoginOutSuccess()
        {
            // Documents are saved before the summary window closes and before the user id is
            // cleared, so pending edits are written while the old account is still the current
            // one.
            foreach (TransRichTextBox tran in richTextBoxList)
            {
                tran.SaveDocumentSync(false);
            }

            SummaryWindow.GetInstance().StopSummary();
            SummaryWindow.GetInstance().QuitSummaryWindow();

            // int.MinValue marks the durations as unknown. SetAccountInfo skips a repeated message
            // only while either value is above zero, so a later message with the same content is
            // processed again after a logout.
            singleAvailableTime = int.MinValue;
            mutilAvailableTime = int.MinValue;
            SetAccountInfoToShow(UITools.GetResourceValue("AVB_MESSAGE_TIPS_LOGIN_ACCOUNT").ToString(), null);
            SetUiStatusForAccount(false);
            // A running real-time session belongs to the account that is logging out, so it is
            // reported and stopped here.
            if (IsRealTranPage())
            {
                AbnormalDataReporter("5");
                StopRealTime();
            }

            currentUserId = string.Empty;
            InitExperience();
            DataReporter.AccountStatusReporter(AccountStatus.LOGIN_OUT);
            // Resetting the welcome-card flag to 0 lets ShowWelcomeCard insert the card again at
            // the next login, because it returns early only while the flag is 1.
            BaseHelper.SetCurUserWelcomeCardInt(0);
        }
        private void SetAccountUIInfo(MessageAccountFun message, ImageSource source)
        {

            // The user id is shown even on logout, when it comes from the logout message.
            loginUserID = message.UserId;
            UserIdText.Text = loginUserID;

            if (message.Status)
            {
                LoginInSuccess(message, source);
            }
            else
            {
                LoginOutSuccess();
            }

            // The record list is reloaded only when the login state really changes. Example:
            // logged out, then a message with Status true arrives, so isLogin becomes true and
            // SetRecordParams reads that user's table.
            if (message.Status != isLogin)
            {
                isLogin = message.Status;

                // 不是启动时包含登录信息 ，需要重新读取列配
                if (isLogin)
                {
                    Logger.Debug("[TranscriptionWindow] later account login");
                }

                SetRecordParams();
            }
            else
            {
                // With an unchanged state there is no reload. A repeated logout message only
                // forces the content page back into view.
                if (!message.Status)
                {
                    SetGridVisibility("ContentPage");
                }

                isLogin = message.Status;
            }

        }

        private void InitExperience()
        {
            BaseHelper.SetCurUserExperienceImprovementRegistInt(0);
            BaseHelper.SetShowTipsAgainInt(1);
        }

        /// <summary>
        /// 设置录音存储列表
        /// </summary>
        private void SetRecordParams()
        {
            // The whole table for loginUserID is read, with 0 as the second argument;
            // PreSetRecordParams passes PRELOAD_CARD_NUM instead. The welcome card is then
            // inserted at the front of this fresh collection.
            recordParamList = new ObservableCollection<TableParam>(dataOperationInstance.ReadSpecialUserTable(loginUserID, 0));
            ShowWelcomeCard();

            // 00异常，不是真实时删除
            int count = recordParamList.Count();
            // The search for the newest card starts from the last entry and ends up on the card
            // with the latest MeetingCreatTime. Welcome cards never replace the candidate,
            // although the starting entry itself is not checked. Example: created times 10:00,
            // 12:00 and 11:00 (last) end on the 12:00 card.
            TableParam tableParam = count > 0 ? recordParamList[count - 1] : null;
            for (int i = count - 1; i >= 0; i--)
            {
                // Records whose TextRevArray[2] is "0", whose TextRevArray[3] is "-1" and whose
                // noRealTimeTransMode is 1 are deleted from storage while the list loads. The
                // entry stays in recordParamList for this pass, so the newest-card search below
                // can still look at it. This method runs off the UI thread and the delete
                // touches the window, so it runs on the window's dispatcher.
                if (recordParamList[i].TextRevArray[2] == "0")
                {
                    if (recordParamList[i].TextRevArray[3] == (-1).ToString() && recordParamList[i].noRealTimeTransMode == 1)
                    {
                        this.Dispatcher.Invoke(new Action(() => DeleteRecordParam(true, recordParamList[i].Id)));
                    }
                }
                if (recordParamList[i].IsWelcomeCard != 1
                    && tableParam != null
                    && DateTime.Compare(tableParam.MeetingCreatTime, recordParamList[i].MeetingCreatTime) < 0)
                {
                    tableParam = recordParamList[i];
                }
            }

            // Every control update is queued on the dispatcher after the scan. The next card color
            // is derived from the newest card found, and the gallery's collection view is rebuilt
            // over the new collection.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetNextCardColor(tableParam);
                SetDisplayContents();
                SetDataSource();

                GalleryView.collectionView = (CollectionView)CollectionViewSource.GetDefaultView(recordParamList);
            }));
        }

        private void PreSetRecordParams()
        {
            // Unlike SetRecordParams, this variant touches the controls directly, so it has to run
            // on the window's UI thread. It also chooses between gallery mode and the list display
            // itself.
            recordParamList = new ObservableCollection<TableParam>(dataOperationInstance.ReadSpecialUserTable(loginUserID, PRELOAD_CARD_NUM));
            ShowWelcomeCard();
            SetDataSource();

            GalleryView.collectionView = (CollectionView)CollectionViewSource.GetDefaultView(recordParamList);
            if (isGalleryMode)
            {
                SwitchToGalleryMode();
            }
            else
            {
                SetDisplayContents();
            }
        }

        private void ShowWelcomeCard()
        {
            // The welcome card is added only when summary is supported, a user is logged in and
            // the user has not deleted the card (flag value 1).
            if (!FeatureMgrW.IsSupportSummary())
            {
                return;
            }

            if (!isLogin)
            {
                Logger.Warn("no login, not to show welcomeCard");
                return;
            }

            int welcomeCard = 0;
            BaseHelper.GetCurUserWelcomeCardInt(ref welcomeCard);
            if (welcomeCard == 1)
            {
                Logger.Warn("WelcomeCard hasDel");
                return;
            }

            TableParam tableParam = new TableParam();
            tableParam.TitleName = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_WELCOME").ToString();
            // TransDuration -1, Id -1L and IsWelcomeCard 1 tell this card apart from stored
            // records. InsertRecordParamList and the newest-card search both test IsWelcomeCard.
            tableParam.TransDuration = -1;
            tableParam.FirstSenterce = "";
            tableParam.IsWelcomeCard = 1;
            tableParam.IsSelect = true;
            tableParam.SingleModeUsed = 0;
            tableParam.MulitModeUsed = 0;
            tableParam.RealTimeTransMode = 0;
            tableParam.NoRealTimeTransMode = 0;
            tableParam.LastTimeModeUsed = -1;
            tableParam.LastTimeLanUsed = 0;
            tableParam.LastAccessTime = DateTime.Now;
            tableParam.RoleInfo = new List<UserInfo>();
            tableParam.RevArray = new List<int>();
            string id = Guid.NewGuid().ToString();
            // TextRevArray holds the user id, a new GUID, then "0", "-1", "", "-1". Other code
            // reads positions 2 and 3 to decide mode and completion state.
            tableParam.TextRevArray = new List<string>()
            { loginUserID, id, "0", "-1", "", "-1" };
            tableParam.Id = -1L;
            tableParam.MeetingCreatTime = DateTime.Now;
            tableParam.CardColorIndex = 0;

            // 扩展摘要
            tableParam.SummaryButtonState = 0;
            tableParam.SummaryFeedbackState = 0;
            tableParam.SummaryIsModify = 0;
            SummaryData summaryData = new SummaryData();
            summaryData.subject = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_LEAD_SUMMARY_TITLE").ToString();
            summaryData.summary = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_LEAD_SUMMARY_DETAILS").ToString();
            summaryData.keyWords = new List<string>()
            { UITools.GetResourceValue("AVB_MESSAGE_TIPS_GALLERY_MODE").ToString(),
              UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_TITLE").ToString(),
              UITools.GetResourceValue("AVB_MESSAGE_MULTI_ROLE_TRANSCRIPTION").ToString() };
            // The sample summary is stored as serialized text in SummaryData, in the same form
            // that stored records use.
            tableParam.SummaryData = JsonUtils.SummaryDataSerialize(summaryData);

            // Because InsertRecordParamList moves index 0 past an existing welcome card, the
            // welcome card should be inserted first into a fresh list. Each load method builds a
            // new collection and calls ShowWelcomeCard at once.
            InsertRecordParamList(0, tableParam);
        }

        /// <summary>
        /// The welcome card stays pinned at the top. Example: with the welcome card at index 0, a
        /// request to insert at 0 becomes an insert at 1, so the new record is the first real card.
        /// Any other index is used as given.
        /// </summary>
        private void InsertRecordParamList(int index, TableParam tableParam)
        {
            // 第一条如果是欢迎卡片，插入到第二条位置
            if (recordParamList.Count > 0 && index == 0 && recordParamList[0].IsWelcomeCard == 1)
            {
                index++;
            }
            recordParamList.Insert(index, TransExpV2<TableParam, TableParam>.Trans(tableParam));
        }
        /// <summary>
        /// 显示数据源
        /// </summary>
        private void SetDataSource()
        {
            // Both views bind to the same collection, so an insert or removal shows in the list
            // and the gallery at once.
            lstContent.ItemsSource = recordParamList;
            GalleryView.GalleryItems.ItemsSource = recordParamList;
        }

        /// <summary>
        /// 非登陆状态，显示首页
        /// </summary>
        private void SetDisplayContents()
        {
            // When logged out, the gallery is hidden behind its guide page and the plain content
            // page is shown.
            if (!isLogin)
            {
                GalleryView.GalleryBorder.Visibility = Visibility.Collapsed;
                GalleryView.GalleryGuidePage.Visibility = Visibility.Visible;
                SetGridVisibility("ContentPage");
                return;
            }
            GalleryView.GalleryBorder.Visibility = Visibility.Visible;
            GalleryView.GalleryGuidePage.Visibility = Visibility.Collapsed;
            if (recordParamList?.Count != 0)
            {
                // When the list has items, the first card is selected and its detail opened. With
                // a welcome card present, that card is the one shown.
                recordParamList[0].IsSelect = true;
                ShowRecordDetail(TransExpV2<TableParam, TableParam>.Trans(recordParamList[0]), true);
            }
            else
            {
                SetGridVisibility("ContentPage");
            }
        }

        private void SetNextCardColor(TableParam tableParam)
        {
            if (tableParam != null)
            {
                // The color index cycles through 0 to 5. Example: a newest card with index 2 gives
                // 3, and one with index 5 wraps to 0.
                cardColorIndex = tableParam.CardColorIndex + 1 > 5 ? 0 : tableParam.CardColorIndex + 1;
            }
        }

        private void RollbackGalleryCardColors()
        {
            // Steps the index back one place in the same 0 to 5 cycle. Example: 3 becomes 2, and 0
            // or any negative value becomes 5.
            cardColorIndex = cardColorIndex <= 0 ? 5 : cardColorIndex - 1;
        }

        private void SetAccountInfo(MessageAccountFun message)
        {
            Logger.Debug("SetAccountInfo transcription: start");
            // MessageAccountFun中包含UserHeadPic缓存文件路径，下次到账号管理面板收到消息MessageAccountFun时重复回调，会出现缓存文件路径与之前一致，因文件已被删除而获取不到显示
            if (accountFun.IsMessageEquals(message))
            {
                if (singleAvailableTime > 0 || mutilAvailableTime > 0)
                {
                    Logger.Debug("MessageAccountFun has been set.");
                    return;
                }
            }

            accountFun = message;
            // The lock serializes the check, read and delete of the avatar file between concurrent
            // account messages.
            lock (locker)
            {
                ImageSource source = null;
                try
                {
                    // On logout the avatar file is only removed. On login it is read into an
                    // ImageSource and then deleted, so source stays null if the file is missing or
                    // reading fails.
                    if (!message.Status)
                    {
                        if (File.Exists(message.UserHeadPic))
                        {
                            File.Delete(message.UserHeadPic);
                        }
                    }
                    else
                    {
                        if (File.Exists(message.UserHeadPic))
                        {
                            source = GetImage(message.UserHeadPic);
                            File.Delete(message.UserHeadPic);
                        }
                        else
                        {
                            Logger.Debug("SetAccountInfo userPic File not Exist.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("SetAccountInfo Exception=[" + ex.StackTrace + "]");
                }
                finally
                {
                    // The UI update is posted from finally, so it is queued even if reading or
                    // deleting the file throws. In that case it runs with a null image.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SetAccountUIInfo(message, source);
                    }));
                }
            }
        }




        private void EditTitleName_Click(object sender, RoutedEventArgs eventArgs)
        {
            if (sender == null)
            {
                Logger.Error("[EditTitleName_Click] sender is null ");
                return;
            }
            // The button sits in a StackPanel inside another StackPanel. The inner panel (the
            // title display) is hidden, and any TextBox in the outer panel becomes the editor.
            StackPanel parent = ((sender as Button).Parent as StackPanel);
            parent.Visibility = Visibility.Collapsed;
            parent = parent.Parent as StackPanel;
            foreach (var child in parent.Children)
            {
                // The editor is filled with the current title and the caret is put at the end, so
                // typing continues the existing name.
                if (child is TextBox)
                {
                    (child as TextBox).Visibility = Visibility.Visible;
                    (child as TextBox).Text = recordParam.TitleName;
                    (child as TextBox).CaretIndex = recordParam.TitleName.Length;
                    (child as TextBox).Focus();
                }
            }
        }

        private void TitleNameTextBox_LostFocus(object sender, RoutedEventArgs eventArgs)
        {
            // A blank title is not accepted: the old title is put back and focus returns, so the
            // editor stays open until a non-blank name is entered.
            if (string.IsNullOrWhiteSpace((sender as TextBox).Text))
            {
                (sender as TextBox).Text = recordParam.TitleName;
                (sender as TextBox).CaretIndex = recordParam.TitleName.Length;
                (sender as TextBox).Focus();
                return;
            }
            StackPanel parent = ((sender as TextBox).Parent as StackPanel);
            foreach (var child in parent.Children)
            {
                // Every sibling StackPanel is shown again, which restores the display panel that
                // EditTitleName_Click hid.
                if (child is StackPanel)
                {
                    (child as StackPanel).Visibility = Visibility.Visible;
                }
            }

            // LastAccessTime is updated together with the title before the record is written and
            // the list is refreshed.
            recordParam.LastAccessTime = DateTime.Now;
            recordParam.TitleName = (sender as TextBox).Text;
            dataOperationInstance.UpdateValue(recordParam);
            UpdateRecordParams();
            (sender as TextBox).Visibility = Visibility.Collapsed;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same commit path as losing focus. A null event argument is
                // passed, which TitleNameTextBox_LostFocus does not read.
                TitleNameTextBox_LostFocus(sender, null);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            // Clearing the selection, closing the popup and hiding the mask together return the
            // window to its state before the popup.
            PagCombobox.SelectedIndex = -1;
            DurationTipPopup.IsOpen = false;
            gridMasking.Visibility = Visibility.Collapsed;
        }

        private void TipStopButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            if (DurationTipPopup == null)
            {
                Logger.Error("[TipStopButton_Click] DurationTipPopup object is null");
                return;
            }
            try
            {
                DurationTipPopup.IsOpen = false;
                gridMasking.Visibility = Visibility.Collapsed;
                // DataContext carries either a string code or a TableParam. For a TableParam the
                // string cast gives null, and the flow falls through to PopupButtonType's last
                // branches.
                string type = DurationTipPopup.DataContext as string;
                // Code "2" leaves gallery mode if needed and opens the purchase page for the
                // current user, ending the handler there.
                if (!string.IsNullOrEmpty(type) && type.Equals("2"))
                {
                    if (isGalleryMode)
                    {
                        GalleryView.GalleryModeOtherView();
                    }
                    HagMainPage.MakeSureIsPurchaseView();
                    SetGridVisibility("HagHomePage");
                    HagMainPage.ShowPakckageInfo(currentUserId);
                    MallEntranceDataReporter(PackageEntrance.PE_POPUP_DIALOG_BOX);
                    return;
                }

                if (IsRealTranPage())
                {
                    StopRealTime();
                }

                //真实时翻译
                if (Local.Visibility == Visibility.Visible || //导入文件// 不会出现这种情况，录音文件
                    (recordParam.noRealTimeTransMode == 1 && nonRealModel.cancelTokenSource != null  //临时状态下从录音文件vad算法切换到离线后取消
                     && recordParam?.TextRevArray?[2] == "0" && recordParam?.TextRevArray?[3] == "0"))
                {
                    CancelStackPanel.Visibility = Visibility.Collapsed;
                    isCan = false;
                    VideoPalyFront.Media_Element.Pause();
                    if (!nonRealModel.cancelTokenSource.IsCancellationRequested)
                    {
                        nonRealModel.cancelTokenSource?.Cancel();
                    }
                    DeleteRecordParam(true, recordParam.Id);
                }

                // Records that are not real-time and are unfinished have their job cancelled but
                // are kept. When Local is visible both blocks run, and Cancel is called only while
                // no cancellation has been requested yet.
                if (Local.Visibility == Visibility.Visible || //导入文件
                    (recordParam.noRealTimeTransMode == 1 && nonRealModel.cancelTokenSource != null  //临时状态下从录音文件vad算法切换到离线后取消
                     && recordParam?.TextRevArray?[2] != "0" //不是实时模式
                     && recordParam?.TextRevArray?[3] == "0"))//未完成状态
                {
                    CancelStackPanel.Visibility = Visibility.Collapsed;
                    isCan = false;
                    VideoPalyFront.Media_Element.Pause();
                    if (!nonRealModel.cancelTokenSource.IsCancellationRequested)
                    {
                        nonRealModel.cancelTokenSource?.Cancel();
                    }
                }


                // Once playback and processing are stopped, the next view depends on the popup's
                // code.
                PopupButtonType(type);
            }
            catch (Exception ex)
            {
                Logger.Debug("[TipStopButton_Click] err occur " + ex.Message);
            }
        }

        private void PopupButtonType(string type)
        {
            // Code "0" closes the window, "1" changes the model and "nosound" rebuilds it. Any
            // other value, including null, goes to the gallery or opens the detail of the
            // TableParam held in DataContext.
            if (!string.IsNullOrEmpty(type) && type == "0")
            {
                Close();
            }
            else if (!string.IsNullOrEmpty(type) && type == "1")
            {
                ChangeModel();
            }
            else if (!string.IsNullOrEmpty(type) && type == "nosound")
            {
                UpdateModel(audioCaptureSrcW, srcLang, desLang, false, false, true);
            }
            else if (isGalleryMode)
            {
                SwitchToGalleryMode();
            }
            else
            {
                ShowRecordDetail(TransExpV2<TableParam, TableParam>.Trans((TableParam)DurationTipPopup.DataContext), true);
            }
        }

        private void NetworkTipStopButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            NetworkTipPopup.IsOpen = false;
            gridMasking.Visibility = Visibility.Collapsed;
        }

        private void ReNameCloseButton_Click(object sender, RoutedEventArgs e)
        {
            ReNamePopup.IsOpen = false;
        }

        private void RenameSureButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[RenameSureButton_Click] Start");
            // A blank name does nothing and leaves the popup open for another try.
            if (string.IsNullOrWhiteSpace(RenameTextBox.Text))
            {
                Logger.Debug("[RenameSureButton_Click] RenameText is null");
                return;
            }
            UpdateRoleInformation();
            SetEditCardForFirst();
            Logger.Debug("[RenameSureButton_Click] End.");
            bool isChecked = RenameCheckBox.IsChecked == true;
            // The reported click code follows the checkbox: checked is the batch rename, unchecked
            // is a single role change.
            DataReporter.OnBuinessClick(isChecked ?
                ClickFunctionCode.CFP_BATCH_NAME_MODIFICATION : ClickFunctionCode.CFP_CHANGE_ROLE);
        }
        /// <summary>批量替换 UI 更新角色名字</summary>
        private void UpdateRoleInformation()
        {
            // newRole is an existing role that already has the target name, or null. oldName comes
            // from the role bound to the rename border.
            UserInfo newRole = recordParam.RoleInfo.FirstOrDefault(a => a.User == RenameTextBox.Text);
            string oldName = (RenameBorder.DataContext as UserInfo).User;
            // Renaming to the same name only clears and closes the popup, with nothing persisted.
            if (RenameTextBox.Text == oldName)
            {
                Logger.Debug("[RenameSureButton_Click] oldRole is Equals RenameTextBox.Text");
                RenameTextBox.Text = "";
                ReNamePopup.IsOpen = false;
                return;
            }
            UserInfo oldRole = recordParam.RoleInfo.FirstOrDefault(a => a.User == oldName);
            if (oldRole == null)
            {
                Logger.Debug("[RenameSureButton_Click] oldRole is null");
                return;
            }

            // UpdateCache adjusts RoleInfo and returns the color that the renamed text should use.
            int color = UpdateCache(newRole, oldRole);
            // The old-to-new name mapping is kept only for a batch rename on the real-time page.
            if (RenameCheckBox.IsChecked.Value && IsRealTranPage())
            {
                UpdateMapping(oldRole, RenameTextBox.Text);
            }

            // The rename is applied to the text through the first non-null rich text box, with the
            // batch flag and the old name. The record is then written and the list refreshed.
            richTextBoxList.FirstOrDefault(a => a != null).ModifyRoleName(RenameTextBox.Text, color, RenameCheckBox.IsChecked.Value, oldName);
            dataOperationInstance.UpdateValue(recordParam);
            UpdateRecordParams();
            RenameTextBox.Text = "";
            ReNamePopup.IsOpen = false;
            // ChangeRoleSelect recomputes IsAllRoleSelect, so the check further down sees the
            // selection after the rename.
            ChangeRoleSelect();
            if (!IsRealTranPage())
            {
                // Outside the real-time page, each box is flagged and saved at once. Rows are
                // filtered again when only some roles are selected.
                foreach (var tran in richTextBoxList)
                {
                    tran.isNeedSave = true;
                    tran.SaveDocumentSync(true);
                }
                if (!recordParam.IsAllRoleSelect)
                {
                    foreach (var tran in richTextBoxList)
                    {
                        tran.RemoveRowByChangeRole(recordParam, 0);
                    }
                }
            }
        }
        /// <summary>
        /// 修改完名字后要做的
        /// </summary>
        /// <param name="role">修改成的名字</param>
        /// <param name="oldRole">修改前的名字</param>
        /// <returns>颜色ID</returns>
        private int UpdateCache(UserInfo role, UserInfo oldRole)
        {
            // The color starts as the old role's color and changes only when an existing role with
            // the new name is merged into. oldCount is how many buttons show the old name, or 0 if
            // the name is not in the dictionary.
            int color = oldRole.UserColor;
            int oldCount = 0;
            if (TransRichTextBox.roleInfoDict.GetValue(oldRole.User, out HashSet<Button> buttons))
            {
                oldCount = buttons.Count;
                Logger.Debug($"old Role Count is {oldCount}.");
            }

            // isOnlyOne is true when this is a single rename and the old name occurs on at most one
            // button. Such a rename is handled like a rename-all, and the old role is removed.
            bool isOnlyOne = !RenameCheckBox.IsChecked.Value && !(oldCount > 1);
            Logger.Debug("[RenameSureButton_Click] Rename:" + RenameTextBox.Text + ";"
                         + $"oldName{oldRole.User};oldRoleCount{oldCount};"
                         + $"IsChecked{RenameCheckBox.IsChecked};isPageOne{isOnlyOne}");

            // With an existing target role, the old role is dropped for a batch or only-one rename
            // and the target's color is used. Example: renaming A to an existing B with A on one
            // button merges into B with B's color.
            if (role != null)
            {
                if (RenameCheckBox.IsChecked.Value | isOnlyOne)
                {
                    recordParam.RoleInfo.Remove(oldRole);
                    Logger.Debug("[RenameSureButton_Click] batch modification or only one and existing.");
                }
                color = role.UserColor;
            }
            else if (RenameCheckBox.IsChecked.Value | isOnlyOne)
            {
                Logger.Debug("[RenameSureButton_Click] batch modification or only one and not existing.");
                // 如果一个都不选的话，批量名字修改时老名字不会被删除。
                recordParam.RoleInfo.Remove(oldRole);
                AddRoleInfo(RenameTextBox.Text, oldRole.UserColor, oldRole.IsSelect, 1);
            }
            else
            {
                Logger.Debug("[RenameSureButton_Click] more than one single modification and not existing.");
                // A single rename of an old name with several occurrences keeps the old role. The
                // new name is found or created with the record's all-selected state, and its color
                // is returned.
                color = GetOrCreateRole(RenameTextBox.Text, recordParam.IsAllRoleSelect, 1);
            }
            return color;
        }
        private void UpdateMapping(UserInfo oldRole, string renameText)
        {
            // The mapping is keyed by the first name, and the value is the latest name. If an
            // entry already maps to the old name, that entry is rewritten. Example: A→B exists,
            // then renaming B to C gives A→C instead of adding B→C.
            KeyValuePair<string, string> roleKV = changeAllRoles.FirstOrDefault(q => q.Value == oldRole.User);
            Logger.Debug("[RenameSureButton_Click] user:[" + oldRole.User + "] value:[" + renameText + "]");
            if (!string.IsNullOrWhiteSpace(roleKV.Key))
            {
                Logger.Debug("[RenameSureButton_Click] exites key:[" + roleKV.Key + "]");
                changeAllRoles[roleKV.Key] = renameText;
            }
            else
            {
                changeAllRoles.Add(oldRole.User, renameText);
            }
        }
        /// <summary>改变选中的角色</summary>
        private void ChangeRoleSelect()
        {
            // Replaced roles come first, then roles in name order. IsAllRoleSelect is true when
            // every role is selected, which includes an empty role list (0 equals 0).
            recordParam.RoleInfo = recordParam.RoleInfo.OrderByDescending(a => a.UserReplaced).ThenBy(a => a.User).ToList();
            recordParam.IsAllRoleSelect = recordParam.RoleInfo.FindAll(a => a.IsSelect).Count == recordParam.RoleInfo.Count;
            recordParam.SelectedRoleInfo = recordParam.RoleInfo.FindAll(a => a.IsSelect);
            recordParam.SelectCount = recordParam.SelectedRoleInfo.Count;
            // The selected names are joined with "/", for example "A/B".
            GreaterThan6RoleText.Text = string.Join("/", recordParam.SelectedRoleInfo.Select(t => t.User).ToList());

            // The cached set of checked users is refreshed only for records that already have an
            // entry.
            if (allCheckedUsers.ContainsKey(recordParam.Id))
            {
                allCheckedUsers[recordParam.Id] = recordParam.SelectedRoleInfo.Select(t => t.User).ToHashSet();
            }
        }

        private void TranscriptionWindowClosed(object sender, EventArgs e)
        {
            WindowManager.GetInstance().QuitWindow();

            Logger.Debug("Enter to TranscriptionWindowClose");
            // Audio info and documents are saved only when a record's detail is open.
            if (RecordDetail.Visibility == Visibility.Visible)
            {
                SaveRecordAudioInfo();
                foreach (var tran in richTextBoxList)
                {
                    tran.SaveDocumentSync(false);
                }
            }
            // The model is unsubscribed before it is rebuilt with the current sources and
            // languages, and the reference is then cleared.
            if (transcriptionModel != null)
            {
                transcriptionModel.UnSubscribe();
                MicOrSpeaker();
                UpdateModel(audioCaptureSrcW, srcLang, desLang, false, false, true);// 做close操作时需要将其他线程拷贝,退出时完成此操作，open时管理页面主动打开
                transcriptionModel = null;
            }
            if (updateAudioRecordTimer != null)
                updateAudioRecordTimer.Dispose();
            // Event handlers on the scroll view, the window and IPC are unhooked, and the IPC one
            // only when an IPCHelper instance exists.
            RichTextBoxScroll.ScrollChanged -= new ScrollChangedEventHandler(ScrollableControl_Scroll);
            SummaryButtonObj.QuitSummaryWindow();
            Loaded -= new RoutedEventHandler(Windows_Loaded);
            ClearRichTextBox();
            ClearBindings();
            if (IPCHelper.GetInstance() != null)
            {
                IPCHelper.GetInstance().OnRecvAccountEvent -= new IPCHelper.OnRecvAccountEventHandler(OnRecvNewFuncEvent);
            }

            WindowManager.GetInstance().QuitWindow();
            Logger.Debug("after CLOSE TranscriptionWindow ");
        }

        private void ClearRichTextBox()
        {
            foreach (var tran in richTextBoxList)
            {
                // Each rich text box is disposed before the list is emptied.
                tran.Dispose();
            }
            // SetThreadExecutionState with ES_CONTINUOUS alone clears earlier system or display
            // required flags, so the machine may sleep again.
            CommonTools.SetThreadExecutionState(ES_CONTINUOUS);
            richTextBoxList.Clear();
        }

        private void ClearBindings()
        {
            // The image list behind the combo box is emptied before the binding is dropped.
            if (PagCombobox.ItemsSource is List<ImageItem> images)
            {
                images.Clear();
            }
            PagCombobox.ItemsSource = null;
            GalleryView.PagCombobox.ItemsSource = null;
            if (this.DataContext as TableParam != null)
            {
                this.DataContext = null;
            }
            this.DataContext = null;
            if (RenameBorder.DataContext as UserInfo != null)
            {
                RenameBorder.DataContext = null;
            }
            RenameBorder.DataContext = null;
            // lstContent is bound to recordParamList, so Clear here also empties that shared
            // collection and the gallery items with it.
            if (lstContent.ItemsSource as ObservableCollection<TableParam> != null)
            {
                ((ObservableCollection<TableParam>)lstContent.ItemsSource).Clear();
            }
            lstContent.ItemsSource = null;
            GalleryView.GalleryItems.ItemsSource = null;
        }

        private void SearchClearButton_Click(object sender, RoutedEventArgs e)
        {
            // 暂时的解决方案，避免combox的ClearButton点击时录音记录窗口被选中状态为角色列表为空
            TbInput.Text = "";
        }
    }
}
