/*
 * Runs a welcome page of cards, at most one of them expanded at a time. Each card's parts are
 * found by a fixed name prefix plus an index string such as "0". On load it fills in images and
 * localized texts and wires the back button to the transcription window. A view-detail click finds
 * the currently expanded card by its collapsed view-detail button, then builds one storyboard that
 * grows the clicked card, shrinks the old one and cross-fades their text stacks. A collapse click
 * builds only the shrinking half, and both paths clear the shared indexes and release the lock
 * when their storyboard completes.
 */
using RaldeTro.Common;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;

namespace RaldeTro.UserControls
{
    public partial class WelcomeCard : UserControl
    {
        /// <summary>
        /// Gradient for the expanded card's border. It is built on load, or lazily in
        /// SetControlsVisibilityBeforeExpand if load returned early.
        /// </summary>
        private LinearGradientBrush expandCardBackground;
        /// <summary>
        /// Index suffix of the card being grown, e.g. "1" taken from the button "ViewDetail1"; it
        /// is null between animations.
        /// </summary>
        private string needExpandIndex;
        /// <summary>
        /// Index suffix of the card being shrunk: the previously expanded card on an expand, or the
        /// clicked card on a collapse; null when there is none.
        /// </summary>
        private string needCollapseIndex;
        /// <summary>
        /// Kept so InitIndexOfExpandAndCollapseCard can stop and remove the storyboard once it has
        /// completed.
        /// </summary>
        private Storyboard runningStoryboard;

        /// <summary>
        /// Name prefixes that, joined with an index suffix, give the x:Name passed to FindName, so
        /// the XAML names must follow this pattern exactly.
        /// </summary>
        private const string VIEW_DETAIL_BUTTON = "ViewDetail";
        private const string COLLAPSE_DETAIL_BUTTON = "CollapseDetail";
        private const string TEXT_STACK = "TextStack";
        private const string CARD_GRID = "CardGrid";
        private const string TITLE_TEXT = "TitleText";
        private const string SIMPLE_TEXT_STACK = "SimpleText";
        private const string DETAIL_TEXT_STACK = "DetailText";
        private const string CARD_BORDER = "CardBorder";
        private const string DETAIL_IMAGE = "DetailImage";
        /// <summary>
        /// Grid height of a card that is not expanded, and the lower bound for the text area
        /// computed in GetExpandCardHeight.
        /// </summary>
        private const int COLLAPSE_CARD_HEIGHT = 334;
        /// <summary>
        /// Each text swap first animates the old stack to FADE_IN_OPACITY (0), then animates the
        /// new stack to FADE_OUT_OPACITY (1).
        /// </summary>
        private const int FADE_IN_OPACITY = 0;
        private const int FADE_OUT_OPACITY = 1;
        private readonly System.Windows.Media.SolidColorBrush ORIGIN_CARD_BACKGROUND
            = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEFFFF"));
        /// <summary>
        /// Height animations take 0.3 s, which the two 0.15 s text fades fill back to back.
        /// </summary>
        private readonly TimeSpan TOTAL_ANI_TIME = TimeSpan.FromSeconds(0.3);
        private readonly TimeSpan TITLE_MARGIN_ANI_TIME = TimeSpan.FromSeconds(0.1);
        private readonly TimeSpan TEXT_STACK_FADE_ANI_TIME = TimeSpan.FromSeconds(0.15);
        /// <summary>
        /// Entered on a detail button click and exited only in InitIndexOfExpandAndCollapseCard,
        /// which the storyboard completion handlers call.
        /// </summary>
        private object animationLock = new object();
        private TranscriptionWindow transcriptionWindow;

        public WelcomeCard()
        {
            InitializeComponent();
            // Setup waits for Loaded because it reads the current window from WindowManager and
            // the localized resources.
            this.Loaded += WelcomeCard_Load;
        }

        private void WelcomeCard_Load(object sender, RoutedEventArgs e)
        {
            SetContentPageImage();
            SetContentPageText();
            // When the current window is not a TranscriptionWindow, the back button stays unwired
            // and the gradient is built on the first expand instead.
            transcriptionWindow = WindowManager.GetInstance().windowBase as TranscriptionWindow;
            if (transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null.");
                return;
            }
            BackGalleryBtn.Click += transcriptionWindow.BackGallery_Click;
            expandCardBackground = GetExpandCardBackground();
        }

