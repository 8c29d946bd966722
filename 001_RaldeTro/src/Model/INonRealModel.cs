/*
 * Drives offline transcription of imported audio or video through one offline recognition engine
 * and reports progress to a transcription window. An import converts the file to wav and uploads
 * it. When the engine reports the upload done, the returned id is stored into the waiting record
 * and a transcription is requested. The finished result is written into the matching stored record
 * and into the window's record list, and it is shown only if it belongs to the record currently
 * open. Engine callbacks run under their own locks. Errors and the open record's result cancel
 * cancelTokenSource, and a cancelled token makes the upload and result callbacks skip their record
 * and display steps.
 */
using RaldeTro.Common;
using SmartAudioModelWraper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static RaldeTro.Common.DataSaveHelper;

namespace RaldeTro.Model
{
    /* 非实时模块(离线模块) */
    public class INonRealModel
    {
        /// <summary>
        /// Callbacks act only when a window is set. Without one, OnRecognized returns at once, and
        /// OnError only logs.
        /// </summary>
        private TranscriptionWindow window;
        protected OfflineRecEngineW recognizer;
        /// <summary>
        /// These locks are static, so every instance of this class shares them.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly object recognizelocker = new object();
        private static readonly object errorlocker = new object();
        // 下载标志，用于限制和中断下载线程
        public Dictionary<long, bool> downloadingFlag = new Dictionary<long, bool>();
        public CancellationTokenSource cancelTokenSource = null;// 带取消的线程控制
        public bool callback = false;// 标记重下逻辑
        public Thread thread =null;
        public Thread threadTranscribe = null;
        public string newNonRealTimeId = string.Empty; //记录转写ID,进度条展示用
        /// <summary>
        /// Set to the id from each completed upload. A finished transcription is shown only when
        /// its id equals this value.
        /// </summary>
        public string currentOpenedNonRealTimeId = string.Empty; //记录转写ID,进度条展示用
        public string Rpath = string.Empty;
        /// <summary>
        /// Holds the last engine error code as text. It is written only when an error arrives while
        /// a window and a token are both present.
        /// </summary>
        public string ErrCode = "";
        /// <summary>
        /// The imported record waiting for its upload; the upload gives it its non-real-time id.
        /// </summary>
        private TableParam localRecord;
        #region public function
        /* 导入文件的入口：转成记录的 wav 后上传；上传完成时 UploadCompletedProcess 把转写ID记入记录并发起转写 */
        public long StartLocalTrans(string filePath, TableParam record, string language, bool isMulti, bool isPlan, string userId)
        {
            // The record is remembered before any work so the upload callback can attach the id to
            // it. A fresh token replaces the previous one, so an earlier cancellation does not
            // block this import.
            localRecord = record;
            cancelTokenSource = new CancellationTokenSource();
            // FileTransToWav returns colon-separated text, and only the part before the first
            // colon is the error code. For example, a result starting with "0:" moves on to the
            // upload. A non-numeric first part makes Convert.ToInt64 throw.
            long errCode = Convert.ToInt64(FileTransToWav(filePath, record.AudioPath, record.Id).Split(':')[0]);
            if (errCode == 0)
            {
                errCode = StartUpload(record.AudioPath, language, isMulti, isPlan, userId);
            }
            if (errCode != 0)
            {
                Logger.Error("[NonRealModel] StartLocalTrans failed, errCode " + errCode);
            }
            return errCode;
        }
        /* 用户客户端发起离线请求的入口，传入目的文件、翻译语种、转写并翻译、是否重复发起转译标志 */
        public long StartUpload(string fileName, string language, bool isMulti,bool isPlan, string userId)
        {
            // InnerStart only makes sure the engine exists and returns 0 in every case, so the
            // caller sees the upload's return code.
            long errCode = InnerStart();
            if(errCode == 0)
            {
                if(recognizer != null)
                {
                    errCode = recognizer.StartUploadFile(fileName, language, isMulti, isPlan, userId);
                }
            }
            return errCode;
        }
        /* 发起获取转译结果 */
        public long StartTrans() 
        {
            // -1 means no engine has been created yet, so nothing was uploaded through this
            // instance.
            if (recognizer == null)
            {
                return -1;
            }
            return recognizer.StartTranscribe();
        }
        /// <summary>
        /// Stop the offline processing request
        /// </summary>
        /// <returns>succeed results -- 0 otherwise Errors Code</returns>
        public long Stop()
        {
            Logger.Debug("[NonRealModel] Stop before lock");
            lock (locker)
            {
                Logger.Debug("[NonRealModel] Stop after lock");
                if (recognizer == null)
                {
                    Logger.Error("[NonRealModel] capturer is null");
                    return 0;
                }
                // An engine stop error is only logged, and the method still returns 0.
                long errCode = recognizer.Stop();
                if (errCode != 0)
                {
                    Logger.Error("[NonRealModel] StopCapture failed, errCode " + errCode);
                }
                return 0;
            }
        }
        /// <summary>
        /// Each removal is made under the lock its handler takes, so it waits for a running
        /// callback of that kind. Without an engine it does nothing.
        /// </summary>
        public void UnSubscribe()
        {
            if (recognizer != null)
            {
                lock (recognizelocker)
                {
                    recognizer.OnRecognized -= CaptureModel_OnRecognized;
                }
                lock (errorlocker)
                {
                    recognizer.OnError -= CaptureModel_OnError;
                }
            }
        }

