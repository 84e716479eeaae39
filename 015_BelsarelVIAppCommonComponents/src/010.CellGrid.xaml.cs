/*
 * A user control that lays out CellValue items on a grid of equal star-sized rows and columns. It
 * rebuilds all definitions and children from scratch whenever Cells, CellBorderThickness or
 * CellBorderColor changes. Rebuild first finds the highest row and column any cell reaches, spans
 * included, then creates that many rows and columns, then adds one bordered, scaled text block per
 * cell. Cells with a ClickCommand also get handlers that run the action on click and, on hover,
 * show a hand cursor and thicken the border.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// CellGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class CellGrid : UserControl
    {
        #region Properties

        /// <summary>
        /// The callback fires only when a different value is assigned. Adding to or editing items
        /// in the same list does not rebuild the grid, so a new list has to be assigned to show
        /// changes.
        /// </summary>
        public static readonly DependencyProperty CellsProperty =
            DependencyProperty.Register("Cells", typeof(IReadOnlyList<CellValue>), typeof(CellGrid), new FrameworkPropertyMetadata(new List<CellValue>(),
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if ((s as CellGrid) is { } self) { self.Rebuild(); }
                    }
                )));
        public IReadOnlyList<CellValue> Cells
        {
            get => (IReadOnlyList<CellValue>)GetValue(CellsProperty);
            set => SetValue(CellsProperty, value);
        }

        /// <summary>
        /// Every cell border uses this thickness whether or not it is visible, and hovering
        /// multiplies it by three.
        /// </summary>
        public static readonly DependencyProperty CellBorderThicknessProperty =
            DependencyProperty.Register("CellBorderThickness", typeof(Thickness), typeof(CellGrid), new FrameworkPropertyMetadata(new Thickness(1.0),
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if ((s as CellGrid) is { } self) { self.Rebuild(); }
                    }
                )));
        public Thickness CellBorderThickness
        {
            get => (Thickness)GetValue(CellBorderThicknessProperty);
            set => SetValue(CellBorderThicknessProperty, value);
        }

        /// <summary>
        /// Used only for cells whose HasBorder is true; the other cells get a transparent brush.
        /// </summary>
        public static readonly DependencyProperty CellBorderColorProperty =
            DependencyProperty.Register("CellBorderColor", typeof(Color), typeof(CellGrid), new FrameworkPropertyMetadata(Colors.White,
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if ((s as CellGrid) is { } self) { self.Rebuild(); }
                    }
                )));
        public Color CellBorderColor
        {
            get => (Color)GetValue(CellBorderColorProperty);
            set => SetValue(CellBorderColorProperty, value);
        }



        #endregion
        #region Constructor

        public CellGrid()
        {
            this.InitializeComponent();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Discards all previous children and definitions first, so each call reflects only the
        /// current Cells and border settings. Handlers attached to earlier borders are dropped
        /// along with those borders.
        /// </summary>
        private void Rebuild()
        {
            GridBody.Children.Clear();
            GridBody.ColumnDefinitions.Clear();
            GridBody.RowDefinitions.Clear();

            // A null Cells value leaves the grid empty, with no rows or columns.
            if (Cells is { } cells)
            {
                #region Calc RowCount , ColumnCount

                // Both counters hold the highest zero-based index reached, not a count. Starting
                // at 0 means an empty list still yields one row and one column.
                var rowCount = 0;
                var columnCount = 0;
                foreach (var c in cells)
                {
                    // Last row covered by the cell: Row 2 with RowSpan 3 ends at row 4, so the
                    // grid needs rows 0 through 4.
                    var endRow = c.Row + c.RowSpan - 1;
                    var endColumn = c.Column + c.ColumnSpan - 1;

                    if (rowCount < endRow)
                    {
                        rowCount = endRow;
                    }

                    if (columnCount < endColumn)
                    {
                        columnCount = endColumn;
                    }
                }

                #endregion


                // The <= bound turns the highest index into a count; index 4 gives five equal
                // rows.
                for (int i = 0; i <= rowCount; ++i)
                {
                    this.GridBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }

                for (int i = 0; i <= columnCount; ++i)
                {
                    this.GridBody.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }

                foreach (var c in cells)
                {
                    #region Border , Text 

                    var border = new Border();
                    border.ToolTip = c.ToolTipText;

                    // Both branches keep the same thickness, so borderless cells take the same
                    // space as bordered ones. Only the brush becomes transparent.
                    if (c.HasBorder)
                    {
                        border.BorderThickness = this.CellBorderThickness;
                        border.BorderBrush = new SolidColorBrush(CellBorderColor);
                    }
                    else
                    {
                        border.BorderThickness = this.CellBorderThickness;
                        border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    }
                    border.Background = new SolidColorBrush(c.BackgroundColor);

                    // The Viewbox scales the text to fit the cell's size.
                    var viewbox = new Viewbox();
                    var text = new TextBlock();
                    text.Text = c.Text;
                    text.Foreground = new SolidColorBrush(c.TextColor);

                    viewbox.Child = text;
                    border.Child = viewbox;

                    #endregion

                    #region Event , 

                    // Cells without an action get no handlers, so they neither react to clicks nor
                    // change the cursor.
                    if (c.ClickCommand is not null)
                    {
                        border.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) =>
                        {
                            c.ClickCommand.Invoke();
                        };

                        // The cursor is set on the whole control, not the border. MouseLeave
                        // resets it to null, so the inherited cursor applies again.
                        border.MouseEnter += (object sender, MouseEventArgs e) =>
                        {
                            this.Cursor = Cursors.Hand;

                            // Hover triples each side of the current CellBorderThickness, so 1
                            // becomes 3; MouseLeave restores the unscaled value.
                            double thicknessFactor = 3;
                            border.BorderThickness = new Thickness(
                                this.CellBorderThickness.Left * thicknessFactor
                                , this.CellBorderThickness.Top * thicknessFactor
                                , this.CellBorderThickness.Right * thicknessFactor
                                , this.CellBorderThickness.Bottom * thicknessFactor
                                );
                        };

                        border.MouseLeave += (object sender, MouseEventArgs e) =>
                        {
                            this.Cursor = null;

                            border.BorderThickness = this.CellBorderThickness;
                        };

                    }

                    #endregion

                    #region Register 

                    // Grid.SetRow and the related calls store attached values on the border, so
                    // setting them after the border is added still places it at its row, column
                    // and spans.
                    this.GridBody.Children.Add(border);
                    Grid.SetRow(border, c.Row);
                    Grid.SetColumn(border, c.Column);

                    Grid.SetRowSpan(border, c.RowSpan);
                    Grid.SetColumnSpan(border, c.ColumnSpan);

                    #endregion
                }


            }




        }

        #endregion

    }
}
