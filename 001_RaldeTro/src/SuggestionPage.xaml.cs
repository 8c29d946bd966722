/*
 * WPF window built from XAML markup; its two click handlers each just close it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro
{
    /// <summary>
    /// Interaction logic for SuggestionPage.xaml
    /// </summary>
    public partial class SuggestionPage : Window
    {
        public SuggestionPage()
        {
            // Loads the window's XAML-defined content, which must happen before any of its
            // elements are used.
            InitializeComponent();
        }

        private void iKnowButtonClick(object sender, RoutedEventArgs e)
        {

            Close();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            
            Close();
        }
    }
}
