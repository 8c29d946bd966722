/*
 * Parses the user's rights reply into UserSkuRight rows and checks the replies to order and claim
 * requests. UserRightDatePares supplies the rows that HagProcess.GetAvailableTime sums.
 * JudgmentResult decides whether a free claim succeeded, and AnalyzePurchaseResult pulls the
 * payment URL from a paid order. The key readers at the end delegate to MemberPrice, so all
 * parsers share one set of defaults.
 */
using RaldeTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldeTro.ParseHagData
{
    // UserSkuRight类
    public class UserSkuRight
    {
        // 权益ID
        public string skuId { get; set; }

        // 自动续费标识
        public bool autoRenewFlag { get; set; }

        // 是否免费
        public bool freeSkuFlag { get; set; }

        // 权益可用时长
        public int usableDuration { get; set; }

        // 权益可用次数
        public int usableTimes { get; set; }

        // 权益时长单位
        public string durationUnit { get; set; }

        // 购买该权益的订单时间
        public string orderTime { get; set; }
        
        // 时长限制
        public string timeLimits { get; set; }

        // 权益类型
        public string rightId { get; set; }
    }

    class QueryUserSkuRight
    {
        public static bool UserRightDatePares(string testString, ref List<UserSkuRight> userSkuRights)
        {
            try
            {
                JObject jObject = JObject.Parse(testString);
                JToken jsonDate = jObject.SelectToken("resultIntent");
                // Unlike MemberPriceDatePares, this check reads both desc and code under
                // resultIntent.
                if (!GetJTokenKeyString(jsonDate, "desc").Equals("Success") || !GetJTokenKeyString(jsonDate, "code").Equals("0"))
                {
                    return false;
                }
                // Only the first ability, the first command and the first body entry are followed
                // to reach userSkus.
                JToken[] userSkuInfosJson = jsonDate.SelectToken("abilities").ToArray();
                JToken[] commandJson = userSkuInfosJson.ElementAt(0).SelectToken("commands").ToArray();
                JToken[] bodyJson = commandJson.ElementAt(0).SelectToken("body").ToArray();
                JToken[] userJson = bodyJson.ElementAt(0).SelectToken("userSkus").ToArray();

                // Each entry becomes one row, with defaults for missing keys: empty strings,
                // false, and 0 for usableDuration and usableTimes. A right without a duration
                // therefore adds nothing to the sums in GetAvailableTime.
                foreach (var jsonDates in userJson)
                {
                    UserSkuRight skuRight = new UserSkuRight();
                    skuRight.skuId = GetJTokenKeyString(jsonDates, "skuId");
                    skuRight.autoRenewFlag = GetJTokenKeyBool(jsonDates, "autoRenewFlag");
                    skuRight.freeSkuFlag = GetJTokenKeyBool(jsonDates, "freeSkuFlag");
                    skuRight.usableDuration = GetJTokenKeyInt(jsonDates, "usableDuration");
                    skuRight.usableTimes = GetJTokenKeyInt(jsonDates, "usableTimes");
                    skuRight.durationUnit = GetJTokenKeyString(jsonDates, "durationUnit");
                    skuRight.orderTime = GetJTokenKeyString(jsonDates, "orderTime");
                    skuRight.timeLimits = GetJTokenKeyString(jsonDates, "timeLimits");
                    skuRight.rightId = GetJTokenKeyString(jsonDates, "rightId");
                    // Rows are appended as they are built, so an exception on a later entry
                    // returns false with the earlier rows kept.
                    userSkuRights.Add(skuRight); 
                }
            }
            catch (Exception e)
            {
                Logger.Error("invalid data: " + e.Message.ToString());
                return false;
            }
            return true;
        }

        public static bool JudgmentResult(string testString, ref string retCode)
        {
            try
            {
                JObject jObject = JObject.Parse(testString);
                var jsonDate = jObject.SelectToken("resultIntent");
                // A missing retCode reads as an empty string, so the Equals calls below never see
                // null.
                retCode = GetJTokenKeyString(jsonDate, "retCode");
                // Because && binds tighter than ||, retCode 21200 passes with any desc, while
                // 21201 needs desc "success" and 0 needs desc "Success". For example, desc
                // "Failed" with retCode 21200 returns true, and the same desc with 0 returns
                // false.
                if (!(jsonDate["desc"]?.ToString() == "success" && retCode.Equals("21201") || retCode.Equals("21200"))
                    && !(jsonDate["desc"]?.ToString() == "Success" && retCode.Equals("0")))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug("invalid data :" + e.Message.ToString());
                return false;
            }
        }

        // 充值订单业务返回的数据
        public static bool AnalyzePurchaseResult(string testString, ref string url)
        {
            try
            {
                JObject jObject = JObject.Parse(testString);
                var jsonDate = jObject.SelectToken("resultIntent");

                // Each level down to the order is taken by position 0; an empty level sets url to
                // null and returns false.
                var dataArray = jsonDate["abilities"];
                if (dataArray.Count() == 0)
                {
                    Logger.Error("Error in the order abilities and data.");
                    url = null;
                    return false;
                }

                var commands = dataArray[0]["commands"];
                if (commands.Count() == 0)
                {
                    Logger.Error("Error in the order commands and data.");
                    url = null;
                    return false;
                }

                var bodyJson = commands[0]["body"];
                if (bodyJson.Count() == 0)
                {
                    Logger.Error("Error body and data in the order.");
                    url = null;
                    return false;
                }

                var ordersJson = bodyJson[0]["orders"];
                if (ordersJson.Count() == 0)
                {
                    Logger.Error("Error order purchase data.");
                    url = null;
                    return false;
                }

                // A first order without a paymentUrl also clears url and fails.
                var paymentUrlJson = ordersJson[0]["paymentUrl"];
                if (paymentUrlJson == null)
                {
                    Logger.Error("Error paymentUrlJson data.");
                    url = null;
                    return false;
                }

                url = paymentUrlJson.ToString();
            }
            catch (Exception e)
            {
                // Exceptions such as a missing level that gets dereferenced land here, and url
                // keeps whatever value it had on entry.
                Logger.Error("invalid data: " + e.Message.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// These three wrappers forward to MemberPrice, so the defaults (empty string, false and 0)
        /// are the same across all parsers.
        /// </summary>
        public static string GetJTokenKeyString(JToken jToken, string key)
        {
            return MemberPrice.GetJTokenKeyString(jToken, key);
        }

        public static bool GetJTokenKeyBool(JToken jToken, string key)
        {
            return MemberPrice.GetJTokenKeyBool(jToken, key);
        }

        public static int GetJTokenKeyInt(JToken jToken, string key)
        {
            return MemberPrice.GetJTokenKeyInt(jToken, key);
        }

    }
}
