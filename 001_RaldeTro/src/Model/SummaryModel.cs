/*
 * Runs one summary request at a time and routes its outcome back to the summary window and the
 * stored record. Start, under startLocker, rejects a request while another is in progress, marks
 * the record LOADING, captures its id and reload flag, and launches the base recognizer on a new
 * thread. OnResult and OnError queue UI updates on the main window's dispatcher, save the button
 * state, report the outcome and then call Stop from another thread. Stop resets currentRecordId to
 * -1, which both callbacks use to drop late calls; StopByUser restores the button state before
 * stopping.
 */
using RaldeTro.Common;
using System;
using System.Threading;

namespace RaldeTro.Model
{
    internal class SummaryModel : BusinessModelBase
    {
        /// <summary>
        /// locker guards only the creation of the single instance; startLocker makes Start and Stop
        /// exclusive with each other.
        /// </summary>
        private static object locker = new object();
        private static object startLocker = new object();

        private static SummaryModel instance = null;

        /// <summary>
        /// -1 means no run is active; otherwise it is the Id of the record being summarized.
        /// </summary>
        public long currentRecordId = -1;

        /// <summary>
        /// Chooses the fallback button state when a run fails or is cancelled: ALREADY_GENERATED
        /// when true, GENERATE when false.
        /// </summary>
        public bool isReload = false;

        /// <summary>
        /// Set by Start and passed with the result time to OnBuinessTimeLong in OnResult.
        /// </summary>
        private DateTime startTime;

        public override BusinessId Bid
        {
            get { return BusinessId.SUMMARY; }
        }

        private SummaryModel()
        {
            SetIsNeedCapture(false);
        }

        /// <summary>
        /// The outer check skips the lock once the instance exists; the inner one keeps two first
        /// callers from creating two instances.
        /// </summary>
        public static SummaryModel GetInstance()
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new SummaryModel();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Runs on the recognizer's callback thread. A currentRecordId of -1 means the run was
        /// already stopped, so a late result is dropped. The id is read once on entry, since Stop
        /// may clear it while this runs.
        /// </summary>
        public override void OnResult(SmartAudioModelWraper.RecognizeResultW result)
        {
            long recordId = currentRecordId;
            Logger.Warn("[summary]OnResult enter currentRecordId:" + recordId);
            if (recordId == -1)
            {
                return;
            }
            SummaryData summaryData = JsonUtils.ParseSummaryResult(result.GetResult());
            // The record is read before the UI hop so the dispatched lambda and the reporting
            // below use the same snapshot. It is null when the record was deleted meanwhile.
            DataSaveHelper.TableParam callBackRecord = DataSaveHelper.GetInstance().QueryValue(recordId);
            DateTime nowTime = DateTime.Now;
            if (WindowManager.GetInstance().mainWindow == null)
            {
                Logger.Error("mainWindow is null!");
            }
            // The lambda runs later on the UI thread with the captured recordId, summaryData and
            // nowTime. OnSuccess goes to the window only if it still shows that record, while the
            // list row is updated in every case.
            WindowManager.GetInstance().mainWindow?.Dispatcher.InvokeAsync(() =>
            {
                DataSaveHelper.TableParam openParam = SummaryWindow.GetInstance().GetRecordParam();
                if (openParam != null && openParam.Id == recordId)
                {
                    SummaryWindow.GetInstance().OnSuccess(summaryData);
                }
                SummaryWindow.GetInstance().UpdateListSummaryData(recordId, summaryData);
                SummaryWindow.GetInstance().UpdateListLastAccessTime(recordId, nowTime);
                SummaryWindow.GetInstance().UpdateListSummaryButtonState(recordId, (int)UserControls.SummaryButtonState.ALREADY_GENERATED);
                WindowBase activeWindow = WindowManager.GetInstance().windowBase;
                // Only an exact TranscriptionWindow type matches, not a subclass; the duration
                // query runs on the thread pool, off the UI thread.
                if (activeWindow != null && activeWindow.GetType() == typeof(TranscriptionWindow))
                {
                    TranscriptionWindow transcriptionWindow = activeWindow as TranscriptionWindow;
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        transcriptionWindow.QueryDurationForUser();
                    });
                }
                return;
            });
            // Takes the second TextRevArray entry only when there are more than two; for example
            // three entries give entry [1], while two or fewer give "".
            string paragraphCount = callBackRecord?.TextRevArray != null && callBackRecord.TextRevArray.Count > 2
                ? callBackRecord.TextRevArray[1]
                : "";
            DataReporter.OnBuinessTimeLong(TransModelType.SUMMARY, paragraphCount, startTime, nowTime);
            DataReporter.OnBuinessResult(TransModelType.SUMMARY, BusinessResult.SUCCESS, 0);
            DataSaveHelper.GetInstance().UpdateSummaryData(recordId, summaryData);
            DataSaveHelper.GetInstance().UpdateLastAccessTime(recordId, DateTime.Now);
            // ALREADY_GENERATED is written here at once, while the list gets it on the UI
            // thread.
            DataSaveHelper.GetInstance().UpdateSummaryButtonState(recordId, (int)UserControls.SummaryButtonState.ALREADY_GENERATED);

