using System;
using System.Windows;
using RaldeTro.Common;
using RaldeTro.Model;
using SmartAudioModelWraper;

namespace RaldeTro
{
    /// <summary>
    /// 语音输入：把麦克风里的话识别出来，输入到当前有焦点的程序。窗口显示时不抢焦点。
    /// </summary>
    public partial class InputWindow : WindowBase
    {
        /// <summary>
        /// True types the translation instead of the recognized text; read by InputModel for each
        /// result.
        /// </summary>
        public bool isTranslate = false;
        private InputModel inputModel;

        public InputWindow()
        {
            InitializeComponent();
            ModeSwitch.SetSwitchMenu("input");
        }

        /// <summary>
        /// Called by WindowManager after Show: recognition of the microphone starts.
        /// </summary>
        public override bool Start()
        {
            inputModel = new InputModel();
            inputModel.SetParent(this);
            inputModel.Dispacher = Dispatcher;
            long errCode = BusinessMgr.GetInstance().StartModel(inputModel, isTranslate, AudioCaptureSrcW.SOURCE_MIC_ID);
            if (errCode != 0)
            {
                Utils.ParseAudioErr(errCode, out int businessErr, out int winErr);
                ErrorOccur(businessErr, winErr, false);
                return false;
            }
            return true;
        }

        public override bool IsRunning()
        {
            return inputModel != null && inputModel.GetRunningState() == BusinessModelBase.RunningState.RUNNING;
        }

        /// <summary>
        /// Stops recognition and typing, then lets WindowManager close the window. WindowManager
        /// calls it with (null, null).
        /// </summary>
        public void CloseMenuButtonClick(object sender, RoutedEventArgs e)
        {
            if (inputModel != null)
            {
                BusinessMgr.GetInstance().CloseModel(inputModel);
                inputModel.UnSubscribeInputMgr();
                inputModel = null;
            }
            ModeSwitch.UnRegisterCallBack();
            WindowManager.GetInstance().QuitWindow();
        }

        /// <summary>
        /// Errors from the engine arrive with needStop true: recognition is stopped and the codes
        /// are shown until the window closes.
        /// </summary>
        public void ErrorOccur(int businessErr, int winErr, bool needStop)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (needStop)
                {
                    inputModel?.Stop();
                }
                ErrorTip.ShowMessage(businessErr + ":" + winErr);
                ErrorTip.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// 音量（0 到 1），来自识别引擎的线程。
        /// </summary>
        public void OnAudioSample(float value)
        {
            Dispatcher.BeginInvoke(new Action(() => VoiceLevel.Value = value));
        }
    }
}
