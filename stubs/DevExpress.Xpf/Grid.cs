// Stand-in for DevExpress.Xpf.Grid: a GridControl that shows and edits its rows through a WPF DataGrid.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode { None, AddNew }

    public enum MultiSelectMode { None, Row }

    [ContentProperty(nameof(Columns))]
    public class GridControl : Decorator
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(GridControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Rows are shown by this WPF DataGrid, the decorator's only child, rather than by the
        /// library's own grid views, so grouping and summaries do not exist here.
        /// </summary>
        private readonly DataGrid dataGrid = new DataGrid { CanUserAddRows = false, AutoGenerateColumns = true };
        private TableView view;
        private AutoGenerateColumnsMode autoGenerateColumns = AutoGenerateColumnsMode.AddNew;

        public GridControl()
        {
            Child = dataGrid;
            dataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            dataGrid.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            Columns.CollectionChanged += Columns_CollectionChanged;
            // The grid's own selection is not a routed SelectionChanged for the controls around it.
            dataGrid.SelectionChanged += (sender, e) => e.Handled = true;
            // A click anywhere in a row, a button in a cell included, makes that row the selected one.
            dataGrid.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (ItemsControl.ContainerFromElement(dataGrid, e.OriginalSource as DependencyObject) is DataGridRow row)
                    SelectedItem = row.Item;
            };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get => autoGenerateColumns;
            set { autoGenerateColumns = value; dataGrid.AutoGenerateColumns = value == AutoGenerateColumnsMode.AddNew; }
        }

        public MultiSelectMode SelectionMode
        {
            get => dataGrid.SelectionMode == DataGridSelectionMode.Extended ? MultiSelectMode.Row : MultiSelectMode.None;
            set => dataGrid.SelectionMode = value == MultiSelectMode.Row ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
        }

        public TableView View
        {
            get => view;
            set { view = value; if (view != null) view.Attach(this); }
        }

        public int VisibleRowCount => dataGrid.Items.Count;

        internal DataGrid DataGrid => dataGrid;

        public void RefreshData() => dataGrid.Items.Refresh();

        /// <summary>The value of the named property of the row shown at rowHandle.</summary>
        public object GetCellValue(int rowHandle, string fieldName)
        {
            // rowHandle is used as an index into the rows in their displayed order, and any
            // negative value gives null. In the library a row handle is not the visible index, and
            // negative handles stand for group rows.
            if (rowHandle < 0 || rowHandle >= dataGrid.Items.Count) return null;
            object row = dataGrid.Items[rowHandle];
            return row == null ? null : TypeDescriptor.GetProperties(row)[fieldName]?.GetValue(row);
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            dataGrid.Columns.Clear();
            foreach (GridColumn column in Columns)
                dataGrid.Columns.Add(column.GetColumn(view));
        }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

    /// <summary>A column bound to FieldName, or shown through CellTemplate.</summary>
    public class GridColumn
    {
        private DataGridColumn column;
        private Style cellStyle;

        public string FieldName { get; set; }
        public object Header { get; set; }
        public DataGridLength Width { get; set; } = DataGridLength.Auto;
        public bool AllowEditing { get; set; } = true;
        public DataTemplate CellTemplate { get; set; }

        public Style CellStyle
        {
            get => cellStyle;
            set { cellStyle = value; if (column != null) column.CellStyle = value; }
        }

        internal DataGridColumn GetColumn(TableView view)
        {
            if (column != null) return column;
            column = CellTemplate != null || string.IsNullOrEmpty(FieldName)
                ? new DataGridTemplateColumn { CellTemplate = CellTemplate }
                : new DataGridTextColumn { Binding = new Binding(FieldName) };
            column.Header = Header ?? FieldName;
            column.Width = view != null && view.AutoWidth && Width.IsAuto ? new DataGridLength(1, DataGridLengthUnitType.Star) : Width;
            column.IsReadOnly = !AllowEditing;
            column.SortMemberPath = FieldName;
            column.CellStyle = cellStyle;
            return column;
        }
    }

    /// <summary>How the grid shows its rows: editing on or off, and columns sized to fill the grid.</summary>
    public class TableView
    {
        private bool allowEditing = true;

        public GridControl Grid { get; private set; }
        /// <summary>
        /// Stored but never read here; in the library it shows or hides the panel used for grouping
        /// by column.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool AutoWidth { get; set; }

        public bool AllowEditing
        {
            get => allowEditing;
            set { allowEditing = value; if (Grid != null) Grid.DataGrid.IsReadOnly = !value; }
        }

        internal void Attach(GridControl grid)
        {
            Grid = grid;
            grid.DataGrid.IsReadOnly = !allowEditing;
            if (AutoWidth) grid.DataGrid.ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
    }
}
