/*
 * Turns JSON text from the transcription and summary services into data objects and back, logging
 * failures instead of throwing them. The transcript parser deserializes the whole payload, then
 * fills begin and end times for each speaker entry from the first two numbers in its vadInfo text.
 * The first speaker entry also sets its result segment's times. The summary parser routes each
 * entry's output text to the title, keyword list or summary field by its service type. The other
 * methods are thin wrappers that return null when a read fails and an empty string when a write
 * fails.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace RaldeTro.Common
{
    internal class JsonUtils
    {
        /// <summary>
        /// Minimum number of numeric matches a vadInfo string must give before bg and ed are taken
        /// from it.
        /// </summary>
        private const int timestampsCount = 2;

        /// <summary>
        /// When deserialization throws, the empty object built first is returned, so the caller
        /// gets an object with default members and no exception.
        /// </summary>
        public static NonRealTimeData MultiPersNonRealTimeDataPares(string data)
        {
            NonRealTimeData nonRealTimeData = new NonRealTimeData();
            try
            {
                nonRealTimeData = JsonConvert.DeserializeObject<NonRealTimeData>(data);
            }
            catch (Exception)
            {
                Logger.Error("DeserializeObject fail");
                return nonRealTimeData;
            }

            for (int i = 0; i < nonRealTimeData.result.Count; i++)
            {
                if ((nonRealTimeData.result[i].speakerInfo == null) || (nonRealTimeData.result[i].speakerInfo.Count == 0))
                {
                    continue;
                }

                for (int j = 0; j < nonRealTimeData.result[i].speakerInfo.Count; j++)
                {
                    string srcData = nonRealTimeData.result[i].speakerInfo[j].vadInfo;
                    // The pattern matches a run of digits optionally followed by a dot and more
                    // digits, so "12.5" and "30" are one match each.
                    Regex regex = new Regex("(\\d+\\.?\\d{0,})");
                    var numbers = regex.Matches(srcData).OfType<Match>().ToArray();
                    // Example: vadInfo "[12.5, 30.25]" gives "12.5" and "30.25", so bg becomes
                    // "12.50" and ed "30.250"; a third number is ignored, and fewer than two
                    // numbers leave both fields as they were.
                    if (numbers.Count() >= timestampsCount)
                    {
                        nonRealTimeData.result[i].speakerInfo[j].bg = numbers[0].Groups[0].Value + "0";
                        nonRealTimeData.result[i].speakerInfo[j].ed = numbers[1].Groups[0].Value + "0";
                        // Only the first speaker entry sets the segment's own bg and ed, so the
                        // segment span is not widened over later speakers.
                        if (j == 0)
                        {
                            nonRealTimeData.result[i].bg = numbers[0].Groups[0].Value + "0";
                            nonRealTimeData.result[i].ed = numbers[1].Groups[0].Value + "0";
                        }
                    }
                }
            }
            return nonRealTimeData;
        }

        public static SummaryData SummaryDataDeserialize(string data)
        {
            try
            {
                return JsonConvert.DeserializeObject<SummaryData>(data);
            }
            catch (Exception e)
            {
                Logger.Debug("SummaryDataDeserialize fail: " + e.Message);
            }
            return null;
        }

        public static string SummaryDataSerialize(SummaryData data)
        {
            try
            {
                return JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                Logger.Debug("SummaryDataSerialize fail: " + e.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Non-array or unreadable text yields an empty SummaryData; an exception part way through
        /// the loop keeps the fields already filled.
        /// </summary>
        public static SummaryData ParseSummaryResult(string data)
        {
            SummaryData summaryData = new SummaryData();
            List<SummaryResultStruct> summaryResultList = null;
            try
            {
                summaryResultList = JsonConvert.DeserializeObject<List<SummaryResultStruct>>(data);
                if (summaryResultList == null)
                {
                    Logger.Error("summaryResultList is null");
                    return summaryData;
                }

                // If a service type appears more than once the last entry wins; unknown types are
                // skipped.
                foreach (var summaryResult in summaryResultList)
                {
                    switch (summaryResult.ServiceType)
                    {
                        case "Title":
                            summaryData.subject = summaryResult.OutputText;
                            break;
                        case "KeyWord":
                            summaryData.keyWords = Utils.ParseKeyWordToList(summaryResult.OutputText);
                            break;
                        case "Summary":
                            summaryData.summary = summaryResult.OutputText;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Debug("ParseSummaryResult fail: " + e.Message);
            }
            return summaryData;
        }

        /// <summary>
        /// Returns null both on failure and when the JSON itself is null, so callers must check for
        /// null.
        /// </summary>
        public static List<DataSaveHelper.UserInfo> ParseRoleInfo(string value)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<DataSaveHelper.UserInfo>>(value);
            }
            catch (Exception e)
            {
                Logger.Debug("ParseRoleInfo fail: " + e.Message);
            }
            return null;
        }

        public static string RoleInfoSerialize(List<DataSaveHelper.UserInfo> RoleInfo)
        {
            try
            {
                return JsonConvert.SerializeObject(RoleInfo);
            }
            catch (Exception e)
            {
                Logger.Debug("RoleInfoSerialize fail: " + e.Message);
            }
            return string.Empty;
        }
    }
}
