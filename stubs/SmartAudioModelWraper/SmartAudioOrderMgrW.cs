// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// the order and billing server. It answers unpaid: the plans on sale come from the settings
// file (SkuN), a user has no rights and no orders, no claim succeeds, and a paid plan's order
// leads to a payment page (the PaymentUrl setting) whose payment never completes. Only
// GrantRightForTest, called by a test, gives a user rights. Feedback is taken: each upload is
// recorded in the FeedbackLog file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SmartAudioModelWraper
{
    public class SmartAudioOrderMgrW
    {
        /// <summary>
        /// Rights granted by tests, by user id.
        /// </summary>
        private static readonly Dictionary<string, List<object>> rights = new Dictionary<string, List<object>>();

        private string uid = "";

        private SmartAudioOrderMgrW()
        {
        }

        public static SmartAudioOrderMgrW Create()
        {
            return new SmartAudioOrderMgrW();
        }

        /// <summary>
        /// For tests only: gives user uid a right (rightId such as "transtext_pc_hybrid",
        /// "Multiplayer", "realtime_transtext" or "Abstract") with usableDuration seconds and
        /// usableTimes uses, listed by QueryUserPurchaseInfo from then on.
        /// </summary>
        public static void GrantRightForTest(string uid, string rightId, int usableDuration, int usableTimes)
        {
            lock (rights)
            {
                if (!rights.ContainsKey(uid))
                {
                    rights[uid] = new List<object>();
                }
                rights[uid].Add(new
                {
                    skuId = "test." + rightId,
                    autoRenewFlag = false,
                    freeSkuFlag = false,
                    usableDuration = usableDuration,
                    usableTimes = usableTimes,
                    durationUnit = "second",
                    orderTime = "",
                    timeLimits = "",
                    rightId = rightId
                });
            }
        }

        public void InitSmartAudioParam(string uid)
        {
            this.uid = uid ?? "";
        }

        /// <summary>
        /// Plans from the settings SkuN=skuId,skuName,amount,currency,rightId,rightName (N from 1
        /// until a key is missing), in the reply MemberPrice.MemberPriceDatePares reads.
        /// </summary>
        public string QueryAllMemberPrice()
        {
            List<object> skus = new List<object>();
            foreach (string[] f in Skus())
            {
                skus.Add(new
                {
                    autoRenewState = "0",
                    boughtState = "0",
                    userSkuInfo = new
                    {
                        skuId = f[0],
                        skuType = "COMMON",
                        skuName = f[1],
                        description = f[5],
                        subscription = new { subDuration = "", subDurationUnit = "", autoRenewEnabled = false },
                        price = new
                        {
                            priceGroupId = f[0],
                            priceGroupDescription = f[1],
                            promotion = "false",
                            currency = f[3],
                            priceItems = new[] { new { amount = f[2], originalAmount = "" } }
                        },
                        memberRights = Array.Empty<object>(),
                        skuRights = new[] { new { rightType = "COMMON", rightId = f[4], rightName = f[5] } }
                    }
                });
            }
            return Engine.Json(new
            {
                code = "0",
                desc = "Success",
                resultIntents = new[] { new { abilities = Abilities(new { userSkuInfos = skus }) } }
            });
        }

        /// <summary>
        /// The signed-in user's rights (none unless a test granted some), in the reply
        /// QueryUserSkuRight.UserRightDatePares reads; a failure when nobody is signed in.
        /// </summary>
        public string QueryUserPurchaseInfo()
        {
            if (uid.Length == 0)
            {
                return Failure();
            }
            List<object> userSkus;
            lock (rights)
            {
                userSkus = rights.ContainsKey(uid) ? new List<object>(rights[uid]) : new List<object>();
            }
            return Engine.Json(new
            {
                resultIntent = new
                {
                    code = "0",
                    desc = "Success",
                    abilities = Abilities(new[] { new { userSkus = userSkus } })
                }
            });
        }

        /// <summary>
        /// For a signed-in user and a plan on sale whose amount is above 0, an order in the reply
        /// QueryUserSkuRight.AnalyzePurchaseResult reads, whose paymentUrl is the PaymentUrl
        /// setting; the failure otherwise: a free plan's claim does not succeed.
        /// </summary>
        public string GetFreePurchase(string skuId, string groupId)
        {
            string[] sku = Skus().FirstOrDefault(f => f[0] == skuId);
            double amount;
            if (uid.Length == 0 || sku == null || !double.TryParse(sku[2], NumberStyles.Float, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return Failure();
            }
            return Engine.Json(new
            {
                resultIntent = new
                {
                    abilities = Abilities(new[] { new { orders = new[] { new { skuId = skuId, paymentUrl = Engine.Setting("PaymentUrl") } } } })
                }
            });
        }

        public string PurchasePaidMember(string skuId, string groupId)
        {
            return Failure();
        }

        /// <summary>
        /// No orders, in the reply QueryOrderRecord.OrderRecordParse reads; a failure when nobody
        /// is signed in.
        /// </summary>
        public string QueryOrderRecord()
        {
            if (uid.Length == 0)
            {
                return Failure();
            }
            return Engine.Json(new
            {
                code = "0",
                resultIntent = new
                {
                    desc = "Success",
                    abilities = Abilities(new[] { new { orders = Array.Empty<object>() } })
                }
            });
        }

        /// <summary>
        /// Records "uid&lt;TAB&gt;chosen tags&lt;TAB&gt;text" in the FeedbackLog file and answers "0",
        /// which the app counts as success; the failure when nobody is signed in.
        /// </summary>
        public string UploadUserFeedbackInfo(string chooseContent, string content)
        {
            if (uid.Length == 0)
            {
                return Failure();
            }
            Engine.AppendLine(Engine.PathOf("FeedbackLog", "feedback.log"), uid + "\t" + chooseContent + "\t" + content);
            return "0";
        }

        /// <summary>
        /// The settings SkuN=skuId,skuName,amount,currency,rightId,rightName, N from 1 until a key
        /// is missing; entries with fewer fields are left out.
        /// </summary>
        private static IEnumerable<string[]> Skus()
        {
            for (int n = 1; ; n++)
            {
                string sku = Engine.Setting("Sku" + n);
                if (sku.Length == 0)
                {
                    yield break;
                }
                string[] f = sku.Split(',');
                if (f.Length >= 6)
                {
                    yield return f;
                }
            }
        }

        /// <summary>
        /// The "abilities" list: one ability with one command carrying body.
        /// </summary>
        private static object Abilities(object body)
        {
            return new[] { new { commands = new[] { new { body = body } } } };
        }

        /// <summary>
        /// Read as failure by every parser: desc "Fail", code and retCode "-1", no abilities.
        /// </summary>
        private static string Failure()
        {
            return Engine.Json(new
            {
                code = "-1",
                desc = "Fail",
                resultIntent = new { code = "-1", retCode = "-1", desc = "Fail", abilities = Array.Empty<object>() }
            });
        }
    }
}
