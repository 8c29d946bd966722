/*
 * Drives the transcription window's gallery and summary behaviour: switching between the gallery
 * and the record detail view, the empty-state pages, and the popups that gate a summary (another
 * summary running, app closing, no network, no times left, rights lookup failed). The
 * summary-running popup is shared by two openers: OpenSummaryRunningTips sets summaryTipsCode to 2
 * and CheckSummaryRunning sets it to 1, and SummaryRunningTip_Confirm acts on that code and then
 * resets it to 0. The non-real-time waiting indicator is started and stopped as a pair around
 * loadingTimer. UpdateLastAudioTime derives lastAudioTime from the rich text boxes in
 * richTextBoxList.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using RaldeTro.Common;
using RaldeTro.Controls;
using RaldeTro.UserControls;
using RaldeTro.Views;
using SmartAudioModelWraper;
using SmartAudioModelWraper.ObjectWrapper;
using SmartAudioModelWraper.PayMentManagerWarpper;


namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        /// <summary>
        /// 切换到画廊模式
        /// </summary>
        public void SwitchToGalleryMode()
        {
            // Login state picks the page: a logged-in user sees the gallery list and anyone else
            // sees the guide page.
            if (isLogin)
            {
                GalleryView.GalleryBorder.Visibility = Visibility.Visible;
                GalleryView.GalleryGuidePage.Visibility = Visibility.Collapsed;
            }
            else
            {
                GalleryView.GalleryBorder.Visibility = Visibility.Collapsed;
                GalleryView.GalleryGuidePage.Visibility = Visibility.Visible;
            }
            ShowSummaryButton(Visibility.Collapsed);
            GalleryViewMode.Visibility = Visibility.Visible;
            GalleryView.NoSearchPage.Visibility = Visibility.Collapsed;
            MorePopup.PlacementTarget = GalleryView.BtnMore;
            RecordDetail.Visibility = Visibility.Collapsed;
            isGalleryMode = true;
            SummaryWindow.GetInstance().HideSummaryWindow();
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_SWITCH_TO_GALLERY_VIEW);
            // Returning here skips only stopping playback, because the view switch, the flag and
            // the click report are already done.
            if (VideoPalyFront == null)
            {
                Logger.Error("VideoPlay is null.");
                return;
            }

            VideoPalyFront.StopAudioPlay();
        }

        public void SetFirstSenterce(string firstSenterce, bool edit)
        {
            // When the current record has no first sentence yet, it is set in memory only and not
            // saved. After that, a call changes it only when edit is true.
            if (string.IsNullOrEmpty(recordParam.FirstSenterce))
            {
                recordParam.FirstSenterce = firstSenterce;
                return;
            }

            if (edit)
            {
                // The cached entry with the same Id in recordParamList is updated, and then the
                // value is saved through DataSaveHelper.
                DataSaveHelper.TableParam tableParam = recordParamList.FirstOrDefault((DataSaveHelper.TableParam a) => a.Id == recordParam.Id);
                tableParam.FirstSenterce = firstSenterce;
                DataSaveHelper.GetInstance().UpdateFirstSenterce(recordParam.Id, firstSenterce);
            }
        }


        /// <summary>
        /// 返回到画廊主界面
        /// </summary>
        public void BackGallery_Click(object sender, RoutedEventArgs e)
        {
            // During real-time transcription the user must first confirm stopping it, so the view
            // is not switched directly.
            if (IsRealTranPage())
            {
                string message = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP_TRANSCRIBE_TO_DETAILS").ToString();
                string confirmButton = UITools.GetResourceValue("AVB_MESSAGE_TIPS_STOP").ToString().ToUpper();
                ShowHintPopUps(message, confirmButton, recordParam);
                Logger.Debug("RealTime is doing");
            }
            else
            {
                SwitchToGalleryMode();
            }
        }

        private void DeleteGalleryCard()
        {
            if (FeatureMgrW.IsSupportSummary() == false)
            {
                Logger.Error("Is Not SupportSummary");
                return;
            }

            // Nothing is done when summary is unsupported or no records are loaded. Otherwise the
            // empty-state pages are shown for whichever list has become empty.
            if (recordParamList.Count == 0)
            {
                return;
            }
            if (!GalleryView.GalleryItems.HasItems)
            {
                GalleryView.GalleryBorder.Visibility = Visibility.Collapsed;
                GalleryView.NoSearchPage.Visibility = Visibility.Visible;
            }
            if (!lstContent.HasItems)
            {
                // In gallery mode the window's own NoSearchPage is shown over the gallery and the
                // detail view is hidden. Outside gallery mode SetGridVisibility chooses the grid.
                if (isGalleryMode)
                {
                    GalleryViewMode.Visibility = Visibility.Visible;
                    RecordDetail.Visibility = Visibility.Collapsed;
                    NoSearchPage.Visibility = Visibility.Visible;
                    return;
                }

                SetGridVisibility("NoSearchPage");
            }
        }

        public string GetTranscriptionModelResult()
        {
            Logger.Debug("GetTranscriptionModelResult enter:");
            string text = string.Empty;
            // The text of each box is joined in list order.
            foreach (TransRichTextBox richTextBox in richTextBoxList)
            {
                text += richTextBox.GetAllText();
            }
            // \s already covers newlines and tabs, so every whitespace character is removed. For
            // example, "Hello world\n" becomes "Helloworld".
            text = Regex.Replace(text, "\\n|\\s|\\t", "");
            return text;
        }


        private void SummaryRunningTip_Confirm(object sender, RoutedEventArgs e)
        {
            Logger.Warn("[summary]summary running tips confirm code :" + summaryTipsCode);
            // Code 2 comes from OpenSummaryRunningTips and confirms with true. Code 1 comes from
            // CheckSummaryRunning, confirms with false and then closes the window.
            if (summaryTipsCode == 2)
            {
                SummaryButtonObj.SummaryRunningTip_Confirm(true);
            }
            else if (summaryTipsCode == 1)
            {
                SummaryButtonObj.SummaryRunningTip_Confirm(false);
                Close();
            }
            else
            {
                Logger.Error("summaryTipsCode is not define");
            }

            // The code is reset so a later confirm cannot act on a stale popup reason.
            SummaryRunningTipPopup.IsOpen = false;
            summaryTipsCode = 0;
            gridMasking.Visibility = Visibility.Collapsed;
        }

        private void SummaryRunningTip_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel hides only the popup and the mask. summaryTipsCode keeps its value until the
            // next opener overwrites it.
            SummaryRunningTipPopup.IsOpen = false;
            gridMasking.Visibility = Visibility.Collapsed;
        }

        public void OpenSummaryRunningTips(string runningTitleName)
        {
            summaryTipsCode = 2;
            // Literal "\n" sequences in the resource become real line breaks. Placeholder {0}
            // receives the running summary's title and {1} the current record's title.
            string source = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_OTHER_RUNNING").ToString().Replace("\\n", Environment.NewLine);
            SummaryRunningTipText.Text = string.Format(source, runningTitleName, recordParam.TitleName);
            SummaryRunningTipPopup.IsOpen = true;
            gridMasking.Visibility = Visibility.Visible;
        }

        public bool CheckSummaryRunning()
        {
            // Any nonzero result counts as running. The popup is opened and true is returned, and
            // confirming that popup closes the window.
            if (SummaryButtonObj.CheckSummaryRunning() != 0)
            {
                summaryTipsCode = 1;
                SummaryRunningTipText.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_APP_CLOSE").ToString();
                SummaryRunningTipPopup.IsOpen = true;
                gridMasking.Visibility = Visibility.Visible;
                return true;
            }

            return false;
        }

        public bool SummaryCheckNetwork()
        {
            // With no connection a tip popup is shown and false is returned, so the caller can
            // stop before starting a summary.
            if (!Utils.GetNetConStatus())
            {
                Logger.Error("[summary] summary check network false");
                string text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_OPEN_NETWORK_ERROR").ToString();
                ShowNetworkTipPopup(text);
                return false;
            }

            return true;
        }


        public void ShowSummaryButton(Visibility visibility)
        {
            // Unsupported summary forces Hidden whatever argument is passed. Hidden still keeps
            // the button's layout space, unlike Collapsed.
            if (FeatureMgrW.IsSupportSummary() == false)
            {
                Logger.Error("[summary]Is Not SupportSummary");
                SummaryButtonBox.Visibility = Visibility.Hidden;
                return;
            }
            SummaryButtonBox.Visibility = visibility;
        }

        private void ShowSummaryGuidance()
        {
            // Guidance appears only in the detail view, with the summary button showing and the
            // gallery hidden.
            if (SummaryButtonBox.IsVisible && RecordDetail.IsVisible && !GalleryViewMode.IsVisible)
            {
                SummaryButtonObj.ShowGuidance();
            }
        }

        private void ShowNonRealTimeWaiting()
        {
            // The audio duration is converted to text and parsed to a long before GetTransDuration
            // turns it into an estimate.
            long estimatedTime = nonRealModel.GetTransDuration(long.Parse(nonRealModel?.GetDurationOfAudio(recordParam.AudioPath).ToString()));
            // The estimate is clamped so Convert.ToInt32 cannot overflow. For example,
            // 3,000,000,000 becomes 2,147,483,647.
            if (estimatedTime > int.MaxValue)
            {
                estimatedTime = int.MaxValue;
            }

            // A one-element array fills the single variable in the resource template.
            int[] args = new int[1] { Convert.ToInt32(estimatedTime) };
            recordParam.EstimatedTime = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONFIRM_ESTIEATEDTIEM").ToString(), args);
            Estimated.Visibility = Visibility.Visible;
            pathLoading.Visibility = Visibility.Visible;
            // The timer runs until StopNonRealTimeWaiting stops it and collapses the indicators.
            loadingTimer.Start();
        }

        private void StopNonRealTimeWaiting()
        {
            Estimated.Visibility = Visibility.Collapsed;
            pathLoading.Visibility = Visibility.Collapsed;
            loadingTimer.Stop();
        }

        /// <summary>
        /// 获用户权益失败的创建关于功能介绍 1
        /// </summary>
        private bool GetUserRightFailed()
        {
            // The lookup counts as failed only when both values still hold int.MinValue. If just
            // one of them is set, no popup appears.
            if (singleAvailableTime == int.MinValue && mutilAvailableTime == int.MinValue)
            {
                Logger.Debug("[summary] get available duration or times failed");
                string message = UITools.GetResourceValue("AVB_MESSAGE_TIPS_ABOUT_FUNCTION_INTRODUCTION_WL").ToString();
                string text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
                ShowHintPopUps(message, text, "2");
                return true;
            }

            return false;
        }

        public void SetEditCardForFirst()
        {
            // A record is promoted only when it is not already the first card and single-card
            // display is off. Its access time is stamped, it is saved, and then the list is
            // refreshed.
            if (recordParam != null && !recordParam.isTheFirstCard && !isSingleCardDisplay)
            {
                recordParam.isTheFirstCard = true;
                recordParam.LastAccessTime = DateTime.Now;
                dataOperationInstance?.UpdateValue(recordParam);
                UpdateRecordParams();
            }
        }


        public bool NoAvailableTimes()
        {
            Logger.Debug("[summary] has available times :" + abstractAvailableTimes);
            // Only a positive count allows a summary. Zero or a negative count shows the "no times
            // left" popup and returns true.
            if (abstractAvailableTimes > 0)
            {
                return false;
            }

            string message = UITools.GetResourceValue("AVB_MESSAGE_TIPS_NO_TIMES_LEFT").ToString();
            string text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
            ShowHintPopUps(message, text, "2");
            return true;
        }

        private void ScrollToEnd(object sender, RoutedEventArgs e)
        {
            RichTextBoxScroll.ScrollToEnd();
            ToEndButton.Visibility = Visibility.Collapsed;
        }

        private void ScrollableControl_Scroll(object sender, ScrollChangedEventArgs e)
        {
            double verticalOffset = RichTextBoxScroll.VerticalOffset;
            double extentHeight = RichTextBoxScroll.ExtentHeight;
            double viewportHeight = RichTextBoxScroll.ViewportHeight;
            // The button is hidden within two viewport heights of the bottom, and always off the
            // real-time page. For example, offset 800 and viewport 200 give 1200, so it shows for
            // extent 1300 and hides for extent 1100.
            if (verticalOffset + viewportHeight * 2.0 > extentHeight || !IsRealTranPage())
            {
                ToEndButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ToEndButton.Visibility = Visibility.Visible;
            }
        }

        public void AppendText(string middleText)
        {
            // The update is queued on the UI dispatcher, so callers on other threads can use it.
            // Because the call is asynchronous, the latest queued text wins.
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                textConext.Text = middleText;
            }));
        }

        public void UpdateLastAudioTime()
        {
            // The boxes are scanned from last to first. The first box whose last audio time is
            // below int.MaxValue sets lastAudioTime to that value minus one, and the scan stops
            // there. If no box has one, it stays int.MaxValue. For example, boxes returning
            // int.MaxValue and then 5000 give 4999.
            int audioTime = int.MaxValue;
            lastAudioTime = int.MaxValue;
            for (int i = richTextBoxList.Count - 1; i >= 0; i--)
            {
                TransRichTextBox transRichTextBox = richTextBoxList[i];
                // Row indexes are refreshed for each box visited before its last audio time is
                // read.
                transRichTextBox.UpdateRowsIndexInData();
                audioTime = transRichTextBox.GetLastAudioTime();
                if (audioTime < lastAudioTime)
                {
                    lastAudioTime = audioTime - 1;
                    break;
                }
            }
        }
    }
}
