/*
 * Holds one package's display fields, with notifying setters for the shown texts and plain
 * auto-properties for the ids and the rights summary. CopyDataFromHag fills them from a
 * UserSkuInfos: ids and names come from userInfo, prices from the first price item with a ¥ sign
 * added to the original amount, and the rights are joined into a name list and a count.
 */
using RaldeTro.Common;
using RaldeTro.ParseHagData;

namespace RaldeTro.Model.DataBinding
{

    /// <summary>
    /// 单个详细套餐信息
    /// </summary>
    public class PackageMessage : NotifyBase
    {

        private string skuName = "";
        private string description = "";
        private string priceGroupDescription = "";
        private string promotion = "";
        private string amount = "";
        private string originalAmount = "";

        /// <summary>
        /// SkuId, PriceGroupId, RightNames and RightCount raise no notification, so a bound view
        /// does not see later changes to them.
        /// </summary>
        public string SkuId { get; set; }

        public string PriceGroupId { get; set; }

        public string RightNames { get; set; }

        public int RightCount { get; set; }

        public string SkuName
        {
            get => skuName;
            set
            {
                skuName = value;
                DoNotify("SkuName");
            }
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                DoNotify("Description");
            }
        }

        public string PriceGroupDescription
        {
            get => priceGroupDescription;
            set
            {
                priceGroupDescription = value;
                DoNotify("PriceGroupDescription");
            }
        }

        public string Promotion
        {
            get => promotion;
            set
            {
                promotion = value;
                DoNotify("Promotion");
            }
        }

        public string Amount
        {
            get => amount;
            set
            {
                amount = value;
                DoNotify("Amount");
            }
        }

        public string OriginalAmount
        {
            get => originalAmount;
            set
            {
                originalAmount = value;
                DoNotify("OriginalAmount");
            }
        }

        /// <summary>
        /// CopyDataFromHag leaves this flag alone, so a refill keeps the current selection.
        /// </summary>
        private bool selectedState = false;

        public bool SelectedState
        {
            get => selectedState;
            set
            {
                selectedState = value;
                DoNotify("SelectedState");
            }
        }

        /// <summary>
        /// 从海关获取套餐数据
        /// </summary>
        /// <param name="userSkuInfos"></param>
        public void CopyDataFromHag(UserSkuInfos userSkuInfos)
        {
            // Returns with every field unchanged when the argument or its price item list is null.
            // userInfo and price are dereferenced without a check, priceItems must hold at least
            // one item, and skuRights must be non-null for the loop.
            if (userSkuInfos == null || userSkuInfos.userInfo.price.priceItems == null)
            {
                return;
            }
            SkuId = userSkuInfos.userInfo.skuId;
            PriceGroupId = userSkuInfos.userInfo.price.priceGroupId;
            SkuName = userSkuInfos.userInfo.skuName;
            Description = userSkuInfos.userInfo.description;
            PriceGroupDescription = userSkuInfos.userInfo.price.priceGroupDescription;
            Promotion = userSkuInfos.userInfo.price.promotion;
            // Only the first price item is read; any others are ignored.
            Amount = userSkuInfos.userInfo.price.priceItems[0].amount;
            OriginalAmount = userSkuInfos.userInfo.price.priceItems[0].originalAmount;
            // The sign is added only to a non-empty value, so "99" becomes "¥99" while null or ""
            // stays as is; Amount gets no sign.
            if (!string.IsNullOrEmpty(OriginalAmount))
            {
                OriginalAmount = "¥" + OriginalAmount;
            }
            bool rightsFlags = false;
            RightCount = 0;
            RightNames = string.Empty;
            // Names are joined comma-separated, starting over on each call. For example, rights A
            // and B give "A,B" with RightCount 2.
            foreach (SkuRight right in userSkuInfos.userInfo.skuRights)
            {
                if (rightsFlags)
                {
                    RightNames += ",";
                }
                RightNames += right.rightName;
                rightsFlags = true;
                RightCount++;
            }
        }
    }

}
