/*
 * Shows a guide card built from localized resources. On Loaded it sets a fresh GuideCardInfo as
 * DataContext and fills in the current time, a serialized summary with three keywords and a
 * combined task-type string. GuideCardInfo raises a change notification on every property set, so
 * bindings pick up values filled in after the DataContext is assigned. Clicks inside the card are
 * re-raised as the bubbling GuidCardClick routed event, so a containing control can handle them.
 */
using RaldeTro.Common;
using static RaldeTro.Common.DataSaveHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// GuideCardPage.xaml 的交互逻辑
    /// </summary>
    public partial class GuideCardPage : UserControl
    {
        public GuideCardPage()
        {
            InitializeComponent();
        }


        
        /// <summary>
        /// Registered as bubbling under the name GuidCardClick, matching the CLR event below so
        /// handlers can be attached by that name in XAML.
        /// </summary>
        public static readonly RoutedEvent cardClickEvent = EventManager.RegisterRoutedEvent("GuidCardClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Button));
        /// <summary>
        /// The accessors store handlers with the routed-event system rather than in a delegate
        /// field, so they run when the event reaches this element.
        /// </summary>
        public event RoutedEventHandler GuidCardClick
        {
            add
            {
                AddHandler(cardClickEvent, value);
            }
            remove
            {
                RemoveHandler(cardClickEvent, value);
            }
        }

        /// <summary>
        /// Raises a new event whose Source is the clicked element, so handlers up the tree can tell
        /// which element was clicked; the original event is not marked handled here.
        /// </summary>
        private void SingleClick(object sender, RoutedEventArgs e)
        {
            //封装成新的RoutedEventArgs
            RoutedEventArgs args = new RoutedEventArgs(cardClickEvent, sender);
            //触发事件,执行委派
            this.RaiseEvent(args);
        }

        private void GuideCard_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and each time a
            // new GuideCardInfo replaces the DataContext.
            ShowGuideCardMessage();
        }

        /// <summary>
        /// 展示（初始指引）引导卡片
        /// </summary>
        private void ShowGuideCardMessage()
        {
            var guidCardInfo = new GuideCardInfo();
            // Assigned before the properties are filled, so their change notifications update the
            // bindings.
            this.DataContext = guidCardInfo;

            // For example, 14 March 2024 at 09:05 renders as "2024-03-14 09:05".
            guidCardInfo.CardDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // 摘要数据
            var transData = new SummaryData();
            transData.subject = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_LEAD_SUMMARY_TITLE").ToString();
            transData.summary = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_LEAD_SUMMARY_DETAILS").ToString();
            // The keywords keep this order: gallery mode, summary title, multi-role transcription,
            // each looked up from resources.
            List<string> keyWords = new List<string>();
            keyWords.Add(UITools.GetResourceValue("AVB_MESSAGE_TIPS_GALLERY_MODE").ToString());
            keyWords.Add(UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUMMARY_TITLE").ToString());
            keyWords.Add(UITools.GetResourceValue("AVB_MESSAGE_MULTI_ROLE_TRANSCRIPTION").ToString());
            transData.keyWords = keyWords;
            // The summary is stored as the serialized text of SummaryData rather than as the
            // object.
            var strTransData = JsonUtils.SummaryDataSerialize(transData);
            guidCardInfo.SummaryData = strTransData;
            // 任务类型
            guidCardInfo.Model = UITools.GetResourceValue("AVB_MESSAGE_TIPS_REAL_TIME_TRANSCRIPTION").ToString() + "/" + UITools.GetResourceValue("AVB_MESSAGE_TIPS_LOCAL_AUDIO_AND_VIDEO_TRANSCRIPTION").ToString();

        }



    }

    /// <summary>
    /// Bindable data for the guide card; every setter calls DoNotify with the property's name, even
    /// when the value is unchanged.
    /// </summary>
    public class GuideCardInfo : NotifyBase
    {
        /// <summary>
        /// 时间
        /// </summary>
        private string cardDateTime;
        public string CardDateTime
        {
            get
            {
                return cardDateTime;
            }
            set
            {
                cardDateTime = value;
                // The name passed must match the property name exactly for bindings to refresh.
                DoNotify("CardDateTime");
            }
        }
        /// <summary>
        /// 摘要长文本
        /// </summary>
        private string summaryData;
        public string SummaryData
        {
            get
            {
                return summaryData;
            }
            set
            {
                summaryData = value;
                DoNotify("SummaryData");
            }
        }
        /// <summary>
        /// 任务模式
        /// </summary>
        private string model;
        public string Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                DoNotify("Model");
            }
        }
    }

}
