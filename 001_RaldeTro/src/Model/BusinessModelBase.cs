/*
 * Wraps one audio recognition engine for a business mode. Start creates the engine on first use
 * and hooks its result, error and sample events. It then applies the current recognize params,
 * starts recognition and, when capture is enabled, starts audio capture. Engine events come back
 * through private handlers; each takes its own lock and forwards to the abstract OnResult, OnError
 * and OnAudioSample that subclasses implement. Stop and Dispose undo the start, stopping capture
 * before recognition. The running state is only stored here, and subclasses set and check it
 * around their own Start and Stop.
 */
using System;
using RaldeTro.Common;
using RaldeTro.Constant;
using SmartAudioModelWraper;

namespace RaldeTro.Model
{
    abstract class BusinessModelBase : IBusinessModel, IDisposable
    {
        /// <summary>
        /// NOT_RUNNING shares the value 0 with STOP, so both names compare equal, and a new
        /// instance starts in STOP because the field defaults to 0.
        /// </summary>
        public enum RunningState
        {
            STOP = 0,
            INITING,
            RUNNING,
            UNINITING,
            NOT_RUNNING = STOP
        }

        /// <summary>
        /// Null until the first start. It is then created once and reused by every later start, and
        /// Dispose sets it back to null.
        /// </summary>
        protected AudioRecEngineW recognizer;
        public abstract BusinessId Bid { get; }
        public abstract void OnResult(RecognizeResultW result);
        public abstract void OnAudioSample(float value);
        public abstract void OnError(int businessErr, int winErr);
        private RunningState runningState;
        protected AudioRecParamsW recParams = new AudioRecParamsW();
        /// <summary>
        /// Before the engine exists, setting params only stores them, and InnerStart applies them
        /// on the next start. Once the engine exists, they are pushed to it at once.
        /// </summary>
        public AudioRecParamsW RecognizeParams
        {
            get { return recParams; }
            set
            {
                recParams = value;
                if (recognizer != null)
                {
                    recognizer.SetAudioRecognizeParams(recParams);
                }
            }
        }
        /// <summary>
        /// When false, Start and Stop leave capture alone and run recognition only. StartCapture
        /// and StopCapture ignore this flag.
        /// </summary>
        private bool isNeedCapture = true;
        public RunningState GetRunningState()
        {
            return runningState;
        }

        public void SetRunningState(RunningState state)
        {
            runningState = state;
        }

        public void SetIsNeedCapture(bool status)
        {
            isNeedCapture = status;
        }

        public virtual long Start()
        {
            return InnerStart();
        }

        /// <summary>
        /// Returns 0 in every case, including when no engine exists yet. The codes from StopCapture
        /// and StopRecognize are not checked.
        /// </summary>
        public virtual long Stop()
        {
            Logger.Debug("[BusinessBase] Stop before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] Stop after lock");
                if (recognizer == null)
                {

                    Logger.Error("[BusinessBase] capturer is null");
                    return 0;
                }
                if (isNeedCapture)
                {
                    recognizer.StopCapture();
                }
                
                recognizer.StopRecognize();
                return 0;
            }
        }

        /// <summary>
        /// Each handler is removed under the same lock its handler body takes, so a removal waits
        /// for a running callback of that kind to finish. Before the first start there is nothing
        /// to remove.
        /// </summary>
        public void UnSubscribe()
        {
            if (recognizer == null)
            {
                Logger.Warn("[BusinessBase] recognizer is null");
                return;
            }
            lock (recognizelocker)
            {
                recognizer.OnRecognized -= CaptureModel_OnRecognized;
            }
            lock (errorlocker)
            {
                recognizer.OnError -= CaptureModel_OnError;
            }
            lock (capturelocker)
            {
                recognizer.OnCapturedSample -= CaptureModel_OnCapturedSample;
            }
        }

