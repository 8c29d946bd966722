using System;
using System.Windows;

namespace RaldeTro.DataProcessModel
{
    /// <summary>
    /// 实时转写的最终结果：按到达顺序排入界面线程的队列，再交给当前 TransRichTextBox 的 AppendText 生成行。
    /// </summary>
    public class RealTimeAsrDataProcess
    {
        public delegate void AppendTextHandler(string result, string asrType, string speaker, string startSpeech, string endSpeech);

        private static readonly object instanceLock = new object();
        private static RealTimeAsrDataProcess instance = null;
        private AppendTextHandler appendTextHandler;

        public static RealTimeAsrDataProcess GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new RealTimeAsrDataProcess();
                }
            }
            return instance;
        }

        /// <summary>
        /// The last text box created receives the results; each new box replaces the handler.
        /// </summary>
        public void SetAppendTextHandler(AppendTextHandler handler)
        {
            appendTextHandler = handler;
        }

        /// <summary>
        /// Called from the recognizer's thread; the handler runs later on the UI thread.
        /// </summary>
        public void ProductRecongizeInfoToList(string result, string asrType, string speaker, string startSpeech, string endSpeech)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                appendTextHandler?.Invoke(result, asrType, speaker, startSpeech, endSpeech);
            }));
        }
    }
}
