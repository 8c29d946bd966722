// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// the engine's enums (values are the stand-in's own).
namespace SmartAudioModelWraper
{
    public enum AudioCaptureSrcW
    {
        MIC = 0,
        LOOPBACK = 1,
        SOURCE_MIC_ID = MIC,
        SOURCE_SPEAKER_ID = LOOPBACK
    }

    public enum AudioModelW
    {
        AUDIO_RT = 0,
        MODE_LARGE = 1
    }

    public enum AudioProcessModeW
    {
        AUDIO_PROCESS_MODE_SINGLE_CHANNEL = 0
    }
}
