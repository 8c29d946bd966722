// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// one offline (file) recognition result: an upload or a transcription completed.
namespace SmartAudioModelWraper
{
    public class OfflineResultW
    {
        private readonly string result;
        private readonly bool uploadCompleted;
        private readonly bool transCompleted;

        internal OfflineResultW(string result, bool uploadCompleted, bool transCompleted)
        {
            this.result = result;
            this.uploadCompleted = uploadCompleted;
            this.transCompleted = transCompleted;
        }

        /// <summary>
        /// Upload: "&lt;id&gt;{...}". Transcription: "&lt;json&gt;:&lt;id&gt;", the JSON ending in "}]}".
        /// </summary>
        public string GetResult()
        {
            return result;
        }

        public bool IsUploadCompleted()
        {
            return uploadCompleted;
        }

        public bool IsTransCompleted()
        {
            return transCompleted;
        }
    }
}
