using System;
using System.Collections.Generic;
using System.IO;
using RaldeTro.Common;
using Xunit;

namespace Tests.RaldeTro
{
    /// <summary>
    /// Telemetry: the reports DataReporter hands to the engine's DataReport, read back from the
    /// log the engine stand-in appends to ("msgId&lt;TAB&gt;json" a line). DataReporter keeps its
    /// running business in static state, so every test leaves it stopped.
    /// </summary>
    public class DataReporterTests : IDisposable
    {
        private readonly string log = Path.Combine(Path.GetTempPath(), "datareport-" + Guid.NewGuid().ToString("N") + ".log");

        public DataReporterTests()
        {
            Environment.SetEnvironmentVariable("SMARTAUDIO_DataReportLog", log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SMARTAUDIO_DataReportLog", null);
            File.Delete(log);
        }

        private string[] Reports()
        {
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void StartUpFromTheHomePageIsReported()
        {
            // As MainApp does for the argument RaldeTroHomePage.
            DataReporter.OnStartUp(StartUpType.HOME_PAGE);

            Assert.Equal(new[] { "628000004\t{\"StartType\":\"HOME_PAGE\"}" }, Reports());
        }

        [Fact]
        public void TextExportIsReportedAsAClickAndItsFormat()
        {
            // As TranscriptionWindow reports a pdf export.
            DataReporter.OnBuinessClick(ClickFunctionCode.CFP_EXPORT_TEXT);
            DataReporter.ReportMsg("646000113", new Dictionary<string, string> { ["outFormat"] = "pdf" });

            Assert.Equal(new[] { "646000111\t{\"clickFunction\":\"10\"}", "646000113\t{\"outFormat\":\"pdf\"}" }, Reports());
        }

        /// <summary>
        /// The start report carries the engine code split into its business and Windows parts; only
        /// a successful start is timed, so only then do the subtitles' Save As and the stop report.
        /// </summary>
        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(2001, 5, false)]
        public void SaveAsAndStopAreReportedOnlyAfterASuccessfulStart(int businessErr, int winErr, bool started)
        {
            Utils.CompositeAudioErr(businessErr, winErr, out long ret);
            DataReporter.OnStart(BusinessId.SUBTITLES, "zh_en", "zh_en", SmartAudioModelWraper.AudioCaptureSrcW.SOURCE_SPEAKER_ID, ret);
            DataReporter.OnSaveAsStop(0, SaveErrorCode.SAVE_SUCCESS);
            DataReporter.OnStop(BusinessId.SUBTITLES);

            string[] reports = Reports();
            Assert.Equal("628000001\t{\"Bid\":\"SUBTITLES\",\"SrcLan\":\"zh_en\",\"DestLan\":\"zh_en\","
                + $"\"AudioSrc\":\"{SmartAudioModelWraper.AudioCaptureSrcW.SOURCE_SPEAKER_ID}\",\"Ret\":\"{businessErr}\",\"BaseRet\":\"{winErr}\"}}", reports[0]);
            Assert.Equal(started ? 3 : 1, reports.Length);
            if (started)
            {
                Assert.Equal("628000005\t{\"Bid\":\"SUBTITLES\",\"Ret\":\"0\",\"BaseRet\":\"0\"}", reports[1]);
                Assert.StartsWith("628000002\t{\"Bid\":\"SUBTITLES\",\"Ts\":\"", reports[2]);
            }
        }
    }
}
