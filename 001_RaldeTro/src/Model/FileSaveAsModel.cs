/*
 * Collects recognised sentences and the sentence still being recognised into one shared static
 * Document, then saves them to a text file on request. WriteInText and WriteCurrentText feed that
 * document, and ReSetDoc clears its list. OutputFile takes the text id at click time and queues a
 * save dialog on the UI dispatcher. It then picks a trailing sentence, strips its leading
 * punctuation and writes it after the earlier lines. The outcome goes to DataReporter.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using RaldeTro.Common;
using System.Windows;

namespace RaldeTro.Model
{
    class FileSaveAsModel
    {
        // 存储另存为文本内容
        private static Document document = new Document();

        /// <summary>
        /// Trailing sentence chosen by OutputFile; it is static, so every save overwrites it.
        /// </summary>
        private static string final;

        // 写入文件中
        private static int WriteInFile(string path, int LineCount, string finalText, out SaveErrorCode saveErrorCode)
        {
            StreamWriter writeText = null;

            try
            {
                // The StreamWriter constructor creates the file or overwrites an existing one at
                // the chosen path.
                writeText = new StreamWriter(path);
                for (int i = 0; i < LineCount; i++)
                {
                    // 将句子分行写入文件
                    writeText.WriteLine(document.GetDocument()[i]);
                }
                // The trailing text is skipped when it is empty or repeats the last written line;
                // the LineCount check keeps index -1 from being read. With LineCount 3, a final
                // text equal to line [2] is not written twice.
                if ((finalText != string.Empty) && (LineCount <= 0 || finalText != document.GetDocument()[LineCount - 1]))
                {
                    writeText.WriteLine(finalText);
                }
            }
            catch (ObjectDisposedException e)
            {
                saveErrorCode = SaveErrorCode.SAVE_ERROR_OBJECT_DISPOSE;
                return e.HResult;
            }
            catch (IOException e)
            {
                saveErrorCode = SaveErrorCode.SAVE_ERROR_IO;
                return e.HResult;
            }
            catch (Exception e)
            {
                saveErrorCode = SaveErrorCode.SAVE_ERROR_OTHER;
                return e.HResult;
            }
            finally
            {
                // Runs on success and after every caught error, so buffered lines are flushed and
                // the file handle is released.
                if (writeText != null)
                {
                    writeText.Close();
                }
            }
            // Reached only when no exception was caught; failures have already returned the
            // exception's HResult.
            saveErrorCode = SaveErrorCode.SAVE_SUCCESS;
            return 0;
        }

        // 对外的接口，执行Save As操作
        public static void OutputFile(string currentDisplaySentence, long currentDisplayId)
        {
            // Snapshot taken before the dialog opens, because recognition can keep adding
            // sentences while the dialog is shown; the value is later used as the number of lines
            // to write.
            int beforeSaveId = document.GetTextId();
            Logger.Debug("[FileSaveAsModel]Click Button TexeId is: " + beforeSaveId);
            // Queued on the UI dispatcher so the click handler returns at once; the dialog needs
            // that STA thread, and the write happens here too.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 创建 "另存为" 文件对话框
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.FileName = "Subtitles_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // 设置保存的文件类型
                dialog.Filter = "Text File (*.txt)|*.txt";
                // 显示保存文件对话框
                if (dialog.ShowDialog() == true)
                {
                    document.FilePath = dialog.FileName;
                    document.FileName = dialog.SafeFileName;
                    Logger.Debug("[FileSaveAsModel]Save Txt TexeId is: " + document.GetTextId());
                    // 如果另存为前文本没有发生变化以及没有结尾，则直接取最后一句话
                    if (beforeSaveId < document.GetTextId())
                    {
                        // The id grew during the dialog, so the first sentence finished after the
                        // click is used: with 4 at click and 6 now, index 4 is taken.
                        final = document.GetDocument()[beforeSaveId];
                    }
                    else if (document.GetCurrentText() != string.Empty)
                    {
                        final = document.GetCurrentText();
                    }
                    else
                    {
                        final = currentDisplaySentence;
                    }
                    string head;
                    // 去除标点符号
                    document.CutHeadPunctuation(final, out head, out final);
                    SaveErrorCode saveErrorCode;
                    // Status is 0 on success or the HResult of the caught exception.
                    int status = WriteInFile(dialog.FileName, beforeSaveId, final, out saveErrorCode);
                    DataReporter.OnSaveAsStop(status, saveErrorCode);
                }
                else
                {
                    // A cancelled dialog is reported with status 0 and the user-cancel code.
                    DataReporter.OnSaveAsStop(0, SaveErrorCode.SAVE_ERROR_USER_CANCEL);
                }
            }));
        }

        // 接收识别后的内容
        public static void WriteInText(string str, long id)
        {
            document.SetList(str, id);
        }

        // 接收正在识别的文本
        public static void WriteCurrentText(string str)
        {
            document.SetCurrentText(str);
        }

        public static void ReSetDoc()
        {
            document.ClearList();
        }
    }
}
