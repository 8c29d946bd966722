using Microsoft.Win32;

namespace RaldeTro.Common
{
    /// <summary>
    /// Reads the mode that BusinessMgr records in HKCU\SOFTWARE\Galvorio\PCManager\SmartAudio.
    /// </summary>
    public class GetRegKeyValue
    {
        /// <summary>
        /// Before any mode has run there is no value; the audio key then opens the meeting
        /// transcription, the app's home mode.
        /// </summary>
        private const string DEFAULT_MODEL = "TranscriptionModel";

        /// <summary>
        /// "InputModel", "SubtitleModel" or "TranscriptionModel".
        /// </summary>
        public string GetRecentUse()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Galvorio\PCManager\SmartAudio"))
            {
                string currentModel = key?.GetValue("currentModel") as string;
                Logger.Debug("[GetRegKeyValue]recent use: " + currentModel);
                return string.IsNullOrEmpty(currentModel) ? DEFAULT_MODEL : currentModel;
            }
        }
    }
}
