/*
 * Checks the JsonUtils readers for summary engine output and for offline multi-speaker
 * transcription results, including what they return for unreadable text.
 */
using RaldeTro.Common;
using Xunit;

namespace Tests.RaldeTro
{
    public class JsonUtilsTests
    {
        [Fact]
        public void SummaryResultIsParsedByServiceType()
        {
            // Items are routed by ServiceType: Title fills subject, Summary fills summary, and
            // unknown types are ignored. KeyWord text is split on the full-width comma and the
            // semicolon with repeats dropped, so "cost，plan;cost" gives cost and plan.
            SummaryData summary = JsonUtils.ParseSummaryResult(
                "[{\"ServiceType\":\"Title\",\"OutputText\":\"Budget\"},{\"ServiceType\":\"KeyWord\",\"OutputText\":\"cost，plan;cost\"},"
                + "{\"ServiceType\":\"Summary\",\"OutputText\":\"Costs go down.\"},{\"ServiceType\":\"Other\",\"OutputText\":\"x\"}]");

            Assert.Equal("Budget", summary.subject);
            Assert.Equal("Costs go down.", summary.summary);
            Assert.Equal(new[] { "cost", "plan" }, summary.keyWords);
        }

        /// <summary>An engine result or a stored summary that cannot be read gives no summary.</summary>
        [Theory]
        [InlineData("{not json")]
        [InlineData("null")]
        public void MalformedSummaryGivesNothing(string text)
        {
            // Bad input or a JSON null gives a SummaryData with empty fields rather than an
            // exception, while SummaryDataDeserialize returns null.
            SummaryData summary = JsonUtils.ParseSummaryResult(text);

            Assert.Null(summary.subject);
            Assert.Null(summary.keyWords);
            Assert.Null(summary.summary);
            Assert.Null(JsonUtils.SummaryDataDeserialize(text));
        }

        [Fact]
        public void OfflineResultTakesTimesFromVadInfo()
        {
            // A vadInfo pair is scaled by ten, so [12, 34] becomes 120 and 340. The first speaker
            // entry's times replace the item's own 1 and 2. An entry whose vadInfo holds one value
            // keeps its bg, and an item with no speakerInfo keeps its own times.
            NonRealTimeData data = JsonUtils.MultiPersNonRealTimeDataPares(
                "{\"result\":[{\"bg\":\"1\",\"ed\":\"2\",\"text\":\"Hello all.\",\"speaker\":\"2\",\"speakerInfo\":[{\"vadInfo\":\"[12, 34]\"},{\"vadInfo\":\"[56, 78]\"},{\"bg\":\"5\",\"vadInfo\":\"[9]\"}]},"
                + "{\"bg\":\"7\",\"ed\":\"8\"}]}");

            NonRealTimeData.ResultItem first = data.result[0];
            Assert.Equal(("Hello all.", "2"), (first.text, first.speaker));
            Assert.Equal(("120", "340"), (first.bg, first.ed));
            Assert.Equal(("120", "340"), (first.speakerInfo[0].bg, first.speakerInfo[0].ed));
            Assert.Equal(("560", "780"), (first.speakerInfo[1].bg, first.speakerInfo[1].ed));
            Assert.Equal("5", first.speakerInfo[2].bg);
            Assert.Equal(("7", "8"), (data.result[1].bg, data.result[1].ed));
        }
    }
}
