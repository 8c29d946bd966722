/*
 * Shows a user's available packages, order records and remaining durations, and starts a free
 * claim or a paid checkout for the selected package. ShowPakckageInfo starts a background thread
 * that runs GetPackageInfo. GetPackageInfo fetches packages, then records, then asks the
 * transcription window to re-query durations; the first two fetches retry up to three times, two
 * seconds apart, while the network is connected. UI changes made from that thread are posted
 * through the Dispatcher. The bound AllPackageMessage model holds the shown prices and duration
 * texts, while fields keep the selected SKU and price group ids that the purchase click sends.
 * After a paid checkout is opened externally, a background loop refreshes the package info every
 * three seconds for up to sixty minutes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RaldeTro.Common;
using RaldeTro.Model.DataBinding;
using RaldeTro.ParseHagData;
using RaldeTro.Views;
using static RaldeTro.Common.DataReporter;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// HagBuyMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class HagBuyMainPage : UserControl
    {
        // 是否需要根据userid去更新缓存数据
        private bool clearTheCache = false;

        // 分钟
        private const int MINUTE_BY_HOUR = 60;

        // 分割长度
        private const int SPLIT_LENGTH = 2;

        // 重试次数
        private const int RETRY_TIMES = 3;

        // 睡眠时间
        private const int SLEEP_TIME = 2000;

        // 长图模式宽度
        private const int GALLERY_MODE_WIDTH = 1184;

        // 当前实例
        private static HagBuyMainPage instance;

        // 是否正在轮询
        private bool hasPollFor = false;

        // string类型的userid
        private string currentUserId = "";

        // 选中的skuid
        private string currentSkuId = "";

        // 选中的价格id
        private string currentPriceId = "";

        // 记录当前时间
        private DateTime dateTime = DateTime.Now;

        // 显示模式
        enum DurationMode
        {
            /// <summary>
            /// SINGLEHOUR and SINGLEMINUTE write the Base* hour and minute properties of the model,
            /// MUTILHOUR and MUTILMINUTE write the Mutil* ones; see SetDurationMode.
            /// </summary>
            SINGLEHOUR = 0,
            SINGLEMINUTE,
            MUTILHOUR,
            MUTILMINUTE
        }

        // 显示权益数据模型
        AllPackageMessage allPackageMessage;

        // 构造函数
        public HagBuyMainPage()
        {
            this.InitializeComponent();
            // This model instance stays the DataContext for the page's lifetime; later methods
            // change its properties and never replace it.
            this.allPackageMessage = new AllPackageMessage();
            this.DataContext = this.allPackageMessage;
            // Old products show separate single and multi remaining-time texts; other products
            // show the mixed text plus a count of remaining times, matching the branch in
            // UpdateAvailableTime.
            if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
            {
                Logger.Debug("Show old buy main page");
                this.MultiRemainingTimeText.Visibility = Visibility.Visible;
                this.SingleRemainingTimeText.Visibility = Visibility.Visible;
                this.MixRemainingTimeText.Visibility = Visibility.Hidden;
                this.AbstractRemainingTimesText.Visibility = Visibility.Hidden;
            }
            else
            {
                Logger.Debug("Show new buy main page");
                this.MultiRemainingTimeText.Visibility = Visibility.Hidden;
                this.SingleRemainingTimeText.Visibility = Visibility.Hidden;
                this.MixRemainingTimeText.Visibility = Visibility.Visible;
                this.AbstractRemainingTimesText.Visibility = Visibility.Visible;
            }
            // The most recently constructed page is kept in a static field so GetHagBugMainPage
            // can return it; it is null until a page has been built.
            instance = this;
        }

        // 获取BuymainPage
        public static HagBuyMainPage GetHagBugMainPage()
        {
            return HagBuyMainPage.instance;
        }

        // 加载自动回调
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Upper-cases whatever text the confirm-payment label already holds, each time the
            // control raises Loaded.
            this.TextConfirmPayment.Text = this.TextConfirmPayment.Text.ToUpper();
        }

        // 获取当前用户的权益信息
        public void ShowPakckageInfo(string userId)
        {
            // A user id different from the last one sets clearTheCache, which makes GetPackageInfo
            // reset the views to the no-package state and makes ShowUserSkuInfo rebuild even when
            // the count matches.
            if (this.currentUserId.Equals(userId))
            {
                clearTheCache = false;
            }
            else
            {
                clearTheCache = true;
            }
            this.currentUserId = userId;
            // The fetches block on network calls and sleeps, so they run on a background thread
            // that does not keep the process alive; each call starts a new thread.
            Thread thread = new Thread(this.GetPackageInfo);
            thread.IsBackground = true;
            thread.Start();
        }

        // 更新该用户权益信息
        public void UpdateCloudTestInfo()
        {
            // Re-runs the fetch for the last user and does nothing until ShowPakckageInfo has
            // stored a non-empty id; the Win10QueryMechanism loop calls this every three seconds.
            if (string.IsNullOrEmpty(this.currentUserId))
            {
                Logger.Error("currentUserId is null");
                return;
            }
            this.ShowPakckageInfo(this.currentUserId);
        }

        // 获取当前用户权益信息
        private void GetUserSkuInfo()
        {
            //新的时空卡 且 21版款不展示
            List<string> removedSkuIds = new List<string>
            {
                "f6b6febe970747e4ae8208195eac8265#C#022e477b3af84ce38df291fc99c450aa",
                "f6b6febe970747e4ae8208195eac8265#C#e04f45ffbfb540c0bd29cffbe361b074",
                "f6b6febe970747e4ae8208195eac8265#C#89d0d9921dbc4b51aae1166ddcbb5bd2",
                "f6b6febe970747e4ae8208195eac8265#C#d924d6bbec4a40cf9e5c42be7e659b6c",
                "f6b6febe970747e4ae8208195eac8265#C#b2cc0100cc634c1999d1ec17a6104482",
                "f6b6febe970747e4ae8208195eac8265#C#7316faea9b474691972e0c6053625335",
                "f6b6febe970747e4ae8208195eac8265#C#525820c7ae65438bbd13d06065037d4d"
            };
            List<UserSkuInfos> userSkuInfoList = new List<UserSkuInfos>();
            // At most RETRY_TIMES (3) attempts. A failed attempt while the network is connected
            // sleeps SLEEP_TIME (2000 ms) before retrying, so three failures cost three calls and
            // about six seconds of sleep. A failure while offline stops at once.
            int retryTimes = HagBuyMainPage.RETRY_TIMES;
            bool result = false;
            do
            {
                result = HagProcess.GetInstance().GetAvailablePlanInfo(ref userSkuInfoList);
                if (result || !Utils.GetNetConStatus())
                {
                    break;
                }
                retryTimes--;
                Thread.Sleep(HagBuyMainPage.SLEEP_TIME);
            } while (retryTimes > 0);

            if (result)
            {
                // Old products show every returned entry; others first drop each entry whose skuId
                // is in removedSkuIds.
                if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
                {
                    this.ShowUserSkuInfo(userSkuInfoList);
                }
                else
                {
                    List<UserSkuInfos> newUserSkuInfoList = new List<UserSkuInfos>();
                    foreach (UserSkuInfos userSkuInfo in userSkuInfoList)
                    {
                        if (removedSkuIds.Contains(userSkuInfo.userInfo.skuId))
                        {
                            continue;
                        }

                        newUserSkuInfoList.Add(userSkuInfo);
                    }

                    this.ShowUserSkuInfo(newUserSkuInfoList);
                }
            }
            else
            {
                Logger.Error("GetUserSkuInfo fail");
                // This runs on the background thread, so the failure toast is posted to the UI
                // thread.
                Action action = () =>
                {
                    this.ShowToastTip(UITools.GetResourceValue("AVB_MESSAGE_TIPS_DURATION_REFRRESH").ToString());
                };
                this.Dispatcher.BeginInvoke(action);
            }
        }

        // 获取记录
        private void GetRecordInfo()
        {
            List<OrderRecord> orderRecordList = new List<OrderRecord>();
            int retryTimes = HagBuyMainPage.RETRY_TIMES;
            bool result = false;
            do
            {
                // Same retry rule as GetUserSkuInfo: up to three attempts, 2000 ms apart, stopping
                // early when the network is down.
                result = HagProcess.GetInstance().GetOrderRecord(ref orderRecordList);
                if (result || !Utils.GetNetConStatus())
                {
                    break;
                }
                retryTimes--;
                Thread.Sleep(HagBuyMainPage.SLEEP_TIME);
            } while (retryTimes > 0);

            if (result)
            {
                this.ShowRecordView(orderRecordList);
            }
            else
            {
                // On failure the record area keeps whatever it showed before.
                Logger.Error("GetRecordInfo fail");
            }
        }

        // 获取权益信息
        private void GetPackageInfo()
        {
            // For a new user, the previous user's packages and records are hidden first. The
            // action is only queued, so it may run after the fetches below have begun.
            if (clearTheCache)
            {
                Action action = () =>
                {
                    this.NoPackage.Visibility = Visibility.Visible; // 无权益提示界面
                    this.PackageInfo.Visibility = Visibility.Hidden;
                    this.RecordBorder.Visibility = Visibility.Hidden;
                };
                this.Dispatcher.BeginInvoke(action);
            }

            // These run in order on this thread, so records are not fetched until the package
            // retries finish, and the duration query comes last.
            this.GetUserSkuInfo();
            this.GetRecordInfo();
            this.GetUserDuration();
        }

        /// <summary>
        /// 获取余量时长
        /// </summary>
        private void GetUserDuration()
        {
            // The duration is requested only when the current window is exactly a
            // TranscriptionWindow, because the GetType comparison does not match subclasses.
            WindowBase currentWindow = WindowManager.GetInstance().windowBase;
            if (currentWindow != null && currentWindow.GetType() == typeof(TranscriptionWindow))
            {
                TranscriptionWindow transcriptionWindow = currentWindow as TranscriptionWindow;
                transcriptionWindow.QueryDurationForUser();
            }
        }

        // 展示权益信息
        private void ShowUserSkuInfo(List<UserSkuInfos> userSkuInfoList)
        {
            // An empty or null result returns early and leaves the existing list and visibility
            // untouched.
            if (userSkuInfoList == null || userSkuInfoList.Count == 0)
            {
                Logger.Error("userSkuInfoList is invalid");
                return;
            }

            // For the same user the comparison is by count only. For example, 3 packages before
            // and 3 now returns here and the list is not rebuilt.
            if (!clearTheCache && allPackageMessage.PackageList != null &&
                userSkuInfoList.Count == allPackageMessage.PackageList.Count)
            {
                Logger.Error("Count is same");
                return;
            }

            Action action = () =>
            {
                this.NoPackage.Visibility = Visibility.Hidden; // 无权益提示界面
                this.PackageInfo.Visibility = Visibility.Visible;
            };
            this.Dispatcher.BeginInvoke(action);

            // The new collection is filled completely and then assigned to the model once, at the
            // end.
            allPackageMessage.PackageList = null;
            ObservableCollection<PackageMessage> packageMessageList = new ObservableCollection<PackageMessage>();
            bool isFirst = true;
            foreach (UserSkuInfos userSkuInfo in userSkuInfoList)
            {
                PackageMessage packageMessage = new PackageMessage();
                packageMessage.CopyDataFromHag(userSkuInfo);
                // Only the first package is selected. Selecting it also sets the prices, the
                // current sku and price ids and the descriptions used by the purchase button.
                if (isFirst)
                {
                    UpdateSelectFirst(packageMessage);
                }
                packageMessageList.Add(packageMessage);
                isFirst = false;
            }
            allPackageMessage.PackageList = packageMessageList;
        }

        // 展示记录信息
        private void ShowRecordView(List<OrderRecord> orderRecordList)
        {
            // With no records the method returns without showing the record area and without
            // clearing old entries.
            if (orderRecordList == null || orderRecordList.Count == 0)
            {
                return;
            }

            // The clear is queued before the row-adding actions that ShowRecordList queues, so the
            // Dispatcher clears the panel first and then adds rows.
            Action action = () =>
            {
                this.RecordBorder.Visibility = Visibility.Visible;
                this.stackpanelContent.Children.Clear();
            };
            this.Dispatcher.BeginInvoke(action);

            // 对记录按照时间进行排序(降序)
            orderRecordList.Sort((OrderRecord order1, OrderRecord order2) =>
            {
                try
                {
                    // orderTime is parsed as an unsigned integer, and order2 is compared to order1
                    // so larger values come first, e.g. 200 sorts before 100.
                    ulong order1Time = Convert.ToUInt64(order1.orderTime);
                    ulong order2Time = Convert.ToUInt64(order2.orderTime);
                    return order2Time.CompareTo(order1Time);
                }
                catch (FormatException)
                {
                    // For an unparsable or too-large value the comparator returns 1, which places
                    // order1 after order2 for that pair.
                    Logger.Error("Input string is not a sequence of digits.");
                    return 1;
                }
                catch(OverflowException)
                {
                    Logger.Error("The number cannot fit in an UInt32.");
                    return 1;
                }
            });
            ShowRecordList(orderRecordList);
        }

        // 展示记录列表
        private void ShowRecordList(List<OrderRecord> orderRecordList)
        {
            // tempTitle holds the last TimeTitle given a header. For example, titles A, A, B
            // produce header A, row, row, header B, row.
            String tempTitle = string.Empty;
            foreach (OrderRecord orderRecord in orderRecordList)
            {
                RecordMessage recordMessage = new RecordMessage();
                recordMessage.CopyDataFromHag(orderRecord);
                // Wraps the raw start and end times in their localized templates before the record
                // is displayed.
                UpdateCombinString(ref recordMessage);
                if (tempTitle.CompareTo(recordMessage.TimeTitle) != 0)
                {
                    this.ShowSingleRecord(recordMessage);
                    tempTitle = recordMessage.TimeTitle;
                }
                else
                {
                    this.ShowSingleRecord(recordMessage, false);
                }
            }
        }

        // 展示单条记录
        private void ShowSingleRecord(RecordMessage recordMessage, bool timeTitle = true)
        {
            // Each call queues one action that creates the controls on the UI thread, so rows
            // appear in the order ShowRecordList visits them.
            Action action = () =>
            {
                if (timeTitle)
                {
                    HeaderTime headerTime = new HeaderTime();
                    headerTime.UpdateContext(recordMessage);
                    this.stackpanelContent.Children.Add(headerTime);
                }

                RecordDetails recordDetails = new RecordDetails();
                recordDetails.UpdateContext(recordMessage);
                this.stackpanelContent.Children.Add(recordDetails);
            };
            this.Dispatcher.BeginInvoke(action);
        }

        // 更新拼接字符串
        private void UpdateCombinString(ref RecordMessage recordMessage)
        {
            // Each template receives the raw time as {0}. The text is wrapped once per call, so
            // this runs once for each new RecordMessage.
            recordMessage.StartTime = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CHANNEL_RECORD_START_TIME").ToString(),
                                        recordMessage.StartTime);
            recordMessage.EndTime = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CHANNEL_RECORD_END_TIME").ToString(),
                                        recordMessage.EndTime);
        }

        // 更新购买数据
        public void UpdateSelectState(string skuId, string groupId, string discountedPrices, string actualPrice)
        {
            // Stores the shown prices and the ids the purchase button sends, then clears
            // SelectedState on every package. This method sets no package to selected.
            if (allPackageMessage == null)
            {
                return;
            }

            allPackageMessage.DiscountedPrices = discountedPrices;
            allPackageMessage.ActualPrice = actualPrice;
            currentSkuId = skuId;
            currentPriceId = groupId;
            foreach (PackageMessage packageMessage in allPackageMessage.PackageList)
            {
                packageMessage.SelectedState = false;
            }
        }


        // 更新权益详情
        public void UpdateDescription(string packageName, string privilege, string service, int count = 1)
        {
            // The privileges template is passed with the count to GetMultiVarString, and the {1}
            // placeholder in the result is renamed to {0} so string.Format can insert the
            // privilege text.
            allPackageMessage.ServiceDescription = service;
            allPackageMessage.BenefitsDetails = string.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_BENEFITS_DETAILS").ToString(),
                                                                packageName);
            String privilegesTemplate = UITools.GetResourceValue("AVB_MESSAGE_TIPS_MULTIPLE_PRIVILEGES").ToString();
            int[] counts = { count };
            String privilegesFormat = UITools.GetMultiVarString(privilegesTemplate, counts);
            privilegesFormat = privilegesFormat.Replace("{1}", "{0}");
            allPackageMessage.PrivilegeDescription = string.Format(privilegesFormat, privilege);
        }

        // 更新剩余时长
        public void UpdateAvailableTime(int singleTime, int mutilTime, int abstractAvailableTimes)
        {
            // singleTime always feeds the single hour and minute fields. Old products show
            // mutilTime as hours and minutes; other products show abstractAvailableTimes in the
            // Mutil hour fields and do not use mutilTime.
            this.UpdateSingleDuration(singleTime, "singleTime");

            if (SmartAudioModelWraper.FeatureMgrW.IsOldProduct())
            {
                this.UpdateSingleDuration(mutilTime, "mutilTime");
            }
            else
            {
                UpdateAbstractTimes(abstractAvailableTimes);
            }
        }

        private void UpdateAbstractTimes(int abstractAvailableTimes)
        {
            int[] times = { abstractAvailableTimes };
            string times_value = UITools.GetMultiVarString(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_TIMES").ToString(), times);
            // The formatted count is split on spaces: the first part becomes MutilHour and the
            // second MutilHourUnit. With fewer than two parts the fields keep their old values.
            string[] times_split = times_value.Split(' ');
            if (times_split.Length >= 2)
            {
                string hour_value = times_split[0];
                string hour_unit = times_split[1];
                this.SetDurationMode(DurationMode.MUTILHOUR, hour_value, hour_unit);
            }
        }

        // 更新时长显示
        private void UpdateSingleDuration(int totalDuration, string mode)
        {
            // totalDuration is in minutes. For example, 135 gives hour 2 and minute 15, and 45
            // gives hour 0 and minute 45.
            int hour = totalDuration / MINUTE_BY_HOUR;
            int minute = totalDuration % MINUTE_BY_HOUR;

            // A zero hour part blanks the hour fields so only minutes show. Localized text that
            // does not split into exactly two words leaves the fields unchanged.
            if (hour != 0)
            {
                int[] hours = { hour };
                string hours_value = UITools.GetMultiVarString(
                    UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_HOURS").ToString(), hours);
                string[] hours_split = hours_value.Split(' ');
                if (hours_split.Length == HagBuyMainPage.SPLIT_LENGTH)
                {
                    // Only the exact string "singleTime" selects the single fields; any other mode
                    // string selects the Mutil fields.
                    this.SetDurationMode((mode.CompareTo("singleTime") == 0) ?
                        DurationMode.SINGLEHOUR : DurationMode.MUTILHOUR, hours_split[0], hours_split[1]);
                }
            }
            else
            {
                this.SetDurationMode((mode.CompareTo("singleTime") == 0) ?
                        DurationMode.SINGLEHOUR : DurationMode.MUTILHOUR, "", "");
            }

            if (minute != 0)
            {
                int[] minutes = { minute };
                string minutes_value = UITools.GetMultiVarString(
                    UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_MINUTES").ToString(), minutes);
                string[] minute_split = minutes_value.Split(' ');
                if (minute_split.Length == HagBuyMainPage.SPLIT_LENGTH)
                {
                    this.SetDurationMode((mode.CompareTo("singleTime") == 0) ?
                        DurationMode.SINGLEMINUTE : DurationMode.MUTILMINUTE, minute_split[0], minute_split[1]);
                }
            }
            else
            {
                this.SetDurationMode((mode.CompareTo("singleTime") == 0) ?
                        DurationMode.SINGLEMINUTE : DurationMode.MUTILMINUTE, "", "");
            }

            // When both parts are zero, the blanked minute fields are filled with the localized
            // text for 0 minutes so the display is not empty.
            if (hour == 0 && minute == 0)
            {
                int[] minutes = { 0 };
                string minutes_value = UITools.GetMultiVarString(
                       UITools.GetResourceValue("AVB_MESSAGE_TIPS_RUN_MINUTES").ToString(), minutes);
                string[] minute_split = minutes_value.Split(' ');
                if (minute_split.Length == HagBuyMainPage.SPLIT_LENGTH)
                {
                    this.SetDurationMode((mode.CompareTo("singleTime") == 0) ?
                          DurationMode.SINGLEMINUTE : DurationMode.MUTILMINUTE, minute_split[0], minute_split[1]);
                }
            }
        }

        // 设置显示数据
        private void SetDurationMode(DurationMode mode, string duration = "", string unit = "")
        {
            // Maps each mode to the pair of model properties it writes; values outside the four
            // members fall to default and change nothing.
            switch (mode)
            {
                case DurationMode.SINGLEHOUR:
                    allPackageMessage.BaseHour = duration;
                    allPackageMessage.HourUnit = unit;
                    break;
                case DurationMode.SINGLEMINUTE:
                    allPackageMessage.BaseMinute = duration;
                    allPackageMessage.MinuteUnit = unit;
                    break;
                case DurationMode.MUTILHOUR:
                    allPackageMessage.MutilHour = duration;
                    allPackageMessage.MutilHourUnit = unit;
                    break;
                case DurationMode.MUTILMINUTE:
                    allPackageMessage.MutilMinute = duration;
                    allPackageMessage.MutilMinuteUnit = unit;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 点击【立即领取/开通】按钮事件
        /// </summary>
        /// <param name="sender">触发源</param>
        /// <param name="e">路由事件参数</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The click is reported before any check, so aborted and failed purchases are counted
            // too.
            this.ClickToBuyDataReporter();

            // 从所有支付价格组中，根据skuID和价格组ID获取当前选中的支付价格组数据
            String tempUrl = "";
            bool isFree = false;
            try
            {
                isFree = Convert.ToDouble(this.allPackageMessage.DiscountedPrices) > 0 ? false : true;
            }
            catch (FormatException)
            {
                Logger.Error("Input string is not a sequence of digits.");
                return;
            }
            catch (OverflowException)
            {
                Logger.Error("The number cannot fit in an UInt32.");
                return;
            }
            // tempUrl is filled by reference and passed on as the payment address used by the paid
            // path.
            bool result = HagProcess.GetInstance().GetPurachaseResult(this.currentSkuId, this.currentPriceId, ref tempUrl, isFree);
            this.ProcessPurchaseResult(result,isFree,tempUrl);
        }

        // 处理购买返回结果
        private void ProcessPurchaseResult(bool result,bool free,string url)
        {
            // The toast defaults to the claim-failure text, and only a successful free claim
            // replaces it. Successful paid paths return before the toast, while a failed paid
            // request or a failed URL open shows the failure text.
            string toastMessage = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CLAIMING_FAIL").ToString();
            if (free)
            {
                PurchaseDataReporter(result ? BusinessResult.SUCCESS : BusinessResult.FAIL);
                if (result)
                {
                    toastMessage = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CLAIMING_SUCCEED").ToString();
                    // Removes every package with the claimed SkuId; i-- rechecks the slot the next
                    // item slid into. For example, in [A, B, B, C] both B entries go, and then C
                    // is checked.
                    for (int i = 0; i < allPackageMessage.PackageList.Count; i++)
                    {
                        if (allPackageMessage.PackageList[i].SkuId.CompareTo(this.currentSkuId) == 0)
                        {
                            allPackageMessage.PackageList.Remove(allPackageMessage.PackageList[i]);
                            i--;
                        }
                    }
                    // Refreshes the records and either reselects the first remaining package or
                    // shows the no-package view.
                    this.UpdateShowPackage();

                    // The duration query runs on this thread and the free-package query on a pool
                    // thread; both are skipped when the window is not a TranscriptionWindow.
                    TranscriptionWindow currentWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
                    if (currentWindow != null)
                    {
                        currentWindow.QueryDurationForUser();
                    }
                    Task.Run(() =>
                    {
                        if (currentWindow != null)
                        {
                            currentWindow.QueryFreePackage();
                        }
                    });
                }
            }
            else
            {
                PaymentInterfaceReporter(result ? "0" : "1");
                if (result)
                {
                    // On Windows 11 the URL is handed to PaymentInterface and no polling starts.
                    // Otherwise the URL is opened, the time is stamped and polling starts.
                    if (SmartAudioModelWraper.FeatureMgrW.IsWindows11System() == true)
                    {
                        Views.PaymentInterface.GetInstance().SetParentShowFouse(url);
                        return;
                    }
                    else
                    {
                        if (SmartAudioModelWraper.AudioUtilsW.Openurl(url))
                        {
                            // dateTime marks the start of the 60-minute polling window. A new
                            // purchase during polling moves the window forward without starting a
                            // second loop.
                            dateTime = System.DateTime.Now;
                            Win10QueryMechanism();
                            return;
                        }
                        else
                        {
                            Logger.Error("Openurl fail");
                        }
                    }
                }
            }
            this.ShowToastTip(toastMessage);
        }

        // win10查询机制
        private void Win10QueryMechanism()
        {
            // hasPollFor lets only one loop run at a time, and the loop clears it when it ends.
            if (hasPollFor == true)
            {
                Logger.Debug("Has Poll For");
                return;
            }
            hasPollFor = true;
            // Each pass refreshes the package info, checks the elapsed time and sleeps 3 s. The
            // loop stops once more than MINUTE_BY_HOUR (60) minutes have passed since dateTime, so
            // roughly 1200 refreshes at most.
            Task.Run(() =>
            {
                while (true)
                {
                    this.UpdateCloudTestInfo();
                    if (System.DateTime.Now.Subtract(dateTime).TotalMinutes > MINUTE_BY_HOUR)
                    {
                        hasPollFor = false;
                        Logger.Debug("Subtract time");
                        break;
                    }
                    Thread.Sleep(3000);
                    Logger.Debug("[win10]" + dateTime.ToString());
                }
            });
        }

        // 更新展示记录
        private void UpdateShowPackage()
        {
            List<OrderRecord> orderRecordList = new List<OrderRecord>();
            // Records are fetched once, without the retry loop, and ShowRecordView leaves old rows
            // in place if none come back.
            HagProcess.GetInstance().GetOrderRecord(ref orderRecordList);
            this.ShowRecordView(orderRecordList);
            // Visibility is set directly rather than through the Dispatcher, so this needs the UI
            // thread. Reselecting the first package keeps the prices and ids in line with what is
            // shown.
            if (this.allPackageMessage.PackageList.Count == 0)
            {
                this.NoPackage.Visibility = Visibility.Visible;
                this.PackageInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                this.UpdateSelectFirst(this.allPackageMessage.PackageList[0]);
            }
        }

        // 更新首个权益信息
        private void UpdateSelectFirst(PackageMessage packageMessage)
        {
            // 等同于从所有支付结果里面查找支付价格
            this.allPackageMessage.DiscountedPrices = packageMessage.Amount; // 优惠后价格
            this.allPackageMessage.ActualPrice = packageMessage.OriginalAmount; // 没有优惠价格时，相当于优惠后价格
            // 记录skuID和价格组ID，用于当前支付价格组的查找
            this.currentSkuId = packageMessage.SkuId;
            this.currentPriceId = packageMessage.PriceGroupId;
            // 更新状态
            this.UpdateDescription(packageMessage.SkuName, packageMessage.RightNames, packageMessage.Description, packageMessage.RightCount);
            // SelectedState is set last, after the prices, ids and descriptions, and only on this
            // package.
            packageMessage.SelectedState = true;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Swaps the purchase view for the record view; MakeSureIsPurchaseView swaps back.
            this.PurchasePage.Visibility = Visibility.Hidden;
            this.RecordRage.Visibility = Visibility.Visible;
        }

        // 上层afx提示toast
        private void ShowToastTip(string message)
        {
            // Uses an as-cast, so a subclass of TranscriptionWindow also gets the toast; with any
            // other window the message is dropped.
            TranscriptionWindow currentWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            if (currentWindow != null)
            {
                currentWindow.ShowToastTip(message);
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            TranscriptionWindow currentWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            if (currentWindow != null)
            {
                // Going back is handled by the transcription window; nothing happens when another
                // window is current.
                currentWindow.ReturnToPreviousGrid();
            }
        }

        private void Button_RecordBack(object sender, RoutedEventArgs e)
        {
            this.MakeSureIsPurchaseView();
        }

        // 回退到购买界面
        public void MakeSureIsPurchaseView()
        {
            this.RecordRage.Visibility = Visibility.Hidden;
            this.PurchasePage.Visibility = Visibility.Visible;
        }

        // 点击购买数据上报
        void ClickToBuyDataReporter()
        {
            // The report id and key are passed unchanged to DataReporter.ReportMsg.
            Dictionary<string, string> stat = new Dictionary<string, string> { {"pcClickBuy", "pc" } };
            ReportMsg("646000116", stat);
        }

        // 拉起第三方支付上报
        void PaymentInterfaceReporter(string show)
        {
            // show is "0" when the payment request succeeded and "1" when it failed, as set by
            // ProcessPurchaseResult.
            Dictionary<string, string> stat = new Dictionary<string, string> { { "webResult", show } };
            ReportMsg("646000204", stat);
        }
        /// <summary>
        /// 删除购买成功的权益后，跟新界面选中状态
        /// </summary>
        public void UpdateHagBugMainPage(string skuId, HagBuyMainPage hagBuyMainPage)
        {
            // Only the first package whose SkuId matches is removed before refreshing, unlike the
            // free-claim path, which removes all matches. Nothing changes when no package matches.
            if(allPackageMessage == null)
            {
                Logger.Error("Failed to find hagBuyMainPage.allPackageMessage.");
                return;
            }
            if (allPackageMessage.PackageList == null)
            {
                Logger.Error("allPackageMessage.PackageList is null");
                return;
            }
            for (int i = 0; i < allPackageMessage.PackageList.Count; i++)
            {
                if (allPackageMessage.PackageList[i].SkuId.CompareTo(skuId) == 0)
                {
                    allPackageMessage.PackageList.Remove(allPackageMessage.PackageList[i]);
                    this.UpdateShowPackage();
                    break;
                }
            }
        }
    }
}