        private void SetContentPageImage()
        {
            // The card images are the same for every language, while each detail image file name
            // carries App.currentLang.
            CardZero.Source = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/First.png"));
            CardOne.Source = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/Second.png"));
            CardTwo.Source = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/Third.png"));

            DetailImage0.Source = new BitmapImage(new Uri($"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/FirstDetail_{App.currentLang}.png"));
            DetailImage1.Source = new BitmapImage(new Uri($"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/SecondDetail_{App.currentLang}.png"));
            DetailImage2.Source = new BitmapImage(new Uri($"pack://SiteOfOrigin:,,,/res/drawable/smartaudio/welcomepage/ThirdDetail_{App.currentLang}.png"));
        }

        private void SetContentPageText()
        {
            // Each instruction string gets a single number, chosen by its position: the texts
            // ending in ONE get 1, TWO get 2 and THREE/THIRD get 3, on every card.
            int[] first = { 1 };
            int[] second = { 2 };
            int[] third = { 3 };
            DetailOneToOne.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_FIRST_TO_ONE").ToString(), first);
            DetailOneToTwo.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_FIRST_TO_TWO").ToString(), second);
            DetailOneToThree.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_FIRST_TO_THREE").ToString(), third);
            DetailTwoToOne.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_SECOND_TO_ONE").ToString(), first);
            DetailTwoToTwo.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_SECOND_TO_TWO").ToString(), second);
            DetailTwoToThree.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_SECOND_TO_THREE").ToString(), third);
            DetailThreeToOne.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_THREE_TO_ONE").ToString(), first);
            DetailThreeToTwo.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_THREE_TO_TWO").ToString(), second);
            DetailThreeToThree.Text = UITools.GetMultiVarString(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_THREE_TO_THIRD").ToString(), third);
            // The instruction text is split at its "{0}" into textFront and textAfter. The
            // resource must contain "{0}", or IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string placeholder = "{0}";
            string content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONTENT_INSTRUCTIONS_TEXT").ToString();
            textFront.Text = content.Substring(0, content.IndexOf(placeholder));
            textAfter.Text = content.Substring(content.IndexOf(placeholder) + placeholder.Length);

        }

        private LinearGradientBrush GetExpandCardBackground()
        {
            // Vertical gradient running from white at the top to a pale blue at the bottom.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush
            {

                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)

            };
            linearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFF"), 0));
            linearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#E6F0FC"), 1));
            return linearGradientBrush;
        }

        private void ViewDetailButton_Click(object sender, RoutedEventArgs e)
        {
            Button expandButton = sender as Button;
            if (expandButton == null)
            {
                Logger.Error("[ViewDetailButton_Click] expandButton is null");
                return;
            }

            Monitor.Enter(animationLock);
            // Strips the prefix from the button name, so "ViewDetail2" gives "2". The result is
            // null only when Name is null.
            needExpandIndex = expandButton.Name?.Substring(VIEW_DETAIL_BUTTON.Length);
            // Returns null when no card is expanded, e.g. on the first expand; the collapse
            // animations are then skipped by their null checks.
            needCollapseIndex = GetNeedCollapseIndex();

            if (needExpandIndex == null)
            {
                Logger.Error("[ViewDetailButton_Click] needExpandIndex is null.");
                return;
            }

            // Grow and shrink animations share one storyboard, so both cards change height over
            // the same 0.3 s.
            Storyboard storyboard = new Storyboard();
            SetExpandCardAni(storyboard);
            SetCollapseCardAni(storyboard);
            SetExpandTextStackAni(storyboard);
            SetCollapseTextStackAni(storyboard);
            // Runs after the animations are built, so that GetExpandCardHeight still measures the
            // title before its margin changes and the detection by button visibility is already
            // done.
            SetControlsVisibilityBeforeExpand();

            storyboard.Completed += ExpandStoryboard_Completed;
            runningStoryboard = storyboard;
            Logger.Debug("ExpandStoryboard start.");
            // Uses this control as the containing object; ExpandStoryboard_Completed runs once all
            // child timelines have ended.
            storyboard.Begin(this);
        }

