/*
 * Turns parsed transcript items into paragraphs and writes them either as an Open XML Word
 * document or, after SetIsSaveWord(false), as a PDF drawn with PDFsharp. ExportFile checks that
 * the requested type matches the mode and filters items by speaker. It then builds a list of
 * (centred, text) paragraphs, hands it to SaveWord or SavePdf, and shows the file in Explorer. For
 * PDF, a nested font resolver supplies the YaHei face by pulling the first font out of the Windows
 * font collection. The mode flag stays set on the instance between calls.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using RaldeTro.Common;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace RaldeTro.Export
{
    /// <summary>
    /// Writes the transcript as a Word document (Open XML), or as PDF when ExportPdf turns the
    /// Word save off. Topics are centred; each speech item is one paragraph, headed by the speaker
    /// and the start time when the param asks for them.
    /// </summary>
    internal class ExportWord : IExport
    {
        private const string PDF_FONT = "Microsoft YaHei";
        private const double PDF_FONT_SIZE = 9;
        private const double PDF_MARGIN = 40;
        /// <summary>
        /// Chooses the output: true writes a Word document, false writes a PDF. ExportFile rejects
        /// a param whose ExportType differs from the chosen one.
        /// </summary>
        private bool isSaveWord = true;

        public void SetIsSaveWord(bool isSaveWord)
        {
            this.isSaveWord = isSaveWord;
        }

        public override ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath)
        {
            ExportTypes type = isSaveWord ? ExportTypes.WORD : ExportTypes.PDF;
            // For example, after SetIsSaveWord(false) a WORD request returns ERR_INVALID_PARAM
            // before anything is parsed.
            if (param.ExportType != type)
            {
                Logger.Error("[Export] in Word mode, the export type must be " + type + "\r\n");
                return ExportErr.ERR_INVALID_PARAM;
            }
            if (param.IsExportAllUsers == false && param.UserList == null)
            {
                Logger.Error("[Export] in Word mode, when we want to export partial user, the userList can't be null\r\n");
                return ExportErr.ERR_NULL_LIST;
            }

            OriginalTuples = new List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>>();
            ExportErr ret = parse.ParseFile(inputFilePaths, param.ExportType, OriginalTuples);
            if (ret != ExportErr.ERR_OK)
            {
                Logger.Error("[Export] Word Parse inputFile failed\r\n");
                return ret;
            }
            // Partial export keeps only the chosen speakers' items, as TXT and SRT do.
            tuples = param.IsExportAllUsers ? OriginalTuples : OriginalTuples.Where(item => !item.Item1 && item.Item2
                && param.UserList.Contains(item.Item4.Content)).ToList();

            // (是否主题行, 段落文字)
            List<Tuple<bool, string>> paragraphs = new List<Tuple<bool, string>>();
            // Topic rows have Item1 set and Item2 clear. The partial filter drops every row with
            // Item1 set, so a partial export has no topic lines.
            foreach (Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string> item in tuples)
            {
                if (item.Item1 && !item.Item2)
                {
                    paragraphs.Add(Tuple.Create(true, item.Item3.Content));
                    continue;
                }
                // With both flags on, speaker "Ann >", time "00:01:05" and text "hello" give "Ann
                // >  [00:01:05]  hello". Rows without Item2 get no speaker even when
                // IsExportPerson is set.
                string head = param.IsExportPerson && item.Item2 ? item.Item4.Content + "  " : "";
                head += param.IsExportTime ? "[" + item.Item6 + "]  " : "";
                paragraphs.Add(Tuple.Create(false, head + item.Item5.Content));
            }
            try
            {
                if (isSaveWord)
                {
                    SaveWord(paragraphs, outFilePath);
                }
                else
                {
                    SavePdf(paragraphs, outFilePath);
                }
                // Opens Explorer with the new file selected; Process.Start can return null, hence
                // the null-conditional Dispose. An exception from this launch, like one from the
                // save, lands in the catch below and is reported as ERR_INVALID_PARAM.
                Process.Start("explorer.exe", "/select,\"" + outFilePath + "\"")?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error("[Export] export " + type + " file failed " + e.ToString() + "\r\n");
                return ExportErr.ERR_INVALID_PARAM;
            }
            return ExportErr.ERR_OK;
        }

        private void SaveWord(List<Tuple<bool, string>> paragraphs, string outFilePath)
        {
            W.Body body = new W.Body();
            foreach (Tuple<bool, string> paragraph in paragraphs)
            {
                // Preserve keeps the leading and doubled spaces of the head, which would otherwise
                // be trimmed.
                W.Paragraph wordParagraph = new W.Paragraph(new W.Run(new W.Text(paragraph.Item2) { Space = SpaceProcessingModeValues.Preserve }));
                if (paragraph.Item1)
                {
                    // Prepended because paragraph properties must be the first child of a
                    // paragraph in the Word schema.
                    wordParagraph.PrependChild(new W.ParagraphProperties(new W.Justification { Val = W.JustificationValues.Center }));
                }
                body.Append(wordParagraph);
            }
            // The package is written out when the using block disposes it.
            using (WordprocessingDocument document = WordprocessingDocument.Create(outFilePath, WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        /// <summary>
        /// Draws the paragraphs line by line (wrapped by GetDividedString) on A4 pages.
        /// </summary>
        private void SavePdf(List<Tuple<bool, string>> paragraphs, string outFilePath)
        {
            // A resolver installed earlier is kept; otherwise the first PDF export installs this
            // one for the whole process.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new YaHeiFontResolver();
            }
            XFont font = new XFont(PDF_FONT, PDF_FONT_SIZE);
            double lineHeight = font.GetHeight() * 1.5;
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                XGraphics gfx = XGraphics.FromPdfPage(page);
                double y = PDF_MARGIN;
                foreach (Tuple<bool, string> paragraph in paragraphs)
                {
                    foreach (string line in GetDividedString(paragraph.Item2))
                    {
                        // Starts a new page when the line's bottom would pass the bottom margin;
                        // on A4 (842 pt tall), text runs between y 40 and 802.
                        if (y + lineHeight > page.Height.Point - PDF_MARGIN)
                        {
                            // Finishes drawing on the old page before the new page gets its own
                            // graphics.
                            gfx.Dispose();
                            page = document.AddPage();
                            gfx = XGraphics.FromPdfPage(page);
                            y = PDF_MARGIN;
                        }
                        // Each line box spans the width inside the margins, 595 − 80 = 515 pt on
                        // A4, and topic lines are centred within that box.
                        XRect rect = new XRect(PDF_MARGIN, y, page.Width.Point - 2 * PDF_MARGIN, lineHeight);
                        gfx.DrawString(line, font, XBrushes.Black, rect, paragraph.Item1 ? XStringFormats.TopCenter : XStringFormats.TopLeft);
                        y += lineHeight;
                    }
                }
                // The last page's graphics are closed before the document is saved.
                gfx.Dispose();
                document.Save(outFilePath);
            }
        }

        /// <summary>
        /// Gives PDFsharp the Microsoft YaHei face (msyh.ttc, which has the Chinese glyphs) from the
        /// Windows fonts folder. Without that file no font resolves and the PDF export fails.
        /// msyh.ttc is a font collection, which PDFsharp does not read, so the collection's first
        /// font is handed on as a plain TrueType font.
        /// </summary>
        private class YaHeiFontResolver : IFontResolver
        {
            private static readonly string fontPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "msyh.ttc");

            /// <summary>
            /// Maps every family and style to the one YaHei face, so bold and italic requests get
            /// the same face. Returns null when the file is missing.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return File.Exists(fontPath) ? new FontResolverInfo(PDF_FONT) : null;
            }

            /// <summary>
            /// faceName is not consulted; the single extracted face is always returned.
            /// </summary>
            public byte[] GetFont(string faceName)
            {
                // The first font's table directory (its offset follows the "ttcf" tag, version and
                // count), then its tables, each 4-byte aligned, with the offsets rewritten.
                byte[] collection = File.ReadAllBytes(fontPath);
                // Offset 12 of the collection header holds the first font's offset, and the table
                // count sits at offset 4 of that font's directory.
                int directory = (int)BinaryPrimitives.ReadUInt32BigEndian(collection.AsSpan(12));
                int tableCount = BinaryPrimitives.ReadUInt16BigEndian(collection.AsSpan(directory + 4));
                // Size of the 12-byte font header plus one 16-byte record (tag, checksum, offset,
                // length) per table; 20 tables give 332.
                int position = 12 + 16 * tableCount;
                // Each record's length field is at directory + 12 + 16i + 12. Each length is
                // rounded up to a multiple of 4 (6 becomes 8), and the new array's zero bytes fill
                // the padding.
                byte[] font = new byte[position + Enumerable.Range(0, tableCount).Sum(i =>
                    ((int)BinaryPrimitives.ReadUInt32BigEndian(collection.AsSpan(directory + 24 + 16 * i)) + 3) & ~3)];
                Array.Copy(collection, directory, font, 0, position);
                for (int i = 0; i < tableCount; i++)
                {
                    Span<byte> record = font.AsSpan(12 + 16 * i);
                    int length = (int)BinaryPrimitives.ReadUInt32BigEndian(record.Slice(12));
                    // Copies the table from its offset in the collection to the next aligned spot.
                    // It then points the record in the copied directory at that spot.
                    Array.Copy(collection, BinaryPrimitives.ReadUInt32BigEndian(record.Slice(8)), font, position, length);
                    BinaryPrimitives.WriteUInt32BigEndian(record.Slice(8), (uint)position);
                    position += (length + 3) & ~3;
                }
                return font;
            }
        }
    }
}