            // Stop runs on its own thread so this callback returns without waiting for startLocker
            // or base.Stop.
            Thread thread = new Thread(() =>
            {
                Stop();
            });
            thread.Start();
        }

        /// <summary>
        /// Audio levels are ignored here.
        /// </summary>
        public override void OnAudioSample(float value)
        {
        }

        public override void OnError(int businessErr, int winErr)
        {
            // The id and the reload flag are read once on entry, since Stop may clear them while
            // this runs.
            long recordId = currentRecordId;
            bool reload = isReload;
            Logger.Warn("[summary]OnError enter currentRecordId:" + recordId);
            if (recordId == -1)
            {
                return;
            }
            // A failed reload goes back to ALREADY_GENERATED, a first attempt to GENERATE.
            int btnState = reload ? (int)UserControls.SummaryButtonState.ALREADY_GENERATED : (int)UserControls.SummaryButtonState.GENERATE;
            // Without a main window the UI is not updated, but the state is still saved and the
            // run stopped.
            WindowManager.GetInstance().mainWindow?.Dispatcher.InvokeAsync(() =>
            {
                DataSaveHelper.TableParam openParam = SummaryWindow.GetInstance().GetRecordParam();
                if (openParam != null && openParam.Id == recordId)
                {
                    if (reload)
                    {
                        SummaryWindow.GetInstance().OnReloadError(businessErr, winErr);
                    }
                    else
                    {
                        SummaryWindow.GetInstance().OnError(businessErr, winErr);
                    }
                }
                else
                {
                    // When a different record is open, or none, the failure is shown as a
                    // network-error toast on the transcription window, if there is one.
                    TranscriptionWindow transcriptionWindow = SummaryWindow.GetInstance().GetTranscriptionWindow();
                    if (transcriptionWindow != null)
                    {
                        transcriptionWindow.ShowToastTip(UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_NETWORK_ERROR").ToString());
                    }
                }
                SummaryWindow.GetInstance().UpdateListSummaryButtonState(recordId, btnState);
            });
            DataSaveHelper.GetInstance().UpdateSummaryButtonState(recordId, btnState);
            // An LLM_RESPONSE_ERR is reported by its winErr; any other error by its businessErr.
            int reportedErr = businessErr == SummaryWindow.LLM_RESPONSE_ERR ? winErr : businessErr;
            DataReporter.OnBuinessResult(TransModelType.SUMMARY, BusinessResult.FAIL, reportedErr);

            Thread thread = new Thread(() =>
            {
                Stop();
            });
            thread.Start();
        }

        /// <summary>
        /// Returns 0 as soon as the run is launched, before base.Start finishes, and -4 when
        /// StartBeforeCheck rejects it; a later launch failure arrives through OnError.
        /// </summary>
        public override long Start()
        {
            lock (startLocker)
            {
                if (StartBeforeCheck() == 0)
                {
                    SetRunningState(RunningState.INITING);
                    startTime = DateTime.Now;
                    // Assigned before the thread starts so that OnError, called on a failed
                    // base.Start, sees a valid id instead of -1.
                    currentRecordId = SummaryWindow.GetInstance().GetRecordParam().Id;
                    isReload = SummaryWindow.GetInstance().GetIsReload();
                    Logger.Debug("[summary] start currentRecordId:" + currentRecordId + "isReload:" + isReload);

                    Thread thread = new Thread(() =>
                    {
                        long ret = base.Start();
                        if (ret != 0)
                        {
                            Logger.Error("[summary] StartRecognize failed, errCode " + ret);
                            OnError((int)ret, (int)ret);
                        }
                    });
                    thread.Start();

                    SetRunningState(RunningState.RUNNING);
                    return 0;
                }
                else
                {
                    return -4;
                }
            }
        }

        /// <summary>
        /// Returns -1 when another record is being summarized, showing its title, -2 when it is the
        /// open record, and 0 after marking the open record LOADING. The idle branch needs an open
        /// record, as it reads openParam.Id.
        /// </summary>
        private long StartBeforeCheck()
        {
            DataSaveHelper.TableParam openParam = SummaryWindow.GetInstance().GetRecordParam();
            if (GetRunningState() == RunningState.RUNNING || GetRunningState() == RunningState.INITING)
            {
                Logger.Warn("[summary] start check is run");
                if (openParam == null || openParam.Id != currentRecordId)
                {
                    DataSaveHelper.TableParam runningRecord = DataSaveHelper.GetInstance().QueryValue(currentRecordId);
                    SummaryWindow.GetInstance().OnRunningError(SummaryWindow.SummaryErrorCode.ERROR_OTHER_LOADING, runningRecord.TitleName);
                    return -1;
                }
                else
                {
                    SummaryWindow.GetInstance().OnRunningError(SummaryWindow.SummaryErrorCode.ERROR_CURRENT_LOADING, "");
                    return -2;
                }
            }
            else
            {
                SummaryWindow.GetInstance().ShowSummaryLoadPage();
                SummaryWindow.GetInstance().UpdateListSummaryButtonState(openParam.Id, (int)UserControls.SummaryButtonState.LOADING);
                DataSaveHelper.GetInstance().UpdateSummaryButtonState(openParam.Id, (int)UserControls.SummaryButtonState.LOADING);
                return 0;
            }
        }

        public override long Stop()
        {
            lock (startLocker)
            {
                // A Stop while NOT_RUNNING or while another Stop is in progress returns 0 without
                // calling base.Stop.
                if (GetRunningState() == RunningState.NOT_RUNNING || GetRunningState() == RunningState.UNINITING)
                {
                    Logger.Warn("[summary] has stop");
                    return 0;
                }

                SetRunningState(RunningState.UNINITING);
                long ret = base.Stop();

                // Cleared only after base.Stop returns, so a callback arriving during base.Stop
                // still sees the id.
                currentRecordId = -1;
                isReload = false;

                SetRunningState(RunningState.STOP);
                return ret;
            }
        }

        /// <summary>
        /// Restores the button state, reports a FAIL with code -3 and stops. Without an active run
        /// it returns 0 and changes nothing.
        /// </summary>
        public long StopByUser()
        {
            if (currentRecordId == -1)
            {
                Logger.Warn("[summary] currentRecordId is -1");
                return 0;
            }
            UserControls.SummaryButtonState buttonState = isReload ? 
                UserControls.SummaryButtonState.ALREADY_GENERATED : UserControls.SummaryButtonState.GENERATE;
            SummaryWindow.GetInstance().UpdateListSummaryButtonState(currentRecordId, (int)buttonState);
            DataSaveHelper.GetInstance().UpdateSummaryButtonState(currentRecordId, (int)buttonState);
            DataReporter.OnBuinessResult(TransModelType.SUMMARY, BusinessResult.FAIL, -3);
            return Stop();
        }
    }
}
