// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// recognition parameters handed to AudioRecEngineW.
namespace SmartAudioModelWraper
{
    public class AudioRecParamsW
    {
        internal bool isTranslate;
        internal string srcLan = "";
        internal string targetLan = "";
        internal AudioCaptureSrcW captureSrc = AudioCaptureSrcW.MIC;
        internal AudioModelW audioModel = AudioModelW.AUDIO_RT;
        internal bool multiPersonMode;
        internal string filePath = "";

        public void SetIsTranslate(bool isTranslate)
        {
            this.isTranslate = isTranslate;
        }

        public void SetSrcLan(string srcLang)
        {
            srcLan = srcLang;
        }

        public void SetTargetLan(string desLang)
        {
            targetLan = desLang;
        }

        public void SetCaptureSrc(AudioCaptureSrcW mode)
        {
            captureSrc = mode;
        }

        public void SetAudioModel(AudioModelW model)
        {
            audioModel = model;
        }

        /// <summary>
        /// Account, experience plan and process mode matter only to the real engine's server and
        /// audio front end; the stand-in keeps none of them.
        /// </summary>
        public void SetUserId(string userId)
        {
        }

        public void SetMultiPersonMode(bool multiPersonMode)
        {
            this.multiPersonMode = multiPersonMode;
        }

        public void SetExperiencePlan(bool isPlan)
        {
        }

        public void SetAudioProcessMode(AudioProcessModeW mode)
        {
        }

        /// <summary>
        /// Summary input: a transcript file, or (as the app hands it) the transcript text itself.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            this.filePath = filePath;
        }

        public string GetSrcLan()
        {
            return srcLan;
        }

        public string GetTargetLan()
        {
            return targetLan;
        }

        public AudioCaptureSrcW GetCaptureSrc()
        {
            return captureSrc;
        }
    }
}