        private void CollapseDetailButton_Click(object sender, RoutedEventArgs e)
        {
            Button collapseButton = sender as Button;
            if (collapseButton == null)
            {
                Logger.Error("[CollapseDetailButton_Click] collapseButton is null");
                return;
            }

            Monitor.Enter(animationLock);
            // The clicked card is the one to shrink, and needExpandIndex stays null because
            // nothing grows.
            needCollapseIndex = collapseButton.Name?.Substring(COLLAPSE_DETAIL_BUTTON.Length);
            Storyboard storyboard = new Storyboard();
            SetCollapseCardAni(storyboard);
            SetCollapseTextStackAni(storyboard);
            storyboard.Completed += CollapseStoryboard_Completed;
            runningStoryboard = storyboard;

            // The background and detail image are reset at once, before the height animation
            // starts, while the view-detail button returns only in CollapseStoryboard_Completed.
            if (FindName(CARD_BORDER + needCollapseIndex) is Border cardBorder)
            {
                cardBorder.Background = ORIGIN_CARD_BACKGROUND;
            }
            SetVisibilityOfControl(FindName(COLLAPSE_DETAIL_BUTTON + needCollapseIndex), Visibility.Collapsed);
            SetVisibilityOfControl(FindName(DETAIL_IMAGE + needCollapseIndex), Visibility.Collapsed);
            Logger.Debug("CollapseStoryboard start.");
            storyboard.Begin(this);
        }

        private void ExpandStoryboard_Completed(object sender, EventArgs e)
        {
            Logger.Debug("ExpandStoryboard_Completed");
            // The grown card shows its collapse button and detail image, and the previous card
            // gets its view-detail button back. When needCollapseIndex is null, the name has no
            // suffix, FindName returns null and SetVisibilityOfControl ignores it.
            SetVisibilityOfControl(FindName(COLLAPSE_DETAIL_BUTTON + needExpandIndex), Visibility.Visible);
            SetVisibilityOfControl(FindName(VIEW_DETAIL_BUTTON + needCollapseIndex), Visibility.Visible);
            SetVisibilityOfControl(FindName(DETAIL_IMAGE + needExpandIndex), Visibility.Visible);
            SetVisibilityOfControl(FindName(DETAIL_IMAGE + needCollapseIndex), Visibility.Collapsed);

            if (sender is AnimationClock animationClock)
            {
                animationClock.Completed -= ExpandStoryboard_Completed;
            }
            // Clears both indexes and exits the lock, so it must remain the last step of the
            // handler.
            InitIndexOfExpandAndCollapseCard();
        }

        private void CollapseStoryboard_Completed(object sender, EventArgs e)
        {
            Logger.Debug("CollapseStoryboard_Completed");
            // Restores the view-detail button hidden in CollapseDetailButton_Click, which also
            // lets GetNeedCollapseIndex stop treating this card as expanded.
            SetVisibilityOfControl(FindName(VIEW_DETAIL_BUTTON + needCollapseIndex), Visibility.Visible);

            if (sender is AnimationClock animationClock)
            {
                animationClock.Completed -= CollapseStoryboard_Completed;
            }
            InitIndexOfExpandAndCollapseCard();
        }

        private void SetControlsVisibilityBeforeExpand()
        {
            // Hiding the clicked card's view-detail button is what marks it as expanded for the
            // next GetNeedCollapseIndex scan.
            SetVisibilityOfControl(FindName(VIEW_DETAIL_BUTTON + needExpandIndex), Visibility.Collapsed);
            SetVisibilityOfControl(FindName(COLLAPSE_DETAIL_BUTTON + needCollapseIndex), Visibility.Collapsed);
            SetVisibilityOfControl(FindName(DETAIL_IMAGE + needCollapseIndex), Visibility.Collapsed);
            // Covers the case where WelcomeCard_Load returned before building the gradient.
            if (expandCardBackground == null)
            {
                expandCardBackground = GetExpandCardBackground();
            }
            if (FindName(CARD_BORDER + needExpandIndex) is Border cardBorder)
            {
                cardBorder.Background = expandCardBackground;
            }
            if (FindName(CARD_BORDER + needCollapseIndex) is Border collapseCardBorder)
            {
                collapseCardBorder.Background = ORIGIN_CARD_BACKGROUND;
            }
        }

        private void SetExpandCardAni(Storyboard storyboard)
        {
            // Grows the card's grid height and removes the title's top margin in the same
            // storyboard.
            SetExpandGridHeightAni(storyboard);
            SetExpandTitleTextTopMarginAni(storyboard);
        }

        private void SetCollapseCardAni(Storyboard storyboard)
        {
            // Skipped when no card was expanded before the click.
            if (needCollapseIndex == null)
            {
                Logger.Warn("[SetCollapseCardAni] needCollapseIndex is null");
                return;
            }
            SetCollapseGridHeightAni(storyboard);
            SetCollapseTitleTextTopMarginAni(storyboard);
        }

