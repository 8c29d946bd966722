/*
 * Holds the bindable strings and the package list for a package view. Every setter stores the
 * value and calls DoNotify with the property's name, even when the value is unchanged, so bound
 * views are told of each assignment. All strings start empty, while PackageList stays null until
 * it is assigned.
 */
using RaldeTro.Common;
using System.Collections.ObjectModel;

namespace RaldeTro.Model.DataBinding
{

    /// <summary>
    /// Carries no logic beyond its setters, so setting several properties raises one notification
    /// per property.
    /// </summary>
    public class AllPackageMessage : NotifyBase
    {

        /// <summary>
        /// The string given to DoNotify in each setter repeats the property name by hand; renaming
        /// a property without changing that string leaves the two out of step.
        /// </summary>
        private string baseHour = "";
        public string BaseHour
        {
            get => baseHour;
            set
            {
                baseHour = value;
                DoNotify("BaseHour");
            }
        }

        private string baseMinute = "";
        public string BaseMinute
        {
            get => baseMinute;
            set
            {
                baseMinute = value;
                DoNotify("BaseMinute");
            }
        }

        /// <summary>
        /// MutilHour and MutilMinute, with their own unit strings, are stored and notified apart
        /// from the Base pair; nothing here links them or computes one from another.
        /// </summary>
        private string mutilHour = "";
        public string MutilHour
        {
            get => mutilHour;
            set
            {
                mutilHour = value;
                DoNotify("MutilHour");
            }
        }

        private string mutilMinute = "";
        public string MutilMinute
        {
            get => mutilMinute;
            set
            {
                mutilMinute = value;
                DoNotify("MutilMinute");
            }
        }

        private string hourUnit = "";
        public string HourUnit
        {
            get => hourUnit;
            set
            {
                hourUnit = value;
                DoNotify("HourUnit");
            }
        }

        private string minuteUnit = "";
        public string MinuteUnit
        {
            get => minuteUnit;
            set
            {
                minuteUnit = value;
                DoNotify("MinuteUnit");
            }
        }

        private string mutilHourUnit = "";
        public string MutilHourUnit
        {
            get => mutilHourUnit;
            set
            {
                mutilHourUnit = value;
                DoNotify("MutilHourUnit");
            }
        }

        private string mutilMinuteUnit = "";
        public string MutilMinuteUnit
        {
            get => mutilMinuteUnit;
            set
            {
                mutilMinuteUnit = value;
                DoNotify("MutilMinuteUnit");
            }
        }

        private string benefitsDetails = "";
        public string BenefitsDetails
        {
            get => benefitsDetails;
            set
            {
                benefitsDetails = value;
                DoNotify("BenefitsDetails");
            }
        }

        private string privilegeDescription = "";
        public string PrivilegeDescription
        {
            get => privilegeDescription;
            set
            {
                privilegeDescription = value;
                DoNotify("PrivilegeDescription");
            }
        }

        private string serviceDescription = "";
        public string ServiceDescription
        {
            get => serviceDescription;
            set
            {
                serviceDescription = value;
                DoNotify("ServiceDescription");
            }
        }

        /// <summary>
        /// Prices are kept as preformatted strings; no number parsing or currency handling happens
        /// in this class.
        /// </summary>
        private string discountedPrices = "";
        public string DiscountedPrices
        {
            get => discountedPrices;
            set
            {
                discountedPrices = value;
                DoNotify("DiscountedPrices");
            }
        }

        private string actualPrice = "";
        public string ActualPrice
        {
            get => actualPrice;
            set
            {
                actualPrice = value;
                DoNotify("ActualPrice");
            }
        }

        /// <summary>
        /// Assigning a new collection notifies PackageList; adding or removing items in the same
        /// collection is reported by ObservableCollection itself, not by this setter.
        /// </summary>
        private ObservableCollection<PackageMessage> packageList;
        public ObservableCollection<PackageMessage> PackageList
        {
            get => packageList;
            set
            {
                packageList = value;
                DoNotify("PackageList");
            }
        }

    }

}
