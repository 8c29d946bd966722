/*
 * Drives the gallery view of a transcription window. It keeps a TranscriptionWindow set through
 * SetMainWindow and forwards most button and card events to it, so SetMainWindow must run before
 * any handler that uses that window. Typing in the search box filters the window's recordParamList
 * through its default collection view, using TableParam.ContainKey with the stored search word. It
 * then either shows the first match or switches to the no-result page. Opening a card, the guide
 * card or the remaining-time link first leaves gallery mode through GalleryModeOtherView, which
 * also copies the search text into the window's own box.
 */
using RaldeTro.Common;
using static RaldeTro.Common.DataSaveHelper;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RaldeTro.UserControls
{
    public partial class GalleryView : UserControl
    {
        private TranscriptionWindow transcriptionWindow;

        /// <summary>
        /// Default view of recordParamList, fetched again on every search; any other binding that
        /// uses the same default view sees this filter too.
        /// </summary>
        public CollectionView collectionView; //支持对数据操作的集合
        /// <summary>
        /// Last search text applied; because it starts empty, a TextChanged that still yields empty
        /// text returns early.
        /// </summary>
        private string searchWord = string.Empty;
        public GalleryView()
        {
            InitializeComponent();
        }

        // 设置 GalleryView 关联的主窗口
        public void SetMainWindow(Window window)
        {
            // The cast throws InvalidCastException if the window is not a TranscriptionWindow;
            // until this runs the field stays null.
            transcriptionWindow = (TranscriptionWindow)window;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Drags the whole window only while the left button is held during a move.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                transcriptionWindow.DragMove();
            }
        }

        private void Account_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IPCHelper.OpenLoginWindow();
        }

        private void PagCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender and args are passed on as null, so the window's handlers must not rely on
            // either.
            transcriptionWindow.PagCombobox_SelectionChanged(null, null);
        }

        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            transcriptionWindow.BtnMore_Click(null,null);
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            transcriptionWindow.BtnMinimize_Click(null,null);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            transcriptionWindow.BtnClose_Click(null,null);
        }

        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Marking the move handled keeps normally registered handlers higher in the tree from
            // running for it.
            e.Handled = true;
        }

        private void Border_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the preview stage also suppresses the paired bubbling MouseWheel for
            // ordinary handlers, since both share one event args object.
            e.Handled = true;
        }

        private void GalleryItems_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 搜索框变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (null == sender)
            {
                Logger.Error("sender is null");
                return;
            }
            
            // A sender that is not a TextBox leaves the text empty, which acts like a cleared
            // search.
            var inputText = string.Empty;
            var textbox = sender as TextBox;
            if (null != textbox)
            {
                inputText = textbox.Text;
            }

            // 检查 searchWord 是否与文本框内容相同
            if (inputText == searchWord)
            {
                // 如果相同，则返回
                return;
            }
            else
            {
                // 否则更新 searchWord
                searchWord = inputText;
            }

            // 获取默认视图
            collectionView = CollectionViewSource.GetDefaultView(transcriptionWindow.recordParamList) as CollectionView;

            // 设置视图的过滤器为 Contains 方法
            collectionView.Filter = Contains;

            // 检查搜索结果的数量
            if (collectionView.Count != 0)
            {
                // A non-empty result shows the gallery again, even if an earlier search had
                // switched to the no-result page.
                NoSearchPage.Visibility = Visibility.Hidden;
                GalleryBorder.Visibility = Visibility.Visible; 
                // For example, if the filter leaves three records, the one at index 0 in the
                // view's current order is displayed.
                var firstMatch = collectionView.GetItemAt(0) as TableParam;
                transcriptionWindow.SingleDisplay(TranscriptionWindow.TransExpV2<TableParam, TableParam>.Trans(firstMatch));
            }
            else
            {
                // With no match, the no-result page appears only for a non-empty word; an empty
                // word with an empty list leaves visibility unchanged.
                if (!string.IsNullOrEmpty(searchWord))
                {
                    NoSearchPage.Visibility = Visibility.Visible;
                    GalleryBorder.Visibility = Visibility.Hidden; 
                    transcriptionWindow.SetGridVisibility("NoSearchPage");
                }
            }
        }

        // 包含检查
        private bool Contains(object key)
        {
            // Runs for each record whenever the filter is set or the view refreshes, reading
            // searchWord at that moment; every item must be a TableParam for the cast to give a
            // usable value.
            var tp = key as TableParam;
            return tp.ContainKey(searchWord);
        }

        private void TbInput_GotFocus(object sender, RoutedEventArgs e)
        {
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_GALLERY_SEARCH_BOX);
        }

        private void SearchClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text raises TbInput_TextChanged, which reapplies the filter with the
            // empty word.
            TbInput.Text = "";
        }

        /// <summary>
        /// 切换库其他页面，展示多语言/条/本地页面
        /// </summary>
        public void GalleryModeOtherView()
        {
            // Hides the gallery layer, re-anchors the More popup to the window's own button and
            // clears the gallery flag.
            transcriptionWindow.GalleryViewMode.Visibility = Visibility.Hidden;
            transcriptionWindow.MorePopup.PlacementTarget = transcriptionWindow.BtnMore;
            transcriptionWindow.isGalleryMode = false;
            transcriptionWindow.TbInput.Text = this.TbInput.Text;
        }

