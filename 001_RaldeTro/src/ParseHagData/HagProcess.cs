/*
 * Sits between the UI and the order manager: each public method asks the SmartAudioOrderMgr for a
 * JSON reply, hands it to one of the parsers in this namespace, and turns the result into a bool
 * plus ref outputs. One shared instance is reached through GetInstance. SetCurrentUserId must run
 * first, because the time and plan queries return false while the user id is empty. Free packages
 * are handled in two steps that share the userSkuInfoList field. QueryFreePackage fills the field
 * and reports which free rights are on offer; ClaimFreePackage then walks the same list, claims a
 * free SKU for each right still needed, and refreshes the transcription window and buy page after
 * a successful claim.
 */
using RaldeTro.Common;
using RaldeTro.Model;
using RaldeTro.ParseHagData;
using RaldeTro.UserControls;
using System;
using System.Collections.Generic;

namespace RaldeTro.ParseHagData
{
    class HagProcess
    {
        /// <summary>
        /// Every server call in this class goes through this manager; methods that check it for
        /// null return false or return early instead of calling it.
        /// </summary>
        private SmartAudioOrderMgr orderMgrW = new SmartAudioOrderMgr();
        /// <summary>
        /// Stays empty until SetCurrentUserId runs; GetAvailableTime and GetAvailablePlanInfo
        /// return false while it is empty.
        /// </summary>
        private string currentUserId = string.Empty;
        /// <summary>
        /// Filled by QueryFreePackage and read by ClaimFreePackage, so the claim step only sees
        /// packages found by an earlier query.
        /// </summary>
        private List<UserSkuInfos> userSkuInfoList = new List<UserSkuInfos>();
        /// <summary>
        /// Service durations are in seconds; dividing by this gives the whole minutes the window
        /// and the package page show, so 150 seconds becomes 2 minutes after the int cast.
        /// </summary>
        private static double minutesInHour = 60.0;
        public HagProcess(){ }

        private static HagProcess instance = null;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static HagProcess GetInstance()
        {
            if (instance == null)
            {
                instance = new HagProcess();
            }
            return instance;
        }
        public void SetCurrentUserId(string userId)
        {
            // The id is stored before the manager check, so it is kept even when the manager is
            // missing and the update is skipped.
            currentUserId = userId;
            if (orderMgrW == null)
            {
                Logger.Error("orderMgrW is null");
                return;
            }
            // Passes the id on so that later manager queries are made for this user.
            orderMgrW.UpdateUserId(currentUserId);
        }

        /// <summary>
        /// Fills the ref outputs with whole remaining minutes and summary uses; returns false and
        /// leaves them unchanged when there is no user id or the reply cannot be parsed.
        /// </summary>
        public bool GetAvailableTime(ref int singleTime, ref int multiTime, ref int abstractTimes)
        {
            List<UserSkuRight> userSkuRights = new List<UserSkuRight>();
            if (orderMgrW == null || userSkuRights == null || string.IsNullOrEmpty(currentUserId))
            {
                Logger.Error("orderMgrW userSkuRights or currentUserId is null");
                return false;
            }
            // The reply is parsed into userSkuRights. Any parse failure ends the method with false
            // and leaves the outputs untouched; this includes a reply whose resultIntent desc is
            // not Success or whose code is not 0.
            string data = orderMgrW.QueryMemberUseSkuRight();
            bool res = QueryUserSkuRight.UserRightDatePares(data, ref userSkuRights);
            if (res is false)
            {
                Logger.Error("Pares User Right data fail");
                return false;
            }
            int actualDurationSingle = 0;
            int actualDurationMutil = 0;
            int actualDurationMix = 0;
            int actualAstractTimes = 0;
            // A beta build starts the summary count at one extra use before any Abstract rights
            // are added.
            if (SmartAudioModelWraper.FeatureMgrW.IsBetaVision())
            {
                actualAstractTimes = actualAstractTimes + 1;
            }
            // Each right is matched by exact, case-sensitive rightId. Ids that match none of the
            // four add nothing, including the empty string the parser gives for a missing rightId.
            // Several rights with the same id are summed.
            foreach (UserSkuRight userSkuRight in userSkuRights)
            {
                if (userSkuRight.rightId.Equals("Multiplayer"))
                {
                    actualDurationMutil += userSkuRight.usableDuration;
                    continue;
                }
                else if (userSkuRight.rightId.Equals("transtext_pc_hybrid"))
                {
                    actualDurationMix += userSkuRight.usableDuration;
                    continue;
                }
                else if (userSkuRight.rightId.Equals("realtime_transtext"))
                {
                    actualDurationSingle += userSkuRight.usableDuration;
                    continue;
                }
                else if(userSkuRight.rightId.Equals("Abstract")){
                    actualAstractTimes += userSkuRight.usableTimes;
                }
            }
            // Older products report separate single and multi-speaker minutes and leave
            // abstractTimes untouched; newer ones report only the hybrid minutes as singleTime,
            // force multiTime to 0 and set abstractTimes.
            if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
            {
                // Worked example: Multiplayer rights of 600 and 150 sum to 750, and 750 / 60.0 =
                // 12.5, which truncates to 12. A realtime_transtext total of 90 gives 1.
                multiTime = (int)(actualDurationMutil / minutesInHour);
                singleTime = (int)(actualDurationSingle / minutesInHour);
            }
            else
            {
                // A hybrid total of 150 gives 2 here; abstractTimes is written only on this
                // branch.
                singleTime = (int)(actualDurationMix / minutesInHour);
                multiTime = 0;
                abstractTimes = actualAstractTimes;
            }

            return true;
        }

