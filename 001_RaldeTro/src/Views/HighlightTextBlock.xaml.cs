/*
 * A TextBlock subclass adding no members beyond an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldeTro.Views
{
    public partial class HighlightTextBlock : TextBlock
    {
        public HighlightTextBlock()
        {
        }
    }
}
