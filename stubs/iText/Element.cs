// Stand-in for iText.Layout.Element: paragraphs, two-dimensional tables and their cells.
using System.Collections.Generic;
using iText.Kernel.Colors;
using iText.Layout.Properties;

namespace iText.Layout.Element
{
    public class Paragraph
    {
        public Paragraph(string text) { Text = text ?? ""; }

        internal string Text { get; }
        internal float FontSize { get; private set; } = 12;
        internal bool Bold { get; private set; }
        internal bool Italic { get; private set; }
        internal DeviceRgb Color { get; private set; }
        internal TextAlignment Alignment { get; private set; } = TextAlignment.LEFT;
        internal float MarginTop { get; private set; }
        internal float MarginBottom { get; private set; }
        internal float MarginLeft { get; private set; }

        public Paragraph SetFontSize(float size) { FontSize = size; return this; }
        public Paragraph SimulateBold() { Bold = true; return this; }
        public Paragraph SimulateItalic() { Italic = true; return this; }
        public Paragraph SetFontColor(DeviceRgb color) { Color = color; return this; }
        public Paragraph SetTextAlignment(TextAlignment alignment) { Alignment = alignment; return this; }
        public Paragraph SetMarginTop(float margin) { MarginTop = margin; return this; }
        public Paragraph SetMarginBottom(float margin) { MarginBottom = margin; return this; }
        public Paragraph SetMarginLeft(float margin) { MarginLeft = margin; return this; }
    }

    public class Cell
    {
        internal List<Paragraph> Paragraphs { get; } = new List<Paragraph>();

        public Cell Add(Paragraph paragraph) { Paragraphs.Add(paragraph); return this; }
    }

    /// <summary>Columns of equal width over the whole line; header cells repeat on each page.</summary>
    public class Table
    {
        public Table(int columns) { Columns = columns; }

        internal int Columns { get; }
        internal float MarginTop { get; private set; }
        internal List<Cell> HeaderCells { get; } = new List<Cell>();
        internal List<Cell> Cells { get; } = new List<Cell>();

        /// <summary>
        /// This call does nothing in this stub, because Document always spreads a table over the
        /// full width between the margins, which iText does only after this call.
        /// </summary>
        public Table UseAllAvailableWidth() => this;
        public Table SetMarginTop(float margin) { MarginTop = margin; return this; }
        public Table AddHeaderCell(Cell cell) { HeaderCells.Add(cell); return this; }
        public Table AddCell(Cell cell) { Cells.Add(cell); return this; }
    }
}
