/*
 * Sends telemetry events to the native DataReport call as a flat JSON-style string under a numeric
 * message id. The start, stop, error and save-as events share businessRecorder under one lock:
 * OnStart records the time of a successful start, OnStop reports the elapsed milliseconds and
 * empties the map, and OnError and OnSaveAsStop report against its first key but stay silent while
 * it is empty. The other methods build their key-value sets from numeric enum values and report
 * directly, without the map or the lock.
 */
using RaldeTro.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using static SmartAudioModelWraper.AudioUtilsW;

namespace RaldeTro.Common
{
    class DataReporter
    {
        /// <summary>
        /// Maps a business id to the moment its start succeeded; entries are added only by a
        /// successful OnStart and removed only all at once by OnStop.
        /// </summary>
        private static Dictionary<BusinessId, DateTime> businessRecorder = new Dictionary<BusinessId, DateTime>();
        private static readonly object locker = new object();

        public static void OnStart(BusinessId id, string srcLan, string destLan, SmartAudioModelWraper.AudioCaptureSrcW audioSrc, long ret)
        {
            lock (locker)
            {
                // Splits the raw code into the two values reported as Ret and BaseRet; the raw ret
                // alone decides whether the start is recorded.
                Utils.ParseAudioErr(ret, out int outRet, out int baseRet);
                Dictionary<string, string> keyPairs = new Dictionary<string, string>
                {
                    ["Bid"] = id.ToString(),
                    ["SrcLan"] = srcLan,
                    ["DestLan"] = destLan,
                    ["AudioSrc"] = audioSrc.ToString(),
                    ["Ret"] = outRet.ToString(),
                    ["BaseRet"] = baseRet.ToString()
                };
                // A failed start is still reported but not recorded, so a later OnStop for that id
                // logs a warning and sends nothing.
                if (ret == 0)
                {
                    businessRecorder[id] = DateTime.Now;
                }
                ReportMsg(ReporterType.REPORT_628_BUSINESS_START, keyPairs);
            }
        }

        public static void OnStop(BusinessId id)
        {
            lock (locker)
            {
                if (!businessRecorder.ContainsKey(id))
                {
                    Logger.Warn("[DataReport] no current id " + id.ToString());
                    return;
                }
                // Milliseconds since the recorded start; a start recorded 2.5 s earlier gives Ts =
                // 2500.
                double ts = (DateTime.Now - businessRecorder[id]).TotalMilliseconds;
                Dictionary<string, string> keyPairs = new Dictionary<string, string>
                {
                    ["Bid"] = id.ToString(),
                    ["Ts"] = ts.ToString()
                };
                ReportMsg(ReporterType.REPORT_628_BUSINESS_STOP, keyPairs);
                // Removes every entry, not just this id, so OnError and OnSaveAsStop stay silent
                // until the next successful OnStart.
                businessRecorder.Clear();
            }
        }

        public static void OnError(long errCode)
        {
            lock (locker)
            {
                if (businessRecorder.Count <= 0)
                {
                    return;
                }
                // The check above guarantees at least one key; with a single recorded business
                // this is its id.
                var id = businessRecorder.Keys.FirstOrDefault();
                Utils.ParseAudioErr(errCode, out int outErr, out int baseErr);
                Dictionary<string, string> keyPairs = new Dictionary<string, string>
                {
                    ["Bid"] = id.ToString(),
                    ["Err"] = outErr.ToString(),
                    ["BaseErr"] = baseErr.ToString()
                };
                ReportMsg(ReporterType.REPORT_628_BUSINESS_ERROR, keyPairs);
            }
        }

        public static void OnError(int businessErr, int winErr)
        {
            // Combines both codes into one long and reuses the long overload, so it also skips
            // reporting when nothing is recorded.
            Utils.CompositeAudioErr(businessErr, winErr, out long errCode);
            OnError(errCode);
        }

        public static void OnStartUp(StartUpType type)
        {
            lock (locker)
            {
                Dictionary<string, string> keyPairs = new Dictionary<string, string>
                {
                    ["StartType"] = type.ToString(),
                };
                ReportMsg(ReporterType.REPORT_628_BUSINESS_START_UP_TYPE, keyPairs);
            }
        }

