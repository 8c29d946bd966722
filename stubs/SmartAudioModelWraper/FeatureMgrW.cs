// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// product flags read from the settings file (Engine.Setting); a missing key is false.
namespace SmartAudioModelWraper
{
    public static class FeatureMgrW
    {
        public static bool IsSupportSmartAudio()
        {
            return Engine.Flag("IsSupportSmartAudio");
        }

        public static bool IsBetaVision()
        {
            return Engine.Flag("IsBetaVision");
        }

        public static bool IsOldProduct()
        {
            return Engine.Flag("IsOldProduct");
        }

        public static bool IsSupportSummary()
        {
            return Engine.Flag("IsSupportSummary");
        }

        public static bool IsUnSupportAIMinutes()
        {
            return Engine.Flag("IsUnSupportAIMinutes");
        }

        public static bool IsWindows11System()
        {
            return Engine.Flag("IsWindows11System");
        }
    }
}
