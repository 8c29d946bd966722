/*
 * Shows DefaultText as a TextBlock in which every occurrence of HiText gets a yellow background. A
 * change to either dependency property runs UpdateHighText, which rebuilds the content from
 * scratch. When either value is empty, the content is plain DefaultText. Otherwise the text is
 * split around the highlight, and the pieces and highlighted runs are added as alternating
 * Inlines.
 */
using RaldeTro.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RaldeTro.Views
{
    /// <summary>
    /// 文本高亮控件
    /// </summary>
    public class HighlightTextblock : TextBlock
    {
        /// <summary>
        /// Holds the full text to display. Its change callback reruns highlighting with the current
        /// HiText.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            nameof(DefaultText),
            typeof(string),
            typeof(HighlightTextblock),
            new PropertyMetadata(string.Empty, OnDefaultTextChanged));

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        private static void OnDefaultTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HighlightTextblock;
            control?.UpdateHighText(control?.HiText, e.NewValue?.ToString());
        }

        /// <summary>
        /// Holds the substring to highlight. Its change callback reruns highlighting with the
        /// current DefaultText.
        /// </summary>
        public static readonly DependencyProperty HiTextProperty = DependencyProperty.Register(
            nameof(HiText),
            typeof(string),
            typeof(HighlightTextblock),
            new PropertyMetadata(string.Empty, OnHiTextChanged));

        public string HiText
        {
            get { return (string)GetValue(HiTextProperty); }
            set { SetValue(HiTextProperty, value); }
        }

        private static void OnHiTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HighlightTextblock;
            control?.UpdateHighText(e.NewValue?.ToString(), control?.DefaultText);
        }

        private void UpdateHighText(string hiText, string text)
        {
            try
            {
                // Assigning Text replaces any Inlines from an earlier pass, so highlighted runs
                // never pile up. This plain text is the result when no highlighting applies.
                Text = DefaultText;
                if (!string.IsNullOrEmpty(hiText) && !string.IsNullOrEmpty(DefaultText))
                {
                    // Clears the content before rebuilding. From here on, Text.Length reads back
                    // the length of the runs added so far.
                    Text = string.Empty;
                    // Split is ordinal and case-sensitive. With DefaultText "abcab" and hiText
                    // "b", it yields "a", "ca" and "" (an empty last piece when the text ends in
                    // the match).
                    string[] defaultString = DefaultText.Split(new string[] { hiText }, StringSplitOptions.None);
                    for (int i = 0; i < defaultString.Length; i++)
                    {
                        var run = new Run(defaultString[i]);
                        Inlines.Add(run);
                        // A highlight goes only between pieces, never after the last one, so n
                        // pieces get n-1 highlights.
                        if (i < defaultString.Length - 1)
                        {
                            // The length of the text built so far is where the next match should
                            // begin. In the "abcab" example, this is 1 after "a" and 4 after "ca",
                            // which gives the output a[b]ca[b].
                            int startPosition = Text.Length;
                            int index = DefaultText.IndexOf(hiText, startPosition, StringComparison.OrdinalIgnoreCase);
                            if (index >= 0)
                            {
                                // The highlight is copied from DefaultText, not from hiText, so it
                                // keeps the casing of the displayed text.
                                string hi = DefaultText.Substring(index, hiText.Length);
                                run = new Run(hi)
                                {
                                    Background = Brushes.Yellow
                                };
                                Inlines.Add(run);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure at any step is only logged, and whatever content was already built
                // stays on screen.
                Logger.Debug($"UpdateHighText Exception=[{ex.StackTrace}];Message=[{ex.Message}]");
            }
        }
    }
}
