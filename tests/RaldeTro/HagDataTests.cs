/*
 * Asks the order manager, signed in under distinct user ids, for plans, rights, orders, claims,
 * payment pages and feedback, and checks what the parsers make of each reply. Hand-built replies
 * then pin down each parser's success rules. Every parser takes the raw reply, fills a ref list or
 * string, and returns whether the reply was usable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaldeTro.Model;
using RaldeTro.ParseHagData;
using SmartAudioModelWraper;
using Xunit;

namespace Tests.RaldeTro
{
    /// <summary>
    /// Plans, rights, orders, claims and payment: the billing stand-in's replies through the app's
    /// order manager, read by the ParseHagData parsers. Each test signs in its own user.
    /// </summary>
    public class HagDataTests
    {
        /// <summary>
        /// UpdateUserId must come before any query. A manager without it gets replies the parsers
        /// reject, and rights granted to a uid show up only after signing in with that uid.
        /// </summary>
        private static SmartAudioOrderMgr SignIn(string uid)
        {
            SmartAudioOrderMgr orderMgr = new SmartAudioOrderMgr();
            orderMgr.UpdateUserId(uid);
            return orderMgr;
        }

        [Fact]
        public void PlansOnSaleIncludeAFreePlanWhoseClaimFails()
        {
            // The comma-separated value gives a third plan the sku id, price and right id that are
            // checked below. The finally block clears it, so other tests see only the first two
            // plans.
            Environment.SetEnvironmentVariable("SMARTAUDIO_Sku3", "sku.free,Free,0.00,CNY,transtext_pc_hybrid,Free 1 h");
            try
            {
                SmartAudioOrderMgr orderMgr = SignIn("hag-plans");
                List<UserSkuInfos> plans = new List<UserSkuInfos>();
                Assert.True(MemberPrice.MemberPriceDatePares(orderMgr.QueryAllMemberPrice(), ref plans));

                Assert.Equal(new[] { "sku.transcription.10h", "sku.summary.20", "sku.free" }, plans.Select(p => p.userInfo.skuId));
                Assert.Equal(new[] { "99.00", "19.00", "0.00" }, plans.Select(p => p.userInfo.price.priceItems[0].amount));
                Assert.Equal(new[] { "transtext_pc_hybrid", "Abstract", "transtext_pc_hybrid" }, plans.Select(p => p.userInfo.skuRights[0].rightId));

                UserSkuInfo free = plans[2].userInfo;
                string retCode = "";
                // The claim passes the plan's price group id. The reply parses but carries retCode
                // -1, so JudgmentResult returns false and still copies the code out.
                Assert.False(QueryUserSkuRight.JudgmentResult(orderMgr.ChargingOrderBuild(free.skuId, free.price.priceGroupId), ref retCode));
                Assert.Equal("-1", retCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SMARTAUDIO_Sku3", null);
            }
        }

        [Fact]
        public void UnpaidUserHasNoRightsAndNoOrders()
        {
            List<UserSkuRight> rights = new List<UserSkuRight>();
            // Unlike this query with no user set, a signed-in user with no purchases gets a reply
            // that parses to an empty list.
            Assert.False(QueryUserSkuRight.UserRightDatePares(new SmartAudioOrderMgr().QueryMemberUseSkuRight(), ref rights));

            SmartAudioOrderMgr orderMgr = SignIn("hag-unpaid");
            Assert.True(QueryUserSkuRight.UserRightDatePares(orderMgr.QueryMemberUseSkuRight(), ref rights));
            Assert.Empty(rights);
            List<OrderRecord> orders = new List<OrderRecord>();
            Assert.True(QueryOrderRecord.OrderRecordParse(orderMgr.QueryOrderRecord(), ref orders));
            Assert.Empty(orders);
        }

        /// <summary>As HagBuyMainPage buys a plan whose price is above 0: the order's payment page, which never completes.</summary>
        [Fact]
        public void PaidPlanOrderLeadsToThePaymentPageAndGivesNoRights()
        {
            SmartAudioOrderMgr orderMgr = SignIn("hag-paid");
            string url = "";
            // The sku id is passed as the price group id too. The order yields a payment link, yet
            // the rights below stay empty because nothing completes the payment.
            Assert.True(QueryUserSkuRight.AnalyzePurchaseResult(orderMgr.ChargingOrderBuild("sku.transcription.10h", "sku.transcription.10h"), ref url));
            Assert.Equal("https://localhost/pay", url);

            List<UserSkuRight> rights = new List<UserSkuRight>();
            Assert.True(QueryUserSkuRight.UserRightDatePares(orderMgr.QueryMemberUseSkuRight(), ref rights));
            Assert.Empty(rights);
        }

        /// <summary>As ProposeFeedbackPage uploads a dislike; HagProcess counts only the reply "0" as success.</summary>
        [Fact]
        public void FeedbackIsTakenFromASignedInUserOnly()
        {
            // The GUID keeps the expected log line unique when feedback.log already holds lines
            // from other runs.
            string uid = "hag-feedback-" + Guid.NewGuid().ToString("N");
            Assert.NotEqual("0", new SmartAudioOrderMgr().UploadUserFeedbackInfo("attitude&Impolite-", "Too short"));

            Assert.Equal("0", SignIn(uid).UploadUserFeedbackInfo("attitude&Impolite#Unfriendly-", "Too short"));
            // Accepted feedback is logged as one line: the uid, the tag string and the text,
            // separated by tabs.
            Assert.Contains(uid + "\tattitude&Impolite#Unfriendly-\tToo short", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "feedback.log")));
        }

        [Fact]
        public void RightsGivenByATestAreListedPerGrant()
        {
            SmartAudioOrderMgrW.GrantRightForTest("hag-granted", "transtext_pc_hybrid", 3600, 0);
            SmartAudioOrderMgrW.GrantRightForTest("hag-granted", "transtext_pc_hybrid", 1800, 0);
            SmartAudioOrderMgrW.GrantRightForTest("hag-granted", "Abstract", 0, 5);

            List<UserSkuRight> rights = new List<UserSkuRight>();
            Assert.True(QueryUserSkuRight.UserRightDatePares(SignIn("hag-granted").QueryMemberUseSkuRight(), ref rights));
            // Grants are listed one per call and in call order, so the 3600 and 1800 grants of the
            // same right stay apart instead of merging into 5400.
            Assert.Equal(new[] { ("transtext_pc_hybrid", 3600, 0), ("transtext_pc_hybrid", 1800, 0), ("Abstract", 0, 5) },
                rights.Select(r => (r.rightId, r.usableDuration, r.usableTimes)));
        }

        /// <summary>
        /// The rows show that desc, compared with its case, and retCode are judged as a pair.
        /// "success" counts with 21201 but not with 0, and "Success" the other way round. 21200
        /// counts as a claim even with "Fail", but never as an upload. JudgmentResult copies
        /// retCode out whatever it decides.
        /// </summary>
        [Theory]
        [InlineData("success", "21201", true, true)]
        [InlineData("Success", "0", true, true)]
        [InlineData("Fail", "21200", true, false)]
        [InlineData("Success", "21201", false, false)]
        [InlineData("success", "0", false, false)]
        [InlineData("Fail", "-1", false, false)]
        public void ClaimAndFeedbackResultCodes(string desc, string retCode, bool claimed, bool uploaded)
        {
            string reply = "{\"resultIntent\":{\"desc\":\"" + desc + "\",\"retCode\":\"" + retCode + "\"}}";
            string code = "";
            Assert.Equal(claimed, QueryUserSkuRight.JudgmentResult(reply, ref code));
            Assert.Equal(retCode, code);
            Assert.Equal(uploaded, UploadUserFeedbackInfo.GetResult(reply, ref code));
        }

        [Theory]
        [InlineData("[{\"paymentUrl\":\"https://pay.example.com/order/1\"}]", "https://pay.example.com/order/1")]
        [InlineData("[{\"orderId\":\"1\"}]", null)]
        [InlineData("[]", null)]
        public void PaymentPageComesFromTheFirstOrder(string orders, string url)
        {
            string reply = "{\"resultIntent\":{\"abilities\":[{\"commands\":[{\"body\":[{\"orders\":" + orders + "}]}]}]}}";
            string found = "";
            Assert.Equal(url != null, QueryUserSkuRight.AnalyzePurchaseResult(reply, ref found));
            // found starts as an empty string and ends null when no link is found, so the parser
            // overwrites the ref argument on failure too.
            Assert.Equal(url, found);
        }

        /// <summary>
        /// The third reply is well-formed and says Success with code 0 at both levels, yet it has
        /// no retCode, plans, rights, orders or payment link. Every parser must refuse it. Empty
        /// text and broken JSON must give false rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{not json")]
        [InlineData("{\"code\":\"0\",\"desc\":\"Success\",\"resultIntent\":{\"code\":\"0\",\"desc\":\"Success\"}}")]
        public void EmptyOrBadRepliesAreFailures(string reply)
        {
            List<UserSkuInfos> plans = new List<UserSkuInfos>();
            List<UserSkuRight> rights = new List<UserSkuRight>();
            List<OrderRecord> orders = new List<OrderRecord>();
            string text = "";
            Assert.False(MemberPrice.MemberPriceDatePares(reply, ref plans));
            Assert.False(QueryUserSkuRight.UserRightDatePares(reply, ref rights));
            Assert.False(QueryOrderRecord.OrderRecordParse(reply, ref orders));
            Assert.False(QueryUserSkuRight.JudgmentResult(reply, ref text));
            Assert.False(QueryUserSkuRight.AnalyzePurchaseResult(reply, ref text));
            Assert.False(UploadUserFeedbackInfo.GetResult(reply, ref text));
        }
    }
}
