// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// media-file helper. It reads PCM WAV files only (RIFF header); other files get a duration
// from their size.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SmartAudioModelWraper
{
    public class AudioRecNonRealTimeW
    {
        /// <summary>
        /// Byte rate assumed for files that are not WAV: 128 kbit/s compressed audio.
        /// </summary>
        private const long CompressedBytesPerSecond = 16000;

        /// <summary>
        /// 0 for a readable WAV file, -1 otherwise.
        /// </summary>
        public long IsSupportNotRealTimeFormat(string filePath)
        {
            long byteRate;
            long dataSize;
            return ReadWav(filePath, out byteRate, out dataSize) ? 0 : -1;
        }

        /// <summary>
        /// Whole seconds.
        /// </summary>
        public long GetDurationOfAudio(string filePath)
        {
            return DurationMs(filePath) / 1000;
        }

        public long GetDurationMsOfAudio(string filePath)
        {
            return DurationMs(filePath);
        }

        /// <summary>
        /// Seconds of transcription billed for audioDuration seconds of audio: the same length.
        /// </summary>
        public long GetTransTime(long audioDuration)
        {
            return audioDuration;
        }

        /// <summary>
        /// Copies a WAV file to outFilePath, and the transcript beside it (same name, .txt) beside
        /// the copy, where the offline recognizer reads it. Answers "errCode:timeMs,errorCode,outFilePath";
        /// errCode is 0 on success and -1 when the input is not WAV or the copy fails (errorCode
        /// then holds the Windows code of the failure, or 0).
        /// </summary>
        public string FileTransToWav(string filePath, string outFilePath, long id)
        {
            Stopwatch watch = Stopwatch.StartNew();
            int errCode = -1;
            int winErr = 0;
            long byteRate;
            long dataSize;
            try
            {
                if (ReadWav(filePath, out byteRate, out dataSize))
                {
                    File.Copy(filePath, outFilePath, true);
                    if (File.Exists(Path.ChangeExtension(filePath, ".txt")))
                    {
                        File.Copy(Path.ChangeExtension(filePath, ".txt"), Path.ChangeExtension(outFilePath, ".txt"), true);
                    }
                    errCode = 0;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                winErr = e.HResult & 0xFFFF;
            }
            return errCode + ":" + watch.ElapsedMilliseconds + "," + winErr + "," + outFilePath;
        }

        /// <summary>
        /// Conversion is a synchronous copy here, so there is never one to cancel.
        /// </summary>
        public void CancleMidieTrans(long id)
        {
        }

        /// <summary>
        /// From the WAV header, else from the file size; 0 for a missing file.
        /// </summary>
        internal static long DurationMs(string filePath)
        {
            long byteRate;
            long dataSize;
            if (ReadWav(filePath, out byteRate, out dataSize))
            {
                return dataSize * 1000 / byteRate;
            }
            return File.Exists(filePath) ? new FileInfo(filePath).Length * 1000 / CompressedBytesPerSecond : 0;
        }

        /// <summary>
        /// Walks the RIFF chunks for the byte rate in "fmt " and the size of "data".
        /// </summary>
        private static bool ReadWav(string filePath, out long byteRate, out long dataSize)
        {
            byteRate = 0;
            dataSize = 0;
            if (!File.Exists(filePath))
            {
                return false;
            }
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    Stream stream = reader.BaseStream;
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    {
                        return false;
                    }
                    reader.ReadUInt32();
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    {
                        return false;
                    }
                    while (stream.Length - stream.Position >= 8)
                    {
                        string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        long size = reader.ReadUInt32();
                        long next = stream.Position + size + (size & 1);
                        if (chunk == "fmt " && size >= 12)
                        {
                            reader.ReadBytes(8);
                            byteRate = reader.ReadUInt32();
                        }
                        else if (chunk == "data")
                        {
                            dataSize = Math.Min(size, stream.Length - stream.Position);
                            return byteRate > 0;
                        }
                        stream.Position = next;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Unreadable or cut short: not a WAV file the stand-in can use.
            }
            return false;
        }
    }
}
