/*
 * Card control that turns its inner clicks into two bubbling routed events, DeleteCardClick and
 * CardClick, so a containing element can handle every card with one handler. Both events are
 * registered with Button as owner type. Their add/remove accessors forward to AddHandler and
 * RemoveHandler on this control. The click handlers Delete_Click and SingleClick raise the events
 * from this control.
 */
using RaldeTro.Common;
using RaldeTro.Model.DataBinding;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// SingleCardTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class SingleCardTemplate : UserControl
    {
        public static readonly RoutedEvent deleteClickEvent = EventManager.RegisterRoutedEvent("DeleteCardClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Button));
        /// <summary>
        /// 删除事件
        /// </summary>
        public event RoutedEventHandler DeleteCardClick
        {
            add { this.AddHandler(deleteClickEvent, value); }
            remove { this.RemoveHandler(deleteClickEvent, value); }
        }

        public SingleCardTemplate()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 触发删除事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The source is the card itself, so handlers get this control as e.Source whichever
            // inner element was clicked.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(deleteClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent cardClickEvent = EventManager.RegisterRoutedEvent("CardClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Button));
        /// <summary>
        /// 卡片点击事件
        /// </summary>
        public event RoutedEventHandler CardClick
        {
            add { this.AddHandler(cardClickEvent, value); }
            remove { this.RemoveHandler(cardClickEvent, value); }
        }
        /// <summary>
        /// 卡片点击事件出发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SingleClick(object sender,RoutedEventArgs e)
        {
            // Unlike the delete event, the source here is the original sender, so handlers see the
            // clicked element rather than this control as e.Source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(cardClickEvent, sender);
            RaiseEvent(newEventArgs);
        }
    }
}
