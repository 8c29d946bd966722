/*
 * Runs a transcript through the recognition engine in summary mode, parses the result with
 * JsonUtils, and stores it on a record in a DataSaveHelper file. The file is then reopened to
 * check that the summary and its button state were persisted. The record must be inserted first,
 * since the update calls target its id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RaldeTro.Common;
using SmartAudioModelWraper;
using Xunit;
using static RaldeTro.Common.DataSaveHelper;

namespace Tests.RaldeTro
{
    public class SummaryTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "summary-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder is only checked for, because the test never creates it itself.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Parameters as SummaryWindow.GetSummaryStart sets them; the recognizer is started as
        /// BusinessModelBase starts it for SummaryModel (no capture). Returns the result text.
        /// </summary>
        private static string RunSummary(string transcript)
        {
            AudioRecParamsW recParams = new AudioRecParamsW();
            recParams.SetIsTranslate(true);
            recParams.SetFilePath(transcript);
            recParams.SetUserId("u1");
            recParams.SetAudioModel(AudioModelW.MODE_LARGE);
            recParams.SetExperiencePlan(false);
            // Both handlers are attached before StartRecognize so an early result is not missed.
            // TrySet keeps a later callback from throwing once the task is settled.
            TaskCompletionSource<string> done = new TaskCompletionSource<string>();
            AudioRecEngineW recognizer = AudioRecEngineW.Create();
            recognizer.OnRecognized += result => done.TrySetResult(result.GetResult());
            recognizer.OnError += errCode => done.TrySetException(new Exception("engine error " + errCode));
            recognizer.SetAudioRecognizeParams(recParams);
            Assert.Equal(0, recognizer.StartRecognize());
            // An engine error faults the task, so Wait throws and fails the test. A result that
            // does not arrive within ten seconds fails the assertion instead.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)));
            recognizer.StopRecognize();
            return done.Task.Result;
        }

        [Fact]
        public void TranscriptIsSummarisedAndSavedWithItsRecord()
        {
            string storePath = Path.Combine(folder, "records.json");
            DataSaveHelper store = new DataSaveHelper(storePath);
            store.Init();
            long id = store.InsertValue(new TableParam
            {
                TitleName = "20240314_090500",
                LastAccessTime = DateTime.Now,
                RoleInfo = new List<UserInfo>(),
                TextRevArray = new List<string> { "u1", Guid.NewGuid().ToString(), "0", "-1", "0", "-1" },
            });

            // The window hands the transcript text with its whitespace removed.
            SummaryData summary = JsonUtils.ParseSummaryResult(RunSummary("预算评审会议，讨论季度预算。季度预算需要削减。下周提交方案。会议结束。"));
            // The expected values take the first sentence as the subject. The keywords are that
            // sentence's comma-separated parts plus the next two sentences. The summary is every
            // sentence except the last.
            Assert.Equal("预算评审会议，讨论季度预算", summary.subject);
            Assert.Equal(new[] { "预算评审会议", "讨论季度预算", "季度预算需要削减", "下周提交方案" }, summary.keyWords);
            Assert.Equal("预算评审会议，讨论季度预算。季度预算需要削减。下周提交方案。", summary.summary);

            // As SummaryModel.OnResult stores it: the summary, then the button state ALREADY_GENERATED.
            Assert.True(store.UpdateSummaryData(id, summary));
            store.UpdateSummaryButtonState(id, 2);
            // A record deleted while its summary was made is not written.
            Assert.False(store.UpdateSummaryData(id + 1, summary));
            // A second helper on the same path must see the updates, so the values are read back
            // from the file the first helper wrote.
            DataSaveHelper reopened = new DataSaveHelper(storePath);
            reopened.Init();
            TableParam record = reopened.QueryValue(id);
            // The record keeps the summary as serialized text, which SummaryDataDeserialize turns
            // back into SummaryData.
            SummaryData stored = JsonUtils.SummaryDataDeserialize(record.SummaryData);
            Assert.Equal(2, record.SummaryButtonState);
            Assert.Equal(summary.subject, stored.subject);
            Assert.Equal(summary.keyWords, stored.keyWords);
            Assert.Equal(summary.summary, stored.summary);
        }
    }
}
