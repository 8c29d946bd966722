/*
 * Drives live transcription for a TranscriptionWindow. Start and Stop wrap the base recognizer
 * with INITING, RUNNING, UNINITING and STOP states, and results are acted on only while RUNNING
 * with a window set. Partial results are appended to the window, while a "final" result sends the
 * window an empty string and hands the text, speaker and speech times to RealTimeAsrDataProcess.
 * When a second audio path was set, Stop combines the two files afterwards and clears both paths.
 */
using RaldeTro.Common;
using RaldeTro.DataProcessModel;
using System;
using System.Collections.Generic;
using static RaldeTro.DataProcessModel.RealTimeAsrDataProcess;

namespace RaldeTro.Model
{
    internal class TranscriptionModel : BusinessModelBase
    {
        /// <summary>
        /// Set through SetWindow; while null, results are dropped and errors are only reported.
        /// </summary>
        TranscriptionWindow window;
        private string tempFinalResult = string.Empty;
        private string audioPathConcat = string.Empty;
        private string audioPath = "";
        /// <summary>
        /// Compared with ordinary string equality, so the type must match "final" exactly, case
        /// included.
        /// </summary>
        private readonly string finalType = "final";

        public override BusinessId Bid
        {
            get { return BusinessId.TRANSCRIPTION; }
        }

        /// <summary>
        /// 语音信息大模型收集
        /// </summary>
        /// <param name="result"></param>
        public override void OnResult(SmartAudioModelWraper.RecognizeResultW result)
        {
            Logger.Debug("[TranscriptionModel], Result call back");
            if (window == null)
            {
                Logger.Warn("[TranscriptionModel] window is null");
                return;
            }

            // Also drops results that come during INITING, since RUNNING is set only after
            // base.Start returns.
            if (GetRunningState() != RunningState.RUNNING)
            {
                Logger.Warn("[TranscriptionModel] state is not running");
                return;
            }

            var asrType = result.GetAsrType();
            if (asrType.Equals(finalType))
            {
                window.AppendText("");

                RealTimeAsrDataProcess.GetInstance().ProductRecongizeInfoToList(result.GetResult(), result.GetAsrType(), result.GetSpeaker(), result.GetStartSpeech(), result.GetEndSpeech()); 
            }
            else
            {
                window.AppendText(result.GetResult());
            }
        }

        /// <summary>
        /// Audio levels are not used beyond the null check.
        /// </summary>
        public override void OnAudioSample(float value)
        {
            if (window == null)
            {
                Logger.Warn("[TranscriptionModel] window is null");
                return;
            }
        }

        public override void OnError(int businessErr, int winErr)
        {
            if (GetRunningState() != RunningState.RUNNING)
            {
                Logger.Warn("[TranscriptionModel] state is not running");
                return;
            }
            // Errors are reported even without a window, but only while RUNNING.
            DataReporter.OnError(businessErr, winErr);
            if (window != null)
            {
                window.ErrorOccur(businessErr, winErr, true);
            }
        }

        public void SetWindow(TranscriptionWindow value)
        {
            window = value;
        }

        /// <summary>
        /// Returns 0 without restarting when already starting or running. The state becomes RUNNING
        /// whatever base.Start returns, so the caller must check the returned code.
        /// </summary>
        public override long Start()
        {
            if (GetRunningState() == RunningState.RUNNING || GetRunningState() == RunningState.INITING)
            {
                Logger.Warn("[TranscriptionModel] state is not running or initing");
                return 0;
            }
            SetRunningState(RunningState.INITING);
            long ret = base.Start();
            SetRunningState(RunningState.RUNNING);
            return ret;
        }

        public override long Stop()
        {
            if (GetRunningState() == RunningState.NOT_RUNNING || GetRunningState() == RunningState.UNINITING)
            {
                Logger.Warn("[TranscriptionModel] state is not running or initing");
                return 0;
            }
            SetRunningState(RunningState.UNINITING);
            tempFinalResult = string.Empty;
            long ret = base.Stop();
            SetRunningState(RunningState.STOP);
            // Combining waits until after base.Stop and the STOP state; an empty concat path skips
            // it and leaves audioPath as it was set.
            if (!audioPathConcat.Equals(string.Empty))
            {
                // 合并前次语音
                ConcatAudio();
                audioPath = string.Empty;
                audioPathConcat = string.Empty;
            }
            return ret;
        }
        /// <summary>
        /// Must be called before Stop for the two files to be combined when the run stops.
        /// </summary>
        public void SetAudioPathConcat(string audioPath, string audioPathConcat)
        {
            this.audioPathConcat = audioPathConcat;
            this.audioPath = audioPath;
        }

        /// <summary>
        /// The paths are passed in the order audioPath, audioPathConcat; a failed combine is only
        /// logged, and Stop clears the paths either way.
        /// </summary>
        private void ConcatAudio()
        {
            List<string> filePaths = new List<string>();
            filePaths.Add(audioPath);
            filePaths.Add(audioPathConcat);
            bool result = CombineFile.Combine(filePaths);
            if (result == false)
            {
                Logger.Error("Combine errot");
            }
        }
    }
}
