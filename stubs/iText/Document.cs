// Stand-in for iText.Layout.Document: lays the added paragraphs and tables out on A4 pages with
// PDFsharp and writes the file when disposed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        private const double CellPadding = 4;
        private readonly Kernel.Pdf.PdfDocument pdf;
        private readonly List<object> elements = new List<object>();
        private double top = 36, right = 36, bottom = 36, left = 36;
        private PdfSharp.Pdf.PdfDocument output;
        private XGraphics gfx;
        private double y;

        public Document(Kernel.Pdf.PdfDocument pdf)
        {
            this.pdf = pdf;
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        public void SetMargins(float top, float right, float bottom, float left)
        {
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            this.left = left;
        }

        public Document Add(Paragraph paragraph) { elements.Add(paragraph); return this; }

        public Document Add(Table table) { elements.Add(table); return this; }

        public void Dispose()
        {
            output = new PdfSharp.Pdf.PdfDocument();
            NewPage();
            foreach (object element in elements)
            {
                if (element is Paragraph paragraph) DrawParagraph(paragraph);
                else DrawTable((Table)element);
            }
            gfx.Dispose();
            output.Save(pdf.Writer.Path);
        }

        private double PageWidth => gfx.PageSize.Width - left - right;

        private void NewPage()
        {
            gfx?.Dispose();
            var page = output.AddPage();
            page.Size = PageSize.A4;
            gfx = XGraphics.FromPdfPage(page);
            y = top;
        }

        /// <summary>
        /// Every paragraph is drawn with the resolver's Arial or DejaVu Sans face, where iText
        /// defaults to Helvetica. Bold and italic also load real bold and italic font files here,
        /// whereas iText's SimulateBold and SimulateItalic synthesize them from the regular face.
        /// </summary>
        private static XFont Font(Paragraph p) =>
            new XFont(SystemFontResolver.Family, p.FontSize, (p.Bold ? XFontStyleEx.Bold : 0) | (p.Italic ? XFontStyleEx.Italic : 0));

        private static double LineHeight(XFont font) => font.Size * 1.3;

        /// <summary>Breaks text into lines no wider than width, at spaces where it can and inside a word where it must.</summary>
        private List<string> Wrap(string text, XFont font, double width)
        {
            var lines = new List<string>();
            foreach (string paragraphLine in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraphLine.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (gfx.MeasureString(candidate, font).Width <= width) { line = candidate; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    while (line.Length > 1 && gfx.MeasureString(line, font).Width > width)
                    {
                        int fit = line.Length - 1;
                        while (fit > 1 && gfx.MeasureString(line.Substring(0, fit), font).Width > width) fit--;
                        lines.Add(line.Substring(0, fit));
                        line = line.Substring(fit);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private void DrawParagraph(Paragraph p)
        {
            XFont font = Font(p);
            XBrush brush = p.Color == null ? XBrushes.Black : new XSolidBrush(XColor.FromArgb(p.Color.Red, p.Color.Green, p.Color.Blue));
            double width = PageWidth - p.MarginLeft;
            y += p.MarginTop;
            foreach (string line in Wrap(p.Text, font, width))
            {
                if (y + LineHeight(font) > gfx.PageSize.Height - bottom) NewPage();
                double lineWidth = gfx.MeasureString(line, font).Width;
                // Only CENTER moves a line in this stub. RIGHT and every other alignment are drawn
                // flush left, unlike iText, which right-aligns or justifies them.
                double x = left + p.MarginLeft + (p.Alignment == TextAlignment.CENTER ? (width - lineWidth) / 2 : 0);
                gfx.DrawString(line, font, brush, new XPoint(x, y + font.Size));
                y += LineHeight(font);
            }
            y += p.MarginBottom;
        }

        private void DrawTable(Table table)
        {
            double columnWidth = PageWidth / table.Columns;
            y += table.MarginTop;
            DrawRow(table.HeaderCells, columnWidth, null);
            for (int i = 0; i < table.Cells.Count; i += table.Columns)
                DrawRow(table.Cells.Skip(i).Take(table.Columns).ToList(), columnWidth, table.HeaderCells);
        }

        /// <summary>Draws one row of bordered cells; a row that does not fit starts a new page, under the header row again.</summary>
        private void DrawRow(List<Cell> cells, double columnWidth, List<Cell> header)
        {
            if (cells.Count == 0) return;
            var content = cells.Select(c => c.Paragraphs.Select(p => (p, lines: Wrap(p.Text, Font(p), columnWidth - 2 * CellPadding))).ToList()).ToList();
            double height = content.Max(c => c.Sum(x => x.lines.Count * LineHeight(Font(x.p)))) + 2 * CellPadding;
            // A row is never split in this stub: a row taller than the space left moves whole to a
            // new page, and a row taller than a whole page runs past the bottom margin. iText
            // would split such a row across pages instead.
            if (y + height > gfx.PageSize.Height - bottom)
            {
                NewPage();
                if (header != null) DrawRow(header, columnWidth, null);
            }
            for (int column = 0; column < content.Count; column++)
            {
                double x = left + column * columnWidth;
                gfx.DrawRectangle(XPens.Gray, x, y, columnWidth, height);
                double lineY = y + CellPadding;
                foreach (var (p, lines) in content[column])
                {
                    XFont font = Font(p);
                    foreach (string line in lines)
                    {
                        gfx.DrawString(line, font, XBrushes.Black, new XPoint(x + CellPadding, lineY + font.Size));
                        lineY += LineHeight(font);
                    }
                }
            }
            y += height;
        }
    }

    /// <summary>Gives PDFsharp the system's fonts: Arial on Windows, DejaVu Sans (Debian's fonts-dejavu-core) elsewhere.</summary>
    internal class SystemFontResolver : IFontResolver
    {
        internal const string Family = "Report Sans";

        private static readonly string[][] Faces =
        {
            new[] { "arial.ttf", "DejaVuSans.ttf" },
            new[] { "arialbd.ttf", "DejaVuSans-Bold.ttf" },
            new[] { "ariali.ttf", "DejaVuSans-Oblique.ttf" },
            new[] { "arialbi.ttf", "DejaVuSans-BoldOblique.ttf" },
        };

        private static readonly string[] Folders =
        {
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            "/usr/share/fonts/truetype/dejavu",
            "/usr/share/fonts/dejavu",
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo(((isBold ? 1 : 0) + (isItalic ? 2 : 0)).ToString());

        public byte[] GetFont(string faceName)
        {
            foreach (string file in Faces[int.Parse(faceName)])
                foreach (string folder in Folders.Where(f => !string.IsNullOrEmpty(f)))
                {
                    string path = Path.Combine(folder, file);
                    if (File.Exists(path)) return File.ReadAllBytes(path);
                }
            throw new FileNotFoundException("No font for the PDF report: install Arial or DejaVu Sans (fonts-dejavu-core).");
        }
    }
}
