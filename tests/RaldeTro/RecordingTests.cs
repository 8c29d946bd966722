/*
 * Checks the two ways recordings are joined: CombineFile.Combine on raw chunk files when one of
 * them cannot be opened, and NAudioRecordHelper.CombineWav on float WAV takes for mono and
 * six-channel audio. Each test writes into its own temporary folder, created in the constructor
 * and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using RaldeTro.Common;
using RaldeTro.Mp3Model;
using Xunit;

namespace Tests.RaldeTro
{
    /// <summary>
    /// Joining recordings: the chunks TranscriptionModel concatenates with CombineFile, and the
    /// takes TranscriptionWindow.MergeAudio appends with CombineWav after Resampler has written
    /// them as 32-bit float WAV.
    /// </summary>
    public class RecordingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N"));

        public RecordingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CombineKeepsChunksWhenOneCannotBeRead()
        {
            string first = Path.Combine(folder, "a.wav");
            string second = Path.Combine(folder, "b.wav");
            File.WriteAllBytes(first, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(second, new byte[] { 4, 5 });

            bool result;
            // Holding the second chunk open with FileShare.None makes it unreadable during the
            // call. Combine must then return false and leave both chunks byte for byte as they
            // were written.
            using (new FileStream(second, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                result = CombineFile.Combine(new List<string> { first, second });
            }

            Assert.False(result);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(first));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(second));
        }

        /// <summary>
        /// samples is interleaved by channel, so its length must be a multiple of channels.
        /// </summary>
        private string WriteFloatTake(string name, int channels, float[] samples)
        {
            string path = Path.Combine(folder, name);
            using (WaveFileWriter writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(16000, channels)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
            return path;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(6)]
        public void CombineWavAppendsFloatTakes(int channels)
        {
            // Rising values for the old take and negative ones for the new take make any
            // reordering or overlap visible. The takes hold 300 and 200 frames per channel.
            float[] old = Enumerable.Range(0, channels * 300).Select(i => i / 1000f).ToArray();
            float[] take = Enumerable.Range(0, channels * 200).Select(i => -i / 1000f).ToArray();
            string output = Path.Combine(folder, "record.mp3");

            // The output is read back with WaveFileReader below, so CombineWav must write WAV even
            // to a name ending in .mp3, and must read a WAV input named that way.
            bool result = new NAudioRecordHelper().CombineWav(
                new List<string> { WriteFloatTake("old.wav", channels, old), WriteFloatTake("take.mp3", channels, take) },
                output, NAudioRecordHelper.RecordType.SPEAKER);

            Assert.True(result);
            using (WaveFileReader reader = new WaveFileReader(output))
            {
                Assert.Equal(WaveFormat.CreateIeeeFloatWaveFormat(16000, channels), reader.WaveFormat);
                // Length counts data bytes only. With 6 channels that is (1800 + 1200) samples × 4
                // bytes = 12000.
                Assert.Equal((old.Length + take.Length) * sizeof(float), reader.Length);
                float[] samples = new float[old.Length + take.Length];
                Assert.Equal(samples.Length, reader.ToSampleProvider().Read(samples, 0, samples.Length));
                // Exact float equality holds because the format stays 32-bit float and no sample
                // is converted.
                Assert.Equal(old.Concat(take), samples);
            }
        }
    }
}
