/*
 * Shows one shared dialog for the experience improvement plan on top of the transcription window.
 * GetInstance creates it once, with a double-checked test under locker. SetParentShowFouse loads
 * the current choice from WindowManager, centres the dialog on the parent and makes the parent its
 * native owner. Sure_Click stores the choice through BaseHelper and WindowManager, then hides the
 * dialog as Cancel_Click does. Hiding keeps the instance for reuse; only closing the window clears
 * it.
 */
using RaldeTro.Common;
using System;
using System.Windows;
using System.Windows.Interop;

namespace RaldeTro.Views
{
    /// <summary>
    /// 体验改进计划：查看并修改是否加入，结果存入注册表并作为之后转写的参数
    /// </summary>
    public partial class ExperiencePage : Window
    {
        private static Object locker = new Object();
        private static ExperiencePage experiencePage = null;
        private TranscriptionWindow parentWindow;

        public static ExperiencePage GetInstance()
        {
            if (experiencePage == null)
            {
                lock (locker)
                {
                    if (experiencePage == null)
                    {
                        experiencePage = new ExperiencePage();
                    }
                }
            }
            return experiencePage;
        }

        ExperiencePage()
        {
            InitializeComponent();
            // Literal "\n" pairs in the resource text become line breaks, and {0} is filled with
            // the plan's name.
            PlanText.Text = UITools.GetResourceValue("AVB_MESSAGE_IMPROVEMENT_PLAN_MODIFYING").ToString().Replace("\\n", Environment.NewLine).Replace("{0}", "experience improvement plan");
        }

        /// <summary>
        /// 在 parent 中间显示，parent 为其所有者
        /// </summary>
        public void SetParentShowFouse(TranscriptionWindow parent)
        {
            parentWindow = parent;
            PlanCheckBox.IsChecked = WindowManager.GetInstance().isPlan;
            // Example: a parent with Left 100 and Width 1000 and a 400-wide dialog give Left 400;
            // Top is worked out the same way.
            Left = parent.Left + (parent.Width - Width) / 2;
            Top = parent.Top + (parent.Height - Height) / 2;
            Show();
            // -8 为 GWL_HWNDPARENT，句柄在 Show 之后才有
            ApiWraper.SetWindowLong(new WindowInteropHelper(this).Handle, -8, new WindowInteropHelper(parent).Handle);
            Activate();
        }

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            bool isPlan = PlanCheckBox.IsChecked == true;
            // Stored as 1 when checked and 0 otherwise, then mirrored in WindowManager so the next
            // SetParentShowFouse shows it.
            BaseHelper.SetCurUserExperienceImprovementRegistInt(isPlan ? 1 : 0);
            WindowManager.GetInstance().isPlan = isPlan;
            Cancel_Click(sender, e);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Hidden, not closed, so GetInstance keeps returning this window; focus returns to the
            // parent set by SetParentShowFouse, which must have run first.
            Hide();
            ApiWraper.SetFocus(new WindowInteropHelper(parentWindow).Handle);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // 关闭后的窗口不能再显示，下次 GetInstance 新建
            experiencePage = null;
        }
    }
}
