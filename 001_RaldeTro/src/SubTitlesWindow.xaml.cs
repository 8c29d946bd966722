using System;
using System.Windows;
using RaldeTro.Common;
using RaldeTro.Model;
using SmartAudioModelWraper;

namespace RaldeTro
{
    /// <summary>
    /// 实时字幕：识别电脑正在播放的声音，显示当前句和上一句，可另存为文本。
    /// </summary>
    public partial class SubTitlesWindow : WindowBase
    {
        /// <summary>
        /// True shows the translation instead of the recognized text; read by SubtitlesModel for
        /// each result.
        /// </summary>
        public bool isTranslate = false;
        private SubtitlesModel subtitlesModel;
        private long currentSentenceId;

        public SubTitlesWindow()
        {
            InitializeComponent();
            ModeSwitch.SetSwitchMenu("subtitle");
        }

        /// <summary>
        /// Called by WindowManager after Show: Save As starts from an empty text and recognition of
        /// what the computer plays starts.
        /// </summary>
        public override bool Start()
        {
            FileSaveAsModel.ReSetDoc();
            subtitlesModel = new SubtitlesModel();
            subtitlesModel.SetWindow(this);
            long errCode = BusinessMgr.GetInstance().StartModel(subtitlesModel, isTranslate, AudioCaptureSrcW.SOURCE_SPEAKER_ID);
            if (errCode != 0)
            {
                Utils.ParseAudioErr(errCode, out int businessErr, out int winErr);
                ErrorOccur(businessErr, winErr, true);
                return false;
            }
            return true;
        }

        public override bool IsRunning()
        {
            return subtitlesModel != null && subtitlesModel.GetRunningState() == BusinessModelBase.RunningState.RUNNING;
        }

        /// <summary>
        /// Stops recognition, then lets WindowManager close the window. WindowManager calls it with
        /// (null, null).
        /// </summary>
        public void CloseAISublineButtonClick(object sender, RoutedEventArgs e)
        {
            if (subtitlesModel != null)
            {
                BusinessMgr.GetInstance().CloseModel(subtitlesModel);
                subtitlesModel = null;
            }
            ModeSwitch.UnRegisterCallBack();
            WindowManager.GetInstance().QuitWindow();
        }

        /// <summary>
        /// Saves the finished sentences and the one on screen.
        /// </summary>
        private void SaveAsButtonClick(object sender, RoutedEventArgs e)
        {
            FileSaveAsModel.OutputFile(CurrentSentence.Text, currentSentenceId);
        }

        /// <summary>
        /// Errors from the engine arrive with needStop true (also (4, 4) after the last result):
        /// recognition is stopped and the codes are shown until the window closes.
        /// </summary>
        public void ErrorOccur(int businessErr, int winErr, bool needStop)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (needStop)
                {
                    subtitlesModel?.Stop();
                }
                ErrorTip.ShowMessage(businessErr + ":" + winErr);
                ErrorTip.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// 音量（0 到 1），来自识别引擎的线程。
        /// </summary>
        public void AddSample(float value)
        {
            Dispatcher.BeginInvoke(new Action(() => VoiceLevel.Value = value));
        }

        public void SetLastSentence(string text)
        {
            Dispatcher.BeginInvoke(new Action(() => LastSentence.Text = text));
        }

        public void SetText(string text, long sentenceId)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CurrentSentence.Text = text;
                currentSentenceId = sentenceId;
            }));
        }
    }
}
