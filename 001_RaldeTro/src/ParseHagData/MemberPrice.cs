/*
 * Defines the object model for the member price reply and turns that JSON into it.
 * MemberPriceDatePares checks the reply's status, walks each result intent down to its
 * userSkuInfos array and builds one UserSkuInfos per entry. GetUserSkuInfo and the Get* helpers
 * fill the nested subscription, price, member rights and SKU rights. The three GetJTokenKey*
 * helpers read one key with a default for missing data, and the other parsers share them through
 * QueryUserSkuRight.
 */
using RaldeTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldeTro.ParseHagData
{
    // SkuRight定义
    public class SkuRight
    {
        // 权益类型
        public string rightType { get; set; }
        // 权益类型
        public string rightId { get; set; }
        // 权益类型
        public string rightName { get; set; }
    }

    // MemberRight 定义
    public class MemberRight
    {
        // 会员类型
        public string memberType { get; set; }
        // 会员分发控制类型集合，默认为空
        public string rightController { get; set; }
        // 会员权益持续时间，如年权益值为1，仅为int类型。默认为空
        public string duration { get; set; }
        // 会员权益持续时间的单位。如duration为毫秒，则时间单位为millisecond。默认为空
        public string durationUnit { get; set; }
        // 时长限制。
        public string timeLimits { get; set; }
    }

    // PriceItem定义
    public class PriceItem
    {
        // 用户应付金额
        public string amount { get; set; }
        // 用户原价金额
        public string originalAmount { get; set; }
        // 发起生效时间的起始日期
        public string beginPeriod { get; set; }
        // 发起生效时间的结束日期
        public string endPeriod { get; set; }
    }
    //Price定义
    public class Price
    {
        // 价格组ID
        public string priceGroupId { get; set; }
        // 价格组描述
        public string priceGroupDescription { get; set; }
        // 是否为促销价格
        public string promotion { get; set; }
        // 货币类型
        public string currency { get; set; }
        // 价格步长
        public List<PriceItem> priceItems { get; set; }
    }
    //Subscription定义
    public class Subscription
    {
       // 权益持续时间，如年权益、月权益的值分别为1、3，仅为int类型
        public string subDuration { get; set; }
        // /权益持续时间的单位，周期权益的时长单位表示为week、”month“、”year“，如月权益的值为”month
        public string subDurationUnit { get; set; }
        // 是否自动续费。false-取消自动续费；true-自动续费。默认值为null
        public bool autoRenewEnabled { get; set; }
    }
    //UserSkuInfo定义
    public class UserSkuInfo
    {
        // 权益SKU ID
        public string skuId { get; set; }
        // 权益类型 COMMON：通常权益（分钟数），MEMBER：会员权益（分钟数）
        public string skuType { get; set; }
        // 权益包类型,Single::单语，Basic::基础包，Va::多语言
        public string skuName { get; set; }
        // 权益描述
        public string description { get; set; }
        // 订阅数值
        public Subscription Subscription { get; set; }
        // 价格数值
        public Price price { get; set; }
        // 会员权益信息
        public List<MemberRight> memberRights { get; set; }
        // 权益信息
        public List<SkuRight> skuRights { get; set; }
    }
    //UserSkuInfos定义
    public class UserSkuInfos
    {
        /// <summary>
        /// Holds the raw text of the entry's autoRenewState key, or an empty string when the key is
        /// absent.
        /// </summary>
        public string autoRenewState { get; set; }

        public string boughtState { get; set; }

        /// <summary>
        /// Built by GetUserSkuInfo from the entry's nested userSkuInfo object.
        /// </summary>
        public UserSkuInfo userInfo { get; set; }
    }

    //MemberPriceDate定义
    public class MemberPriceDate
    {
        // 权益列表集合
        public List<UserSkuInfos> result { get; set; }
    }
    class MemberPrice
    {
        /// <summary>
        /// Reads key as a JSON path below jToken. A null token or a missing key gives the empty
        /// string, never null. For an object or array value the result is its JSON text rather than
        /// a single value.
        /// </summary>
        public static string GetJTokenKeyString(JToken jToken, string key)
        {
            string value = "";
            if(jToken == null)
            {
                Logger.Error("jToken == null");
                return value;
            }
            jToken = jToken.SelectToken(key);
            if (jToken != null)
            {
                Logger.Debug("jToken != null");
                return jToken.ToString();
            }
            return value;
        }

        /// <summary>
        /// A missing token or key gives false. A present value goes through Json.NET's explicit
        /// bool cast, which throws when the value cannot be read as a bool, so callers rely on
        /// their own try blocks.
        /// </summary>
        public static bool GetJTokenKeyBool(JToken jToken, string key)
        {
            bool value = false;
            if (jToken == null)
            {
                Logger.Error("jToken == null");
                return value;
            }
            else
            {
                jToken = jToken.SelectToken(key);
                if (jToken != null)
                {
                    Logger.Debug("jToken != null");
                    return (bool)jToken;
                }
                return value;
            }
            
        }

        /// <summary>
        /// Follows the same pattern as the bool reader, with 0 as the default; for example, a
        /// usableDuration of 150 comes back as 150.
        /// </summary>
        public static int GetJTokenKeyInt(JToken jToken, string key)
        {
            int value = 0;
            if (jToken == null)
            {
                Logger.Error("jToken == null");
                return value;
            }
            else
            {
                jToken = jToken.SelectToken(key);
                if (jToken != null)
                {
                    Logger.Debug("jToken != null");
                    return (int)jToken;
                }
                return value;
            }
        }

        public static bool MemberPriceDatePares(string date, ref List<UserSkuInfos> userSkuInfoList)
        {
            try
            {
                JObject jObject = JObject.Parse(date);
                // Status is read from the root object here. desc must be exactly "Success" and
                // code must be exactly "0"; a missing key fails the check because the helper
                // returns an empty string.
                if (!GetJTokenKeyString(jObject, "desc").Equals("Success") || !GetJTokenKeyString(jObject, "code").Equals("0"))
                {
                    return false;
                }
                // A missing resultIntents key, or a missing level below it, throws and is caught,
                // giving false.
                JToken[] resultIntents = jObject["resultIntents"].ToArray();
                foreach (var resultIntent in resultIntents)
                {
                    // Only the first ability and the first command of each intent are read; any
                    // further ones are ignored.
                    JToken[] userSkus = resultIntent["abilities"].ToArray().ElementAt(0)["commands"].ToArray().ElementAt(0)["body"]["userSkuInfos"].ToArray();
                    foreach (var userSku in userSkus)
                    {
                        UserSkuInfos userSkuInfo = new UserSkuInfos();
                        userSkuInfo.autoRenewState = GetJTokenKeyString(userSku, "autoRenewState");
                        userSkuInfo.boughtState = GetJTokenKeyString(userSku, "boughtState");
                        userSkuInfo.userInfo = GetUserSkuInfo(userSku);
                        // Entries are appended as they are built. If a later entry throws, the
                        // method returns false while the list already holds the earlier entries.
                        userSkuInfoList.Add(userSkuInfo);
                    }

                }

            }
            catch (Exception e)
            {
                // Every exception, including JSON syntax errors, ends up here and is logged at
                // debug level.
                Logger.Debug("invalid date:" + e.Message.ToString());
                return false;
            }
            return true;
        }


        private static UserSkuInfo GetUserSkuInfo(JToken userSku)
        {
            UserSkuInfo userSkuInfo = new UserSkuInfo();
            // If userSkuInfo is absent, the string fields come back empty. The nested readers
            // below then dereference userJson and throw, and MemberPriceDatePares catches that.
            JToken userJson = userSku.SelectToken("userSkuInfo");
            userSkuInfo.skuId = GetJTokenKeyString(userJson, "skuId");
            userSkuInfo.skuType = GetJTokenKeyString(userJson, "skuType");
            userSkuInfo.skuName = GetJTokenKeyString(userJson, "skuName");
            userSkuInfo.description = GetJTokenKeyString(userJson, "description");
            userSkuInfo.Subscription = GetSubscription(userJson);
            userSkuInfo.price = GetPrice(userJson);
            userSkuInfo.memberRights = GetMemberRights(userJson);
            userSkuInfo.skuRights = GetSkuRights(userJson);
            return userSkuInfo;
        }

        private static Subscription GetSubscription(JToken userJson)
        {
            Subscription subscription = new Subscription();
            // A missing subscription object is allowed: the helpers then return empty strings and
            // false.
            JToken jsonData = userJson.SelectToken("subscription");

            subscription.subDuration = GetJTokenKeyString(jsonData, "subDuration");
            subscription.subDurationUnit = GetJTokenKeyString(jsonData, "subDurationUnit");
            subscription.autoRenewEnabled = GetJTokenKeyBool(jsonData, "autoRenewEnabled");
            return subscription;
        }

        private static Price GetPrice(JToken userJson)
        {
            Price price = new Price();
            JToken jsonData = userJson.SelectToken("price");
            price.priceGroupId = GetJTokenKeyString(jsonData, "priceGroupId");
            price.priceGroupDescription = GetJTokenKeyString(jsonData, "priceGroupDescription");
            price.promotion = GetJTokenKeyString(jsonData, "promotion");
            price.currency = GetJTokenKeyString(jsonData, "currency");

            // Unlike the other price fields, priceItems must be present; a missing price object or
            // array throws.
            JToken[] priceItemsArr = jsonData["priceItems"].ToArray();
            List<PriceItem> priceItems = new List<PriceItem>();
            foreach (JToken priceItem in priceItemsArr)
            {
                PriceItem priceitem = new PriceItem();
                // Only amount and originalAmount are read, so beginPeriod and endPeriod stay null.
                priceitem.amount = GetJTokenKeyString(priceItem, "amount");
                priceitem.originalAmount = GetJTokenKeyString(priceItem, "originalAmount");
                priceItems?.Add(priceitem);
            }
            price.priceItems = priceItems;

            return price;
        }
        private static List<MemberRight> GetMemberRights(JToken userJson)
        {
            List<MemberRight> memberRights = new List<MemberRight>();
            // memberRights must be present, though it may be empty. Only duration and durationUnit
            // are copied, so memberType, rightController and timeLimits stay null.
            JToken[] jsonDates = userJson["memberRights"].ToArray();
            foreach (JToken jsonData in jsonDates)
            {
                MemberRight memberRight = new MemberRight();
                memberRight.duration = GetJTokenKeyString(jsonData, "duration");
                memberRight.durationUnit = GetJTokenKeyString(jsonData, "durationUnit");
                memberRights.Add(memberRight);
            }
            return memberRights;
        }
        private static List<SkuRight> GetSkuRights(JToken userJson)
        {
            List<SkuRight> skuRights = new List<SkuRight>();
            // skuRights must be present. rightType is never read, so it stays null; HagProcess
            // matches on the rightId filled in here.
            JToken[] skusRightsArr = userJson["skuRights"].ToArray();
            foreach (JToken skuRight in skusRightsArr)
            {
                SkuRight right = new SkuRight();
                right.rightId = GetJTokenKeyString(skuRight, "rightId");
                right.rightName = GetJTokenKeyString(skuRight, "rightName");
                skuRights.Add(right);
            }
            return skuRights;
        }

    }
}