        private void SetExpandGridHeightAni(Storyboard storyboard)
        {
            DoubleAnimation heightAni = new DoubleAnimation
            {
                Duration = TOTAL_ANI_TIME,
                To = GetExpandCardHeight()
            };
            // FindName resolves the grid with the card's suffix, e.g. "CardGrid1".
            Storyboard.SetTarget(heightAni, FindName(CARD_GRID + needExpandIndex) as Grid);
            Storyboard.SetTargetProperty(heightAni, new PropertyPath(HeightProperty));
            storyboard.Children.Add(heightAni);
        }

        private double GetExpandCardHeight()
        {
            // Measures a visible copy of the detail stack at the 442 text width, so the real stack
            // can stay collapsed during layout. The reserved height adds the title's actual height
            // plus a fixed 92 (16 + 16 + 60), and the larger of that and 334 is added to 336. With
            // a 200 high text and a 30 high title: 322 < 334, so the result is 670. With a 300
            // high text: 422, so 758.
            StackPanel deepCopyOfDetailsTextStack = UITools.DeepCopy(FindName($"{DETAIL_TEXT_STACK}{needExpandIndex}") as StackPanel);
            deepCopyOfDetailsTextStack.Width = 442d;
            deepCopyOfDetailsTextStack.Visibility = Visibility.Visible;
            deepCopyOfDetailsTextStack.Measure(new Size(deepCopyOfDetailsTextStack.Width, double.PositiveInfinity));
            double reservedHeight = deepCopyOfDetailsTextStack.DesiredSize.Height + (FindName($"{TITLE_TEXT}{needExpandIndex}") as TextBlock).ActualHeight + 16 + 16 + 60;
            double expandHeight = COLLAPSE_CARD_HEIGHT > reservedHeight ? COLLAPSE_CARD_HEIGHT : reservedHeight;
            return 336d + expandHeight;
        }

        private void SetCollapseGridHeightAni(Storyboard storyboard)
        {
            DoubleAnimation heightAni = new DoubleAnimation
            {
                Duration = TOTAL_ANI_TIME,
                To = COLLAPSE_CARD_HEIGHT
            };
            // Returns the previous card's grid to the fixed 334 height, whatever height it was
            // grown to.
            Storyboard.SetTarget(heightAni, FindName(CARD_GRID + needCollapseIndex) as Grid);
            Storyboard.SetTargetProperty(heightAni, new PropertyPath(HeightProperty));
            storyboard.Children.Add(heightAni);
        }

        private void SetExpandTitleTextTopMarginAni(Storyboard storyboard)
        {
            // The expanding title moves to zero margin and the collapsing title returns to a 16
            // top margin; each takes 0.1 s.
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(new Thickness(0d), TITLE_MARGIN_ANI_TIME);
            Storyboard.SetTarget(thicknessAnimation, FindName($"{TITLE_TEXT}{needExpandIndex}") as TextBlock);
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(MarginProperty));
            storyboard.Children.Add(thicknessAnimation);
        }