        /// <summary>
        /// Parses the full price list into the caller's list and returns whether the reply was
        /// accepted; the parser appends, so entries already in userSkus stay there.
        /// </summary>
        public bool GetAvailablePlanInfo(ref List<UserSkuInfos> userSkus)
        {
            if (orderMgrW == null)
            {
                Logger.Error("orderMgrW is null");
                return false;
            }
            // The price query is sent before the user id check below, so it runs even when the
            // method then returns false.
            string data = orderMgrW.QueryAllMemberPrice();
            List<UserSkuInfos> userSkuInfoList = new List<UserSkuInfos>();
            if (userSkuInfoList == null || string.IsNullOrEmpty(currentUserId))
            {
                Logger.Error("userSkuInfoList , freeUnclaimeds currentUserId or userSkuRights is null");
                return false;
            }
            bool res = MemberPrice.MemberPriceDatePares(data, ref userSkus);
            if (res is false)
            {
                Logger.Error("Pares memberPrice data fail");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places an order for one SKU and price group. With free left true, success means the
        /// claim reply passed JudgmentResult, and url is not touched. With free false, success
        /// means AnalyzePurchaseResult found a payment URL and wrote it to url.
        /// </summary>
        public bool GetPurachaseResult(string skuId, string priceGroupId, ref string url, bool free = true)
        {
            string claimResult = orderMgrW.ChargingOrderBuild(skuId, priceGroupId);
            Logger.Debug("ChargingOrderBuild result : " + claimResult);
            if (free == false)
            {
                var result = QueryUserSkuRight.AnalyzePurchaseResult(claimResult, ref url);
                Logger.Debug("PurchaseResul :" + result.ToString());
                return result;
            }
            else
            {
                string retCode = string.Empty;
                if (QueryUserSkuRight.JudgmentResult(claimResult, ref retCode))
                {
                    Logger.Debug(" Claiming succeeded ");
                    return true;
                }
                else
                {
                    Logger.Error(" Claiming fail ");
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends parsed records to the caller's list, which must not be null. It returns the
        /// parser's result, so false can come back with some records already added.
        /// </summary>
        public bool GetOrderRecord(ref List<OrderRecord> orderRecordList)
        {
            if (orderMgrW == null || orderRecordList == null)
            {
                Logger.Error("orderMgrW or orderRecordList is null");
                return false;
            }
            string recordData = orderMgrW.QueryOrderRecord();
            var result = QueryOrderRecord.OrderRecordParse(recordData,ref orderRecordList);
            return result;
        }

        /// <summary>
        /// Success means only that the manager returned exactly the string "0"; any other reply
        /// gives false.
        /// </summary>
        public bool UploadUserFeedbackInfo(string chooseContent, string content)
        {
            if (orderMgrW == null )
            {
                Logger.Error("orderMgrW is null");
                return false;
            }
            string data = orderMgrW.UploadUserFeedbackInfo(chooseContent, content);
            return data.Equals("0");
        }

        /// <summary>
        /// Query free duration packages
        /// </summary>
        public void QueryFreePackage(ref bool haveFreeMixPackage,ref bool haveFreeSummaryPackage)
        {
            if (userSkuInfoList == null)
            {
                Logger.Error("Failed to find userSkuInfoList.");
                return;
            }
            // MemberPriceDatePares appends to this field, so packages from earlier calls stay in
            // it alongside the new ones.
            GetAvailablePlanInfo(ref this.userSkuInfoList);
            if (userSkuInfoList.Count == ConstNum.ZERO)
            {
                Logger.Debug("No available package is obtained.");
                return;
            }

            Logger.Debug("Start to foreach userSkuInfo ,count is:" + userSkuInfoList.Count);
            // Stops early once both flags are true. Flags that are already true on entry are never
            // rechecked or reset, so a caller passing true skips that search.
            foreach (UserSkuInfos userSkuInfo in userSkuInfoList)
            {
                List<PriceItem> priceItems = userSkuInfo.userInfo.price.priceItems;
                if (priceItems.Count == ConstNum.ZERO)
                {
                    Logger.Error("The price list of package is null,the SkuId of package is:" + userSkuInfo.userInfo.skuId.ToString());
                    continue;
                }
                // Only the first price item decides. float.Parse throws on an amount that is not a
                // number, and nothing in this method catches it.
                float price = float.Parse(priceItems[0].amount);
                // An amount within 0.001 of zero counts as free: "0" or "0.00" qualify, "0.01"
                // does not.
                if (Math.Abs(price - 0f) < 0.001f)
                {
                    List<SkuRight> skuRights = userSkuInfo?.userInfo?.skuRights;
                    if(skuRights == null)
                    {
                        continue;
                    }
                    if (!haveFreeMixPackage)
                    {
                        haveFreeMixPackage = QueryForFreeMixPackage(skuRights);
                    }
                    if (!haveFreeSummaryPackage)
                    {
                        haveFreeSummaryPackage = QueryForFreeSummaryPackage(skuRights);
                    }
                }
                if (haveFreeMixPackage && haveFreeSummaryPackage)
                {
                    Logger.Debug("haveFreeMixPackage is true and haveFreeSummaryPackage is true");
                    return;
                }
            }
            Logger.Debug(String.Format("haveFreeMixPackage is {0} and haveFreeSummaryPackage is {1}", haveFreeMixPackage, haveFreeSummaryPackage));
        }

        /// <summary>
        /// Determine whether a SKU contains a free summary condition
        /// </summary>
        /// <param name="skuRights"></param>
        /// <returns></returns>
        private bool QueryForFreeSummaryPackage(List<SkuRight> skuRights)
        {
            foreach (SkuRight sku in skuRights)
            {
                if (sku.rightId.Equals("Abstract"))
                {
                    Logger.Debug("The is a free package having summary, RightId is:" + sku.rightId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether a SKU contains a free mix condition
        /// </summary>
        /// <param name="skuRights"></param>
        /// <returns></returns>
        private bool QueryForFreeMixPackage(List<SkuRight> skuRights)
        {
            foreach (SkuRight sku in skuRights)
            {
                if (sku.rightId.Equals("transtext_pc_hybrid"))
                {
                    Logger.Debug("The is a free package having mixtime, RightId is:" + sku.rightId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Claim free package
        /// </summary>
        public void ClaimFreePackage(bool needFreeMixPackage,bool needFreeSummaryPackage)
        {
            // Relies on QueryFreePackage having filled userSkuInfoList; with an empty list nothing
            // is claimed.
            if (userSkuInfoList == null)
            {
                Logger.Error("Failed to find userSkuInfoList!");
                return;
            }
            if (userSkuInfoList.Count == ConstNum.ZERO)
            {
                Logger.Debug("No available package is obtained.");
                return;
            }

            // The need flags are by-value parameters here and are updated through BuyFreePackage.
            // Once both are false the loop stops, so within one call at most one successful claim
            // is made per right.
            foreach (UserSkuInfos userSkuInfo in userSkuInfoList)
            {
                // This value never changes, so every claim made from here takes the free path of
                // GetPurachaseResult.
                bool isFreePackage = true;

                // Unlike QueryFreePackage, this path checks each level for null before reading the
                // price list.
                List<PriceItem> priceItems = userSkuInfo?.userInfo?.price?.priceItems;
                if (priceItems == null)
                {
                    Logger.Error("Failed to obtain priceItems");
                    continue;
                }
                if (priceItems.Count == ConstNum.ZERO)
                {
                    Logger.Error("The price list of package is null,the SkuId of package is:" + userSkuInfo.userInfo.skuId.ToString());
                    continue;
                }
                float price = float.Parse(priceItems[0].amount);
                if (Math.Abs(price - 0f) < 0.001f)
                {
                    BuyFreePackage(userSkuInfo, isFreePackage, ref needFreeMixPackage, ref needFreeSummaryPackage);
                    if(needFreeMixPackage is false && needFreeSummaryPackage is false)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Buy free package
        /// </summary>
        private void BuyFreePackage(UserSkuInfos userSkuInfo,bool isFree, ref bool needFreeMixPackage, ref bool needFreeSummaryPackage)
        {
            // Walks the SKU's rights in order and claims the whole SKU for the first right that is
            // still needed. The break after a claim means one SKU is claimed at most once per
            // call, even when it carries both a hybrid and an Abstract right.
            foreach (SkuRight sku in userSkuInfo.userInfo.skuRights)
            {
                // Fetched on every pass; a null page is allowed and is handled in
                // ProcessClaimFreePackageResult.
                HagBuyMainPage hagBuyMainPage = HagBuyMainPage.GetHagBugMainPage();
                string url = "";

                string skuId = userSkuInfo?.userInfo?.skuId;
                string priceGroupId = userSkuInfo?.userInfo?.price?.priceGroupId;
                // A missing id or price group ends the whole method, not just the check for this
                // right.
                if (skuId == null || priceGroupId == null)
                {
                    Logger.Error("skuId == null :" + (skuId == null).ToString()+ "priceGroupId == null :" + (priceGroupId == null).ToString());
                    return;
                }
                if (sku.rightId.Equals("transtext_pc_hybrid") & needFreeMixPackage)
                {
                    Logger.Debug("Claim package'skuId is:" + skuId.ToString() + " Claim package'priceGroupId is:" + priceGroupId.ToString());
                    bool claimFreePackageResult = GetPurachaseResult(skuId, priceGroupId, ref url, isFree);
                    // A failed claim leaves the need flag true, so ClaimFreePackage can try a
                    // later free SKU.
                    needFreeMixPackage = claimFreePackageResult ? false : true;
                    ProcessClaimFreePackageResult(claimFreePackageResult, skuId, hagBuyMainPage);
                    break;
                }
                if (sku.rightId.Equals("Abstract") & needFreeSummaryPackage)
                {
                    Logger.Debug("Claim package'skuId is:" + skuId.ToString() + " Claim package'priceGroupId is:" + priceGroupId.ToString());
                    bool claimFreePackageResult = GetPurachaseResult(skuId, priceGroupId, ref url, isFree);
                    needFreeSummaryPackage = claimFreePackageResult ? false : true;
                    ProcessClaimFreePackageResult(claimFreePackageResult, skuId, hagBuyMainPage);
                    break;
                }
            }
        }
        /// <summary>
        /// Process the obtain result of free claim package
        /// </summary>
        /// <param name="claimFreePackageResult"></param>
        private void ProcessClaimFreePackageResult(bool claimFreePackageResult, string skuId, HagBuyMainPage hagBuyMainPage)
        {
            // Each claim result is reported once, as FAIL or SUCCESS, before anything else
            // happens.
            if (!claimFreePackageResult)
            {
                DataReporter.PurchaseDataReporter(BusinessResult.FAIL);
                Logger.Error("Claim free package failed.");
                return;
            }

            DataReporter.PurchaseDataReporter(BusinessResult.SUCCESS);
            // The duration is refreshed only when the current window is a TranscriptionWindow;
            // otherwise the as cast gives null and the call is skipped.
            TranscriptionWindow transcriptionWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            transcriptionWindow?.QueryDurationForUser();
            if (hagBuyMainPage == null)
            {
                Logger.Debug("Claim free package succeed and hagBugMainPage not exist");
                return;
            }
            else
            {
                // The page is passed both as the target and as the argument of its own update
                // method, together with the claimed skuId.
                hagBuyMainPage.UpdateHagBugMainPage(skuId, hagBuyMainPage);
                Logger.Debug("HagBuyMainPage exists and update the information of HagBuyMainPage.");
            }
        }
    }
}
