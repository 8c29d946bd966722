/*
 * Turns an order history reply into a flat list of OrderRecord rows, one per SKU snapshot of each
 * order, using its own string reader with the same empty-string default as the other parsers.
 */
using RaldeTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldeTro.ParseHagData
{
    // OrderRecord类
    public class OrderRecord
    {
        // 权益ID
        public string skuId { get; set; }

        // 权益名称
        public string skuName { get; set; }

        // 订单时间
        public string orderTime { get; set; }

        // 订单金额
        public string amount { get; set; }

        // 货币类型
        public string currency { get; set; }

        // 订单状态
        public string state { get; set; }

        // 过期时间
        public string expireTime { get; set; }
    }

    class QueryOrderRecord
    {
        /// <summary>
        /// Appends to the caller's list. Returns false on a status mismatch or on any exception; a
        /// failure midway leaves the rows already added.
        /// </summary>
        public static bool OrderRecordParse(string testString, ref List<OrderRecord> orderRecordList)
        {
            try
            {
                JObject jObject = JObject.Parse(testString);
                JToken jsonDate = jObject.SelectToken("resultIntent");
                // desc is read under resultIntent, but code is read from the root object; both
                // must match exactly. A missing resultIntent fails the check because the reader
                // returns an empty string.
                if (!GetJTokenKeyString(jsonDate, "desc").Equals("Success") || !GetJTokenKeyString(jObject, "code").Equals("0"))
                {
                    return false;
                }
                // Follows the first element at each of abilities, commands and body to reach
                // orders; a missing level throws and is caught below.
                JToken[] existingAbilityJson = jsonDate.SelectToken("abilities").ToArray();
                JToken[] existingCommandJson = existingAbilityJson.ElementAt(0).SelectToken("commands").ToArray();
                JToken[] existingBodyJson = existingCommandJson.ElementAt(0).SelectToken("body").ToArray();
                JToken[] orderJson = existingBodyJson.ElementAt(0).SelectToken("orders").ToArray();

                foreach (var jsonDates in orderJson)
                {
                    // An order with two snapshots yields two rows, each with that snapshot's own
                    // fields; absent fields become empty strings.
                    JToken[] skuSnapshots = jsonDates.SelectToken("skuSnapshots").ToArray();
                    foreach (var skuSnapshot in skuSnapshots)
                    {
                        OrderRecord orderRecord = new OrderRecord();
                        orderRecord.skuId = GetJTokenKeyString(skuSnapshot,"skuId");
                        orderRecord.skuName = GetJTokenKeyString(skuSnapshot, "skuName");
                        orderRecord.orderTime = GetJTokenKeyString(skuSnapshot, "orderTime");
                        orderRecord.amount = GetJTokenKeyString(skuSnapshot, "amount");
                        orderRecord.currency = GetJTokenKeyString(skuSnapshot, "currency");
                        orderRecord.state = GetJTokenKeyString(skuSnapshot, "state");
                        orderRecord.expireTime = GetJTokenKeyString(skuSnapshot, "expireTime");
                        orderRecordList.Add(orderRecord);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("invalid data: " + e.Message.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Behaves like MemberPrice.GetJTokenKeyString: a null token or a missing key gives an
        /// empty string.
        /// </summary>
        public static string GetJTokenKeyString(JToken jToken, string key)
        {
            string value = "";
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
                    return jToken.ToString();
                }
                return value;
            }
        }
    }
}
