// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// settings, records, error codes and transcript reading shared by the stand-in classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SmartAudioModelWraper
{
    internal class TranscriptLine
    {
        public string Speaker;
        public string Text;
    }

    internal static class Engine
    {
        public const string SettingsFile = "SmartAudioModelWraper.ini";
        // Business codes, in the ranges the app reads (SummaryWindow): 2000s recognition,
        // 3000s audio input, 8000 model answer with its own code as the Windows part.
        public const int ERR_NO_RESULT = 2001;
        public const int ERR_NO_INPUT = 3001;
        public const int ERR_LLM_RESPONSE = 8000;
        public const int LLM_DEFAULT = 12000;
        public const int LLM_INPUT_LENGTH_LESS = 12006;
        public const int WIN_FILE_NOT_FOUND = 2;

        private static readonly object fileLocker = new object();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// SMARTAUDIO_&lt;key&gt; from the environment, else the key in the settings file beside
        /// the assembly, else "".
        /// </summary>
        public static string Setting(string key)
        {
            string value = Environment.GetEnvironmentVariable("SMARTAUDIO_" + key);
            if (value != null)
            {
                return value.Trim();
            }
            string file = Path.Combine(AppContext.BaseDirectory, SettingsFile);
            if (!File.Exists(file))
            {
                return "";
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#")
                    && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }

        public static bool Flag(string key)
        {
            bool value;
            return bool.TryParse(Setting(key), out value) && value;
        }

        public static int Number(string key, int fallback)
        {
            int value;
            return int.TryParse(Setting(key), out value) && value >= 0 ? value : fallback;
        }

        /// <summary>
        /// A path setting; relative paths are taken from the program's folder. Null when neither
        /// the setting nor the fallback gives one.
        /// </summary>
        public static string PathOf(string key, string fallback)
        {
            string value = Setting(key);
            if (value.Length == 0)
            {
                value = fallback;
            }
            return string.IsNullOrEmpty(value) ? null : Path.Combine(AppContext.BaseDirectory, value);
        }

        /// <summary>
        /// Appends one line to a record file.
        /// </summary>
        public static void AppendLine(string path, string line)
        {
            WriteRecord(() => File.AppendAllText(path, line.Replace('\r', ' ').Replace('\n', ' ') + Environment.NewLine));
        }

        public static void WriteAll(string path, string text)
        {
            WriteRecord(() => File.WriteAllText(path, text));
        }

        /// <summary>
        /// A record that cannot be written is dropped: keeping records must never fail the caller.
        /// </summary>
        private static void WriteRecord(Action write)
        {
            lock (fileLocker)
            {
                try
                {
                    write();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Packs a business and a Windows code the way Utils.ParseAudioErr splits them.
        /// </summary>
        public static long ErrCode(int businessErr, int winErr)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ((long)(uint)winErr << 32) | (uint)businessErr;
            }
            return ((long)(uint)businessErr << 32) | (uint)winErr;
        }

        public static string Json(object value)
        {
            return JsonSerializer.Serialize(value, jsonOptions);
        }

        /// <summary>
        /// One sentence a non-empty line; "speaker&lt;TAB&gt;sentence" names the speaker, "1" if not.
        /// </summary>
        public static List<TranscriptLine> ReadTranscript(string path)
        {
            List<TranscriptLine> lines = new List<TranscriptLine>();
            foreach (string raw in File.ReadAllLines(path))
            {
                int tab = raw.IndexOf('\t');
                string speaker = tab >= 0 ? raw.Substring(0, tab).Trim() : "";
                string text = raw.Substring(tab + 1).Trim();
                if (text.Length > 0)
                {
                    lines.Add(new TranscriptLine { Speaker = speaker.Length > 0 ? speaker : "1", Text = text });
                }
            }
            return lines;
        }
    }
}
