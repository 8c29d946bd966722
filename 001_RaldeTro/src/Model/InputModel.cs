/*
 * Sends recognised or translated speech to the user's input through an input state manager, on top
 * of the shared recognition engine. Start brings up the engine and then the manager, whose key and
 * mouse events reset the typed-text tracking. Stop tears them down in reverse and, if anything was
 * typed, sends one trailing space. Each result is handled on the dispatcher, where partial results
 * arriving within 300 ms of the last handled one are dropped. Each handled result is typed as a
 * correction of the previous partial, giving a back length and the changed tail.
 */
using RaldeTro.Common;
using RaldeTro.Constant;
using SmartAudioModelWraper;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RaldeTro.Model
{
    class InputModel : BusinessModelBase
    {
        private InputStateMgrW inputStateMgr;
        private InputWindow parent;

        /// <summary>
        /// Text of the last partial result already typed; empty means the next result is typed
        /// whole. It is cleared by final results, key presses, mouse clicks and Stop.
        /// </summary>
        private string lastMsg = string.Empty;
        /// <summary>
        /// Starts at today's midnight, so the first gap is long and passes the 300 ms filter.
        /// </summary>
        private DateTime lastMsgTime = DateTime.Today;
        private readonly int intervalTime = 300;
        /// <summary>
        /// Static, so all instances share it, and only the first result after the type is loaded
        /// bypasses the 300 ms filter.
        /// </summary>
        private static bool isFirstInput = true;

        /// <summary>
        /// Set once a result has been typed. It makes Stop send the trailing space and is reset by
        /// Stop.
        /// </summary>
        private bool isAlreadyInputWords = false;

        public override BusinessId Bid
        {
            get { return BusinessId.INPUT; }
        }
        /// <summary>
        /// OnResult drops every result while this is null.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispacher { get; set; }
        /// <summary>
        /// INITING guards against re-entry. On any failure the start is still reported, with its
        /// error code, and the state goes back to STOP so a later Start tries again.
        /// </summary>
        public override long Start()
        {
            if (GetRunningState() == RunningState.RUNNING || GetRunningState() == RunningState.INITING)
            {
                return 0;
            }
            SetRunningState(RunningState.INITING);
            long errCode = base.Start();
            if (errCode != 0)
            {
                Logger.Warn("[input] Start recognize failed, errCode " + errCode);
                DataReporter.OnStart(BusinessId.INPUT, RecognizeParams.GetSrcLan(), RecognizeParams.GetTargetLan(),
                            RecognizeParams.GetCaptureSrc(), errCode);
                SetRunningState(RunningState.STOP);
                return errCode;
            }
            if (inputStateMgr == null)
            {
                // The manager is created once and kept across restarts, so its handlers are
                // attached only once.
                inputStateMgr = InputStateMgrW.Create();
                inputStateMgr.OnMouseClick += InputStateMgr_OnMouseClick;
                inputStateMgr.OnKeyDown += InputStateMgr_OnKeyDown;
            }
            errCode = inputStateMgr.Start();
            if (errCode != 0)
            {
                Logger.Warn("[input] Start stateMgr failed, errCode " + errCode);
                // The engine is stopped again, so a failed manager start leaves nothing running.
                base.Stop();
                DataReporter.OnStart(BusinessId.INPUT, RecognizeParams.GetSrcLan(), RecognizeParams.GetTargetLan(),
                            RecognizeParams.GetCaptureSrc(), errCode);
                SetRunningState(RunningState.STOP);
                return errCode;
            }
            // On success the start is reported with errCode 0.
            DataReporter.OnStart(BusinessId.INPUT, RecognizeParams.GetSrcLan(), RecognizeParams.GetTargetLan(),
                            RecognizeParams.GetCaptureSrc(), errCode);
            SetRunningState(RunningState.RUNNING);
            return 0;
        }
         
        public override long Stop()
        {
            if (GetRunningState() == RunningState.STOP ||
                GetRunningState() == RunningState.UNINITING)
            {
                return 0;
            }

            SetRunningState(RunningState.UNINITING);

            // The manager is stopped first. The trailing space still goes out through it
            // afterwards, but only when this session typed something.
            if (inputStateMgr != null)
            {
                Logger.Warn("[input] capturer or stateMgr is null");
                lastMsg = string.Empty;

                long errStopState = inputStateMgr.Stop();
                if (errStopState != 0)
                {
                    Logger.Warn("[input] Stop stateMgr failed, errCode " + errStopState);
                }

                if (isAlreadyInputWords)
                {
                    Logger.Debug("[Input][OnResult] Before Stop input space.");
                    inputStateMgr.ToUserInput(" ");
                    isAlreadyInputWords = false;
                }
            }

            // An engine stop error is only logged, and Stop still returns 0 and ends in STOP.
            long errCode = base.Stop();
            if (errCode != 0)
            {
                Logger.Warn("[input] Stop recognize failed, errCode " + errCode);
            }
            DataReporter.OnStop(BusinessId.INPUT);
            SetRunningState(RunningState.STOP);
            return 0;
        }
        public void UnSubscribeInputMgr()
        {
            if (inputStateMgr != null)
            {
                inputStateMgr.OnMouseClick -= InputStateMgr_OnMouseClick;
                inputStateMgr.OnKeyDown -= InputStateMgr_OnKeyDown;
            }
        }

        public void SetParent(InputWindow value)
        {
            parent = value;
        }
        public override void OnAudioSample(float value)
        {
            if (parent == null)
            {
                return;
            }
            parent.OnAudioSample(value);
        }
        public override void OnError(int businessErr, int winErr)
        {
            // Errors during or after a stop are neither reported nor shown.
            if (GetRunningState() == RunningState.STOP ||
                GetRunningState() == RunningState.UNINITING)
            {
                return;
            }
            DataReporter.OnError(businessErr, winErr);
            if (parent != null)
            {
                parent.ErrorOccur(businessErr, winErr, true);
            }
        }
        public override void OnResult(RecognizeResultW result)
        {
            // Without the manager or the dispatcher, the result is lost, not queued.
            if (inputStateMgr == null || Dispacher == null)
            {
                Logger.Warn("inputStateMgr or Dispacher is null");
                return;
            }
            /* 处理接口入口 */
            Dispacher.InvokeAsync(delegate ()
            {
                DateTime currentMsgTime = DateTime.Now;
                TimeSpan gapValue = currentMsgTime - lastMsgTime;
                // A partial arriving 200 ms after the last handled one is skipped, one arriving
                // after 350 ms is typed, and a final is always typed.
                if (!isFirstInput && gapValue < new TimeSpan(0, 0, 0, 0, intervalTime) && !result.IsFinal())
                {
                    Logger.Debug("[input] do not need to dealwith");
                    return;
                }
                lastMsgTime = DateTime.Now;
                string resultString;
                if (!parent.isTranslate)
                {
                    resultString = result.GetResult();
                }
                else
                {
                    resultString = result.GetTranslatedResult();
                }
                if (isFirstInput)
                {
                    Logger.Debug("SA_Performance: output result to userInput");
                    isFirstInput = false;
                }
                // With a previous partial on screen, only the difference is passed: the number of
                // characters to back over and the new tail.
                if (lastMsg != string.Empty)
                {
                    string strDiffMsg = string.Empty;
                    uint backLength = GetDiffMsg(lastMsg, resultString, out strDiffMsg);
                    Logger.Debug("[Input][OnResult] get back length " + backLength + ";DiffMsg " + strDiffMsg);
                    inputStateMgr.ToUserInput(backLength, strDiffMsg);
                }
                else
                {
                    Logger.Debug("[Input][OnResult] lastMsg is null.");
                    inputStateMgr.ToUserInput(resultString);
                }
                isAlreadyInputWords = true;
                // A final clears lastMsg so the next sentence starts fresh. A partial keeps it for
                // the next diff.
                if (!result.IsFinal())
                {
                    Logger.Debug("[Input][OnResult] set lastMsg.");
                    lastMsg = resultString;
                }
                else
                {
                    lastMsg = string.Empty;
                }

                return;

            });
        }
        /// <summary>
        /// Any key press clears lastMsg while running, so the next result is typed whole instead of
        /// as a diff.
        /// </summary>
        private void InputStateMgr_OnKeyDown(ushort keyCode)
        {
            if (GetRunningState() != RunningState.RUNNING || Dispacher == null)
            {
                return;
            }
            Logger.Debug("[Input] on keyDown. Before clear lastMsg.");
            lastMsg = string.Empty;
        }
        /// <summary>
        /// A mouse click does the same as a key press.
        /// </summary>
        private void InputStateMgr_OnMouseClick(ushort mouseEventCode)
        {
            if (GetRunningState() != RunningState.RUNNING || Dispacher == null)
            {
                return;
            }
            Logger.Debug("[Input] on mouse click. Before clear lastMsg.");
            lastMsg = string.Empty;
        }
        /// <summary>
        /// Finds the common prefix of the two strings, returns how many characters of preMsg lie
        /// past it, and outputs the rest of currentMsg. For example "hello wor" to "hello world"
        /// gives 0 and "ld", and "abcd" to "abxy" gives 2 and "xy". An empty currentMsg gives the
        /// whole preMsg length and "".
        /// </summary>
        private uint GetDiffMsg(string preMsg, string currentMsg, out string diffMsg)
        {
            diffMsg = string.Empty;
            if (preMsg == string.Empty)
            {
                Logger.Debug("[Input] preMsg is empty.");
                return 0;
            }
            if (currentMsg == string.Empty)
            {
                Logger.Warn("[Input] currentMsg is empty.");
                return (uint)preMsg.Length;
            }
            int preMsgLength = preMsg.Length;
            int currentMsgLength = currentMsg.Length;
            int loopCount = Math.Min(preMsgLength, currentMsgLength);
            int equalWordsIndex = loopCount;
            int backLength;
            for (int loopIndex = 0; loopIndex < loopCount; loopIndex++)
            {
                if (preMsg[loopIndex] != currentMsg[loopIndex])
                {
                    equalWordsIndex = loopIndex;
                    break;
                }
            }
            backLength = preMsgLength - equalWordsIndex;
            // When currentMsg is a prefix of preMsg, nothing new is typed: "abc" to "ab" gives 1
            // and "".
            if (equalWordsIndex >= currentMsgLength)
            {
                diffMsg = "";
            }
            else
            {
                diffMsg = currentMsg.Remove(0, equalWordsIndex);
            }
            return (uint)backLength;
        }
    }
}
