// Stand-in for QuestPDF, written for Chicklist: the table element, drawn with PDFsharp.
// Cells are placed in the first free slot (row by row), spans taken into account. A page break falls between
// rows (a row-spanning cell cut by it shows again on the next page), only a row taller than a page is split
// inside, and the header rows are repeated on every page.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing
{
    internal class TableCell : Container, ITableCellContainer
    {
        internal int Row = -1, Column, RowSpan = 1, ColumnSpan = 1;
    }

    internal class TableElement : Element
    {
        internal readonly List<(bool Constant, float Size)> Columns = new();
        internal List<TableCell> HeaderCells = new();
        internal List<TableCell> Cells = new();
        private bool _placed;
        private const double MinRowPart = 24;

        internal override IEnumerable<Element> Children => HeaderCells.Concat(Cells);

        internal static TableCell AddCellTo(List<TableCell> cells)
        {
            var cell = new TableCell();
            cells.Add(cell);
            return cell;
        }

        /// <summary>Gives every cell its row and column: the next free slot after the previous cell.</summary>
        private void Place()
        {
            if (_placed) return;
            _placed = true;
            int n = Math.Max(1, Columns.Count);
            foreach (var cells in new[] { HeaderCells, Cells })
            {
                var taken = new HashSet<(int, int)>();
                int row = 0, col = 0;
                foreach (var cell in cells)
                {
                    cell.ColumnSpan = Math.Min(cell.ColumnSpan, n);
                    while (true)
                    {
                        if (col + cell.ColumnSpan > n) { row++; col = 0; continue; }
                        bool free = true;
                        for (int r = row; r < row + cell.RowSpan && free; r++)
                            for (int c = col; c < col + cell.ColumnSpan && free; c++)
                                free = !taken.Contains((r, c));
                        if (free) break;
                        col++;
                    }
                    cell.Row = row; cell.Column = col;
                    for (int r = row; r < row + cell.RowSpan; r++)
                        for (int c = col; c < col + cell.ColumnSpan; c++)
                            taken.Add((r, c));
                    col += cell.ColumnSpan;
                }
            }
        }

        private double[] ColumnWidths(double width)
        {
            double fixedSum = Columns.Where(c => c.Constant).Sum(c => (double)c.Size);
            double weights = Columns.Where(c => !c.Constant).Sum(c => (double)c.Size);
            double free = Math.Max(0, width - fixedSum);
            return Columns.Select(c => c.Constant ? c.Size : (weights > 0 ? free * c.Size / weights : 0)).ToArray();
        }

        private static double SpanWidth(double[] widths, TableCell cell)
        {
            double w = 0;
            for (int c = cell.Column; c < cell.Column + cell.ColumnSpan && c < widths.Length; c++) w += widths[c];
            return w;
        }

        /// <summary>Row heights: each row as tall as its one-row cells; a spanning cell's excess goes to its last row.</summary>
        private static double[] RowHeights(Ctx ctx, List<TableCell> cells, double[] widths)
        {
            int rows = cells.Count == 0 ? 0 : cells.Max(c => c.Row + c.RowSpan);
            var heights = new double[rows];
            foreach (var cell in cells.Where(c => c.RowSpan == 1))
                heights[cell.Row] = Math.Max(heights[cell.Row], cell.Measure(ctx, SpanWidth(widths, cell)).Height);
            foreach (var cell in cells.Where(c => c.RowSpan > 1).OrderBy(c => c.Row + c.RowSpan))
            {
                double need = cell.Measure(ctx, SpanWidth(widths, cell)).Height;
                double have = 0;
                for (int r = cell.Row; r < cell.Row + cell.RowSpan; r++) have += heights[r];
                if (need > have) heights[cell.Row + cell.RowSpan - 1] += need - have;
            }
            return heights;
        }

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            Place();
            var widths = ColumnWidths(width);
            double h = RowHeights(ctx, HeaderCells, widths).Sum() + RowHeights(ctx, Cells, widths).Sum();
            return new XSize(Columns.Any(c => !c.Constant) ? width : widths.Sum(), h);
        }

        internal override void Draw(Ctx ctx, XRect r)
        {
            Place();
            var widths = ColumnWidths(r.Width);
            double y = r.Y;
            foreach (var cells in new[] { HeaderCells, Cells })
            {
                var heights = RowHeights(ctx, cells, widths);
                foreach (var cell in cells)
                {
                    double x = r.X + widths.Take(cell.Column).Sum();
                    double top = y + heights.Take(cell.Row).Sum();
                    double h = heights.Skip(cell.Row).Take(cell.RowSpan).Sum();
                    cell.Draw(ctx, new XRect(x, top, SpanWidth(widths, cell), h));
                }
                y += heights.Sum();
            }
        }

        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
        {
            Place();
            if (Measure(ctx, width).Height <= height + Eps) return (this, null);
            var widths = ColumnWidths(width);
            var heights = RowHeights(ctx, Cells, widths);
            double header = RowHeights(ctx, HeaderCells, widths).Sum();

            // as many whole rows as fit (a row-spanning cell cut by the break is continued on the next page)
            int k = 0;
            for (double used = header; k < heights.Length - 1 && used + heights[k] <= height + Eps; k++) used += heights[k];
            while (k > 0 && Head(k).Measure(ctx, width).Height > height + Eps) k--;

            // a row taller than a whole page is split across pages (its cells split by items and lines)
            double left = height - header - heights.Take(k).Sum();
            if (heights[k] > ctx.FreshHeight + Eps && left >= MinRowPart || k == 0 && force)
            {
                var (head, tail) = SplitAt(ctx, widths, k, left, k == 0 && force);
                if (head != null && (k == 0 && force || head.Measure(ctx, width).Height <= height + Eps)) return (head, tail);
            }
            if (k > 0) return (Head(k), Tail(k));
            return (null, this);
        }

        private TableElement Part()
        {
            var part = new TableElement { HeaderCells = HeaderCells, _placed = true };
            part.Columns.AddRange(Columns);
            return part;
        }

        private static TableCell CopyOf(TableCell cell, Element child, int row, int rowSpan)
        {
            var copy = (TableCell)cell.With(child);
            copy.Row = row;
            copy.RowSpan = rowSpan;
            return copy;
        }

        /// <summary>Rows before <paramref name="k"/>; spans cut at the break end there.</summary>
        private TableElement Head(int k)
        {
            var part = Part();
            foreach (var c in Cells.Where(c => c.Row < k))
                part.Cells.Add(CopyOf(c, c.Child, c.Row, Math.Min(c.RowSpan, k - c.Row)));
            return part;
        }

        /// <summary>Rows from <paramref name="k"/> on; a cut spanning cell shows its content again.</summary>
        private TableElement Tail(int k)
        {
            var part = Part();
            foreach (var c in Cells.Where(c => c.Row + c.RowSpan > k))
                part.Cells.Add(c.Row >= k ? CopyOf(c, c.Child, c.Row - k, c.RowSpan) : CopyOf(c, c.Child, 0, c.Row + c.RowSpan - k));
            return part;
        }

        /// <summary>Rows before <paramref name="k"/> and as much of row k as fits in <paramref name="left"/>:
        /// its cells are split (Column items, text lines); what was placed whole leaves only its box on the next page.</summary>
        private (Element, Element) SplitAt(Ctx ctx, double[] widths, int k, double left, bool force)
        {
            var head = Part();
            var tail = Part();
            foreach (var c in Cells)
            {
                if (c.Row > k) tail.Cells.Add(CopyOf(c, c.Child, c.Row - k, c.RowSpan));
                else if (c.Row < k)
                {
                    head.Cells.Add(CopyOf(c, c.Child, c.Row, Math.Min(c.RowSpan, k + 1 - c.Row)));
                    if (c.Row + c.RowSpan > k) tail.Cells.Add(CopyOf(c, c.Child, 0, c.Row + c.RowSpan - k));
                }
                else
                {
                    var (a, b) = c.Split(ctx, SpanWidth(widths, c), left, true);
                    a ??= c;
                    if (!force && a.Measure(ctx, SpanWidth(widths, c)).Height > left + Eps) return (null, this);
                    head.Cells.Add(CopyOf(c, ((Container)a).Child, k, 1));
                    tail.Cells.Add(CopyOf(c, b != null ? ((Container)b).Child : BoxOnly(c.Child), 0, c.RowSpan));
                }
            }
            return (head, tail);
        }

        private static Element BoxOnly(Element e) => e is Container c and not AlignElement ? c.With(BoxOnly(c.Child)) : null;
    }
}
