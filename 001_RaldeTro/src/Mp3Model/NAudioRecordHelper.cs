/*
 * Records audio to WAV files, joins WAV files into one, and resamples a file to a new rate. A
 * helper built with a record type and path captures from the default input device for MIC, and
 * from the default playback endpoint through loopback otherwise. Each captured buffer is written
 * straight to the file until StopRecordAudio stops capture and closes the writer. CombineWav and
 * the static Resampler work on finished files.
 */
using System;
using System.Collections.Generic;
using NAudio;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using RaldeTro.Common;
using System.IO;

namespace RaldeTro.Mp3Model
{
    public class NAudioRecordHelper
    {
        public enum RecordType
        {
            /// <summary>
            /// SPEAKER and REMIX both take the loopback branch in StartRecordAudio; only MIC uses
            /// the input device.
            /// </summary>
            MIC,
            SPEAKER,
            REMIX
        }

        private RecordType recordType;
        /// <summary>
        /// Only one of waveIn and capture is used per helper, chosen by recordType. The writer
        /// serves both and is null after StopRecordAudio.
        /// </summary>
        private WaveInEvent waveIn;
        private WasapiCapture capture;
        private WaveFileWriter writer;
        private WaveFormat waveFormat = new WaveFormat(44100, 16, 2);
        private string audioFile = "";
        private ZJWaveFormat zjFormat;
        /// <summary>
        /// 1024 * 1024 * 1024 = 1,073,741,824 bytes, the size of the read buffer CombineWav
        /// allocates, cut down to whole blocks of the first input (WaveFileReader reads only
        /// whole blocks).
        /// </summary>
        private const long MAX_STREAM_LENGTH = 1024 * 1024 * 1024;

        public NAudioRecordHelper()
        {
        }

        public NAudioRecordHelper(RecordType type, string filePath)
        {
            recordType = type;
            audioFile = filePath;
        }

        public void StartRecordAudio()
        {
            try
            {
                if (audioFile == "")
                {
                    return;
                }

                if (recordType == RecordType.MIC)
                {
#pragma warning disable CS0618
                    // The writer takes the device's own format, so the header matches the bytes
                    // delivered to DataAvailable.
                    this.waveIn = new WaveInEvent();
                    this.writer = new WaveFileWriter(this.audioFile, this.waveIn.WaveFormat);
                    Logger.Error("[StartRecordAudio=>WaveInEvent] start recording. ");
                    this.waveIn.DataAvailable += delegate(object s, WaveInEventArgs a)
                    {
                        // Writes only while capturing, and writer?. skips the write once
                        // StopRecordAudio has nulled the writer.
                        if (this.waveIn != null && this.waveIn.GetCaptureState() == CaptureState.Capturing)
                        {
                            this.writer?.Write(a.Buffer, 0, a.BytesRecorded);
                        }
                    };
                    this.waveIn.StartRecording();
#pragma warning restore CS0618
                }
                else
                {
                    this.capture = new WasapiLoopbackCapture();
                    Logger.Error("[StartRecordAudio=>WasapiLoopbackCapture] start recording. ");
                    this.zjFormat = MMDeviceHelp.Device();
                    // Loopback is set to 32-bit IEEE float at 48000 Hz with the device's channel
                    // count. The writer is created afterwards, so its header uses that format: two
                    // channels give 8-byte frames, 384000 bytes per second.
                    this.capture.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, this.zjFormat.ChannelCount);
                    this.writer = new WaveFileWriter(this.audioFile, this.capture.WaveFormat);
                    Logger.Error("[StartRecordAudio=>WasapiLoopbackCapture] zjFormat.ChannelCount. " + this.zjFormat.ChannelCount);
                    this.capture.DataAvailable += delegate(object s, WaveInEventArgs a)
                    {
                        if (this.capture != null && this.capture.CaptureState == CaptureState.Capturing)
                        {
                            this.writer?.Write(a.Buffer, 0, a.BytesRecorded);
                        }
                    };
                    this.capture.StartRecording();
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; fields assigned before it stay set and
                // StopRecordAudio still releases them.
                Logger.Debug("[StartRecordAudio] Error recording audio. " + ex.ToString());
            }
        }

        public void StopRecordAudio()
        {
            Logger.Debug("[StartRecordAudio] end recording. ");
#pragma warning disable CS0618
            // Capture stops before the writer is closed, and disposing the WaveFileWriter
            // finalizes the header lengths. Nulling the fields turns a second call into a no-op.
            if (recordType == RecordType.MIC)
            {
                this.waveIn?.StopRecording();
                this.writer?.Flush();
                this.writer?.Close();
                this.writer?.Dispose();
                this.writer = null;
                this.waveIn?.Dispose();
                this.waveIn = null;
            }
            else
            {
                this.capture?.StopRecording();
                this.writer?.Flush();
                this.writer?.Close();
                this.writer?.Dispose();
                this.writer = null;
                this.capture?.Dispose();
                this.capture = null;
            }
#pragma warning restore CS0618
        }

