using RaldeTro.Model;
using Xunit;

namespace Tests.RaldeTro
{
    /// <summary>
    /// The Save As buffer of live subtitles, fed as SubtitlesModel feeds it through FileSaveAsModel
    /// and read as FileSaveAsModel.OutputFile reads it.
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void FinishedSentencesAreLinesAndTheLastOneIsNotSavedTwice()
        {
            Document document = new Document();
            document.SetCurrentText("Good");
            document.SetCurrentText("Good morning.");
            document.SetList("Good morning.", 1);
            document.SetCurrentText("all");
            // The second sentence comes with the first one's end mark in front.
            document.SetCurrentText("all here?");
            document.SetList(", all here?", 2);

            Assert.Equal(2, document.GetTextId());
            Assert.Equal(new[] { "Good morning.", "all here?" }, document.GetDocument());
            document.CutHeadPunctuation(document.GetCurrentText(), out string head, out string final);
            Assert.Equal(document.GetDocument()[document.GetTextId() - 1], final);

            document.ClearList();
            Assert.Equal(0, document.GetTextId());
            Assert.Equal(string.Empty, document.GetCurrentText());
        }

        [Theory]
        [InlineData("abc, d.", "", "abc, d.")]
        [InlineData("。你好", "。", "你好")]
        [InlineData("?!", "?!", "")]
        public void LeadingPunctuationIsCut(string text, string head, string rest)
        {
            new Document().CutHeadPunctuation(text, out string cutHead, out string cutRest);
            Assert.Equal(head, cutHead);
            Assert.Equal(rest, cutRest);
        }
    }
}
