/*
 * Wraps one order manager engine. Every public call first makes sure the engine exists through
 * InnerStart and then forwards its arguments to the matching engine call. If the engine is still
 * null, the call logs an error and returns an empty string, or does nothing in UpdateUserId.
 */
using System;
using System.Windows;
using RaldeTro.Common;
using SmartAudioModelWraper;

namespace RaldeTro.Model
{
    class SmartAudioOrderMgr
    {
        /// <summary>
        /// Static, so all instances share this lock, although each instance holds its own engine.
        /// </summary>
        private static readonly object locker = new object();
        private SmartAudioOrderMgrW orderMgr;

        public void UpdateUserId(string uid)
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return;
            }
            Logger.Debug("UpdateUserId UserId: " + uid);
            // The engine receives the user id only through this call.
            orderMgr.InitSmartAudioParam(uid);
        }

        public String QueryAllMemberPrice()
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return "";
            }
            Logger.Debug("QueryAllMemberPrice");
            return orderMgr.QueryAllMemberPrice();
        }

        public string QueryMemberUseSkuRight()
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return "";
            }
            return orderMgr.QueryUserPurchaseInfo();
        }

        public string ChargingOrderBuild(string skuId, string groupId)
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return "";
            }
            // Returns whatever GetFreePurchase gives for this sku and group.
            return orderMgr.GetFreePurchase(skuId, groupId);
        }

        public string PurchasePaidMember(string skuId, string groupId)
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return "";
            }
            return orderMgr.PurchasePaidMember(skuId, groupId);
        }

        public string QueryOrderRecord()
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return string.Empty;
            }
            return orderMgr.QueryOrderRecord();
        }

        public string UploadUserFeedbackInfo(string chooseContent, string content)
        {
            InnerStart();
            if (orderMgr == null)
            {
                Logger.Error("orderMgr == null");
                return string.Empty;
            }
            return orderMgr.UploadUserFeedbackInfo(chooseContent, content);
        }

        /// <summary>
        /// Public, so callers can create the engine early. The lock stops two concurrent first
        /// calls on one instance from both creating an engine.
        /// </summary>
        public void InnerStart()
        {
            Logger.Debug("SA_Performance: [BusinessBase] Start before lock");
            lock (locker)
            {
                Logger.Debug("[BusinessBase] Start after lock");
                if (orderMgr == null)
                {
                    orderMgr = SmartAudioOrderMgrW.Create();
                }
            }
        }


    }
}
