// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// one live recognition result (a partial or final sentence, or a summary).
namespace SmartAudioModelWraper
{
    public class RecognizeResultW
    {
        private readonly string result;
        private readonly string translatedResult;
        private readonly bool isFinal;
        private readonly bool isLast;
        private readonly long sentenceId;
        private readonly string speaker;
        private readonly long startMs;
        private readonly long endMs;

        internal RecognizeResultW(string result, string translatedResult, bool isFinal, bool isLast,
            long sentenceId, string speaker, long startMs, long endMs)
        {
            this.result = result;
            this.translatedResult = translatedResult;
            this.isFinal = isFinal;
            this.isLast = isLast;
            this.sentenceId = sentenceId;
            this.speaker = speaker;
            this.startMs = startMs;
            this.endMs = endMs;
        }

        public string GetResult()
        {
            return result;
        }

        public string GetTranslatedResult()
        {
            return translatedResult;
        }

        /// <summary>
        /// "final" for a finished sentence, "partial" while it is still growing.
        /// </summary>
        public string GetAsrType()
        {
            return isFinal ? "final" : "partial";
        }

        public string GetSpeaker()
        {
            return speaker;
        }

        /// <summary>
        /// Milliseconds of captured audio before the sentence began.
        /// </summary>
        public string GetStartSpeech()
        {
            return startMs.ToString();
        }

        public string GetEndSpeech()
        {
            return endMs.ToString();
        }

        public long GetSentenceId()
        {
            return sentenceId;
        }

        public bool IsFinal()
        {
            return isFinal;
        }

        public bool IsLast()
        {
            return isLast;
        }
    }
}
