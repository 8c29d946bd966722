/*
 * Holds one order record's display strings with notifying setters. CopyDataFromHag parses the
 * order and expiry times as 17-digit "yyyyMMddHHmmssfff" strings, formats them with the current
 * culture, and sets the price and title. A parse failure is only logged, so the three time fields
 * keep their earlier values while price, title and the caption flag are still set.
 */
using RaldeTro.Common;
using RaldeTro.ParseHagData;
using System;
using System.Globalization;

namespace RaldeTro.Model.DataBinding
{

    public class RecordMessage : NotifyBase
    {

        private string timeTitle = "";
        public string TimeTitle
        {
            get => timeTitle;
            set
            {
                timeTitle = value;
                DoNotify("TimeTitle");
            }
        }

        private string recordTitle = "";
        public string RecordTitle
        {
            get => recordTitle;
            set
            {
                recordTitle = value;
                DoNotify("RecordTitle");
            }
        }

        private string startTime = "";
        public string StartTime
        {
            get => startTime;
            set
            {
                startTime = value;
                DoNotify("StartTime");
            }
        }

        private string endTime = "";
        public string EndTime
        {
            get => endTime;
            set
            {
                endTime = value;
                DoNotify("EndTime");
            }
        }

        private string recordCaption = "";
        public string RecordCaption
        {
            get => recordCaption;
            set
            {
                recordCaption = value;
                DoNotify("RecordCaption");
            }
        }

        private bool interestVisble = false;
        public bool InterestVisble
        {
            get => interestVisble;
            set
            {
                interestVisble = value;
                DoNotify("InterestVisble");
            }
        }

        private bool isGalleryMode = false;

        private string packagePrice = "";
        public string PackagePrice
        {
            get => packagePrice;
            set
            {
                packagePrice = value;
                DoNotify("PackagePrice");
            }
        }

        /// <summary>
        /// 从海关获取订单数据
        /// </summary>
        /// <param name="orderRecord">订单数据</param>
        public void CopyDataFromHag(OrderRecord orderRecord)
        {
            string format = "yyyyMMddHHmmssfff";
            try
            {
                // ParseExact yields an Unspecified kind, which ToLocalTime below treats as UTC, so
                // StartTime and EndTime are shifted to local time while TimeTitle is not.
                DateTime startDate = DateTime.ParseExact(orderRecord.orderTime, format, CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.ParseExact(orderRecord.expireTime, format, CultureInfo.InvariantCulture);
                // 'y' picks the year-month pattern and 'g' the short date with short time; each
                // call takes the first format the culture returns.
                TimeTitle = startDate.GetDateTimeFormats('y')[0];
                StartTime = startDate.ToLocalTime().GetDateTimeFormats('g')[0];
                EndTime = endDate.ToLocalTime().GetDateTimeFormats('g')[0];
            }
            catch (FormatException e)
            {
                Logger.Debug("FormatException : " + e.Message);
            }
            catch (ArgumentNullException e)
            {
                // A null orderTime or expireTime lands here.
                Logger.Debug("ArgumentNullException : " + e.Message);
            }

            // A null amount leaves just "¥", since concatenation turns null into an empty string.
            PackagePrice = "¥" + orderRecord.amount;
            RecordTitle = orderRecord.skuName;
            // RecordCaption is not set by this method, so the flag reflects whatever caption was
            // assigned before the call.
            InterestVisble = !string.IsNullOrEmpty(RecordCaption);

        }
    }

}
