/*
 * Row-level editing of the transcript tables: merging, deleting, splitting and inserting rows
 * while keeping three structures in step, the visible row group, the row's rowsIndexList entry and
 * the static roleInfoDict of role buttons. Each edit is wrapped in StartParagraphEdit and
 * EndParagraphEdit, and word tags are split, joined or bridged so that their character counts
 * still match the moved text. The same part also filters pastes, runs the timed save, shows a
 * loaded document on a deferred tick and keeps word lengths current after ordinary typing.
 */
using RaldeTro.Common;
using RaldeTro.Converters;
using RaldeTro.DataProcessModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RaldeTro.Views
{
    /// <summary>
    /// RichTextBox
    /// </summary>
    public partial class TransRichTextBox : RichTextBox
    {
        /// <summary>
        /// DEL refuses nothing but skips the caret move for the first row of the first box; MERGE
        /// is used when a row is removed after its text moved up.
        /// </summary>
        private enum DelType
        {
            DEL,
            MERGE,
        }

        /// <summary>
        /// Refreshed on every selection change from IsAllSelect.
        /// </summary>
        private bool isAllSelect = false;
        /// <summary>
        /// Slack factor for IsScrollAtBottom: the viewport is counted 1% taller.
        /// </summary>
        private const double bottomThreshold = 1.01;

        #region Private函数

        /// <summary>
        /// Marks the static edit flag so TextChanged and SelectionChanged handling stay out of the
        /// way while rows are rebuilt.
        /// </summary>
        private void StartParagraphEdit()
        {
            isInEditParag = true;
            //每次进入段落编辑时需要把Undo时的临时数据格式清零
            IsUndoEnabled = false;
        }

        /// <summary>
        /// Every paragraph edit marks the document dirty and turns undo back on.
        /// </summary>
        private void EndParagraphEdit()
        {
            isInEditParag = false;
            IsUndoEnabled = true;
            isNeedSave = true;
            window?.SetEditCardForFirst();
        }

        /// <summary>
        /// Appends this paragraph's text to the previous content paragraph, joins the word tags,
        /// then deletes the emptied row. Merging is refused while a role filter hides rows.
        /// </summary>
        private void MergeParagraph(TextPointer textPointer)
        {
            if (window?.recordParam == null)
            {
                Logger.Error("window or recordParam or IsAllRoleSelect is null.");
                return;
            }
            if (!window.recordParam.IsAllRoleSelect)
            {
                Logger.Debug("Not select all role ,can't merge paragaph.");
                return;
            }
            // The successful path ends the edit inside DelSelectedTableRow.
            StartParagraphEdit();
            try
            {
                //1、 合并段落
                Paragraph selectedParagraph = textPointer?.Paragraph;
                if (selectedParagraph == null)
                {
                    Logger.Error("The paragraph selected is null.");
                    return;
                }

                Paragraph preParagraph = GetPreTextParagraph(selectedParagraph);
                if (preParagraph == null)
                {
                    Logger.Debug("[MergeParagraph] Merge operation in the first segment or can't find preParagraph,so no reaction.");
                    EndParagraphEdit();
                    return;
                }

                // The text is moved first; UpdateMergedWordInfo then takes the moved text back out
                // of the previous paragraph's new length when that paragraph has no tag.
                preParagraph.ContentEnd.InsertTextInRun(GetTextFromParagraph(selectedParagraph));

                // Runs after the text was copied, so the previous paragraph's length already
                // includes the moved text.
                UpdateMergedWordInfo(selectedParagraph, preParagraph);

                //2、 删除mergedParagraph所在的表格行
                DelSelectedTableRow(selectedParagraph, DelType.MERGE);
                //3、 更新Last
                SetLastParagraphAndTableRow(selectedParagraph);
            }
            catch (System.Exception ex)
            {
                Logger.Error("[MergeParagraph] Failed to merge paragraph, " + ex.ToString());
                EndParagraphEdit();
            }
        }

        //merge时 更新mergedParag的wordinfo 额外包含
        //selectedParagraph，preParagraph中只有一个有wordInfo的情况
        //preParagraph中无wordInfo
        //selectedParagraph中无wordInfo
        //两个段落都没有wordInfo 单独处理
        private void UpdateMergedWordInfo(Paragraph selectedParagraph, Paragraph preParagraph)
        {
            //当两段话都不是通过录音录入时，两个段落都没有wordInfo，merge之后段落也没有wordInfo
            if (selectedParagraph.Tag == null && preParagraph.Tag == null)
            {
                return;
            }
            else if (preParagraph.Tag == null)
            {
                // Only the selected paragraph has words: its first word absorbs the previous
                // paragraph's original text. With "ab" before and "cde" tagged "3:100:400", the
                // merged length is 5, 5 minus 3 is 2, and the tag becomes "5:100:400".
                TextRange preRange = new TextRange(preParagraph.ContentStart, preParagraph.ContentEnd);
                List<WordInfo> selectedWordInfoList = GetWordInfoList(selectedParagraph.Tag.ToString());
                WordInfo selectedWordInfo = selectedWordInfoList.First();
                selectedWordInfo.strLen += preRange.Text.Length - GetTextFromParagraph(selectedParagraph).Length;
                UpdateWordInfoTag(preParagraph, selectedWordInfoList);
            }
            else if (selectedParagraph.Tag == null)
            {
                // Only the previous paragraph has words: its last word grows by the moved text's
                // length.
                TextRange selectedRange = new TextRange(selectedParagraph.ContentStart, selectedParagraph.ContentEnd);
                List<WordInfo> preWordInfoList = GetWordInfoList(preParagraph.Tag.ToString());
                WordInfo preWordInfo = preWordInfoList.Last();
                preWordInfo.strLen += selectedRange.Text.Length;
                UpdateWordInfoTag(preParagraph, preWordInfoList);
            }
            else
            {
                // Both have words: the two tags are simply joined with the entry separator.
                preParagraph.Tag = preParagraph.Tag.ToString() + '|' + selectedParagraph.Tag.ToString();
            }

            Logger.Debug("After merge paragraph.Tag is " + preParagraph.Tag.ToString() + ".");
        }

        /// <summary>
        /// Moves the caret to the end of the previous content paragraph, then removes the row's
        /// button from roleInfoDict and the row from both its rowsIndexList entry and the visible
        /// table.
        /// </summary>
        private void DelSelectedTableRow(Paragraph selectedParagraph, DelType delType)
        {
            Logger.Debug("[DelSelectedTableRow] Start to delete tablerow");

            StartParagraphEdit();
            TableRow selectedTableRow = GetTableRowFromParagraph(selectedParagraph);
            TableRowGroup selectedRowGroup = GetRowGroupFromTableRow(selectedTableRow);
            if (selectedRowGroup == null)
            {
                Logger.Error("[DelSelectedTableRow] selectedRowGroup is null");
                EndParagraphEdit();
                return;
            }
            // For the first row of the first box with DEL, the row is removed without the caret
            // move and without refreshing the append targets.
            if (this == window.richTextBoxList.First() &&
                delType == DelType.DEL &&
                selectedRowGroup.Rows.First().Equals(selectedTableRow))
            {
                Logger.Debug("[DelSelectedTableRow] The paragraph selected is the first and can't delete tablerow.");

                RemoveRoleButtonInTableRow(selectedTableRow);
                // The row's own table and the RowsIndex entry holding it; a mode or language
                // switch adds further tables after the first block.
                RemoveRow(selectedRowGroup.Parent as Table, selectedTableRow, rowsIndexList.FirstOrDefault(a => a.Rows.Contains(selectedTableRow))?.Index ?? 0);
                EndParagraphEdit();
                return;
            }

            TextSelection textSelectionOfPreParagraph = Selection;

            //更新光标
            Paragraph preParagraph = GetPreTextParagraph(selectedParagraph);
            // The caret moves before the row disappears; the previous paragraph may belong to an
            // earlier box, whose RichTextBox gets focus.
            if (preParagraph != null)
            {
                TableRow preTableRow = GetTableRowFromParagraph(preParagraph);
                TableRowGroup preRowGroup = GetRowGroupFromTableRow(preTableRow);
                RichTextBox richOfPreTableRow = GetRichTextBoxFromRowGroup(preRowGroup);
                richOfPreTableRow?.Focus();
                textSelectionOfPreParagraph = richOfPreTableRow?.Selection;

                TextPointer endOfPreParagraphContent = preParagraph.ContentEnd;
                textSelectionOfPreParagraph?.Select(endOfPreParagraphContent, endOfPreParagraphContent);
            }

            RemoveRoleButtonInTableRow(selectedTableRow);
            // The entry holding the row gives the block index for RemoveRow; a row in no entry
            // falls back to index 0.
            RemoveRow(selectedRowGroup.Parent as Table, selectedTableRow, rowsIndexList.FirstOrDefault(a => a.Rows.Contains(selectedTableRow))?.Index ?? 0);

            SetLastParagraphAndTableRow(selectedParagraph);

            EndParagraphEdit();
        }

        /// <summary>
        /// Follows the logical parents row group, table, FlowDocument, RichTextBox; any missing
        /// link gives null.
        /// </summary>
        private RichTextBox GetRichTextBoxFromRowGroup(TableRowGroup tableRowGroup)
        {
            Table tableOfTableRow = tableRowGroup?.Parent as Table;
            FlowDocument flowDocumentOfTable = tableOfTableRow?.Parent as FlowDocument;
            RichTextBox richTextBoxTextOfFlowDocumentOfTable = flowDocumentOfTable?.Parent as RichTextBox;

            return richTextBoxTextOfFlowDocumentOfTable;
        }

        private void RemoveRoleButtonInTableRow(TableRow tableRow)
        {
            Paragraph roleParagraph = GetRoleParagFromTableRow(tableRow);
            Button roleButton = GetButtonFromRoleParagraph(roleParagraph);

            RemoveRoleButton(roleInfoDict, roleButton);
        }

        /// <summary>
        /// A role name is dropped from the dictionary, and the window told to remove it, only when
        /// this button was in its set and the set is now empty. With two buttons under one name,
        /// removing one keeps the name.
        /// </summary>
        private void RemoveRoleButton(MyDictionary<string, HashSet<Button>> dictOfRoleButtonSet, Button roleButton)
        {
            if (window == null)
            {
                Logger.Error("[RemoveRoleButton] window is null.");
                return;
            }
            string roleName = GetRoleNameFromButton(roleButton);

            if (dictOfRoleButtonSet.GetValue(roleName, out HashSet<Button> roleButtonSet) &&
                roleButtonSet.Remove(roleButton) && roleButtonSet?.Count == 0)
            {
                dictOfRoleButtonSet.TryRemove(roleName, out roleButtonSet);
                window.RemoveRole(roleName);
            }
        }

        /// <summary>
        /// Registers the button under the name shown on it so RemoveRoleButton can tell when the
        /// last button of a role is gone; blank names are not registered.
        /// </summary>
        private void AddRoleButton(MyDictionary<string, HashSet<Button>> dictOfRoleButtonSet, Button roleButton)
        {
            string roleName = GetRoleNameFromButton(roleButton);

            if (string.IsNullOrWhiteSpace(roleName))
            {
                Logger.Error("[AddRoleButton] roleName is null/empty or white space.");
                return;
            }

            HashSet<Button> roleButtonSet = dictOfRoleButtonSet.GetAndSetDefault(roleName, new HashSet<Button>());
            roleButtonSet.Add(roleButton);
        }

        //打断生成新段落
        private void BreakParagraph(TextPointer startPointer)
        {

            //1、创建新的表格行数据
            StartParagraphEdit();

            try
            {
                Logger.Debug("[BreakParagraph] Start break paragraph.");
                // The new row copies the current row's role cell and comes with an empty content
                // paragraph.
                Paragraph selectedParagraph = startPointer?.Paragraph;
                TableRow selectedTableRow = GetTableRowFromParagraph(selectedParagraph);
                TableRow newTableRow = GetNewTableRow(selectedTableRow);

                Paragraph newContentParagraph = GetContentParagraphFromTableRow(newTableRow);
                Paragraph newUserParagraph = GetRoleParagFromTableRow(newTableRow);

                //2、 Cut 光标所在的Paragraph到result中存储
                CutContentToNewParag(startPointer, newContentParagraph);
                if (newContentParagraph == null || newUserParagraph == null)
                {
                    Logger.Error("[BreakParagraph] resultOfGetNewContent is null:" + (newContentParagraph == null).ToString() +
                                   ", resultOfGetNewUser is null:" + (newUserParagraph == null).ToString());
                    return;
                }

                // Both paragraphs get the same timestamp suffix.
                UpdateNewParagraphName(newUserParagraph, newContentParagraph);

                TableRowGroup tableRowGroup = selectedTableRow.Parent as TableRowGroup;

                //3、添加段落表格
                bool isInsert = InsertBeforeOrAfterRow(selectedTableRow, newTableRow, EnterLocation.AFTER);

                // If the split row was the append target, the targets move to the last data row.
                SetLastParagraphAndTableRow(selectedParagraph);

                //4、更新显示效果 光标移动到行首
                TextRange rangOfNewContent = new TextRange(newContentParagraph.ElementStart, newContentParagraph.ElementEnd);
                // Moved text can carry the highlight colour, so it is reset to black.
                ClearNewParagraphColor(rangOfNewContent);

                // The caret goes to the start of the new paragraph.
                TextPointer beginningOfContent = newContentParagraph.ContentStart;
                Selection.Select(beginningOfContent, beginningOfContent);

                Logger.Debug("[BreakParagraph] Success to break paragraph,the name of new paragraph is " + newContentParagraph.Name);
                return;
            }
            catch (System.Exception ex)
            {
                Logger.Error("[BreakParagraph] Failed to break paragraph, " + ex.ToString());
                return;
            }
            finally
            {
                EndParagraphEdit();
            }
        }

        /// <summary>
        /// Inserts a row with the same speaker and an empty content paragraph before or after the
        /// caret's row and selects its content.
        /// </summary>
        private void AddBlankParagraph(TextPointer textPointer, EnterLocation enterLocation)
        {
            StartParagraphEdit();
            Logger.Debug("[AddBlankParagraph] EnterLocation is :" + enterLocation + ", start add blank paragraph.");
            try
            {
                //1、添加行对象
                Paragraph selectedParagraph = textPointer.Paragraph;
                TableRow selectedTableRow = GetTableRowFromParagraph(selectedParagraph);
                TableRow newTableRow = GetNewTableRow(selectedTableRow);
                if (newTableRow == null)
                {
                    Logger.Error("newTableRow is null");
                    return;
                }
                Paragraph newContentParagraph = GetContentParagraphFromTableRow(newTableRow);
                // The empty paragraph gets a zero-length word whose times bridge its neighbours.
                UpdateTagOfBlankParagraph(selectedParagraph, newContentParagraph, enterLocation);

                Paragraph newUserParagraph = GetRoleParagFromTableRow(newTableRow);
                UpdateNewParagraphName(newUserParagraph, newContentParagraph);

                //2、 添加表格，Save、更新显示--> 由于真实数据为空，所以不会导致数据块的合并
                if (InsertBeforeOrAfterRow(selectedTableRow, newTableRow, enterLocation))
                {
                    Logger.Debug("[AddBlankParagraph] AddBlankParagraph Success.");
                }

                //清空选择区域
                ClearSeletionRange ();

                // Refreshes the append targets when the caret's row was the last one.
                SetLastParagraphAndTableRow(selectedParagraph);
                // 定位新段落开始输入
                Selection.Select(newContentParagraph.ContentStart, newContentParagraph.ContentEnd);
                return;
            }
            catch (System.Exception ex)
            {
                Logger.Error("[AddBlankParagraph] AddBlankParagraph failed:" + ex.ToString());
                return;
            }
            finally
            {
                EndParagraphEdit();
            }
        }

        /// <summary>
        /// Does nothing unless the edited paragraph is the current append target; then the targets
        /// become the last row of the first rowsIndexList entry.
        /// </summary>
        private void SetLastParagraphAndTableRow (Paragraph selectedParagraph)
        {
            //agragh选择不是最后一个的话 已经做了前后连锁 故不更新  仅更新为最后一组的值
            if (lastWordParagraph != selectedParagraph)
            {
                Logger.Debug("Last paragraph is not the paragraph selected");
                return;
            }
            // Only the first entry is read, so the targets come from the first table's data rows.
            TableRow lastTableRow = rowsIndexList.First()?.Rows?.LastOrDefault();
            Paragraph lastContentParagraph = GetContentParagraphFromTableRow(lastTableRow);
            Paragraph lastUserParagraph = GetRoleParagFromTableRow(lastTableRow);
            if (lastTableRow == null || lastContentParagraph == null || lastUserParagraph == null)
            {
                Logger.Error("Last tableRow is not complete.");
                return;
            }

            this.lastTableRow = lastTableRow;
            this.lastWordParagraph = lastContentParagraph;
            this.lastUserNameParagraph = lastUserParagraph;
        }

        //当切断content段落，或者新添加段落的时候，更新标签，完成end和start的代沟处理
        private void UpdateTagOfBlankParagraph(Paragraph selectedParagraph, Paragraph newParagraph, EnterLocation enterLocation)
        {
            // The new entry runs from the previous neighbour's last end to either that time plus
            // one or that same time. With a previous end of 5000 and a next start of 6000 the tag
            // is "0:5000:5001"; with a next start of 5000 it is "0:5000:5000". No previous word
            // gives 0.
            int endTime = 0;
            int startTime = 0;
            WordInfo pWordInfo = null;
            WordInfo nWordInfo = null;
            List<WordInfo> wordInfoList = new List<WordInfo>();
            string selectedParagTag = selectedParagraph?.Tag?.ToString();
            if (enterLocation == EnterLocation.BEFORE)
            {
                pWordInfo = GetWordInfoList(GetPreTextParagraph(selectedParagraph)?.Tag?.ToString())?.LastOrDefault();
                nWordInfo = GetWordInfoList(selectedParagTag).FirstOrDefault();
            }
            else if (enterLocation == EnterLocation.AFTER)
            {
                pWordInfo = GetWordInfoList(selectedParagTag)?.LastOrDefault();
                nWordInfo = GetWordInfoList(GetNextTextParagraph(selectedParagraph)?.Tag?.ToString())?.FirstOrDefault();
            }

            endTime = pWordInfo != null ? pWordInfo.endTime : 0;
            //如果后一个wordInfo为空或者其开始时间在前一个段落最后一个wordInfo之后
            //endTime+1防止time出现后大于等于前time（目前timeManager报出break）
            if (nWordInfo == null || endTime < nWordInfo.startTime)
            {
                startTime = endTime + 1;
            }
            else
            {
                startTime = endTime;
            }
            // WordInfo takes strLen, start and end, so the previous end is the start here and the
            // computed startTime is the end.
            wordInfoList.Add(new WordInfo(0, endTime, startTime));
            UpdateWordInfoTag(newParagraph, wordInfoList);
        }

        /// <summary>
        /// Inserts in both the rowsIndexList entry holding the row and the visible row group. The two
        /// indexes are found separately because filtered rows make them differ.
        /// </summary>
        private bool InsertBeforeOrAfterRow(TableRow tableRow, TableRow newTableRow, EnterLocation enterLocation = EnterLocation.AFTER)
        {
            // Adds 0 for BEFORE and 1 for AFTER to the row's index.
            int plusIndex = (int)enterLocation;
            TableRowGroup tableRowGroup = GetRowGroupFromTableRow(tableRow);
            if (tableRowGroup == null)
            {
                Logger.Error("[InsertBeforeOrAfterRow] tableRow's parent is null");
                return false;
            }

            bool isInsertToDataSucceed = true;
            // A row held in no entry is inserted only on screen, and the data side still counts as
            // succeeded.
            RowsIndex rowsIndex = rowsIndexList.FirstOrDefault(a => a.Rows.Contains(tableRow));
            if (rowsIndex != null)
            {
                int indexOfRowInData = GetIndexOfRowInData(tableRow, rowsIndex) + plusIndex;
                isInsertToDataSucceed = InsertRowToData(newTableRow, rowsIndex, indexOfRowInData);
            }

            // With data rows [A, B hidden, C] and visible rows [A, C], inserting after C uses data
            // index 3 and visible index 2.
            int indexOfRowOnInterface = GetIndexOfRowOnInterface(tableRow) + plusIndex;

            bool isInsertToInterfaceSucceed = InsertRowToInterface(newTableRow, tableRowGroup, indexOfRowOnInterface);

            return isInsertToInterfaceSucceed && isInsertToDataSucceed;
        }


        /// <summary>
        /// Builds the first entry from the first block's table only when rowsIndexList is empty, so
        /// edits on a live-transcribed document have a data list to update.
        /// </summary>
        public void UpdateRowsIndexInData()
        {
            if (0 < rowsIndexList.Count)
            {
                Logger.Debug($"[UpdateRowsIndexInData] rowsIndexList.Count is {rowsIndexList.Count}");
                return;
            }

            RowsIndex rowsIndex = new RowsIndex()
            {
                IsSingle = lastIsSingle,
                Index = 0,
                Rows = new List<TableRow>()
            };
            if (!(Document.Blocks.First() is Table table))
            {
                Logger.Error("[UpdateRowsIndexInData] table is null");
                return;
            }

            foreach (var row in table.RowGroups[0].Rows)
            {
                rowsIndex.Rows.Add(row);
            }
            
            rowsIndexList.Add(rowsIndex);
        }

        private TableRowGroup GetRowGroupFromTableRow(TableRow tableRow)
        {
            TableRowGroup tableRowGroup = tableRow?.Parent as TableRowGroup;
            return tableRowGroup;
        }

        //获取指定的tableRow在界面上的行，而不是在数据rowsIndexList中的行
        private int GetIndexOfRowOnInterface(TableRow tableRow)
        {
            // Position among the visible rows of its group; -1 for a null row.
            if (tableRow == null)
            {
                Logger.Error("tableRow is null.");
                return -1;
            }
            TableRowGroup tableRowGroup = tableRow.Parent as TableRowGroup;
            int indexOfTableRow = tableRowGroup.Rows.IndexOf(tableRow);
            return indexOfTableRow;
        }
        private int GetIndexOfRowInData(TableRow tableRow, RowsIndex rowsIndex)
        {
            int index = rowsIndex.Rows.IndexOf(tableRow);
            return index;
        }

        /// <summary>
        /// An index equal to the row count appends; larger ones are refused.
        /// </summary>
        private bool InsertRowToInterface(TableRow tableRow, TableRowGroup tableRowGroup, int index)
        {
            if (tableRowGroup == null)
            {
                Logger.Error("tableRowGroup is null");
                return false;
            }
            if (index > tableRowGroup.Rows.Count)
            {
                Logger.Error("[InsertRowToInterface] Index input is out of range in RowGroups." + "The index is" + index);
                return false;
            }
            tableRowGroup.Rows.Insert(index, tableRow);
            return true;
        }

        /// <summary>
        /// Same bounds rule as InsertRowToInterface, applied to the data list.
        /// </summary>
        private bool InsertRowToData(TableRow tableRow, RowsIndex rowsIndex, int index)
        {
            if (rowsIndex == null)
            {
                Logger.Error("[InsertRowToData] rowsIndex is null");
                return false;
            }
            if (index > rowsIndex.Rows.Count)
            {
                Logger.Error("[InsertRowToData] Index input is out of range in RowsIndex." + "The index is" + index);
                return false;
            }
            rowsIndex.Rows.Insert(index, tableRow);
            return true;
        }

        /// <summary>
        /// Reads the first visual child of the button's StackPanel, the TextBlock that
        /// GetRoleBorder puts there; an unexpected layout gives an empty string.
        /// </summary>
        private string GetRoleNameFromButton(Button button)
        {
            Border roleBorder = button?.Content as Border;
            StackPanel stackPanelInRole = roleBorder?.Child as StackPanel;
            if (stackPanelInRole == null)
            {
                Logger.Debug("role button is null");
                return string.Empty;
            }
            TextBlock textBlock = VisualTreeHelper.GetChild(stackPanelInRole, 0) as TextBlock;
            Logger.Debug("textBlock.Text is " + textBlock.Text);
            return textBlock?.Text;
        }

        /// <summary>
        /// Builds a two-cell row whose role cell is a copy of the given row's and whose content
        /// cell holds one empty black run. Returns null when the source row has no cells or the
        /// copied cell has no named button.
        /// </summary>
        private TableRow GetNewTableRow(TableRow selectedTableRow)
        {
            TableRow newTableRow = new TableRow();

            TableCell oldRoleCell = selectedTableRow?.Cells.First();
            if (oldRoleCell == null)
            {
                Logger.Error("oldRoleCell is null");
                return null;
            }
            TableCell newRoleCell = UITools.DeepCopy(oldRoleCell);

            newTableRow.Cells.Add(newRoleCell);

            Paragraph rolePara = GetRoleParagFromTableRow(newTableRow);
            newRoleCell.Blocks.Append(rolePara);

            TableCell contentCell = new TableCell()
            {
                Padding = new Thickness(20, 4, 0, 20)
            };
            newTableRow.Cells.Add(contentCell);


            // Name and Tag start empty; callers name the paragraph and write its word tag.
            Paragraph paragraph = new Paragraph()
            {
                LineHeight = 24,
                Name = "",
                Tag = ""
            };
            contentCell.Blocks.Add(paragraph);

            Run run = new Run()
            {
                FontSize = 14,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
            };
            paragraph.Inlines.Add(run);

            Button button = GetButtonFromRoleParagraph(rolePara);
            string roleName = GetRoleNameFromButton(button);
            if (button == null || String.IsNullOrEmpty(roleName))
            {
                Logger.Error("Button in new table row is null or roleName is empty.");
                return null;
            }
            // The copied button gets its own click handlers and is registered in roleInfoDict.
            SetButtonEvent(button);

            AddRoleButton(roleInfoDict, button);

            return newTableRow;
        }

        /// <summary>
        /// Returns the child of the first InlineUIContainer when it is a Button, otherwise null.
        /// </summary>
        private Button GetButtonFromRoleParagraph(Paragraph roleParagraph)
        {
            Button button = null;
            foreach (var inline in roleParagraph.Inlines)
            {
                if (inline is InlineUIContainer container)
                {
                    button = container.Child as Button;
                    return button;
                }
            }
            return button;
        }

        /// <summary>
        /// The shared suffix pairs a row's role and content paragraphs.
        /// </summary>
        private void UpdateNewParagraphName(Paragraph newUserParagraph, Paragraph newContentParagraph)
        {
            string suffix = GetSuffixOfNewTableRow();

            newUserParagraph.Name = APPEND_PARAGRAPH_NAME_TAG + suffix;
            newContentParagraph.Name = APPEND_PARAGRAPH_WORD_TAG + suffix;
        }

        private string GetPrefixOfParagraphName(TypeOfParagraph typeOfParagraph)
        {
            string prefix = typeOfParagraph == TypeOfParagraph.Content ? APPEND_PARAGRAPH_WORD_TAG : APPEND_PARAGRAPH_NAME_TAG;
            return prefix;
        }

        private string GetSuffixOfNewTableRow()
        {
            return GetStrNowTime();
        }

        /// <summary>
        /// Seventeen digits down to milliseconds; holding the lock while sleeping 1 ms keeps two
        /// calls from ever getting the same value.
        /// </summary>
        private string GetStrNowTime()
        {
            lock (timeLock)
            {
                //sleep1毫秒保证下一次调用能获取到新的值 不添加sleep可能出现获取到相同值造成key重复
                Thread.Sleep(1);
                DateTime nowTime = DateTime.Now;

                return nowTime.ToString("yyyyMMddHHmmssfff");
            }
        }


        private void CutContentToNewParag(TextPointer startPointer, Paragraph newParagraph)
        {
            // Reads mSelectionRange and mWordIndex set by the last selection change; with no
            // highlighted word the exception ends BreakParagraph.
            Paragraph originalParagraph = startPointer.Paragraph;
            TextRange rangeOfCut = GetRangeOfCut(startPointer);

            TextRange rangeOfNewParagraph = new TextRange(mSelectionRange.Start, rangeOfCut.Start);

            var originalWordInfoList = GetWordInfoList(originalParagraph.Tag?.ToString());
            List<WordInfo> newWordInfoList = new List<WordInfo>();

            //通过wordInfo 获取结果
            int indexOfWordInfo = mWordIndex + 1;
            // Without a split, every word after the caret's word moves to the new paragraph.
            int numOfWordInfo = originalWordInfoList.Count - indexOfWordInfo;

            TextPointer selectStart = Selection.Start;
            int selectedPChars = selectStart.GetOffsetToPosition(mSelectionRange.End);
            // Unless the caret-to-range-end offset is 0 or -2, the caret's word is split by
            // elapsed time. A 4-character word from 1000 to 1800 cut after 1 character gives 200
            // per character, a first part (1, 1000, 1200) and a second part (3, 1210, 1800).
            if (selectedPChars != -2 && selectedPChars != 0)
            {
                WordInfo oldWordInfo = originalWordInfoList[mWordIndex];
                int charNumFromBeginning = mSelectionRange.Start.GetOffsetToPosition(selectStart);
                int charNumToEnd = oldWordInfo.strLen - charNumFromBeginning;
                float timePerChar = (oldWordInfo.endTime - oldWordInfo.startTime) / oldWordInfo.strLen;
                int middleTime = oldWordInfo.startTime + (int)timePerChar * charNumFromBeginning;
                int startTimeOfSecondPart = (oldWordInfo.endTime > (middleTime + 10)) ? (middleTime + 10) : oldWordInfo.endTime;

                WordInfo wordInfoOfFirstPart = new WordInfo(charNumFromBeginning, oldWordInfo.startTime, middleTime);
                WordInfo wordInfoOfSecondPart = new WordInfo(charNumToEnd, startTimeOfSecondPart, oldWordInfo.endTime);

                indexOfWordInfo = mWordIndex + 1;
                // The count is taken before the Insert, so it equals the entries from the second
                // part to the list's end.
                numOfWordInfo = originalWordInfoList.Count - mWordIndex;

                originalWordInfoList[mWordIndex] = wordInfoOfFirstPart;
                originalWordInfoList.Insert(indexOfWordInfo, wordInfoOfSecondPart);
            }

            ClearNewParagraphColor(mSelectionRange);

            // Moved entries go to the new paragraph's tag and leave the original's.
            newWordInfoList.AddRange(originalWordInfoList.GetRange(indexOfWordInfo, numOfWordInfo));
            originalWordInfoList.RemoveRange(indexOfWordInfo, numOfWordInfo);

            UpdateWordInfoTag(originalParagraph, originalWordInfoList);
            UpdateWordInfoTag(newParagraph, newWordInfoList);

            // 左边原始Ting Text，右边copy剪贴
            string textBeCutted = rangeOfCut.Text;
            // The cut text is written into the new paragraph before it is removed from the old
            // one.
            TextRange textRangeOfNewParag = new TextRange(newParagraph.ContentStart, newParagraph.ContentEnd);
            textRangeOfNewParag.Text = textBeCutted;

            //原始text工程原始text置为空
            rangeOfCut.Text = "";
        }

        //从startPointer开始的Paragraph的ContentEnd结束
        private TextRange GetRangeOfCut(TextPointer startPointer)
        {
            // Runs from the caret to the end of the caret's paragraph.
            Paragraph originalParagraph = startPointer.Paragraph;
            TextPointer endPointer = originalParagraph.ContentEnd;
            TextRange rangeOfCut = new TextRange(startPointer, endPointer);

            return rangeOfCut;
        }

        /// <summary>
        /// Null when the paragraph does not sit directly in a table cell.
        /// </summary>
        private TableRow GetTableRowFromParagraph (Paragraph paragraph)
        {
            TableCell cell = paragraph?.Parent as TableCell;
            TableRow tableRow = cell?.Parent as TableRow;

            return tableRow;
        }

        private string GetTextFromParagraph(Paragraph paragraph)
        {
            TextRange textRange = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
            return textRange.Text;
        }

        /// <summary>
        /// Returns the content paragraph of the next visible row, or of the first row in a later
        /// box when this row ends its group.
        /// </summary>
        private Paragraph GetNextTextParagraph(Paragraph selectedParagraph)
        {
            TableRow selectedTableRow = GetTableRowFromParagraph(selectedParagraph);

            TableRowGroup selectedRowGroup = selectedTableRow?.Parent as TableRowGroup;
            if (selectedTableRow != selectedRowGroup.Rows.Last())
            {
                int index = GetIndexOfRowOnInterface(selectedTableRow);
                TableRow nextTableRow = selectedRowGroup?.Rows[index + 1];

                Paragraph nextTextParagraph = GetContentParagraphFromTableRow(nextTableRow);
                return nextTextParagraph;
            }
            else
            {
                if (this != window.richTextBoxList.Last())
                {
                    int index = window.richTextBoxList.IndexOf(this);
                    TransRichTextBox nextRichTxtBox = window.richTextBoxList[index + 1];
                    while (index < window.richTextBoxList.Count)
                    {
                        TransRichTextBox curRichTxtBox = window.richTextBoxList[index];
                        Table curTable = curRichTxtBox.Document.Blocks.First() as Table;
                        if (curTable.RowGroups[0].Rows.Count == 0)
                        {
                            index++;
                            continue;
                        }
                        else
                        {
                            FlowDocument tablePar = nextRichTxtBox.Document;
                            Table table = tablePar.Blocks.FirstBlock as Table;
                            TableRow tableRow = table.RowGroups[0].Rows.Cast<TableRow>().FirstOrDefault();

                            Paragraph paragraph = GetContentParagraphFromTableRow(tableRow);

                            return paragraph;
                        }
                    }

                }
                return null;
            }
        }


        /// <summary>
        /// Returns the content paragraph of the previous visible row, or the last row of the
        /// nearest earlier box with rows; null for the first row of the first box.
        /// </summary>
        private Paragraph GetPreTextParagraph(Paragraph selectedParagraph)
        {
            TableRow selectedTableRow = GetTableRowFromParagraph(selectedParagraph);
            TableRowGroup selectedRowGroup = GetRowGroupFromTableRow(selectedTableRow);

            if (selectedTableRow == null || selectedRowGroup == null)
            {
                Logger.Error($"selectedTableRow == null:{selectedTableRow == null} selectedRowGroup == null:{selectedRowGroup == null}");
                return null;
            }

            if (selectedTableRow != selectedRowGroup.Rows.First())
            {
                int index = GetIndexOfRowOnInterface(selectedTableRow);
                TableRow preTableRow = selectedRowGroup.Rows[index - 1];

                Paragraph preTextParagraph = GetContentParagraphFromTableRow(preTableRow);
                return preTextParagraph;
            }
            else
            {
                if (this != window.richTextBoxList.First())
                {
                    int index = window.richTextBoxList.IndexOf(this) - 1;
                    while (index >= 0)
                    {
                        TransRichTextBox curRichTxtBox = window.richTextBoxList[index];
                        Table curTable = curRichTxtBox.Document.Blocks.Last() as Table;
                        if (curTable.RowGroups.First().Rows.Count == 0)
                        {
                            index--;
                            continue;
                        }
                        else
                        {
                            FlowDocument tablePar = curRichTxtBox.Document;
                            Table table = tablePar.Blocks.FirstBlock as Table;
                            TableRow tableRow = table.RowGroups.First().Rows.Last();

                            Paragraph paragraph = GetContentParagraphFromTableRow(tableRow);

                            return paragraph;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The content cell is the row's last cell and the paragraph its first block.
        /// </summary>
        private Paragraph GetContentParagraphFromTableRow(TableRow tableRow)
        {
            TableCell contentCell = tableRow?.Cells.Cast<TableCell>().LastOrDefault();
            Paragraph paragraph = contentCell?.Blocks?.FirstBlock as Paragraph;

            if (paragraph == null)
            {
                Logger.Error("[GetContentParagraphFromTableRow] textParagraph is null!");
            }

            return paragraph;
        }

        /// <summary>
        /// The role cell is the row's first cell.
        /// </summary>
        private Paragraph GetRoleParagFromTableRow(TableRow tableRow)
        {
            TableCell roleCell = tableRow?.Cells.Cast<TableCell>().FirstOrDefault();
            Paragraph paragraph = roleCell?.Blocks?.FirstBlock as Paragraph;

            if (paragraph == null)
            {
                Logger.Error("[GetUserParagraphFromTableRow] UserParagraph is null!!");
            }

            return paragraph;
        }

        /// <summary>
        /// Scans the first entry's rows from the end and returns the end time of the last word with
        /// text; int.MaxValue when no such word is found.
        /// </summary>
        public int GetLastAudioTime()
        {
            List<TableRow> tableRowList = rowsIndexList.First()?.Rows;
            if (tableRowList == null)
            {
                return int.MaxValue;
            }
            for (int rowIndex = tableRowList.Count - 1; rowIndex >= 0; rowIndex--)
            {
                Paragraph contentParagraph = GetContentParagraphFromTableRow(tableRowList[rowIndex]);
                List<WordInfo> wordInfoList = GetWordInfoList(contentParagraph?.Tag?.ToString());

                foreach (WordInfo wordInfo in wordInfoList.Reverse<WordInfo>())
                {
                    if (wordInfo != null && wordInfo.endTime < int.MaxValue)
                    {
                        if (wordInfo != null && wordInfo.strLen > 0)
                        {
                            return wordInfo.endTime;
                        }
                    }
                }
            }
            return int.MaxValue;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // 禁止ScreenShut截图粘贴
            // 中止粘贴操作
            try
            {
                // Only Unicode text is accepted; any paste without it, such as an image, is
                // cancelled.
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (string.IsNullOrEmpty(text))//未获取到值,阻止粘贴
                {
                    e.CancelCommand();
                }
                else
                {
                    DataObject dataObject = new DataObject();
                    // Drops every character that Path.GetInvalidFileNameChars lists, which on
                    // Windows include control characters such as line breaks and tabs.
                    text = System.IO.Path.GetInvalidFileNameChars().Aggregate(text, (current, c) => current.Replace(c.ToString(), ""));
                    dataObject.SetData(DataFormats.Text, text);
                    e.DataObject = dataObject;
                }
            }
            catch (System.Exception ex)
            {
                RaldeTro.Common.Logger.Debug("GetInvalidFileNameChars For Paste : " + ex.Message);
            }

        }

        //判断最后一个段落是否存在
        private bool ExistLastParagraph ()
        {
            // True when the last table's last row still holds the current append target.
            var lastBlock = Document.Blocks.LastBlock;
            if (lastBlock == null || !(lastBlock is Table))
            {
                RaldeTro.Common.Logger.Warn("block is null or block is not table!");
                return false;
            }
            Table table = (Table)lastBlock;
            if (table.RowGroups == null || table.RowGroups.Count <= 0)
            {
                RaldeTro.Common.Logger.Warn("RowGroups is null or RowGroups count is Invalids!");
                return false;
            }
            var rowCollection = table.RowGroups[0].Rows;
            var rowIndex = rowCollection.Count;
            if (rowIndex <= 0)
            {
                RaldeTro.Common.Logger.Warn("rowCollection count is Invalids");
                return false;
            }
            var tableCells = rowCollection.LastOrDefault().Cells;
            if (tableCells == null || tableCells.Count <= 1)
            {
                RaldeTro.Common.Logger.Warn("tableCells is null or count is Invalids");
                return false;
            }

            var lastContentBlock = tableCells[1].Blocks.LastBlock;
            //暂停并修改角色转写之后，最后一个段落会被删除
            if (lastWordParagraph != lastContentBlock)
            {
                RemoveEmptyModules(rowCollection);
            }

            return lastWordParagraph == lastContentBlock;
        }


        //移除修改角色后的多余段落
        private void RemoveEmptyModules(TableRowCollection rowCollection)
        {
            // Removes only the final row of the collection.
            if (rowCollection == null || rowCollection.Count <= 0)
            {
                RaldeTro.Common.Logger.Error("rowCollection is null or count is Invailds");
                return;
            }

            rowCollection.RemoveAt(rowCollection.Count - 1);//删除最后一行
        }

        /// <summary>
        /// Timer callback on a thread-pool thread: skipped during live transcription, otherwise
        /// runs a non-forced save on the UI thread and waits for it.
        /// </summary>
        private void SaveDocument(object sender)
        {
            if (mStatus == Status.TRANSING)
            {
                return;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SaveDocumentSync(false);
            }));
        }
        #endregion
        /// <summary>
        /// A zero interval defers showing the document to the next dispatcher pass. Each call
        /// replaces the previous Tick handler, and each Tick stops the timer.
        /// </summary>
        public void XamlShowTimer(FlowDocument document)
        {
            // The old handler is detached before the new one is attached, so only the latest
            // document is shown.
            xamlShow.Tick -= xamlShowTick;
            xamlShowTick = (s, e) => OnTimedEvent(s, e, document);
            xamlShow.Tick += xamlShowTick;
            xamlShow.Interval = new TimeSpan(0, 0, 0, 0);

            // 开始计时
            xamlShow.Start();

        }

        //Timer的回调函数
        public void OnTimedEvent(object sender, EventArgs e, FlowDocument document)
        {
            // Stopping first makes the zero-interval timer fire once; the document then goes on
            // screen, saving is allowed again and search highlighting is applied.
            xamlShow.Stop();
            Document = document;
            isCanSave = true;

            SearchWithRoslChange();
        }

        //返回光标所在Paragraph中的字符数量
        private int GetTextLenInParagraph()
        {
            // Length of the caret paragraph's text, which UpdateWordInfo compares with the sum of
            // its word lengths.
            if (Selection == null)
            {
                Logger.Error("GetTextLenInParagraph error");
                return 0;
            }
            //根据光标获取整个段落的字符数量 而不是Document所有字符数量
            Paragraph paragraph = Selection.Start.Paragraph;
            TextRange textRange = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
            return textRange.Text.Length;
        }

        /// <summary>
        /// Adds the net length of all changes, for example +3 and -1 give +2, wherever in the
        /// document they happened.
        /// </summary>
        private void UpdateFinalStrLen(TextChangedEventArgs e)
        {
            Logger.Debug("[UpdateFinalStrLen] e.Changes count: " + e.Changes.Count);
            foreach (var change in e.Changes)
            {
                if (change.AddedLength > 0)
                {
                    finalElementLen += change.AddedLength;
                }
                if (change.RemovedLength > 0)
                {
                    finalElementLen -= change.RemovedLength;
                }
                Logger.Debug("UpdateFinalStrLen loop AddedLength:" + change.AddedLength + " RemovedLength:" + change.RemovedLength);
            }

        }
        /// <summary>
        /// Puts the length change of the caret paragraph into its word entries. Growth goes to the
        /// caret's word; a shrink is taken from the caret's word after mCharIndex, then from the
        /// following words.
        /// </summary>
        private void UpdateWordInfo()
        {
            Logger.Debug("UpdateWordInfo mWordIndex:" + mWordIndex + " mCharIndex:" + mCharIndex);
            if (Selection == null)
            {
                Logger.Error("Selection is null");
                return;
            }
            if (mWordIndex == -1 || mParagraph == null)
            {
                Logger.Error("UpdateWordInfo error mWordIndex:" + mWordIndex + " mParagraph is null:" + (mParagraph == null));
                return;
            }
            try
            {
                List<WordInfo> wordInfoList = GetWordInfoList((string)Selection.Start.Paragraph.Tag);
                if (mWordIndex >= wordInfoList.Count)
                {
                    Logger.Error("UpdateWordInfo error word index, count: " + wordInfoList.Count);
                    return;
                }

                //1、先统计目前tag中所有的长度
                int lastTextLen = 0;
                foreach (var item in wordInfoList)
                {
                    lastTextLen += item.strLen;
                }

                //2、获取修改后的长度
                WordInfo wordInfo = wordInfoList[mWordIndex];
                int textLen = GetTextLenInParagraph();
                // Example with "3:0:500|4:500:900" and the caret in word 0: typing one character
                // gives length 8 against 7, so word 0 becomes 4 long.
                if (textLen >= lastTextLen)
                {
                    wordInfo.strLen += textLen - lastTextLen;
                    Logger.Debug("UpdateWordInfo add strLen:" + wordInfo.strLen + " textLen:" + textLen + " lastTextLen:" + lastTextLen);
                }
                else
                {
                    // Deleting 2 characters with mCharIndex 2 takes 1 from word 0 (3 minus 2) and
                    // the other 1 from word 1, giving lengths 2 and 3.
                    int delNumLeft = lastTextLen - textLen;
                    int wordIndex = mWordIndex;
                    int delNum;
                    if (delNumLeft <= (wordInfo.strLen - mCharIndex))
                    {
                        delNum = delNumLeft;
                    }
                    else
                    {
                        delNum = wordInfo.strLen - mCharIndex;
                    }

                    delNumLeft -= delNum;
                    //2.1、 先修改光标所在wordInfo
                    do
                    {
                        Logger.Debug("UpdateWordInfo remove strLen:" + wordInfo.strLen + " delNumLeft:" + delNumLeft
                            + " delNum:" + delNum + " wordIndex:" + wordIndex + " mCharIndex:" + mCharIndex);
                        wordInfo.strLen -= delNum;
                        //2.2、往后逐条删减、
                        wordIndex += 1;
                        if (delNumLeft == 0 || wordIndex >= wordInfoList.Count)
                        {
                            break;
                        }
                        wordInfo = wordInfoList[wordIndex];
                        if (delNumLeft > wordInfo.strLen)
                        {
                            delNum = wordInfo.strLen;
                        }
                        else
                        {
                            delNum = delNumLeft;
                        }

                        delNumLeft -= delNum;
                    } while (delNumLeft >= 0);
                }
                //2.3、 最后遍历存储tag
                UpdateWordInfoTag(Selection.Start.Paragraph, wordInfoList);
                Logger.Debug("UpdateWordInfo textLen:" + textLen + " lastTextLen:" + lastTextLen);
            }
            catch (System.Exception ex)
            {
                Logger.Debug("[UpdateWordInfo]error:message:" + ex.Message);
            }
        }
    }
}
