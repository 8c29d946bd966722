/*
 * Handles typing and caret movement during live and saved display and writes live recognition
 * results into the tables. TextChanged marks the document dirty, schedules an Undo for edits it
 * refuses and keeps word lengths current; SelectionChanged sets read-only mode, finds the caret's
 * word, colours it and starts playback of its time range. AppendText adds a row when the speaker
 * changes and a run for each final result, while StartTextTrans, StopShowText and
 * SetChangeModeLangText build tables and end live display. Role buttons are created, renamed and
 * counted in the static roleInfoDict shared with the other files.
 */
using RaldeTro.Common;
using RaldeTro.Converters;
using RaldeTro.DataProcessModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RaldeTro.Views
{
    /// <summary>
    /// RichTextBox
    /// </summary>
    public partial class TransRichTextBox : RichTextBox
    {
        #region Private函数

        #region 事件处理

        /// <summary>
        /// Order matters: paragraph edits and scheduled Undos are ignored first, the document is
        /// then marked dirty, and only user edits while appendTextStatus is DEFAULT reach the undo
        /// check and word bookkeeping.
        /// </summary>
        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInEditParag)
            {
                Logger.Debug("TextChanged is can't be triggered in editing paragraph.");
                return;
            }

            Logger.Debug("[TextChanged] start");
            if (isRedoing)
            {
                Logger.Debug("ShowText.Undo ing");
                return;
            }

            Logger.Debug($"[TextChanged] e.Changes.Count is {e.Changes.Count}");

            // 任何状态下 都需要切换颜色
            if (IsFocused && needChangeColor)
            {
                // Cleared at once so the window's colours are reset only on the first focused
                // edit.
                needChangeColor = false;
                window?.ClearColor(this);
            }

            //SHOWING或COMPLETE状态下继续输入或者编辑需要保存
            if (mStatus == Status.SHOWING || mStatus == Status.COMPLETE)
            {
                // Only edits made in SHOWING or COMPLETE mark the document for saving.
                if (e.Changes.Count > 0)
                {
                    isNeedSave = true;

                    window?.SetEditCardForFirst();
                }
            }
            if (appendTextStatus == AppendTextStatus.DEFAULT)
            {
                // 判断 撤销
                bool isRedo = CheckRedoWhenEdit(e);
                if (isRedo)
                {
                    isRedoing = true;
                    // The Undo runs later on the dispatcher; until it finishes isRedoing makes
                    // this handler ignore the changes it causes.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Undo();
                        isRedoing = false;
                    }), null);

                    return;
                }

                // Kept edits update finalElementLen and the caret word's length.
                UpdateFinalStrLen(e);
                UpdateWordInfo();
            }
        }
        /// <summary>
        /// Records the first button of the caret's paragraph as doRoleButton; scanning stops at the
        /// first inline that is not a UI container.
        /// </summary>
        private void SetRoleButton()
        {
            if (Selection == null)
            {
                Logger.Error("Selection is null");
                return;
            }
            //判断光标所在段落第一个角色是否与记录的相等
            TextPointer textPointerStart = Selection.Start;
            if (textPointerStart?.Paragraph?.Inlines != null)
            {
                foreach (var item in textPointerStart?.Paragraph?.Inlines)
                {
                    if (!(item is InlineUIContainer container))
                    {
                        return;
                    }
                    Button roleButton = container.Child as Button;
                    Button button = container.Child as Button;
                    if (roleButton != null && button != null)
                    {
                        doRoleButton = button;
                        return;
                    }
                }
            }
        }

        private void ShowTextSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (Selection == null)
            {
                Logger.Error("Selection is null");
                return;
            }

            // Read-only mode is recomputed on every selection change, before the status checks, so
            // it also applies during live transcription.
            IsReadOnly = IsInLocationNotAllowedEdit();

            isAllSelect = IsAllSelect();
            SetRoleButton();

            //在STATUS为TRANSING的时候，不做判断
            if (mStatus == Status.TRANSING)
            {
                Logger.Debug("ShowTextSelectionChanged mStatus is transing, return directly");
                return;
            }
            if (isInEditParag)
            {
                Logger.Debug("In editing paragraph, return directly.");
                return;
            }

            if (IsReadOnly)
            {
                Logger.Debug("[ShowTextSelectionChanged] Selection is in exception location.");
                return;
            }

            try
            {
                Logger.Debug("ShowTextSelectionChanged mStatus:" + mStatus);
                ShowHighLightSelect();
            }
            catch (System.Exception ex)
            {
                Logger.Debug("[ShowTextSelectionChanged]error:message:" + ex.Message);
            }
        }

        /// <summary>
        /// Finds the word under the caret, colours it, and in SHOWING plays its time range; a
        /// paragraph without words only reports the text before the caret to the window.
        /// </summary>
        private void ShowHighLightSelect()
        {
            int strLenStart = 0;
            int wordIndex = -1;
            bool isFindIndex = false;
            if (isRedoing || Selection == null)
            {
                Logger.Debug($"isRedoing = {isRedoing} or Selection is null!");
                return;
            }

            List<WordInfo> wordInfoList = GetWordInfoList((string)Selection.Start.Paragraph.Tag);
            if (wordInfoList == null)
            {
                Logger.Error("ShowTextSelectionChanged GetSelection WordInfoList failed");
                return;
            }
            if (wordInfoList.Count == 0)
            {
                // Paragraphs without word entries, such as typed ones, pass the text before the
                // caret to SetFirstSenterce.
                TextPointer _end = Selection.Start;
                TextPointer _start = Selection.Start.Paragraph.ElementStart;
                TextRange perTextRange = new TextRange(_start, _end);
                window.SetFirstSenterce(perTextRange.Text, true);

                Logger.Debug("ShowTextSelectionChanged mSelectionWordIndex: " + mWordIndex + " selectedParagraph.Name is:" + mParagraph.Name);

                return;
            }
            // strLenStart ends as the character offset of the found word, and mCharIndex as the
            // caret's offset inside it.
            isFindIndex = GetSelectionWordIndex(wordInfoList, ref strLenStart, ref wordIndex, ref mCharIndex);
            if (isFindIndex == false)
            {
                Logger.Error("ShowTextSelectionChanged GetWordIndex failed");
                return;
            }

            // On the first word the window gets the text up to that word's end.
            if (wordIndex == 0 && wordInfoList.Count > 0)
            {
                TextPointer start = Selection.Start.Paragraph.ElementStart;
                TextPointer end = start.GetPositionAtOffset(wordInfoList[wordIndex].strLen + strLenStart, LogicalDirection.Forward);
                TextRange perTextRange = new TextRange(start, end);
                window.SetFirstSenterce(perTextRange.Text, true);
            }

            if (mWordIndex != wordIndex || mParagraph != null)
            {
                mWordIndex = wordIndex;
                mParagraph = Selection.Start.Paragraph;
                if (mStatus == Status.SHOWING)
                {
                    HighLightSelectStr(Selection.Start.Paragraph, strLenStart, wordInfoList[mWordIndex].strLen, true);
                    // Playback is limited to the selected word's start and end time.
                    window.VideoPalyFront.ControlPlayback(wordInfoList[mWordIndex].startTime, wordInfoList[mWordIndex].endTime);
                    Logger.Debug("HighLightSelectStr mWordIndex:" + mWordIndex + " " + wordInfoList[mWordIndex].strLen + " " + wordInfoList[mWordIndex].startTime +
                        "selectedParagraph.Name :" + mParagraph.Name);
                }
            }
        }

        /// <summary>
        /// Finds the word containing the caret by comparing the text length before the caret with
        /// running word ends. With lengths 3 and 4 and 5 characters before the caret, word 1 is
        /// found with charIndex 2; a caret exactly at a word's end counts as inside that word.
        /// </summary>
        private bool GetSelectionWordIndex(List<WordInfo> wordInfoList, ref int strStart, ref int wordIndex, ref int charIndex)
        {
            TextPointer _end = Selection.Start;
            TextPointer _start = Selection.Start.Paragraph.ElementStart;
            TextPointer paragraphEnd = Selection.Start.Paragraph.ElementEnd;
            TextRange perTextRange = new TextRange(_start, _end);

            int textLen = perTextRange.Text.Length;

            for (int i = 0; i < wordInfoList.Count; i++)
            {
                int strLen = wordInfoList[i].strLen;
                int strEnd = strStart + strLen;
                if (textLen <= strEnd)
                {
                    Logger.Debug("find strLenTable mWordIndex: " + mWordIndex + " i: " + i);
                    wordIndex = i;
                    charIndex = textLen - strStart;
                    return true;
                }

                strStart = strEnd;
            }

            //当hightlight失败的时候，也需要记录第一个TAG的段落数，否则之后的图片显示会错
            window.SetFirstSenterce(perTextRange.Text, true);
            // A caret past all words returns false after the window has still been told the text
            // before it.
            return false;
        }

        /// <summary>
        /// Counts text symbols from the paragraph's start until the strStart+1-th and
        /// strStart+strLen-th characters, then colours that range; only playback-driven calls
        /// scroll the paragraph into view.
        /// </summary>
        private void HighLightSelectStr(Block paragraph, int strStart, int strLen, bool isCursorSelect)
        {
            int pos = 0;
            TextPointer selectionStartPointer = null;
            TextPointer selectionEndPointer = null;
            Logger.Debug("HighLightSelectStr:  strStart:" + strStart + " strLen:" + strLen);
            for (TextPointer it = paragraph.ElementStart;
                it != null && it.CompareTo(paragraph.ElementEnd) < 0;
                it = it.GetPositionAtOffset(1, LogicalDirection.Forward))
            {
                TextPointerContext context = it.GetPointerContext(LogicalDirection.Forward);
                if (context == TextPointerContext.Text)
                {
                    pos++;
                    if (pos == strStart + 1)
                    {
                        selectionStartPointer = it;
                        Logger.Debug("find selectionStartPointer: " + pos + " " + strStart + " " + strLen);
                    }
                    if (pos == strStart + strLen)
                    {
                        selectionEndPointer = it;
                        Logger.Debug("find selectionEndPointer: " + pos + " " + strStart + " " + strLen);
                        if (it.Paragraph != null && isCursorSelect == false)
                        {
                            it.Paragraph.BringIntoView();
                        }
                        break;
                    }
                }
            }
            // The handler is detached while colouring so formatting changes are not treated as
            // edits.
            TextChanged -= RichTextBox_TextChanged;
            window.ClearRichTextBoxColor();
            if (selectionStartPointer != null && selectionEndPointer != null)
            {
                // The end pointer sits before the last character, so one more position is added to
                // include it.
                mSelectionRange = new TextRange(selectionStartPointer, selectionEndPointer.GetPositionAtOffset(1, LogicalDirection.Forward));
                mSelectionRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A59F7")));
                Logger.Debug("HighLightSelectStr ApplyPropertyValue Blue start " + mSelectionRange.Text);
            }
            TextChanged += RichTextBox_TextChanged;
        }

        //更改以前对段落颜色的改变
        public void ClearSeletionRange()
        {
            // Resets the last highlighted range to black and forgets it.
            Logger.Debug("Enter to ClearSeletionRange");
            if (mSelectionRange != null)
            {
                mSelectionRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Black));
                mSelectionRange = null;
            }
        }


        private void ClearNewParagraphColor(TextRange textRange)
        {
            if (textRange != null)
            {
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Black));
            }
        }
        #endregion

        /// <summary>
        /// Returns true for edits that should be undone: a second block inside a table cell, typing
        /// in a role paragraph whose row has content, or during live transcription a change past
        /// the final text in the last paragraph. A role paragraph with blank content instead has
        /// its whole row and button removed.
        /// </summary>
        private bool CheckRedoWhenEdit(TextChangedEventArgs e)
        {
            Logger.Debug("CheckRedoWhenEdit begin " + e.Changes.Count);
            //只有焦点在RichTextbox时并且编辑final结果时，才撤销
            if (IsFocused == false)
            {
                return false;
            }
            try
            {
                int addedLength = finalElementLen; //最终结果的长度
                int paragraphOffset = 0; //最终结果起始位置
                TextPointer cursorPointer = Selection.Start;
                //先预判段落编辑 再判断角色字段 否则段落编辑可能动角色  略掉后续流程
                if (cursorPointer.Paragraph.Parent.GetType() == typeof(TableCell))
                {
                    TableCell cell = (TableCell)cursorPointer.Paragraph.Parent;
                    // More than one block in a cell means the edit split the paragraph inside the
                    // cell.
                    if (cell != null && cell.Blocks.Count > 1)
                    {
                        Logger.Debug("isNeedRedoWhenEdit tableCell.Blocks.Count " + cell.Blocks.Count);
                        return true;
                    }
                }

                //角色字段不换行
                if (cursorPointer.Paragraph.Name.Contains(APPEND_PARAGRAPH_NAME_TAG))
                {
                    // Casts assume the paragraph sits in a cell of a row of a table; any other
                    // layout throws and the catch returns false.
                    Table table = (Table)((TableRow)((TableCell)cursorPointer.Paragraph.Parent).Parent).Parent;
                    TableRow tableRow = (TableRow)((TableCell)cursorPointer.Paragraph.Parent).Parent;
                    if (String.IsNullOrWhiteSpace(
                        ((Run)((Paragraph)tableRow.Cells[1].Blocks.FirstBlock).Inlines.FirstInline).Text))
                    {
                        string roleName = ((((doRoleButton.Content as Border).Child as StackPanel).Children[0] as TextBlock).Text);

                        int indexOfRowsIndexList = 0;
                        int indexOfRowInRowGroups = 0;
                        // REMOVE_ROW keeps the removal from being processed as a user edit.
                        appendTextStatus = AppendTextStatus.REMOVE_ROW;
                        GetRemoveIndex(table, tableRow, ref indexOfRowsIndexList, ref indexOfRowInRowGroups);
                        RemoveRow(table, tableRow, indexOfRowsIndexList);
                        RemoveRoleButton(roleInfoDict, doRoleButton);
                        appendTextStatus = AppendTextStatus.DEFAULT;//重新置为初始状态，以便上面Remove操作后还能进行流程
                    }
                    else
                    {
                        return true;
                    }
                }

                // Only the current append target is protected from here on.
                if (cursorPointer.Paragraph != lastWordParagraph)
                {
                    return false;
                }
                paragraphOffset = Document.ContentStart.GetOffsetToPosition(cursorPointer.Paragraph.ElementStart);
                if (mStatus == Status.TRANSING)
                {
                    foreach (var change in e.Changes)
                    {
                        Logger.Debug("ShowText_TextChanged " + isRedoing + " " + appendTextStatus + " addLength:" + change.AddedLength +
                           " RemovedLength:" + change.RemovedLength + " Offset:" + change.Offset + " paragraphOffset:" +
                           paragraphOffset + " final:" + finalElementLen);
                        // Offsets are made relative to the paragraph: with paragraph offset 100
                        // and finalElementLen 20, a change at 125 is 25 past the start and beyond
                        // the final text, so it is undone.
                        if (change.Offset - paragraphOffset > addedLength)
                        {
                            return true;
                        }
                        if (change.RemovedLength > 0)
                        {
                            if ((change.Offset + change.RemovedLength) - paragraphOffset > addedLength)
                            {
                                return true;
                            }
                        }
                        if (change.AddedLength > 0)
                        {
                            addedLength += change.AddedLength;
                        }
                        if (change.RemovedLength > 0)
                        {
                            addedLength -= change.RemovedLength;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Debug("[CheckRedoWhenEdit]error:message:" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// indexOfRowsIndexList ends as the block index of the table, matching RowsIndex.Index, and
        /// indexOfRowInRowGroups as the row's visible position.
        /// </summary>
        private void GetRemoveIndex(Table table, TableRow tableRow, ref int indexOfRowsIndexList, ref int indexOfRowInRowGroups)
        {
            //获取删除
            try
            {
                foreach (var block in Document.Blocks)
                {
                    if (block is Table && ((Table)block) != null && block == table)
                    {
                        indexOfRowInRowGroups = 0;
                        foreach (var row in (((Table)block))?.RowGroups[0]?.Rows)
                        {
                            if (row == tableRow)
                                return;
                            indexOfRowInRowGroups++;
                        }
                    }
                    indexOfRowsIndexList++;
                }

            }
            catch (System.Exception e)
            {
                Logger.Debug("[CheckRedoWhenEdit]error:message:" + e.Message);
            }
        }

        //移除段落修改中角色的remove结果
        private void RemoveRow(Table table, TableRow row, int indexOfRowsIndex)
        {
            // Removes the row from the entry with the given block index, if any, then from the
            // visible table's first row group.
            try
            {
                if (rowsIndexList.Count != 0)
                {
                    RowsIndex rowsIndex = rowsIndexList.FirstOrDefault(a => a.Index == indexOfRowsIndex);
                    rowsIndex?.Rows.Remove(row);
                }
                table.RowGroups[0]?.Rows.Remove(row);
            }
            catch (System.Exception e)
            {
                Logger.Debug("[RemoveRow]error:message:" + e.Message);
            }
        }

        /// <summary>
        /// Removes the last inline of the append target only when its tag marks it as temporary
        /// text; returns whether it did.
        /// </summary>
        private bool RemoveLastRun()
        {
            Logger.Debug("Enter RemoveLastRun");
            if (lastWordParagraph == null)
            {
                Logger.Error("lastWordParagraph == null");
                return false;
            }
            InlineCollection lastInlines = lastWordParagraph.Inlines;
            Inline lastInLine = null;
            foreach (Inline line in lastInlines)
            {
                lastInLine = line;
            }

            if (lastInLine == null)
            {
                Logger.Error("lastInLine == null");
                return false;
            }
            if (lastInLine != null)
            {
                if (lastInLine.Tag == null)
                {
                    Logger.Error("lastInLine.Tag == null, name: " + lastInLine.Name);
                    return false;
                }
                if (lastInLine.Tag.ToString() == APPEND_TEXT_TMP_TAG)
                {
                    appendTextStatus = AppendTextStatus.REMOVE_TMP;
                    lastInlines.Remove(lastInLine);
                    appendTextStatus = AppendTextStatus.DEFAULT;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the last word entry of the append target.
        /// </summary>
        private void RemoveLastWordInfo()
        {
            List<WordInfo> wordInfoList = GetWordInfoList((string)lastWordParagraph.Tag);
            wordInfoList.RemoveAt(wordInfoList.Count - 1);
            UpdateWordInfoTag(lastWordParagraph, wordInfoList);
        }

        /// <summary>
        /// Entry point for live results: marks live transcription, starts a new row when the
        /// speaker changes, appends final text with timestamps shifted by mStartDuration and keeps
        /// the view at the bottom if it was there.
        /// </summary>
        public void AppendText(string result, string asrType, string speaker, string startSpeech, string endSpeech)
        {
            Logger.Debug("AppendText result is : " + result + " asrType is : " + asrType +
                " speaker is : " + speaker + " startSpeech is : " + startSpeech + " endSpeech is : " + endSpeech);
            // The status is set even for results that are dropped below.
            mStatus = Status.TRANSING;

            // Measured before any content is added, so new rows do not change the answer.
            var IsAtBottom = IsScrollAtBottom();

            //当说话人是-1时，直接return
            if (!string.IsNullOrEmpty(speaker) && string.Equals(speaker, "-1"))
            {
                Logger.Error("[AppendText] the speaker is -1, return directly");
                return;
            }

            // A blank speaker counts as speaker "1".
            if (string.IsNullOrWhiteSpace(speaker))
            {
                speaker = "1";
            }

            //只有说话人发生变化时，才更新Speaker
            if (lastSpeaker != speaker || !ExistLastParagraph())
            {
                // Earlier runs go back to black before a new row starts.
                SetWordColor();
                AppendRow(speaker);
                lastSpeaker = speaker;
            }
            int startTime = GetTime(startSpeech);
            int endTime = GetTime(endSpeech);
            // Results of any other type add no text.
            if (asrType == ASR_TYPE_FINAL)
            {
                SetWordColor();
                Logger.Debug("Current paragraph is final");
                AppendFinalText(result, startTime, endTime);
            }
            
            // The view follows new text only when the user had not scrolled away.
            if (IsAtBottom)
            {
                window.RichTextBoxScroll.ScrollToEnd();
            }
            
        }

        /// <summary>
        /// With vertical offset 900, viewport 100 and extent 1000, 900 plus 101 reaches 1000, so
        /// the view counts as at the bottom.
        /// </summary>
        private bool IsScrollAtBottom ()
        {
            if (window == null)
            {
                Logger.Debug("Current window is null");
                return false;
            }

            if (window.RichTextBoxScroll == null)
            {
                Logger.Debug("RichTextBoxScroll is null");
                return false;
            }

            double verticalOffset = window.RichTextBoxScroll.VerticalOffset;
            double extentHeight = window.RichTextBoxScroll.ExtentHeight;
            double viewportHeight = window.RichTextBoxScroll.ViewportHeight;

            return (verticalOffset + viewportHeight * bottomThreshold) >= extentHeight;
        }
        /// <summary>
        /// Resets to black every run of the append target whose foreground has a nonzero red
        /// component.
        /// </summary>
        private void SetWordColor()
        {
            try
            {
                InlineCollection inlineCollection = lastWordParagraph?.Inlines;
                if (inlineCollection != null)
                {
                    foreach (Inline item in inlineCollection)
                    {
                        if (item is Run)
                        {
                            SolidColorBrush color = (SolidColorBrush)(((Run)item).Foreground);
                            if (color.Color.R != 0)
                            {
                                ((Run)item).Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Debug("[SetWordColor]error:message:" + e.Message + "StackTrace:" + e.StackTrace);
            }
        }

        private void AppendFinalText(string result, int startTime, int endTime)
        {
            Logger.Debug("Enter AppendFinalText");
            // Trimmed text is used for both the run and the word length.
            string textToBeAppend = result.Trim(); //任何特殊格式的标点或者符号 也传回来了 所以此处需要去掉结果前后空格
           
            // The window receives the untrimmed result.
            window.SetFirstSenterce(result, false);

            Run run = new Run()
            {
                Text = textToBeAppend,
                FontSize = 14,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
            };
            // APPEND_FINAL keeps the run insertion out of the edit handling.
            appendTextStatus = AppendTextStatus.APPEND_FINAL;

            //修复清空后角色栏出现行间距问题
            lastWordParagraph.LineHeight = 24;
            lastWordParagraph.Inlines.Add(run);
            appendTextStatus = AppendTextStatus.DEFAULT;
            TextPointer _end = run.ElementEnd;
            TextRange perTextRange = new TextRange(lastWordParagraph.ElementStart, _end);
            // finalElementLen marks where the appended final text ends, counted in symbols from
            // the paragraph's start.
            finalElementLen = lastWordParagraph.ElementStart.GetOffsetToPosition(_end);

            int strLen = textToBeAppend.Length;
            // Each final result adds one word entry, for example " hello " adds "5:start:end".
            List<WordInfo> wordInfoList = GetWordInfoList((string)lastWordParagraph.Tag);
            WordInfo wordInfo = new WordInfo(strLen, startTime, endTime);
            wordInfoList.Add(wordInfo);
            UpdateWordInfoTag(lastWordParagraph, wordInfoList);
            Logger.Debug("End to AppendFinalText");
        }

        /// <summary>
        /// Builds the role button content as Border, StackPanel, TextBlock and arrow Path; other
        /// methods read the name from the TextBlock at index 0 and recolour the Path at index 1.
        /// </summary>
        public void GetRoleBorder (Button roleButton, string text, int color)
        {
            // The colour index wraps around the palette; with 8 colours, index 10 uses colour 2.
            int newColor = color % Int2ColorConverter.userColors.Count;

            // The background uses the role colour at alpha 26, the text and arrow the same colour
            // opaque.
            Border roleBorder = new Border()
            {
                Background = new SolidColorBrush(Color.FromArgb(26, Int2ColorConverter.userColors[newColor].R, Int2ColorConverter.userColors[newColor].G, Int2ColorConverter.userColors[newColor].B)),
                CornerRadius = new CornerRadius(4),
                Width=72
            };

            StackPanel roleStackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            TextBlock roleTextBlock = new TextBlock()
            {
                MaxWidth = 56,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 16,
                Margin = new Thickness(4, 6, 0, 4),
                FontSize = 10,
                Foreground =new SolidColorBrush(Color.FromRgb(Int2ColorConverter.userColors[newColor].R, Int2ColorConverter.userColors[newColor].G, Int2ColorConverter.userColors[newColor].B)),
                Text = text,
            };

            Path arrowShape = new Path()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, -2, 4, 0),
                Fill = new SolidColorBrush(Color.FromRgb(Int2ColorConverter.userColors[newColor].R, Int2ColorConverter.userColors[newColor].G, Int2ColorConverter.userColors[newColor].B)),
                Data = (Geometry)FindResource("ArrowDataGeometry")
            };

            roleStackPanel.Children.Add(roleTextBlock);
            roleStackPanel.Children.Add(arrowShape);

            roleBorder.Child = roleStackPanel;

            roleButton.Content = roleBorder;
            SetButtonEvent(roleButton);

            // Buttons are counted per role only in multi-speaker mode.
            if (!lastIsSingle)
            {
                AddRoleButton(roleInfoDict, roleButton);
            }
        }
        // 原因：具有超过2个以上的User，修改speaker的语义不应该仅仅只是修改第一个
        public void ModifyRoleName(string newName, int color, bool isAllModify, string oldName)
        {
            // Renames and recolours either the window's current role button alone or every button
            // registered under oldName.
            Logger.Debug("ModifyRoleName Start，name is : " + newName + " color index is : " + color);
            // 此处取余是为了兼容色板数量
            int newColor = color % Int2ColorConverter.userColors.Count;

            if (!isAllModify)
            {
                Logger.Debug("Not Modify all roles");
                ChangeButtonData(window.roleButton, newColor, oldName, newName);
            }
            else
            {
                if (isAllModify && roleInfoDict.GetValue(oldName, out HashSet<Button> buttonSet))
                {
                    Logger.Debug("Modify all roles");
                    // The set is copied first because ChangeButtonData removes and re-adds buttons
                    // in the same dictionary.
                    foreach (Button button in buttonSet.ToList())
                    {
                        ChangeButtonData(button, newColor, oldName, newName);
                    }
                }
            }
            Logger.Debug("ModifyRoleName End");
        }

        /// <summary>
        /// The button leaves its old name's set before the new name is written, then joins the set
        /// of the new name; an emptied old set makes the window drop the old role.
        /// </summary>
        private void ChangeButtonData(Button roleButton, int numColor, string oldName, string newName)
        {
            RemoveRoleButton(roleInfoDict, roleButton);

            Logger.Debug("Enter ChangeButtonData");
            ((((roleButton.Content as Border).Child as StackPanel).Children[0] as TextBlock).Text) = newName;

            (roleButton.Content as Border).Background = new SolidColorBrush(Color.FromArgb((byte)26, Int2ColorConverter.userColors[numColor].R, Int2ColorConverter.userColors[numColor].G, Int2ColorConverter.userColors[numColor].B));

            ((((roleButton.Content as Border).Child as StackPanel).Children[0] as TextBlock).Foreground) = 
                new SolidColorBrush(Color.FromRgb(Int2ColorConverter.userColors[numColor].R, Int2ColorConverter.userColors[numColor].G, Int2ColorConverter.userColors[numColor].B));
            ((((roleButton.Content as Border).Child as StackPanel).Children[1] as Path).Fill) = 
                new SolidColorBrush(Color.FromRgb(Int2ColorConverter.userColors[numColor].R, Int2ColorConverter.userColors[numColor].G, Int2ColorConverter.userColors[numColor].B));

            AddRoleButton(roleInfoDict, roleButton);
        }

        /// <summary>
        /// Starts a row for a new speaker; the name comes from a resource pattern filled with the
        /// speaker number and is then replaced by any rename recorded in window.changeAllRoles.
        /// </summary>
        private void AppendRow(string speaker)
        {
            Logger.Debug("AppendRow:" + speaker);
            // APPEND_ROW keeps these changes out of the edit handling.
            appendTextStatus = AppendTextStatus.APPEND_ROW;
            // 自有语音转写
            string roleName = String.Format(UITools.GetResourceValue("AVB_MESSAGE_TIPS_ROLE").ToString(), speaker);
            if (window.changeAllRoles.ContainsKey(roleName))
            {
                Logger.Debug("AppendRow exit key:" + roleName);
                roleName = window.changeAllRoles[roleName];
                Logger.Debug("AppendRow exit key value:" + roleName);
            }
            Button button = new Button();
            int colorId = window.GetOrCreateRole(roleName, true, 0);
            //第一行不插table 直接在已有行显示
            if (string.IsNullOrWhiteSpace(lastSpeaker) && lastUserNameParagraph != null)
            {
                // Before any speaker is seen, an existing role paragraph is reused and only its
                // button replaced.
                Logger.Debug("lastSpeaker is null");
                lastUserNameParagraph.Inlines.Clear();
                GetRoleBorder(button, roleName, colorId);
                lastUserNameParagraph.Inlines.Add(button);
                lastRoleButton = button;
                appendTextStatus = AppendTextStatus.DEFAULT;
                return;
            }
            //1、Check上一个段落，若没有数据依然为空，则删除上一个
            if (lastTableRow != null)
            {
                // A previous row that never received text is removed with its button before the
                // new row is added.
                Logger.Debug("lastTable Row is not null");
                TextRange lastTextRange = new TextRange(lastWordParagraph.ContentStart, lastWordParagraph.ContentEnd);
                if (lastTextRange.Text.Length == 0)
                {
                    Logger.Debug("last table row is not null and text is empty need remove it");
                    if (!lastIsSingle)
                    {
                        RemoveRoleButtonInTableRow(lastTableRow);
                    }

                    // RemoveNullRowRole runs after the row removal, on the old role paragraph's
                    // inlines.
                    tableRowGroup.Rows.Remove(lastTableRow);
                    RemoveNullRowRole(lastUserNameParagraph?.Inlines);
                    lastTableRow = null;
                    lastRoleButton = null;
                }
            }

            //2、 创建新行对象
            TableRow tableRow = new TableRow();
            //2.1、UserCell
            Paragraph userTextPar = new Paragraph();
            GetRoleBorder(button, roleName, colorId);
            userTextPar.Inlines.Add(button);
            lastRoleButton = button;

            // One timestamp suffix names both paragraphs of the row.
            string suffix = GetSuffixOfNewTableRow();
            userTextPar.Name = APPEND_PARAGRAPH_NAME_TAG + suffix;

            //2.2 Content
            Paragraph contentTextPar = new Paragraph
            {
                Name = APPEND_PARAGRAPH_WORD_TAG + suffix
            };
            // The role cell cannot take focus.
            TableCell userCell = new TableCell(userTextPar)
            {
                Focusable = false
            };
            TableCell contentCell = new TableCell(contentTextPar)
            {
                Padding = new Thickness(20, 4, 0, 20)
            };

            tableRow.Cells.Add(userCell);
            tableRow.Cells.Add(contentCell);

            //3、将行对象添加到TableRows中
            tableRowGroup.Rows.Add(tableRow);

            //4、存储字段
            lastTableRow = tableRow;
            lastUserNameParagraph = userTextPar;
            lastWordParagraph = contentTextPar;
            appendTextStatus = AppendTextStatus.DEFAULT;
            Logger.Debug("AppenRow is End");
        }

        /// <summary>
        /// Unregisters every button found among the inlines; inlines without a button pass null.
        /// </summary>
        private void RemoveNullRowRole(InlineCollection inlines)
        {
            Logger.Debug("Enter to RemoveNullRowRole inlines count is : " + inlines.Count);
            foreach (var inline in inlines)
            {
                Button button = (Button)(inline as InlineUIContainer)?.Child;
                RemoveRoleButton(roleInfoDict, button);
            }
        }

        // 开始显示文本
        public void StartTextTrans(bool mode)
        {
            // Replaces the document with one empty table on the UI thread and resets all append
            // and caret state, so the next AppendText starts the first row.
            Logger.Debug("StartTextTrans");

            Dispatcher.Invoke(new Action(() =>
            {
                // CLEAR_TABLE keeps the clearing out of the edit handling.
                appendTextStatus = AppendTextStatus.CLEAR_TABLE;
                Document.Blocks.Clear(); //清除原有的paragrah
                rowsIndexList = new List<RowsIndex>();
                AddDocumentTable(mode);
                appendTextStatus = AppendTextStatus.DEFAULT;
            }));
            // These resets run on the calling thread after the dispatcher work has finished.
            finalElementLen = 0;
            isRedoing = false;
            lastTableRow = null;
            lastUserNameParagraph = null;
            lastRoleButton = null;
            lastWordParagraph = null;
            lastSpeaker = null;
            mStatus = Status.TRANSING;
            mWordIndex = -1;
            mParagraph = null;
        }
        /// <summary>
        /// Ends live display. Non-empty middleText replaces the last word's text timing with a
        /// final run, or is added as a new final result when nothing has been shown or the last
        /// paragraph has no words yet. Then the data rows are built and the document is
        /// force-saved.
        /// </summary>
        public void StopShowText(string middleText = "")
        {
            if (!String.IsNullOrWhiteSpace(middleText))
            {
                if (lastWordParagraph == null)
                {
                    // With nothing shown yet, the text becomes a final result from speaker "1"
                    // timed 0 to 1000.
                    AppendText(middleText, "final", "", "0", "1000");
                }
                else
                {
                    List<WordInfo> wordInfoList = GetWordInfoList((string)lastWordParagraph.Tag);
                    if (wordInfoList.Count > 0)
                    {
                        // The last word entry is dropped and the text is appended with that
                        // entry's times.
                        WordInfo lastWordInfo = wordInfoList.ElementAt(wordInfoList.Count - 1);
                        wordInfoList.RemoveAt(wordInfoList.Count - 1);
                        UpdateWordInfoTag(lastWordParagraph, wordInfoList);
                        AppendFinalText(middleText, lastWordInfo.startTime, lastWordInfo.endTime);
                    }
                    else
                    {
                        // Without words the text gets the times 0 and 1000 shifted by
                        // mStartDuration.
                        AppendFinalText(middleText, GetTime("0"), GetTime("1000"));
                    }
                }
            }

            Logger.Debug("Current mId is : " + mId);
            Logger.Debug("Current mFile path is : " + mFilePath);
            // Live transcription keeps no data list, so one is built before saving.
            UpdateRowsIndexInData();
            // The forced save ignores isCanSave.
            SaveDocumentSync(true);
            mStatus = Status.SHOWING;
        }

        public void SetChangeModeLangText(string text, int mode)
        {
            // Adds a dashed divider with a centred label, then a new table that receives all later
            // rows.
            BlockUIContainer blockUI = new BlockUIContainer()
            {
                Padding = new Thickness(0, 10, 0, 10)
            };

            Rectangle rectangle = new Rectangle()
            {
                Stroke = new SolidColorBrush(Color.FromArgb(66, 0, 0, 0)),
                StrokeDashArray = new DoubleCollection { 4, 4 }
            };
            VisualBrush firstBrush = new VisualBrush()
            {
                Visual = rectangle
            };
            Border borderShow = new Border()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Height = 4
            };

            rectangle.Height = borderShow.Height;
            // The divider's width is taken from the box's width at the time of the call.
            rectangle.Width = ActualWidth;
            borderShow.BorderBrush = firstBrush;

            // Negative vertical margins centre the label on the line, and the white background
            // hides the line behind it.
            TextBlock textBlock = new TextBlock()
            {
                Margin = new Thickness(0, -10, 0, -10),
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = Brushes.White//需要添加底色 将分割线部分隔开
            };

            borderShow.Child = textBlock;
            textBlock.Text = text;
            blockUI.Child = borderShow;

            Document.Blocks.Add(blockUI);

            // A positive mode selects a multi-speaker table.
            AddDocumentTable(mode > 0);

            window.SetScrollPosition();
        }

        private void AddDocumentTable(bool mode)
        {
            // A multi-speaker table gets a star-sized role column, a single-speaker one a
            // zero-pixel role column, which LoadDetailDoc later reads as the single-mode marker.
            Table tableShow = new Table()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                CellSpacing = 0,
                Tag = mode ? "Multi" : "Single"
            };
            if (mode)
            {
                tableShow.Columns.Add(new TableColumn() {Width = new GridLength(1, GridUnitType.Star) });
                lastIsSingle = false;
            }
            else
            {
                tableShow.Columns.Add(new TableColumn() { Width = new GridLength(0, GridUnitType.Pixel) });
                lastIsSingle = true;
            }

            // The content column takes ten star shares.
            tableShow.Columns.Add(new TableColumn() {Width = new GridLength(10, GridUnitType.Star) });
            tableRowGroup = new TableRowGroup();

            tableShow.RowGroups.Add(tableRowGroup);

            Document.Blocks.Add(tableShow);
            // Clearing lastSpeaker makes the next AppendText start a row in this table.
            lastSpeaker = null;
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public void Dispose()
        {
            // Detaches the paste handler and stops the autosave timer.
            Logger.Debug("TransRichTextBox Dispose");
            DataObject.RemovePastingHandler(this, OnPaste);
            
            saveTimer.Dispose();
        }
        #endregion
    }
}
