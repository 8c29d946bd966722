/*
 * Draws a button as an image-filled rectangle whose picture follows the pointer: normal, hover
 * while over it, pressed on left button down, and hover again on release. Image paths come from
 * dependency properties so markup can set them. DisableTag switches to the disabled picture and
 * turns off hit testing. While DisableTag is set, the mouse handlers and NormalImagePath changes
 * leave the picture alone.
 */
using RaldeTro.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// ToolsButton.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsButton : UserControl
    {
        public ToolsButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only on left button down, so a change shows up the next time the button is pressed.
        /// </summary>
        public string PressImagePath
        {
            get { return (string)GetValue(PressImagePathProperty); }
            set { SetValue(PressImagePathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PressImagePath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PressImagePathProperty =
            DependencyProperty.Register("PressImagePath", typeof(string), typeof(ToolsButton), new PropertyMetadata(""));




        /// <summary>
        /// Read on mouse enter and on left button release, each time the event fires.
        /// </summary>
        public string HoverImagePath
        {
            get { return (string)GetValue(HoverImagePathProperty); }
            set { SetValue(HoverImagePathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HoverImagePath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HoverImagePathProperty =
            DependencyProperty.Register("HoverImagePath", typeof(string), typeof(ToolsButton), new PropertyMetadata(""));





        public string NormalImagePath
        {
            get { return (string)GetValue(NormalImagePathProperty); }
            set { SetValue(NormalImagePathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NormalImagePath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NormalImagePathProperty =
            DependencyProperty.Register("NormalImagePath", typeof(string), typeof(ToolsButton), new PropertyMetadata("", new PropertyChangedCallback(OnNormalImagePathChangedCallback)));

        /// <summary>
        /// Forwards to the instance so the picture updates as soon as the normal path is set.
        /// </summary>
        private static void OnNormalImagePathChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ToolsButton).OnNormalImagePathChanged((string)e.NewValue);
        }




        /// <summary>
        /// Read only when DisableTag turns true, so set it before disabling.
        /// </summary>
        public string DisableImagePath
        {
            get { return (string)GetValue(DisableImagePathProperty); }
            set { SetValue(DisableImagePathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DisableImagePath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisableImagePathProperty =
            DependencyProperty.Register("DisableImagePath", typeof(string), typeof(ToolsButton), new PropertyMetadata(""));


        public bool DisableTag
        {
            get { return (bool)GetValue(DisableTagProperty); }
            set { SetValue(DisableTagProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DisableTag.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisableTagProperty =
            DependencyProperty.Register("DisableTag", typeof(bool), typeof(ToolsButton), new PropertyMetadata(false, new PropertyChangedCallback(OnDisableTagChangedCallback)));
        /// <summary>
        /// WPF calls this only on a real value change, so setting DisableTag to its current value
        /// does not redraw.
        /// </summary>
        private static void OnDisableTagChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ToolsButton).OnDisableTagChanged((bool)e.NewValue);
        }

        /// <summary>
        /// While disabled, the new path is stored but not shown; re-enabling applies whatever
        /// NormalImagePath holds at that time.
        /// </summary>
        private void OnNormalImagePathChanged(string path)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(path);
            }
        }

        private void OnDisableTagChanged(bool disable)
        {
            // Reads DisableTag, which already holds the new value when the callback runs. With hit
            // testing off, the rectangle gets no mouse events.
            if (DisableTag)
            {
                this.IsHitTestVisible = false;
                ChangeRectBKImage(DisableImagePath);
            }
            else
            {
                this.IsHitTestVisible = true;
                ChangeRectBKImage(NormalImagePath);
            }
        }

        private void ChangeRectBKImage(string path)
        {
            // Each call builds a new brush and image from the path. The path must parse as an
            // absolute URI, such as a pack URI, or the Uri constructor throws.
            rectBK.Fill = new ImageBrush(new BitmapImage(new Uri(path)));
        }

        public void RectMouseEnter(object sender, MouseEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(HoverImagePath);
            }
        }

        public void RectMouseLeave(object sender, MouseEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(NormalImagePath);
            }
        }

        public void RectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(PressImagePath);
            }
        }

        /// <summary>
        /// The pointer is still over the control after release, so the hover picture returns rather
        /// than the normal one.
        /// </summary>
        public void RectMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(HoverImagePath);
            }
        }
    }
}