        public static void OnSaveAsStop(int baseRet, SaveErrorCode saveErrorCode)
        {
            lock (locker)
            {
                if (businessRecorder.Count <= 0)
                {
                    return;
                }
                var id = businessRecorder.Keys.FirstOrDefault();
                Dictionary<string, string> keyPairs = new Dictionary<string, string>
                {
                    ["Bid"] = id.ToString(),
                    ["Ret"] = ((int)saveErrorCode).ToString(),
                    ["BaseRet"] = baseRet.ToString()
                };
                ReportMsg(ReporterType.REPORT_628_BUSINESS_SAVE_AS_STOP, keyPairs);
            }
        }

        public static void OnBuinessResult(TransModelType businessType, BusinessResult result, int errorCode)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["transModel"] = Convert.ToInt32(businessType).ToString(),
                ["result"] = Convert.ToInt32(result).ToString(),
                ["codeError"] = errorCode.ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_BUSINESS_RESULT, keyPairs);
        }

        public static void OnRealTimeBuinessResult(BusinessResult result, int errorCode, string uuid)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["UUID"] = uuid,
                ["transModel"] = Convert.ToInt32(TransModelType.REAL_TIME).ToString(),
                ["result"] = Convert.ToInt32(result).ToString(),
                ["codeError"] = errorCode.ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_BUSINESS_RESULT, keyPairs);
        }

        public static void OnBuinessClick(ClickFunctionCode clickFunction)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["clickFunction"] = Convert.ToInt32(clickFunction).ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_BUSINESS_CLICK, keyPairs);
        }

        public static void OnBuinessTimeLong(TransModelType businessType, string uuid, DateTime startTime, DateTime endTime)
        {
            // The tick difference is negative when endTime precedes startTime. The int cast
            // truncates the fraction, so 1234.9 ms is sent as "1234".
            TimeSpan duration = new TimeSpan(endTime.Ticks - startTime.Ticks);
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["transModel"] = Convert.ToInt32(businessType).ToString(),
                ["timeLong"] = ((int)duration.TotalMilliseconds).ToString(),
                ["UUID"] = uuid,
            };
            ReportMsg(ReporterType.REPORT_646_BUSINESS_TIME_LONG, keyPairs);
        }

        public static void OnBuinessSwitchMode(WorkingMode beforeMode, WorkingMode afterMode, SwitchingMode mode)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["audioModelBefore"] = Convert.ToInt32(beforeMode).ToString(),
                ["audioModelAfter"] = Convert.ToInt32(afterMode).ToString(),
                ["changeModel"] = Convert.ToInt32(mode).ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_BUSINESS_MODE_SWITCH, keyPairs);
        }

        private static void ReportMsg(ReporterType msgId, Dictionary<string, string> keyPairs)
        {
            // The enum's numeric value becomes the string message id used by the public overload.
            string id = Convert.ToInt32(msgId).ToString();
            ReportMsg(id, keyPairs);
        }

        public static void ReportMsg(string msgId, Dictionary<string, string> keyPairs)
        {
            // Each pair is appended with a trailing comma, and the last comma is removed before
            // the closing brace: Bid = A, Ts = 12 gives {"Bid":"A","Ts":"12"}.
            string msg = "{";
            foreach (var pair in keyPairs)
            {
                msg += "\"" + pair.Key + "\":\"" + pair.Value + "\",";
            }
            msg = msg.Remove(msg.Length - 1);
            msg += "}";

            Logger.Debug("[ReportMsg] msg ：" + msg + " msgId:" + msgId);
            // The message is logged first, then handed to the native reporter together with its
            // id.
            SmartAudioModelWraper.AudioUtilsW.DataReport(msgId, msg);
        }

        public static void PurchaseDataReporter(BusinessResult result)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["pcBuyResult"] = Convert.ToInt32(result).ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_PURCHASE_RESULT, keyPairs);
        }

        public static void AccountStatusReporter(AccountStatus status)
        {
            Dictionary<string, string> keyPairs = new Dictionary<string, string>
            {
                ["loginStatus"] = Convert.ToInt32(status).ToString(),
            };
            ReportMsg(ReporterType.REPORT_646_ACCOUNT_STATUS, keyPairs);
        }
    }
}
