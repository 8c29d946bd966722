// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// the live recognizer. There is no microphone: capture reads the transcript named by the
// LiveTranscript setting and recognizes it sentence by sentence. In MODE_LARGE it summarises
// the transcript handed to SetFilePath instead.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmartAudioModelWraper
{
    public class AudioRecEngineW
    {
        private const int KeyWordMinLength = 6;
        private const int KeyWordCount = 5;
        private const int SummarySentences = 3;
        private static readonly char[] sentenceEnds = { '.', '!', '?', '。', '！', '？' };

        public event Action<RecognizeResultW> OnRecognized;
        public event Action<long> OnError;
        public event Action<float> OnCapturedSample;

        private readonly object locker = new object();
        private AudioRecParamsW recParams = new AudioRecParamsW();
        private CancellationTokenSource work;
        /// <summary>
        /// Runs only while capturing, so result times are positions in the captured audio.
        /// </summary>
        private readonly Stopwatch audioClock = new Stopwatch();
        private List<TranscriptLine> lines;
        private List<TranscriptLine> translations;
        private int nextLine;
        private bool capturing;

        private AudioRecEngineW()
        {
        }

        public static AudioRecEngineW Create()
        {
            return new AudioRecEngineW();
        }

        public void SetAudioRecognizeParams(AudioRecParamsW recParams)
        {
            this.recParams = recParams;
        }

        /// <summary>
        /// Starts a new session from the first sentence. In MODE_LARGE the summary is computed on a
        /// worker thread and raised through OnRecognized, or OnError when there is nothing to sum up.
        /// </summary>
        public long StartRecognize()
        {
            lock (locker)
            {
                Cancel();
                lines = null;
                nextLine = 0;
                audioClock.Reset();
                if (recParams.audioModel == AudioModelW.MODE_LARGE)
                {
                    string input = recParams.filePath;
                    Run(token => Summarize(input, token));
                }
                return 0;
            }
        }

        public long StopRecognize()
        {
            return StopCapture();
        }

        /// <summary>
        /// Fails like a missing device when no transcript is configured or it cannot be read.
        /// After StopCapture it resumes at the next sentence not yet finished.
        /// </summary>
        public long StartCapture()
        {
            lock (locker)
            {
                if (lines == null)
                {
                    string path = Engine.PathOf("LiveTranscript", null);
                    if (path == null || !File.Exists(path))
                    {
                        return Engine.ErrCode(Engine.ERR_NO_INPUT, Engine.WIN_FILE_NOT_FOUND);
                    }
                    try
                    {
                        lines = Engine.ReadTranscript(path);
                        string translated = Path.ChangeExtension(path, recParams.targetLan + ".txt");
                        translations = recParams.isTranslate && !string.IsNullOrEmpty(recParams.targetLan) && File.Exists(translated)
                            ? Engine.ReadTranscript(translated) : new List<TranscriptLine>();
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        lines = null;
                        return Engine.ErrCode(Engine.ERR_NO_INPUT, e.HResult & 0xFFFF);
                    }
                }
                Cancel();
                capturing = true;
                audioClock.Start();
                List<TranscriptLine> session = lines;
                List<TranscriptLine> sessionTranslations = translations;
                bool multiPerson = recParams.multiPersonMode;
                Run(token => Capture(session, sessionTranslations, multiPerson, token));
                return 0;
            }
        }

        public long StopCapture()
        {
            lock (locker)
            {
                Cancel();
                capturing = false;
                audioClock.Stop();
                return 0;
            }
        }

        public bool IsCapturing()
        {
            return capturing;
        }

        public void Dispose()
        {
            StopRecognize();
        }

        private void Run(Action<CancellationToken> job)
        {
            work = new CancellationTokenSource();
            CancellationToken token = work.Token;
            Thread thread = new Thread(() => job(token));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Cancel()
        {
            if (work != null)
            {
                work.Cancel();
                work = null;
            }
        }

        /// <summary>
        /// Each sentence grows word by word as partial results (one half-sentence partial when it
        /// has no spaces), then comes as final with sentence id line number + 1. The level is 1
        /// while a sentence is spoken and 0 when it ends. Events are never raised under the lock.
        /// </summary>
        private void Capture(List<TranscriptLine> transcript, List<TranscriptLine> translation, bool multiPerson,
            CancellationToken token)
        {
            int interval = Engine.Number("LiveIntervalMs", 200);
            while (true)
            {
                int index;
                lock (locker)
                {
                    if (token.IsCancellationRequested || nextLine >= transcript.Count)
                    {
                        return;
                    }
                    index = nextLine;
                }
                TranscriptLine line = transcript[index];
                string speaker = multiPerson ? line.Speaker : "1";
                string translated = index < translation.Count ? translation[index].Text : "";
                List<string> steps = new List<string>();
                for (int i = line.Text.IndexOf(' '); i > 0; i = line.Text.IndexOf(' ', i + 1))
                {
                    steps.Add(line.Text.Substring(0, i));
                }
                if (steps.Count == 0 && line.Text.Length > 1)
                {
                    steps.Add(line.Text.Substring(0, line.Text.Length / 2));
                }
                steps.Add(line.Text);
                long start = audioClock.ElapsedMilliseconds;
                for (int i = 0; i < steps.Count; i++)
                {
                    if (token.WaitHandle.WaitOne(interval))
                    {
                        return;
                    }
                    bool isFinal = i == steps.Count - 1;
                    if (isFinal)
                    {
                        lock (locker)
                        {
                            if (token.IsCancellationRequested)
                            {
                                return;
                            }
                            nextLine = index + 1;
                        }
                    }
                    OnCapturedSample?.Invoke(isFinal ? 0f : 1f);
                    OnRecognized?.Invoke(new RecognizeResultW(steps[i], isFinal ? translated : "", isFinal,
                        isFinal && index == transcript.Count - 1, index + 1, speaker, start, audioClock.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Reads the transcript file, or takes the text itself when it names no file, and raises
        /// the JSON list JsonUtils.ParseSummaryResult reads.
        /// </summary>
        private void Summarize(string input, CancellationToken token)
        {
            long errCode = 0;
            string json = null;
            try
            {
                json = SummaryJson(File.Exists(input) ? File.ReadAllText(input) : input ?? "");
                if (json == null)
                {
                    errCode = Engine.ErrCode(Engine.ERR_LLM_RESPONSE, Engine.LLM_INPUT_LENGTH_LESS);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                errCode = Engine.ErrCode(Engine.ERR_LLM_RESPONSE, Engine.LLM_DEFAULT);
            }
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (errCode != 0)
            {
                OnError?.Invoke(errCode);
                return;
            }
            OnRecognized?.Invoke(new RecognizeResultW(json, "", true, true, 1, "1", 0, 0));
        }

        /// <summary>
        /// Title: the first sentence without its end mark. KeyWord: up to 5 words of 6 or more
        /// letters, most frequent first (ties in order of appearance), joined with ",". Summary:
        /// the first 3 sentences. Null when the text holds no sentence.
        /// </summary>
        private static string SummaryJson(string text)
        {
            List<string> sentences = new List<string>();
            foreach (Match match in Regex.Matches(text, @"[^.!?。！？\r\n]+[.!?。！？]*"))
            {
                string sentence = match.Value.Trim();
                if (sentence.TrimEnd(sentenceEnds).Length > 0)
                {
                    sentences.Add(sentence);
                }
            }
            if (sentences.Count == 0)
            {
                return null;
            }

            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            List<string> words = new List<string>();
            foreach (Match match in Regex.Matches(text, @"\p{L}{" + KeyWordMinLength + ",}"))
            {
                if (counts.ContainsKey(match.Value))
                {
                    counts[match.Value]++;
                }
                else
                {
                    counts[match.Value] = 1;
                    words.Add(match.Value);
                }
            }
            string keyWords = string.Join(",", words.OrderByDescending(w => counts[w]).Take(KeyWordCount));

            StringBuilder summary = new StringBuilder();
            foreach (string sentence in sentences.Take(SummarySentences))
            {
                // Latin text gets a space between sentences; CJK text does not.
                if (summary.Length > 0 && summary[summary.Length - 1] < 128)
                {
                    summary.Append(' ');
                }
                summary.Append(sentence);
            }

            return Engine.Json(new[]
            {
                new { ServiceType = "Title", OutputText = sentences[0].TrimEnd(sentenceEnds) },
                new { ServiceType = "KeyWord", OutputText = keyWords },
                new { ServiceType = "Summary", OutputText = summary.ToString() }
            });
        }
    }
}
