// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// the offline (file) recognizer. Nothing is uploaded: a file is "recognized" from the
// transcript beside it, same name with .txt (one sentence a line, optionally
// "speaker<TAB>sentence").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SmartAudioModelWraper
{
    public class OfflineRecEngineW
    {
        private class Upload
        {
            public string AudioPath;
            public bool IsMulti;
        }

        /// <summary>
        /// Task id to uploaded file, for the whole process, so any engine can download a result.
        /// </summary>
        private static readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        public event Action<OfflineResultW> OnRecognized;
        public event Action<long> OnError;

        private readonly object locker = new object();
        private Task queue = Task.CompletedTask;
        /// <summary>
        /// Bumped by Stop: work queued before it is dropped.
        /// </summary>
        private int generation;
        private bool isCancelDownload;
        private string currentId;

        private OfflineRecEngineW()
        {
        }

        public static OfflineRecEngineW Create()
        {
            return new OfflineRecEngineW();
        }

        /// <summary>
        /// Answers through OnRecognized with "&lt;id&gt;{"fileName":..,"durationMs":..,"language":..}".
        /// </summary>
        public long StartUploadFile(string fileName, string language, bool isMulti, bool isPlan, string userId)
        {
            if (!File.Exists(fileName))
            {
                return Engine.ErrCode(Engine.ERR_NO_INPUT, Engine.WIN_FILE_NOT_FOUND);
            }
            string id = Guid.NewGuid().ToString("N");
            lock (uploads)
            {
                uploads[id] = new Upload { AudioPath = fileName, IsMulti = isMulti };
            }
            currentId = id;
            string info = Engine.Json(new
            {
                fileName = Path.GetFileName(fileName),
                durationMs = AudioRecNonRealTimeW.DurationMs(fileName),
                language = language
            });
            Post(() => OnRecognized?.Invoke(new OfflineResultW(id + info, true, false)));
            return 0;
        }

        public long StartTranscribe()
        {
            return Transcribe(currentId);
        }

        public long Stop()
        {
            lock (locker)
            {
                generation++;
            }
            return 0;
        }

        /// <summary>
        /// The parts of "RootPath;fileId;1/0": only the task id matters here.
        /// </summary>
        public long DownloadResult(string part0, string part1, string part2)
        {
            return Transcribe(part1);
        }

        public long ReDownloadResult(string part0, string part1, string part2)
        {
            isCancelDownload = false;
            return Transcribe(part1);
        }

        /// <summary>
        /// While true, transcription results are not delivered.
        /// </summary>
        public bool SetIsCancelDownload(bool change)
        {
            isCancelDownload = change;
            return true;
        }

        public void Dispose()
        {
            Stop();
        }

        private long Transcribe(string id)
        {
            Upload upload;
            lock (uploads)
            {
                if (id == null || !uploads.TryGetValue(id, out upload))
                {
                    return Engine.ErrCode(Engine.ERR_NO_RESULT, Engine.WIN_FILE_NOT_FOUND);
                }
            }
            Post(() =>
            {
                if (isCancelDownload)
                {
                    return;
                }
                string json = null;
                int winErr = Engine.WIN_FILE_NOT_FOUND;
                try
                {
                    json = TranscriptJson(upload);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    winErr = e.HResult & 0xFFFF;
                }
                if (json == null)
                {
                    OnError?.Invoke(Engine.ErrCode(Engine.ERR_NO_RESULT, winErr));
                    return;
                }
                OnRecognized?.Invoke(new OfflineResultW(json + ":" + id, false, true));
            });
            return 0;
        }

        /// <summary>
        /// Results are delivered one after another on a worker thread, in the order asked for.
        /// </summary>
        private void Post(Action job)
        {
            lock (locker)
            {
                int posted = generation;
                queue = queue.ContinueWith(t =>
                {
                    if (posted == generation)
                    {
                        job();
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// {"result":[{"bg","ed","speaker","text","speakerInfo":[{"bg","ed","speaker","text","vadInfo"}]}]}
        /// with one item a sentence. bg and ed are milliseconds, the audio's duration shared out by
        /// sentence length; vadInfo "bg:B,ed:E" holds them in 10 ms units, the order
        /// JsonUtils.MultiPersNonRealTimeDataPares reads. Null when the transcript is missing or
        /// empty.
        /// </summary>
        private static string TranscriptJson(Upload upload)
        {
            string path = Path.ChangeExtension(upload.AudioPath, ".txt");
            List<TranscriptLine> lines = File.Exists(path) ? Engine.ReadTranscript(path) : new List<TranscriptLine>();
            if (lines.Count == 0)
            {
                return null;
            }
            long total = AudioRecNonRealTimeW.DurationMs(upload.AudioPath) / 10;
            long chars = lines.Sum(l => l.Text.Length);
            long done = 0;
            List<object> items = new List<object>();
            foreach (TranscriptLine line in lines)
            {
                long bg = total * done / chars;
                done += line.Text.Length;
                long ed = total * done / chars;
                string speaker = upload.IsMulti ? line.Speaker : "1";
                var info = new
                {
                    bg = (bg * 10).ToString(),
                    ed = (ed * 10).ToString(),
                    speaker = speaker,
                    text = line.Text,
                    vadInfo = "bg:" + bg + ",ed:" + ed
                };
                items.Add(new { bg = info.bg, ed = info.ed, speaker = speaker, text = line.Text, speakerInfo = new[] { info } });
            }
            return Engine.Json(new { result = items });
        }
    }
}
