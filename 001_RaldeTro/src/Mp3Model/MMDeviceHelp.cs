using System.Reflection;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace RaldeTro.Mp3Model
{
    /// <summary>
    /// 播放设备的格式信息。
    /// </summary>
    public class ZJWaveFormat
    {
        public int ChannelCount { get; set; }
    }

    /// <summary>
    /// 默认播放设备（内录的来源）。
    /// </summary>
    public static class MMDeviceHelp
    {
        /// <summary>
        /// The channel count of the shared-mode mix format of the default render endpoint, the
        /// format loopback capture delivers.
        /// </summary>
        public static ZJWaveFormat Device()
        {
            MMDevice device = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            using (AudioClient client = device.AudioClient)
            {
                return new ZJWaveFormat { ChannelCount = client.MixFormat.Channels };
            }
        }
    }

    /// <summary>
    /// NAudio 1.10 keeps the capture state of WaveInEvent private; this reads it.
    /// </summary>
    public static class WaveInEventExtensions
    {
        private static readonly FieldInfo captureState = typeof(WaveInEvent).GetField("captureState", BindingFlags.NonPublic | BindingFlags.Instance);

        public static CaptureState GetCaptureState(this WaveInEvent waveIn)
        {
            return (CaptureState)captureState.GetValue(waveIn);
        }
    }
}