        private void SetCollapseTitleTextTopMarginAni(Storyboard storyboard)
        {
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(new Thickness(0, 16, 0, 0), TITLE_MARGIN_ANI_TIME);
            Storyboard.SetTarget(thicknessAnimation, FindName($"{TITLE_TEXT}{needCollapseIndex}") as TextBlock);
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(MarginProperty));
            storyboard.Children.Add(thicknessAnimation);
        }

        private void SetExpandTextStackAni(Storyboard storyboard)
        {
            if (needExpandIndex == null)
            {
                Logger.Warn("[SetExpandTextStackAni] needExpandIndex is null");
                return;
            }
            DoubleAnimation fadeInOpacityAni = new DoubleAnimation
            {
                Duration = TEXT_STACK_FADE_ANI_TIME,
                To = FADE_IN_OPACITY
            };
            Storyboard.SetTarget(fadeInOpacityAni, FindName(SIMPLE_TEXT_STACK + needExpandIndex) as StackPanel);
            Storyboard.SetTargetProperty(fadeInOpacityAni, new PropertyPath(OpacityProperty));
            storyboard.Children.Add(fadeInOpacityAni);
            // The swap to the detail stack is done in ExpandFadeInAnimation_Completed, subscribed
            // through a clock created from this animation.
            fadeInOpacityAni.CreateClock().Completed += ExpandFadeInAnimation_Completed;
        }

        private void ExpandFadeInAnimation_Completed(object sender, EventArgs e)
        {
            Logger.Debug("ExpandFadeInAnimation_Completed");
            // Once the simple stack has faded, it is collapsed and the detail stack is shown. The
            // detail stack then fades to 1 through BeginAnimation, outside the storyboard.
            SetVisibilityOfControl(FindName(SIMPLE_TEXT_STACK + needExpandIndex), Visibility.Collapsed);
            SetVisibilityOfControl(FindName(DETAIL_TEXT_STACK + needExpandIndex), Visibility.Visible);

            if (sender is AnimationClock animationClock)
            {
                animationClock.Completed -= ExpandFadeInAnimation_Completed;
            }
            DoubleAnimation fadeOutOpacityAni = new DoubleAnimation
            {
                Duration = TEXT_STACK_FADE_ANI_TIME,
                To = FADE_OUT_OPACITY
            };
            (FindName(DETAIL_TEXT_STACK + needExpandIndex) as StackPanel)?.BeginAnimation(OpacityProperty, fadeOutOpacityAni);
        }

        private void SetCollapseTextStackAni(Storyboard storyboard)
        {
            if (needCollapseIndex == null)
            {
                Logger.Warn("[SetCollapseTextStackAni] needCollapseIndex is null");
                return;
            }
            DoubleAnimation fadeInOpacityAni = new DoubleAnimation
            {
                Duration = TEXT_STACK_FADE_ANI_TIME,
                To = FADE_IN_OPACITY
            };

            Storyboard.SetTarget(fadeInOpacityAni, FindName(DETAIL_TEXT_STACK + needCollapseIndex) as StackPanel);
            Storyboard.SetTargetProperty(fadeInOpacityAni, new PropertyPath(OpacityProperty));
            storyboard.Children.Add(fadeInOpacityAni);
            // Mirrors SetExpandTextStackAni, with the detail and simple stacks in swapped roles.
            fadeInOpacityAni.CreateClock().Completed += CollapseFadeInAnimation_Completed;
        }

        private void CollapseFadeInAnimation_Completed(object sender, EventArgs e)
        {
            Logger.Debug("CollapseFadeInAnimation_Completed");
            // Collapses the faded detail stack, shows the simple stack and animates its opacity
            // back to 1.
            SetVisibilityOfControl(FindName(DETAIL_TEXT_STACK + needCollapseIndex), Visibility.Collapsed);
            SetVisibilityOfControl(FindName(SIMPLE_TEXT_STACK + needCollapseIndex), Visibility.Visible);

            if (sender is AnimationClock animationClock)
            {
                animationClock.Completed -= CollapseFadeInAnimation_Completed;
            }
            DoubleAnimation fadeOutOpacityAni = new DoubleAnimation
            {
                Duration = TEXT_STACK_FADE_ANI_TIME,
                To = FADE_OUT_OPACITY
            };
            (FindName(SIMPLE_TEXT_STACK + needCollapseIndex) as StackPanel)?.BeginAnimation(OpacityProperty, fadeOutOpacityAni);
        }

        private string GetNeedCollapseIndex()
        {
            // Scans indexes 0 to Count-1 of PresentationsStack and returns the first card whose
            // view-detail button exists and is collapsed, or null. For example, with three cards
            // and ViewDetail1 collapsed, it returns "1".
            for (int i = 0; i < PresentationsStack.Children.Count; ++i)
            {
                bool isExpanded = FindName(VIEW_DETAIL_BUTTON + i.ToString()) is Button viewDetailButton && viewDetailButton.Visibility == Visibility.Collapsed;
                if (isExpanded)
                {
                    return i.ToString();
                }
            }
            return null;
        }

        private void InitIndexOfExpandAndCollapseCard()
        {
            needExpandIndex = null;
            needCollapseIndex = null;
            // Stop and Remove act on the storyboard that just completed, and clearing the
            // reference readies the next click.
            runningStoryboard?.Stop();
            runningStoryboard?.Remove();
            runningStoryboard = null;
            // Monitor.Exit must run on the thread that entered, which is the UI thread for both
            // clicks and their completion handlers.
            Monitor.Exit(animationLock);
        }

        private void SetVisibilityOfControl(object o, Visibility visibility)
        {
            // Takes FindName results as they come and ignores nulls or objects that are not
            // UIElements.
            if (o is UIElement control)
            {
                control.Visibility = visibility;
            }
        }
    }
}
