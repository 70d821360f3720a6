// Stand-in for the DevExpress.XtraGrid cell drawing and cell style event types.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string FieldName { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    using DevExpress.Utils;
    using DevExpress.XtraGrid.Columns;

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        /// <summary>
        /// No constructor or setter fills Column or CellValue, so they are always null in this
        /// stub, unlike DevExpress, which passes the column and value of the cell being drawn.
        /// </summary>
        public GridColumn Column { get; }
        public object CellValue { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public class RowCellStyleEventArgs : RowCellCustomDrawEventArgs { }
}