        /// <summary>
        /// Needs a prior Start, because the engine is used without a null check. An engine that is
        /// already capturing counts as success and returns 0.
        /// </summary>
        public long StartCapture()
        {
            Logger.Debug("[BusinessBase] StartCapture before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] StartCapture after lock");
                if (recognizer.IsCapturing())
                {
                    Logger.Warn("[BusinessBase] IsCapturing");
                    return 0;
                }
                long errCode = recognizer.StartCapture(); 
                if (errCode != 0)
                {
                    Logger.Warn("[BusinessModelBase] StartCapture failed, errCode " + errCode);
                    return errCode;
                }
                return 0;
            }
        }

        /// <summary>
        /// Needs a prior Start for the same reason. An engine that is not capturing counts as
        /// success and returns 0.
        /// </summary>
        public long StopCapture()
        {
            Logger.Debug("[BusinessBase] StopCapture before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] StopCapture after lock");
                if (!recognizer.IsCapturing())
                {
                    Logger.Warn("[BusinessBase] IsCapturing");
                    return 0;
                }
                long errCode = recognizer.StopCapture();
                if (errCode != 0)
                {
                    Logger.Warn("[BusinessBase] StopCapture failed, errCode " + errCode);
                    return errCode;
                }
                return 0;
            }
        }

        #region protected function
        /// <summary>
        /// Stops capture and then recognition before releasing the engine. disposedValue turns
        /// repeat calls into no-ops, and with disposing false only the flag changes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (recognizer != null)
                    {
                        recognizer.StopCapture();
                        recognizer.StopRecognize();
                        recognizer.Dispose();
                        recognizer = null;
                    }
                }
   
                disposedValue = true;
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region private function

        private void CaptureModel_OnCapturedSample(float sampleRange)
        {
            lock (capturelocker)
            {
                OnAudioSample(sampleRange);
            }
        }

        /// <summary>
        /// These locks are static, so all instances of every subclass share them. locker serialises
        /// start, stop and capture switching. Each of the other three pairs one engine event's
        /// handler with its removal in UnSubscribe.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly object recognizelocker = new object();
        private static readonly object errorlocker = new object();
        private static readonly object capturelocker = new object();

        private void CaptureModel_OnError(long errCode)
        {
            lock (errorlocker)
            {
                int winErr = 0;
                int businessErr = 0;
                Logger.Warn("recv err " + errCode);
                // Splits the engine's combined code into the business and Windows parts that
                // OnError receives.
                Utils.ParseAudioErr(errCode, out businessErr, out winErr);

                Logger.Warn("business err " + businessErr + "; winErr " + winErr);
                OnError(businessErr, winErr);
            }
        }

        private void CaptureModel_OnRecognized(RecognizeResultW result)
        {
            lock (recognizelocker)
            {
                OnResult(result);
            }
        }

        /// <summary>
        /// Runs entirely under locker. Params are applied again on every start, so a change made
        /// before the engine existed still takes effect. If StartRecognize fails, recognition is
        /// stopped and capture is never started. The engine and its handlers stay attached for the
        /// next try.
        /// </summary>
        private long InnerStart()
        {
            Logger.Debug("SA_Performance: [BusinessBase] Start before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] Start after lock");
                if (recognizer == null)
                {
                    recognizer = AudioRecEngineW.Create();
                    recognizer.OnRecognized += CaptureModel_OnRecognized;
                    recognizer.OnError += CaptureModel_OnError;
                    recognizer.OnCapturedSample += CaptureModel_OnCapturedSample;
                }

                recognizer.SetAudioRecognizeParams(RecognizeParams);
                long errCode = recognizer.StartRecognize(); 
                if (errCode != 0)
                {
                    Logger.Error("[BusinessBase] StartRecognize failed, errCode " + errCode);
                    recognizer.StopRecognize();
                    return errCode;
                }
                errCode = InnerStartCapture();
                return errCode;
            }
        }

        /// <summary>
        /// Called from InnerStart while locker is held. When capture is off, recognition alone
        /// counts as a successful start. A capture failure also stops recognition, so the engine is
        /// left neither recognizing nor capturing.
        /// </summary>
        private long InnerStartCapture()
        {
            if (!isNeedCapture)
            {
                return 0;
            }
          
            long errCode = recognizer.StartCapture();
            if (errCode != 0)
            {
                Logger.Error("[BusinessBase] StartCapture failed, errCode " + errCode);
                recognizer.StopRecognize();
                recognizer.StopCapture();
                return errCode;
            }
            return errCode;
        }
        #endregion

    }
}
