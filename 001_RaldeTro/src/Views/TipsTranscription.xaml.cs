/*
 * Re-raises two button clicks as bubbling routed events, TipClick and DeleteClick. Each event uses
 * this control as its source, so a parent element can handle both.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.Views
{
    /// <summary>
    /// Logique d'interaction pour TipsTranscription.xaml
    /// </summary>
    public partial class TipsTranscription : UserControl
    {
        public TipsTranscription()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered with Button as the owner type, like BackClick in PrivacyWebPage. Each name
        /// can be registered only once per owner type, so registering the same name again against
        /// Button would throw.
        /// </summary>
        public static readonly RoutedEvent tipClickEvent = EventManager.RegisterRoutedEvent(
            "TipClick",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Button));

        public event RoutedEventHandler TipClick
        {
            add { AddHandler(tipClickEvent, value); }
            remove { RemoveHandler(tipClickEvent, value); }
        }

        /// <summary>
        /// Public so that markup or other code can raise TipClick. It does not use sender or e.
        /// </summary>
        public void btnClick(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(tipClickEvent, this);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent deleteClickEvent = EventManager.RegisterRoutedEvent(
            "DeleteClick",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Button));

        public event RoutedEventHandler DeleteClick
        {
            add { AddHandler(deleteClickEvent, value); }
            remove { RemoveHandler(deleteClickEvent, value); }
        }
        /// <summary>
        /// Raises DeleteClick from this control, so parents can tell it apart from TipClick.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(deleteClickEvent, this);
            RaiseEvent(args);
        }
    }
}