        /// <summary>
        /// Appends every input into one file whose header copies the first input's format; bytes
        /// are copied as read, so inputs are expected to share that format. A null or empty list
        /// returns true and creates no file.
        /// </summary>
        public bool CombineWav(List<string> inputFiles, string outputfullName, RecordType recordType)
        {
            if (inputFiles == null || inputFiles.Count <= 0)
            {
                Logger.Debug("No splicing required");
                return true;
            }

            try
            {
                // 以第一个文件wav头为准
                WaveStream reader = new WaveFileReader(inputFiles[0]);
                // Worked size: for 16-bit stereo BlockAlign is 4, and 1,073,741,824 % 4 = 0,
                // giving the full 1 GiB. With a BlockAlign of 6 the remainder is 4, giving
                // 1,073,741,820 bytes.
                byte[] buffer = new byte[MAX_STREAM_LENGTH - MAX_STREAM_LENGTH % reader.BlockAlign];
                BextChunkInfo bext = new BextChunkInfo();
                using (reader)
                using (var writer = new BwfWriter(outputfullName, reader.WaveFormat, bext))
                {
                    // Every input, the first included, is opened again and copied in list order;
                    // reader only supplies the output format.
                    foreach (var inputFile in inputFiles)
                    {
                        Logger.Debug("current read filepath is : " + inputFile);
                        WaveStream waveStream = new WaveFileReader(inputFile);
                        if (waveStream == null || buffer == null)
                        {
                            Logger.Error("waveStream or bytes is null");
                            return false;
                        }
                        Logger.Debug("Current waveStream length is : " + waveStream.Length);
                        // Reads block-aligned chunks until Read returns 0 and writes each chunk
                        // without conversion.
                        var bytesRead = waveStream.Read(buffer, 0, buffer.Length);
                        while (bytesRead != 0)
                        {
                            writer?.Write(buffer, 0, bytesRead);
                            bytesRead = waveStream.Read(buffer, 0, buffer.Length);
                        }
                        waveStream.Flush();
                        waveStream.Close();
                        waveStream.Dispose();
                    }
                    reader.Flush();
                    reader.Close();
                    reader.Dispose();
                    writer?.Flush();
                    writer?.Dispose();
                }
                // ClearMemory runs on both the success and the failure path.
                BaseHelper.GetInstance().ClearMemory();
                Logger.Error("[CombineWav] Splicing audio successfully.");
                return true;
            }
            catch (Exception e)
            {
                BaseHelper.GetInstance().ClearMemory();
                Logger.Debug("[CombineWav] Failed to splicing audio. " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes inputFile resampled to outRate into outputFile, then deletes inputFile. It first
        /// polls every 100 ms while outputFile exists and is in use. After 100 polls, about 10
        /// seconds, it returns without touching either file.
        /// </summary>
        public static void Resampler(string inputFile, string outputFile, int outRate)
        {
            Logger.Debug("Enter to resampler");
            int cnt = 0;
            while (File.Exists(outputFile) && CombineFile.IsFileInUse(outputFile))
            {
                Logger.Warn("outputFile exists, cannot need resampler");
                System.Threading.Thread.Sleep(100);
                cnt++;
                if (cnt >= 100)
                {
                    Logger.Warn("wait time more than 10s, return");
                    return;
                }
            }
            if (!File.Exists(inputFile))
            {
                Logger.Warn("input file not exists, don not need resampler");
                return;
            }
            using (var reader = new AudioFileReader(inputFile))
            {
                // resample on the input
                var resampler = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(reader, outRate);

                // convert from float to 16 bit pcm
                var convert = new NAudio.Wave.SampleProviders.SampleToWaveProvider(resampler);
                using (WaveFileWriter writer = new WaveFileWriter(outputFile, convert.WaveFormat))
                {
                    // Each read asks for one second of output audio; the loop ends when the
                    // provider chain returns no more bytes.
                    byte[] buffer = new byte[convert.WaveFormat.AverageBytesPerSecond];
                    while (true)
                    {
                        int count = convert.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                        {
                            break;
                        }
                        writer.Write(buffer, 0, count);
                    }
                    writer.Dispose();
                }
            }
            // Runs only after the reader and writer are closed. An exception while resampling
            // skips it and leaves the input in place.
            File.Delete(inputFile);
            Logger.Debug("Out of resampler");
        }
    }

    public class WasapiLoopbackCapture : WasapiCapture
    {
        /// <summary>
        /// Uses the default render endpoint for the Multimedia role, so capture follows what is
        /// played by default rather than a microphone.
        /// </summary>
        public WasapiLoopbackCapture() : this(GetDefaultLoopbackCaptureDevice())
        {
        }

        public WasapiLoopbackCapture(MMDevice captureDevice) : base(captureDevice)
        {
        }

        public static MMDevice GetDefaultLoopbackCaptureDevice()
        {
            var devices = new MMDeviceEnumerator();
            return devices.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }

        /// <summary>
        /// Holds the format the caller assigns. StartRecordAudio sets it before StartRecording and
        /// builds the WAV header from the same value.
        /// </summary>
        public override WaveFormat WaveFormat { get; set; }

        protected override AudioClientStreamFlags GetAudioClientStreamFlags()
        {
            // The Loopback flag makes the audio client capture the render device's output stream.
            return AudioClientStreamFlags.Loopback;
        }
    }
}
