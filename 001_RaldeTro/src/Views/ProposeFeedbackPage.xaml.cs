/*
 * A feedback window that exists as a single shared instance. Checkboxes grouped by their Tag build
 * up a per-tag, '#'-joined list of chosen labels, and that list enables or disables the submit
 * button. Submitting flattens the choices into one string and uploads it with the typed text on a
 * background thread, and the result goes back to SummaryWindow. The window is centred over
 * SummaryWindow and owned by the transcription window; closing it clears the shared instance so
 * the next GetInstance builds a new one.
 */
using RaldeTro.Common;
using RaldeTro.ParseHagData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace RaldeTro.Views
{
    /// <summary>
    /// ProposeFeedbackPage.xaml 的交互逻辑
    /// </summary>
    public partial class ProposeFeedbackPage : Window
    {
        /// <summary>
        /// Maps a checkbox Tag to the '#'-joined Content of its checked boxes; unchecking only
        /// blanks text, so values can keep stray '#' separators.
        /// </summary>
        private Dictionary<string, string> dictMap = new Dictionary<string, string>();
        private List<string> chooseList = new List<string>();
        /// <summary>
        /// Guards lazy creation of the shared instance in GetInstance.
        /// </summary>
        private static Object locker = new Object();

        /// <summary>
        /// Bound as the DataContext; CheckBox_Click reads its one flag to tell whether the click
        /// checked or unchecked a box, so every checkbox shares it.
        /// </summary>
        public class ContentCheck : INotifyPropertyChanged
        {
            #region IsContentChecked
            private bool isContentChecked;
            public bool IsContentChecked
            {
                get { return isContentChecked; }
                set
                {
                    isContentChecked = value;
                    OnPropertyChanged("IsContentChecked");
                }
            }
            #endregion

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string property)
            {
                if (PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private ContentCheck contentCheck = new ContentCheck();

        private static ProposeFeedbackPage proposeFeedbackPage = null;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both passed the outer test from creating two windows.
        /// </summary>
        public static ProposeFeedbackPage GetInstance()
        {
            if (proposeFeedbackPage == null)
            {
                lock (locker)
                {
                    if (proposeFeedbackPage == null)
                    {
                        proposeFeedbackPage = new ProposeFeedbackPage();
                    }
                }
            }
            return proposeFeedbackPage;
        }

        /// <summary>
        /// Only GetInstance creates instances.
        /// </summary>
        ProposeFeedbackPage()
        {
            InitializeComponent();
            this.DataContext = contentCheck;
        }

        /// <summary>
        /// Returns after logging, without showing anything, if either parent window is missing.
        /// </summary>
        public void SetParentShowFouse()
        {
            SummaryWindow currentWindow = SummaryWindow.GetInstance();
            if (currentWindow == null)
            {
                Logger.Error("currentWindow is null");
                return;
            }
            TranscriptionWindow transcriptionWindow = currentWindow.GetTranscriptionWindow();
            if (transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }
            // Centres horizontally, e.g. parent Left 100, Width 800 and this Width 400 give Left
            // 100 + 200 = 300.
            GetInstance().Left = currentWindow.Left + (currentWindow.Width - Width) / 2;
            // Shown before the handle is read, because WindowInteropHelper has no window handle
            // until the window has been shown.
            GetInstance().Show();
            // In Win32, index -8 of SetWindowLong is the owner-window slot, so this makes the
            // transcription window its owner.
            ApiWraper.SetWindowLong(new WindowInteropHelper(GetInstance()).Handle, -8, new WindowInteropHelper(transcriptionWindow).Handle);
            GetInstance().Top = currentWindow.Top +  (currentWindow.Height - Height) / 2;
        }

        public void CancelAbout_Click(object sender, MouseButtonEventArgs e)
        {
            SummaryWindow currentWindow = SummaryWindow.GetInstance();
            if (currentWindow == null)
            {
                Logger.Error("currentWindow is null");
                return;
            }
            // Hides instead of closing, so the shared instance and its choices remain for the next
            // show.
            Hide();
            ApiWraper.SetFocus(new WindowInteropHelper(currentWindow).Handle);
        }

        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Warn("Closing proposeFeedbackPage Window");
            // Closing or Closed clears the shared instance, so a closed window is never handed out
            // again.
            proposeFeedbackPage = null;
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Logger.Warn("Closed proposeFeedbackPage Window");
            proposeFeedbackPage = null;
        }

        private void FeedbackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // E.g. {"A":"x#y", "B":"#"} gives "A&x#y-"; B is skipped because trimming '#' leaves
            // it empty.
            string chooseContent = "";
            foreach (var iter in dictMap)
            {
                var content = iter.Value.Trim(new char[] { '#' });
                if (content != "")
                {
                    chooseContent += iter.Key + "&" + content;
                    chooseContent += "-";
                }
            }
            Logger.Debug("chooseContent:"+ chooseContent);
            // Read here on the UI thread, because the TextBox cannot be read from the worker
            // thread.
            string inputContent = DetailedText.Text; 

            new Thread(new ThreadStart(() =>
            {
                Boolean isSuccess = HagProcess.GetInstance().UploadUserFeedbackInfo(chooseContent, inputContent);
                // Runs on the worker thread after this window has already closed.
                SummaryWindow.GetInstance().SummaryFeedCallBack(isSuccess);
            })).Start();
            this.Close();
        }

        private void FeedbackCloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            string tag = (string)checkBox.Tag;
            string content = (string)checkBox.Content;
            string mapValue = "";
            bool isEnabel = false;
            // On a check the label is appended to its tag's list; on an uncheck it is removed and
            // the button state is worked out again.
            if (contentCheck.IsContentChecked)
            {
                if (!dictMap.ContainsKey(tag))
                {
                    mapValue = content;
                    dictMap.Add(tag, mapValue);
                }
                else
                {
                    mapValue = dictMap[tag] + "#" + content;
                    dictMap[tag] = mapValue;
                }

                SetButtonEnable(true);
            }
            else
            {
                if (dictMap.ContainsKey(tag))
                {
                    // Replace removes every occurrence of the label, e.g. "x#y" minus "x" gives
                    // "#y", which still counts as a choice.
                    string retMapValue = dictMap[tag].Replace(content, "");
                    dictMap[tag] = retMapValue;
                }

                foreach (var iter in dictMap)
                {
                    var res = iter.Value.Trim(new char[] { '#' });
                    if (res != "")
                    {
                        isEnabel = true;
                    }
                }

                SetButtonEnable(isEnabel);
            }
        }

        private void SetButtonEnable(bool isEnabled)
        {
            feedbackButton.IsEnabled = isEnabled;
            // A disabled button is dimmed to 40% opacity.
            feedbackButton.Opacity = isEnabled ? 1.0 : 0.4;
        }
    }
}
