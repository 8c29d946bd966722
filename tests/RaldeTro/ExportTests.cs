/*
 * Writes a transcript file as a XAML FlowDocument, runs each exporter from ExportFactory over it
 * and checks the output. The checks cover TXT and SRT text, Word and PDF paragraphs and the audio
 * copy. They also cover refusals for a wrong type, single mode with speakers, and a speaker filter
 * without a list. Each test works in its own temporary folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using NAudio.Wave;
using RaldeTro.Export;
using Xunit;

namespace Tests.RaldeTro
{
    public class ExportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A transcript as TransRichTextBox.SaveDocumentSync writes it (XamlWriter output of its
        /// FlowDocument): a topic separator, then a table of Tom's and Ann's rows.
        /// </summary>
        private string WriteTranscript(bool multi)
        {
            // A row's Tag lists segments as three colon-separated numbers joined by '|', with the
            // last two in milliseconds. An exported item spans the first start to the last end.
            // The first row's 1000 and 2500 therefore become 00:00:01,000 --> 00:00:02,500 in SRT
            // and [00:00:01] in TXT.
            string[] rows =
            {
                Row(multi ? "Tom" : null, "Hello there", "5:1000:1800|6:1800:2500"),
                Row(multi ? "Ann" : null, "大家早上好", "4:3000:3600|17:3600:4200"),
            };
            string path = Path.Combine(folder, "record.txt");
            File.WriteAllText(path,
                "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
                "<BlockUIContainer Padding=\"0,10,0,10\"><Border Height=\"4\"><TextBlock FontSize=\"12\" Text=\"Meeting\" /></Border></BlockUIContainer>" +
                "<Table CellSpacing=\"0\" Tag=\"" + (multi ? "Multi" : "Single") + "\"><Table.Columns><TableColumn Width=\"" + (multi ? "*" : "0") +
                "\" /><TableColumn Width=\"10*\" /></Table.Columns><TableRowGroup>" + string.Concat(rows) + "</TableRowGroup></Table></FlowDocument>\r\n");
            return path;
        }

        private static string Row(string name, string text, string tag)
        {
            // The speaker name sits in a TextBlock inside a Button in the first cell. A
            // single-mode row leaves that cell's paragraph empty.
            string role = name == null ? "" : "<InlineUIContainer><Button><Border Width=\"72\"><StackPanel Orientation=\"Horizontal\">" +
                "<TextBlock FontSize=\"10\" Text=\"" + name + "\" /><Path /></StackPanel></Border></Button></InlineUIContainer>";
            return "<TableRow><TableCell Focusable=\"False\"><Paragraph Name=\"n\">" + role + "</Paragraph></TableCell>" +
                "<TableCell Padding=\"20,4,0,20\"><Paragraph Name=\"w\" Tag=\"" + tag + "\"><Run FontSize=\"14\">" + text + "</Run></Paragraph></TableCell></TableRow>";
        }

        private ExportErr Export(ExportTypes type, ExportParam param, string input, string output)
        {
            // The factory picks an exporter by type, and that exporter also checks the param's own
            // ExportType, as WrongExportTypeIsRefused shows.
            return new ExportFactory().ExportFile(type).ExportFile(param, new List<string> { input }, output);
        }

        [Theory]
        [InlineData(false, true, true, null, "Tom >    [00:00:01]  Hello there", 51)]
        [InlineData(false, false, true, null, "Tom >    Hello there", 51)]
        [InlineData(false, true, false, null, "[00:00:01]  Hello there", 46)]
        [InlineData(false, false, true, "Ann >", "Ann >    大家早上好", 0)]
        [InlineData(true, false, false, null, "Hello there", 46)]
        public void TxtWritesTopicAndSpeechLines(bool single, bool time, bool person, string onlyUser, string firstSpeech, int topicDashes)
        {
            // A TXT speech line is "name >" and four spaces, then "[hh:mm:ss]" and two spaces when
            // times are wanted, then the text. The topic line is Meeting between runs of 51 dashes
            // when speakers are written and 46 when they are not. Filtering to one speaker drops
            // the topic line and the other speaker, leaving a single line.
            string output = Path.Combine(folder, "out.txt");
            ExportParam param = new ExportParam
            {
                ExportType = ExportTypes.TXT, IsSingle = single, IsExportTime = time, IsExportPerson = person,
                IsExportAllUsers = onlyUser == null, UserList = onlyUser == null ? null : new List<string> { onlyUser },
            };

            Assert.Equal(ExportErr.SUCCESS, Export(ExportTypes.TXT, param, WriteTranscript(!single), output));

            string[] lines = File.ReadAllText(output).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(firstSpeech, lines.First(line => !line.StartsWith("-")));
            string dashes = new string('-', topicDashes);
            Assert.Equal(topicDashes == 0 ? null : dashes + "Meeting" + dashes, lines.FirstOrDefault(line => line.StartsWith("-")));
            Assert.Equal(onlyUser == null ? 3 : 1, lines.Length);
        }

        [Fact]
        public void SrtWritesNumberedCuesWithTimes()
        {
            string output = Path.Combine(folder, "out.srt");
            ExportParam param = new ExportParam { ExportType = ExportTypes.SRT, IsExportAllUsers = true };

            Assert.Equal(ExportErr.SUCCESS, Export(ExportTypes.SRT, param, WriteTranscript(true), output));

            // The topic item is skipped but keeps its number.
            Assert.Equal("2\r\n00:00:01,000 --> 00:00:02,500\r\nHello there\r\n\r\n" +
                "3\r\n00:00:03,000 --> 00:00:04,200\r\n大家早上好\r\n\r\n", File.ReadAllText(output));
            // The export leaves nothing but its output file beside the input.
            Assert.Equal(new[] { "out.srt", "record.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
        }

        /// <summary>An exporter used again writes only the second export's text.</summary>
        [Theory]
        [InlineData((int)ExportTypes.TXT, "txt")]
        [InlineData((int)ExportTypes.SRT, "srt")]
        public void ExporterUsedTwiceWritesEachFileOnce(int type, string extension)
        {
            // One exporter instance serves both calls. Identical files show that no text is
            // carried over from the first export.
            IExport export = new ExportFactory().ExportFile((ExportTypes)type);
            ExportParam param = new ExportParam { ExportType = (ExportTypes)type, IsExportAllUsers = true };
            string input = WriteTranscript(true);
            string first = Path.Combine(folder, "first." + extension);
            string second = Path.Combine(folder, "second." + extension);

            Assert.Equal(ExportErr.SUCCESS, export.ExportFile(param, new List<string> { input }, first));
            Assert.Equal(ExportErr.SUCCESS, export.ExportFile(param, new List<string> { input }, second));

            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
        }

        [Fact]
        public void SrtOfChosenSpeakersWithoutAListIsRefused()
        {
            string output = Path.Combine(folder, "out.srt");
            ExportParam param = new ExportParam { ExportType = ExportTypes.SRT, IsExportAllUsers = false };

            // With IsExportAllUsers false and a null UserList, the export fails with ERR_NULL_LIST
            // before any file is created.
            Assert.Equal(ExportErr.ERR_NULL_LIST, Export(ExportTypes.SRT, param, WriteTranscript(true), output));
            Assert.False(File.Exists(output));
        }

        [Theory]
        [InlineData("doc")]
        [InlineData("pdf")]
        public void DocumentHoldsTopicAndSpeakerLines(string extension)
        {
            string output = Path.Combine(folder, "out." + extension);
            ExportTypes type = extension == "doc" ? ExportTypes.WORD : ExportTypes.PDF;
            ExportParam param = new ExportParam { ExportType = type, IsExportTime = true, IsExportPerson = true, IsExportAllUsers = true };
            // The app draws with the font collection msyh.ttc of the fonts folder, which is the
            // current folder here: a collection with Chinese glyphs stands in place of it.
            File.Copy("/usr/share/fonts/truetype/wqy/wqy-microhei.ttc", "msyh.ttc", true);

            Assert.Equal(ExportErr.SUCCESS, Export(type, param, WriteTranscript(true), output));

            // Word and PDF use two spaces after "name >" where TXT uses four, and they put the
            // topic on its own plain line.
            string[] lines = { "Meeting", "Tom >  [00:00:01]  Hello there", "Ann >  [00:00:03]  大家早上好" };
            if (type == ExportTypes.WORD)
            {
                using (WordprocessingDocument document = WordprocessingDocument.Open(output, false))
                {
                    // Each body child is one paragraph, so the three expected lines map to three
                    // elements.
                    Assert.Equal(lines, document.MainDocumentPart.Document.Body.ChildElements.Select(p => p.InnerText));
                }
            }
            else
            {
                // PdfPig gives the page's text in drawing order, without line breaks.
                using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(output))
                {
                    Assert.Equal(string.Concat(lines), document.GetPages().Single().Text);
                }
            }
        }

        /// <summary>An mp3 recording is copied; other audio needs Media Foundation, which Linux lacks.</summary>
        [Theory]
        [InlineData("mp3", true)]
        [InlineData("wav", false)]
        public void AudioCopiesMp3AndReportsAFailedEncode(string extension, bool exported)
        {
            string input = Path.Combine(folder, "record." + extension);
            string output = Path.Combine(folder, "out.mp3");
            if (exported)
            {
                // Any bytes will do here, because an mp3 input must reach the output unchanged.
                File.WriteAllBytes(input, new byte[] { 0x49, 0x44, 0x33, 3, 0, 0, 1, 2 });
            }
            else
            {
                // At 8000 Hz, 16-bit mono, 1600 bytes are 800 samples, which is a tenth of a
                // second of silence.
                using (WaveFileWriter writer = new WaveFileWriter(input, new WaveFormat(8000, 16, 1)))
                {
                    writer.Write(new byte[1600], 0, 1600);
                }
            }

            // The wav needs an encode, which fails here with ERR_INVALID_PARAM and leaves no
            // output file.
            Assert.Equal(exported ? ExportErr.SUCCESS : ExportErr.ERR_INVALID_PARAM, Export(ExportTypes.AUDIO, new ExportParam { ExportType = ExportTypes.AUDIO }, input, output));

            Assert.Equal(exported ? File.ReadAllBytes(input) : null, File.Exists(output) ? File.ReadAllBytes(output) : null);
        }

        [Theory]
        [InlineData((int)ExportTypes.TXT, (int)ExportTypes.SRT)]
        [InlineData((int)ExportTypes.SRT, (int)ExportTypes.TXT)]
        [InlineData((int)ExportTypes.WORD, (int)ExportTypes.PDF)]
        [InlineData((int)ExportTypes.PDF, (int)ExportTypes.WORD)]
        [InlineData((int)ExportTypes.AUDIO, (int)ExportTypes.TXT)]
        public void WrongExportTypeIsRefused(int exporter, int asked)
        {
            string output = Path.Combine(folder, "out");
            // Each exporter is given a param that asks for another type, and it refuses without
            // writing anything.
            ExportParam param = new ExportParam { ExportType = (ExportTypes)asked, IsExportAllUsers = true };

            Assert.Equal(ExportErr.ERR_INVALID_PARAM, Export((ExportTypes)exporter, param, WriteTranscript(true), output));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void SingleModeWithSeveralSpeakersWritesNothing()
        {
            string output = Path.Combine(folder, "out.txt");
            // IsSingle against a transcript that has speakers is refused, and no file is written.
            ExportParam param = new ExportParam { ExportType = ExportTypes.TXT, IsSingle = true, IsExportAllUsers = true };

            Assert.Equal(ExportErr.ERR_INVALID_PARAM, Export(ExportTypes.TXT, param, WriteTranscript(true), output));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void UnsupportedTypeHasNoExporter()
        {
            // BUTT has no exporter, so the factory returns null rather than throwing.
            Assert.Null(new ExportFactory().ExportFile(ExportTypes.BUTT));
        }
    }
}