/// <summary>
/// 添加任务
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the search first re-runs TbInput_TextChanged when the text was non-empty,
            // before the task is added.
            this.TbInput.Text = "";
            if (transcriptionWindow == null)
            {
                Logger.Error("transcriptionWindow is null");
                return;
            }
            transcriptionWindow.Add_Click(null, null);
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_CREAT_TASK_IN_GALLERY_MODE);
        }


        /// <summary>
        /// 删除卡片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteCard_Click(object sender, RoutedEventArgs e)
        {
            // Shows the mask and a confirmation popup whose DataContext is this card's TableParam,
            // so the record travels with the popup; sender must be a SingleCardTemplate.
            transcriptionWindow.gridMasking.Visibility = Visibility.Visible;
            transcriptionWindow.TipPopupOperate.IsOpen = true;
            transcriptionWindow.TipPopupOperate.DataContext = (TableParam)(sender as SingleCardTemplate).DataContext;
            transcriptionWindow.TipTextOperate.Text = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DELETE_SUMMARY_TIPS").ToString();
            transcriptionWindow.LeftButtonOperate.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_DETERMINE").ToString();
        }



        private void SingleCard_Click(object sender, RoutedEventArgs e)
        {
            // Leaves gallery mode before showing the clicked card's record through SingleDisplay.
            GalleryModeOtherView();
            var item = (TableParam)(sender as SingleCardTemplate).DataContext;
            var convertedItem = TranscriptionWindow.TransExpV2<TableParam, TableParam>.Trans(item);
            Logger.Debug($"[TipItemClick] Start:{convertedItem.TitleName}");
            transcriptionWindow.SingleDisplay(convertedItem);
        }

        /// <summary>
        /// 点击卡片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GuidCard_Click(object sender, RoutedEventArgs e)
        {
            GalleryModeOtherView();
            transcriptionWindow.SetGridVisibility("ContentPage");
        }

        // 处理鼠标左键抬起事件的方法
        private void MixRemainingTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 调用 GalleryModeOtherView() 方法
            GalleryModeOtherView();
            // 调用 RemainingTime_MouseLeftButtonUp 方法
            transcriptionWindow.RemainingTime_MouseLeftButtonUp(null, null);
            // Set after the forwarded call, so RemainingTime_MouseLeftButtonUp still sees the
            // flag's earlier value.
            transcriptionWindow.isFromGalleryMode = true;
        }
    }


}
