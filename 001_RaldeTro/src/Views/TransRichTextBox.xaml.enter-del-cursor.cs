/*
 * Intercepts Enter, Backspace, Left and Right in PreviewKeyDown so they act on whole transcript
 * rows before the RichTextBox's own handling. Enter splits a paragraph or inserts a blank row,
 * Backspace deletes or merges rows or clears their text, and the arrow keys jump between content
 * paragraphs at paragraph edges, across rows and across TransRichTextBox instances. Caret-position
 * tests decide which action applies, and IsInLocationNotAllowedEdit decides where the box is
 * read-only; the row work itself is done by the edit methods of the event file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RaldeTro.Common;
using RaldeTro.DataProcessModel;

namespace RaldeTro.Views
{
    /// <summary>
    /// RichTextBox
    /// </summary>
    public partial class TransRichTextBox : RichTextBox
    {
        #region Private函数

        #region 空格、回车、左右键

        /// <summary>
        /// Any other key returns without setting Handled, so the RichTextBox handles it normally.
        /// </summary>
        private void RichTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                //回车
                case Key.Enter:
                    EnterKeyDown(e);
                    break;
                //退格
                case Key.Back:
                    BackKeyDown(e);
                    break;
                //左移、右移
                case Key.Left:
                    LeftKeyDown(e);
                    break;
                case Key.Right:
                    RightKeyDown(e);
                    break;
                default:
                    Logger.Debug("Non-override keys.");
                    return;
            }
        }

        /// <summary>
        /// Handled becomes true only when a row-level action ran; otherwise the RichTextBox deletes
        /// text as usual.
        /// </summary>
        private void BackKeyDown(KeyEventArgs e)
        {
            if (Selection.IsEmpty)
            {
                e.Handled = BackKeyDownHaveNoSelect();
                return;
            }

            e.Handled = BackKeyDownHaveSelect();
        }


        #region EnterKeyDown
        /// <summary>
        /// Only in SHOWING with a caret; Handled is never set, and the AcceptsReturn setting keeps
        /// the box from adding a paragraph of its own.
        /// </summary>
        private void EnterKeyDown(KeyEventArgs e)
        {
            if (!IsAgreeEditParag())
            {
                return;
            }

            EnterLocation enterLocation = EnterLocation.INIT;
            //当光标在段落前
            if (IsInParagraphStart())
            {
                enterLocation = EnterLocation.BEFORE;
            }
            //当光标在段落尾
            if (IsInParagraphEnd())
            {
                enterLocation = EnterLocation.AFTER;
            }
            // An empty paragraph passes both tests and ends as AFTER because that check runs last;
            // only a caret that is at neither end splits the paragraph.
            if (enterLocation == EnterLocation.INIT)
                // 当光标在段落中间
                BreakParagraph(CaretPosition);
            else
                AddBlankParagraph(CaretPosition, enterLocation);
        }
        #endregion

        #region ArrowKeyDown
        /// <summary>
        /// At the start of a paragraph the caret goes to the end of the previous content paragraph,
        /// which may sit in an earlier box; elsewhere the key keeps its normal behaviour.
        /// </summary>
        private void LeftKeyDown(KeyEventArgs e)
        {
            if (!IsInParagraphStart())
            {
                return;
            }
            // Handled is set before the lookup, so with no previous paragraph the caret simply
            // stays where it is.
            e.Handled = true;
            Paragraph preTextParagraph = GetPreTextParagraph(CaretPosition.Paragraph);
            // Finding the selection focuses the box that owns the previous paragraph, so the caret
            // can move into another TransRichTextBox.
            TextSelection textSelectionOfPreParagraph = GetSelectionOfParagraph(preTextParagraph);

            TextPointer endOfPreParagraphContent = preTextParagraph?.ContentEnd;
            if (endOfPreParagraphContent == null)
            {
                Logger.Warn("[LeftKeyDown] endOfPreParag is null");
                return;
            }
            textSelectionOfPreParagraph?.Select(endOfPreParagraphContent, endOfPreParagraphContent);
        }

        /// <summary>
        /// Mirror of LeftKeyDown: at a paragraph's end the caret goes to the start of the next
        /// content paragraph, possibly in a later box.
        /// </summary>
        private void RightKeyDown(KeyEventArgs e)
        {
            if (!IsInParagraphEnd())
            {
                return;
            }
            e.Handled = true;
            Paragraph nextTextParagraph = GetNextTextParagraph(CaretPosition.Paragraph);
            TextSelection textSelectionOfNextParagraph = GetSelectionOfParagraph(nextTextParagraph);

            TextPointer startOfNextParagraphContent = nextTextParagraph?.ContentStart;
            if (startOfNextParagraphContent == null)
            {
                Logger.Warn("[RightKeyDown] startOfNextParag is null");
                return;
            }
            textSelectionOfNextParagraph?.Select(startOfNextParagraphContent, startOfNextParagraphContent);
        }

        //光标位于开头位置
        private bool IsInParagraphStart()
        {
            // The caret counts as at the start when it lies exactly one symbol after ContentStart.
            TextPointer textPointerBegin = CaretPosition?.Paragraph?.ContentStart;
            return textPointerBegin != null &&
                    CaretPosition?.GetOffsetToPosition(textPointerBegin) == -1;
        }

        //光标位于结尾位置
        private bool IsInParagraphEnd()
        {
            // The caret counts as at the end when ContentEnd lies exactly one symbol after it.
            TextPointer textPointerEnd = CaretPosition?.Paragraph?.ContentEnd;
            return textPointerEnd != null &&
                    CaretPosition?.GetOffsetToPosition(textPointerEnd) == 1;
        }

        /// <summary>
        /// True when at most two symbols lie between the paragraph's content start and end; a
        /// paragraph holding one empty Run, whose start and end tags take two symbols, is empty by
        /// this rule.
        /// </summary>
        private bool IsInEmptyParagraph()
        {
            TextPointer contentStartOfSelectedParagraph = CaretPosition?.Paragraph?.ContentStart;
            TextPointer contentEndOfSelectedParagraph = CaretPosition?.Paragraph?.ContentEnd;
            return contentStartOfSelectedParagraph != null && contentEndOfSelectedParagraph != null &&
                !(contentStartOfSelectedParagraph.GetOffsetToPosition(contentEndOfSelectedParagraph) > 2);
        }
        #endregion

        /// <summary>
        /// Result becomes IsReadOnly on every selection change: a selection end outside a
        /// paragraph, in an unnamed paragraph or in a role paragraph makes the box read-only.
        /// </summary>
        private bool IsInLocationNotAllowedEdit()
        {
            Paragraph startParagraph = Selection?.Start?.Paragraph;
            Paragraph endParagraph = Selection?.End?.Paragraph;

            if (startParagraph == null || endParagraph == null)
            {
                return true;
            }

            // Only named row paragraphs count as editable.
            if (string.IsNullOrWhiteSpace(startParagraph.Name) || string.IsNullOrWhiteSpace(endParagraph.Name))
            {
                return true;
            }

            if (IsRoleParag(startParagraph) || IsRoleParag(endParagraph))
            {
                return true;
            }
            return false;
        }

        private bool IsAgreeEditParag()
        {
            //只有SHOWING状态下可以做段落编辑,其他状态时由于没有WordInfo信息无法进行段落编辑
            if (mStatus != Status.SHOWING)
            {
                return false;
            }

            return CaretPosition != null;
        }

        /// <summary>
        /// Without a selection, Backspace acts on rows only at two places: in an empty content
        /// paragraph and at a paragraph's start.
        /// </summary>
        private bool BackKeyDownHaveNoSelect()
        {
            if (!IsAgreeEditParag())
            {
                return false;
            }

            if (IsInEmptyParagraph())
            {
                // Backspace in an empty content paragraph deletes its whole row.
                DelSelectedTableRow(CaretPosition.Paragraph, DelType.DEL);
                return true;
            }

            if (IsInParagraphStart())
            {
                // Backspace at a paragraph's start merges it into the previous content paragraph.
                MergeParagraph(CaretPosition);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Role paragraphs are found by their name containing the "name" prefix.
        /// </summary>
        private bool IsRoleParag(Paragraph paragraph)
        {
            return paragraph != null && paragraph.Name != null &&
                               paragraph.Name.Contains(APPEND_PARAGRAPH_NAME_TAG);
        }

        private bool IsContentParag(Paragraph paragraph)
        {
            return paragraph != null && paragraph.Name != null &&
                               paragraph.Name.Contains(APPEND_PARAGRAPH_WORD_TAG);
        }

        //当选择了所有的文本时，可以选中最后一个空行
        private bool IsAllSelect()
        {
            // True when both ends of the selection coincide with the document's start and end.
            if (Selection != null &&
                Document.ContentEnd != null &&
                Document.ContentStart != null)
            {
                return (Selection.End.GetOffsetToPosition(Document.ContentEnd) == 0 &&
                       Selection.Start.GetOffsetToPosition(Document.ContentStart) == 0);
            }
            
            return false;
        }

        private bool BackKeyDownHaveSelect()
        {
            Paragraph endParagraph = Selection.End?.Paragraph;
            if (mStatus != Status.SHOWING || endParagraph != null)
            {
                return false;
            }

            // A selection starting in a role paragraph, or covering everything, deletes whole
            // rows; one starting in a content paragraph only clears the text.
            Paragraph selectedParagraphs = Selection.Start?.Paragraph;
            if (IsRoleParag(selectedParagraphs) || isAllSelect)
            {
                DeleteTableRowsSelectedBySelection();
                return true;
            }
            
            if (IsContentParag(selectedParagraphs))
            {
                DeleteContentOfParagraph();
                return true;
            }

            return false;
            
        }

        //删除所选内容包含的所有对话段落
        private void DeleteTableRowsSelectedBySelection()
        {
            // Rows are deleted from the last one backwards.
            List<Paragraph> paragraphs = GetParagraphsSelected();
            foreach (Paragraph curParagraph in paragraphs?.Reverse<Paragraph>())
            {
                DelSelectedTableRow(curParagraph, DelType.DEL);
            }
        }

        //只删除段落的文字
        private void DeleteContentOfParagraph()
        {
            // Each selected paragraph keeps one zero-length word spanning its old first start to
            // last end, so "3:100:400|2:400:700" becomes "0:100:700", and its text is then
            // cleared.
            List<Paragraph> paragraphs = GetParagraphsSelected();
            foreach (Paragraph paragraph in paragraphs.Reverse<Paragraph>())
            {
                string tag = paragraph.Tag?.ToString();
                List<WordInfo> wordInfoList = GetWordInfoList(tag);
                // A paragraph with no word entries is left untouched, text included.
                if (wordInfoList.Count == 0)
                {
                    Logger.Debug("Don't have wordInfo.");
                    continue;
                }
                int startTime = wordInfoList.First().startTime;
                int endTime = wordInfoList.Last().endTime;

                WordInfo wordInfoAfterDeleted = new WordInfo(0, startTime, endTime);
                wordInfoList.Clear();
                wordInfoList.Add(wordInfoAfterDeleted);
                UpdateWordInfoTag(paragraph, wordInfoList);

                TextRange textRangeOfPar = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
                textRangeOfPar.Text = string.Empty;
            }
        }

        /// <summary>
        /// Returns the content paragraph of the selection's first row plus those of the following
        /// rows whose content end lies inside the selection.
        /// </summary>
        private List<Paragraph> GetParagraphsSelected()
        {
            Paragraph paragraph = Selection.Start.Paragraph;

            // On select-all the first row of the first rowsIndexList entry is the start;
            // UpdateRowsIndexInData makes sure an entry exists.
            if (isAllSelect)
            {
                UpdateRowsIndexInData();
                TableRow tableRow = rowsIndexList.FirstOrDefault()?.Rows?.FirstOrDefault();
                paragraph = GetRoleParagFromTableRow(tableRow);
            }
            TableRow firstTableRow = GetTableRowFromParagraph(paragraph);
            Paragraph firstContentParagraph = GetContentParagraphFromTableRow(firstTableRow);

            List<Paragraph> paragraphs = new List<Paragraph>() { firstContentParagraph };

            TableRowGroup tableRowGroup = GetRowGroupFromTableRow(firstTableRow);
            if (tableRowGroup == null)
            {
                Logger.Error("[DeleteTableRowsSelectedBySelection] rowGroup is null");
                return paragraphs;
            }

            TableRowCollection tableRowInSelection = tableRowGroup.Rows;

            // Collection stops at the first row whose content end lies outside the selection, so
            // only a contiguous run of rows in one row group is returned.
            for (int index = tableRowInSelection.IndexOf(firstTableRow) + 1; index < tableRowInSelection.Count; index++)
            {
                firstTableRow = tableRowInSelection[index];
                firstContentParagraph = GetContentParagraphFromTableRow(firstTableRow);
                if (!Selection.Contains(firstContentParagraph.ContentEnd))
                {
                    break;
                }
                paragraphs.Add(firstContentParagraph);
            }

            return paragraphs;
        }

        /// <summary>
        /// Climbs from the paragraph to the RichTextBox hosting it, focuses that box and returns
        /// its selection; null when any link in the chain is missing.
        /// </summary>
        private TextSelection GetSelectionOfParagraph (Paragraph paragraph)
        {
            TableRow tableRowSelected = GetTableRowFromParagraph(paragraph);
            TableRowGroup rowGroupSelected = GetRowGroupFromTableRow(tableRowSelected);
            RichTextBox richTextBoxTextOfTableRow = GetRichTextBoxFromRowGroup(rowGroupSelected);
            richTextBoxTextOfTableRow?.Focus();

            TextSelection textSelection = richTextBoxTextOfTableRow?.Selection;
            return textSelection;
        }
        #endregion
        
        #endregion
    }
}