        public void SetWindow(TranscriptionWindow value)
        {
            window = value;
        }
        #endregion

        #region protected function
        /// <summary>
        /// destroy all the data of class
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (recognizer != null)
                    {
                        recognizer.Stop();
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
        private void CaptureModel_OnError(long errCode)
        {
            lock (errorlocker)
            {
                int winErr = 0;
                int businessErr = 0;
                Logger.Warn("recv err " + errCode);
                Utils.ParseAudioErr(errCode, out businessErr, out winErr);
                Logger.Warn("business err " + businessErr + "; winErr " + winErr);
                // When no window is set, the error is logged but not reported, and the token is
                // not cancelled.
                if (window != null)
                {
                    // Stage "4" versus "3" follows the record-detail visibility, the same split
                    // that TransCompletedProcess and UploadCompletedProcess use. This runs on the
                    // engine's thread, so the visibility is read on the window's dispatcher.
                    window.LocalStagesDataReporter(window.Dispatcher.Invoke(() => window.RecordDetail.Visibility) == Visibility.Visible ? "4" : "3", "1", window.DateTimeDiffMilliseconds(DateTime.Now, window.localDateTime), errCode.ToString());
                    window.QueryDurationForUser();
                    if (cancelTokenSource != null)
                    {
                        // ErrCode is written before Cancel, so it is already in place once the
                        // token shows as cancelled.
                        ErrCode = errCode.ToString();
                        cancelTokenSource.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Every result is offered to both process methods. Each checks its own completion flag on
        /// the result and does nothing when that flag is not set.
        /// </summary>
        private void CaptureModel_OnRecognized(OfflineResultW recResult)
        {
            lock (recognizelocker)
            {
                if (window == null)
                {
                    return;
                }
                UploadCompletedProcess(recResult);
                TransCompletedProcess(recResult);
            }
        }
        private void UploadCompletedProcess(OfflineResultW recResult)
        {
            if(recResult.IsUploadCompleted())
            {
                // The text before the first '{' is the new id; for example "abc{...}" gives "abc".
                // A result without any brace leaves both ids unchanged but still reports the stage
                // below.
                string[] returnResult = recResult.GetResult().Split(new string[] { "{" }, StringSplitOptions.None);
                if (returnResult.Length > 1)
                {
                    newNonRealTimeId = returnResult[0];
                    currentOpenedNonRealTimeId = returnResult[0];
                    Logger.Debug("Upload Success");
                    if (cancelTokenSource != null)
                    {
                        // callback is cleared only when a token exists.
                        callback = false;
                    }
                    // The transcription result finds its record by this id (RefreshRecordParamInDb).
                    if (localRecord != null && cancelTokenSource?.IsCancellationRequested != true)
                    {
                        localRecord.TextRevArray[2] = newNonRealTimeId;
                        window.dataOperationInstance.UpdateValue(localRecord);
                        // Clearing localRecord means a later upload completion without a new
                        // StartLocalTrans updates no record and starts no transcription.
                        localRecord = null;
                        StartTrans();
                    }
                }
                // Reported for every upload completion, whether or not an id was found.
                window.LocalStagesDataReporter("3", "0", window.DateTimeDiffMilliseconds(DateTime.Now, window.localDateTime), "0");
            }
        }
        private void TransCompletedProcess(OfflineResultW recResult)
        {
            if (recResult.IsTransCompleted())
            {
                // The result is the JSON body followed by "}]}:" and the id. Splitting there drops
                // the closing "}]}", which is put back on the next line. For example "{...}]}:abc"
                // gives the body "{...}]}" and the id "abc". Without the separator nothing is
                // stored, shown or reported.
                string[] returnResult = recResult.GetResult().Split(new string[] { "}]}:" }, StringSplitOptions.None);
                string returnNonRealTimeResult = returnResult[0] + "}]}";
                string returnNonRealTimeId = string.Empty;
                if (returnResult.Length <= 1)
                {
                    return;
                }

                returnNonRealTimeId = returnResult[1];
                RefreshRecordParamInDb(returnNonRealTimeResult, returnNonRealTimeId);
                RefreshRecordParamInWindow(returnNonRealTimeResult, returnNonRealTimeId);
                Logger.Debug("CaptureModel_OnRecognized" + returnNonRealTimeResult);
                // Results for any other id are stored but neither shown nor cancel the token.
                if (returnNonRealTimeId == currentOpenedNonRealTimeId)
                {
                    // A wait the user has already given up (stop, close) shows nothing.
                    if (cancelTokenSource?.IsCancellationRequested != true)
                    {
                        window.ShowNonRealTimeResult(returnNonRealTimeResult);
                    }
                    if (cancelTokenSource != null)
                    {
                        // Cancelling here ends the wait once the open record's result has arrived.
                        cancelTokenSource.Cancel();
                    }
                    Logger.Debug("Transcribe Success");
                }
                window.QueryDurationForUser();
                window.LocalStagesDataReporter("4", "0", window.DateTimeDiffMilliseconds(DateTime.Now, window.localDateTime), "0");
            }
        }
        private void RefreshRecordParamInDb(string returnNonRealTimeResult, string returnNonRealTimeId)
        {
            // Finds the record whose slot 2 received this id at upload time. With no match,
            // nothing is saved.
            TableParam table = window.dataOperationInstance.GetOneByNonRealTimeId(returnNonRealTimeId);
            if (table != null)
            {
                // A list shorter than nonRealResultIndex gets the result appended at its end, and
                // that lands at index 6 only when the list has exactly 6 entries. Any longer list
                // has index 6 replaced.
                if (table.TextRevArray.Count < window.dataOperationInstance.nonRealResultIndex)
                {
                    table.TextRevArray.Add(returnNonRealTimeResult);
                }
                else
                {
                    table.TextRevArray[6] = returnNonRealTimeResult;
                }
                window.dataOperationInstance.UpdateValue(table);
            }
        }
        private void RefreshRecordParamInWindow(string returnNonRealTimeResult, string returnNonRealTimeId)
        {
            // Applies the same append-or-replace rule to the in-memory list. Every record whose
            // slot 2 holds the id is updated, so duplicates all get the result.
            foreach (TableParam record in window.recordParamList)
            {
                if (record.TextRevArray[2] == returnNonRealTimeId)
                {
                    if (record.TextRevArray.Count < window.dataOperationInstance.nonRealResultIndex)
                    {
                        record.TextRevArray.Add(returnNonRealTimeResult);
                    }
                    else
                    {
                        record.TextRevArray[6] = returnNonRealTimeResult;
                    }
                }
            }
        }

        /// <summary>
        /// Public, and returns 0 in every case. Under locker it creates the engine once and hooks
        /// both events, so repeated calls add no extra handlers.
        /// </summary>
        public long InnerStart()
        {
            Logger.Debug("SA_Performance: [BusinessBase] Start before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] Start after lock");
                if (recognizer == null)
                {
                    recognizer = OfflineRecEngineW.Create();
                    recognizer.OnRecognized += CaptureModel_OnRecognized;
                    recognizer.OnError += CaptureModel_OnError;
                }
                return 0;
            }
        }
        /// <summary>
        /// 下载指定的文件
        /// -- saveString : RootPath + ";" + fileId + ";" + "1/0"
        /// </summary>
        /// <param name="saveString"></param>
        /// <returns></returns>
        public long DownLoadResult(string saveString)
        {
            // saveString must split into exactly three ';' parts, otherwise -1 is returned without
            // touching the engine. For example "root;42;1" passes "root", "42" and "1" in that
            // order.
            long errCode = -1;
            string[] strArr = saveString.Split(';');
            if (strArr.Length != 3)
            {
                Logger.Error("saveString is error");
                return errCode;
            }
            // Uses the engine created by InnerStart, so a start must have happened first.
            errCode = recognizer.DownloadResult(strArr[0], strArr[1], strArr[2]);
            if (errCode != 0)
            {
                Logger.Error("DownloadResult error :" + errCode);
            }
            return errCode;
        }

        /// <summary>
        /// 重新下载指定的文件
        /// -- saveString : RootPath + ";" + fileId + ";" + "1/0"
        /// </summary>
        /// <param name="saveString"></param>
        /// <returns></returns>
        public long ReDownloadResult(string saveString)
        {
            long errCode = -1;
            string[] strArr = saveString.Split(';');
            if (strArr.Length != 3)
            {
                Logger.Error("saveString is error");
                return errCode;
            }
            // Same three-part format and same engine precondition as DownLoadResult.
            errCode = recognizer.ReDownloadResult(strArr[0], strArr[1], strArr[2]);
            if (errCode != 0)
            {
                Logger.Error("ReDownloadResult error :" + errCode);
            }
            return errCode;
        }

        /// <summary>
        /// 取消转写下载
        /// change true:取消   false:可继续下载
        /// </summary>
        /// <param name="change"></param>
        /// <returns></returns>
        public bool SetIsCancelDownload(bool change)
        {
            // false when no engine exists yet, otherwise whatever the engine answers.
            if(recognizer == null)
            {
                return false;
            }
            return recognizer.SetIsCancelDownload(change);
        }

        /// <summary>
        /// DetectInputFormat:文件合法性检查
        /// 并判断是否支持非实时转写
        /// -1 Format不支持
        /// 0 成功：支持非实时转写
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public long IsSupportAudioAndVideo(string filePath)
        {
            // This and the duration and conversion helpers below each make a new wrapper instance,
            // so they work without the engine or any prior start.
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            return nonRealTimeW.IsSupportNotRealTimeFormat(filePath);
        }

        /// <summary>
        /// 获取所选媒体文件时长
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public long GetDurationOfAudio(string filePath)
        {
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            return nonRealTimeW.GetDurationOfAudio(filePath);
        }

        /// <summary>
        /// 获取所选媒体文件时长（毫秒）
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public long GetDurationMsOfAudio(string filePath)
        {
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            return nonRealTimeW.GetDurationMsOfAudio(filePath);
        }

        /// <summary>
        /// audioDuration: 媒体文件文件时长
        /// 获取媒体文件的转写时长
        /// 返回转写时长 = 转写时长 / 60; 如果为0，返回1分钟
        /// </summary>
        /// <param name="audioDuration"></param>
        /// <returns></returns>
        public long GetTransDuration(long audioDuration)
        {
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            var transDuration = nonRealTimeW.GetTransTime(audioDuration);
            // Integer division to minutes, with 1 as the floor when the result is 0. For example
            // 150 gives 2, and 45 gives 0 and then returns 1.
            var transDurationMinute = transDuration / 60;
            if(transDurationMinute != 0)
            {
                return transDurationMinute;
            }
            return 1;
        }

        /// <summary>
        /// 语音转换为wav格式
        /// filePath: 原语音文件路径
        /// outFilePath：输出wav文件路径
        /// 返回转换结果,errcode:time,errorCode,path
        /// errcode:0表示成功，其他值表示失败；time表示转换时间, errorCode表示外部错误码，path表示转换后的文件路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="outFilePath"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string FileTransToWav(string filePath, string outFilePath, long id)
        {
            //如果有零时文件，先删除
            DateTime dateTime = DateTime.Now;
            // Any existing output file is deleted first, so the converter starts from a missing
            // file.
            if (File.Exists(outFilePath))
            {
                File.Delete(outFilePath);
            }
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            var result = nonRealTimeW.FileTransToWav(filePath, outFilePath, id);
            string[] strArr = result.Split(':');
            // A non-numeric first field throws here, before anything is reported.
            long errCode = Convert.ToInt64(strArr[0]);

            // The elapsed time covers both the delete and the conversion. codeError carries only
            // "0" or "-1", not the real code, which stays in the returned text.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dateTime.Ticks);
            Dictionary<string, string> reportInfo = new Dictionary<string, string>();
            reportInfo["offLineStage"] = "1";
            reportInfo["result"] = errCode == 0 ? "0" : "1";
            reportInfo["timeLong"] = ((int)ts.TotalMilliseconds).ToString();
            reportInfo["codeError"] = errCode == 0 ? "0" : "-1";
            DataReporter.ReportMsg("646000115", reportInfo);
            return result;
        }

        /// <summary>
        /// 取消/重试媒体转换
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public void CancleMediaTrans(long id)
        {
            // The id is the only link to the conversion being cancelled, because a new wrapper
            // instance is made here.
            AudioRecNonRealTimeW nonRealTimeW = new AudioRecNonRealTimeW();
            nonRealTimeW.CancleMidieTrans(id);
        }
        #endregion
    }
}
