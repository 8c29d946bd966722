/*
 * Shows live recognition or translation as subtitles in a window and mirrors each result to
 * FileSaveAsModel. A partial result replaces the current line. Finals are queued in
 * tempFinalResult and moved to the window's last-sentence area when the next partial arrives.
 * DealHeader cleans text before display. Start and Stop wrap the base engine start and stop with
 * running-state changes and data reports.
 */
using System;
using RaldeTro.Common;
using SmartAudioModelWraper;

namespace RaldeTro.Model
{
    class SubtitlesModel : BusinessModelBase
    {
        /// <summary>
        /// Final sentences not yet moved to the last-sentence area, joined by "\r". It is emptied
        /// when handed over and on Stop.
        /// </summary>
        private string tempFinalResult = string.Empty;
        private SubTitlesWindow window;
        public override BusinessId Bid
        {
            get { return BusinessId.SUBTITLES; }
        }
        public override void OnResult(RecognizeResultW result)
        {
            if (window == null)
            {
                return;
            }
            // Results arriving outside RUNNING are dropped, including during start and stop.
            if (GetRunningState() != RunningState.RUNNING)
            {
                return;
            }
            //识别语言
            if (!window.isTranslate) 
            {
                // Every result's cleaned text goes to WriteCurrentText. Only finals go to
                // WriteInText, and they go with the raw text.
                FileSaveAsModel.WriteCurrentText(DealHeader(result.GetResult()));
                if (result.IsFinal())
                {
                    window.SetText(DealHeader(result.GetResult()), result.GetSentenceId());
                    SetTempResult(DealHeader(result.GetResult()));
                    FileSaveAsModel.WriteInText(result.GetResult(), result.GetSentenceId());
                }
                else
                {
                    GetTempResult(); 
                    window.SetText(DealHeader(result.GetResult()), result.GetSentenceId());
                }
            }
            else //翻译语言
            {
                FileSaveAsModel.WriteCurrentText(DealHeader(result.GetTranslatedResult()));
                if (result.IsFinal())
                {
                    // In translation mode, a final clears the current line. The sentence appears
                    // only once the next partial moves it to the last-sentence area.
                    window.SetText(string.Empty, result.GetSentenceId());
                    SetTempResult(DealHeader(result.GetTranslatedResult()));
                    FileSaveAsModel.WriteInText(result.GetTranslatedResult(), result.GetSentenceId());
                }
                else
                {
                    GetTempResult();
                    window.SetText(DealHeader(result.GetTranslatedResult()), result.GetSentenceId());
                }
            }
            if (result.IsLast())
            {
                OnError(4, 4);    // 临时增加的反馈，以便触发UI消息
            }
        }
        /// <summary>
        /// For example "A" and then "B" gives "A\rB".
        /// </summary>
        public void SetTempResult(string tempResult)
        {
            if (tempFinalResult != string.Empty)
            {
                tempFinalResult = tempFinalResult + "\r" + tempResult;
            }
            else
            {
                tempFinalResult = tempResult;
            }
        }
        /// <summary>
        /// Hands the queued finals to SetLastSentence and empties the queue. It does nothing when
        /// the queue is empty.
        /// </summary>
        public void GetTempResult()
        {
            if(tempFinalResult != string.Empty)
            {
            window.SetLastSentence(tempFinalResult);
            tempFinalResult = string.Empty;
            }
        }
        /// <summary>
        /// For example "[wait]" gives "", ",hi" gives "hi", and "" stays "". Only one leading
        /// punctuation mark is removed, so ",,hi" gives ",hi".
        /// </summary>
        public string DealHeader(string str)
        {
            if(str != string.Empty)
            {
            if (str[0].Equals('[') && str[str.Length - 1].Equals(']')) //  [Paging  ...  ]   [wait] ...  [R]   只含有[]， 会有中括号，直接返回空
                {
                    return string.Empty;
                }
            //以标点符号开头，去掉第一个标点符号
            if (Char.IsPunctuation(str[0]))
            {
                return str.Remove(0, 1);
            }
            }
            return str;
        }

        public override void OnAudioSample(float value)
        {
            if (window == null)
            {
                return;
            }
            window.AddSample(value);
        }
        /// <summary>
        /// Errors are reported only while RUNNING, so errors during start or stop are ignored.
        /// </summary>
        public override void OnError(int businessErr, int winErr)
        {
            if (GetRunningState() != RunningState.RUNNING)
            {
                return;
            }
            DataReporter.OnError(businessErr, winErr);
            if (window != null)
            {
                window.ErrorOccur(businessErr, winErr,true);
            }
        }

        public void SetWindow(SubTitlesWindow value)
        {
            window = value;
        }

        /// <summary>
        /// A failed base start goes back to STOP, so a later Start tries again, and its error code
        /// is returned.
        /// </summary>
        public override long Start()
        {
            if (GetRunningState() == RunningState.RUNNING || GetRunningState() == RunningState.INITING)
            {
                return 0;
            }
          
            SetRunningState(RunningState.INITING);
            long errCode = base.Start();
            
            // The start is reported with its code, whether it succeeded or failed.
            DataReporter.OnStart(Bid, recParams.GetSrcLan(), recParams.GetTargetLan(),
                            recParams.GetCaptureSrc(), errCode);
            SetRunningState(errCode == 0 ? RunningState.RUNNING : RunningState.STOP);
            return errCode;
        }

        public override long Stop()
        {
            if (GetRunningState() == RunningState.STOP ||
                GetRunningState() == RunningState.UNINITING)
            {
                return 0;
            }
            SetRunningState(RunningState.UNINITING);
            // Queued finals are dropped so they do not appear after a restart.
            tempFinalResult = string.Empty;
            // The base stop returns 0 in every case, so this Stop does too.
            long errCode = base.Stop();
            DataReporter.OnStop(Bid);
            SetRunningState(RunningState.STOP);
            return errCode;
        }
    }
}
