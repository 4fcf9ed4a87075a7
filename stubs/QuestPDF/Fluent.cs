// Stand-in for QuestPDF, written for Chicklist: the fluent builder members the program calls.
// They only build a tree of layout elements (Layout.cs, Table.cs, Text.cs) that is drawn with PDFsharp.
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public static class ElementExtensions
    {
        /// <summary>
        /// Replaces any child the container already has. QuestPDF instead throws when a second
        /// child is given to a single-child container.
        /// </summary>
        private static T Set<T>(IContainer container, T element) where T : Element
        {
            ((Container)container).Child = element;
            return element;
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        // Padding: consecutive calls change the same padding (a later value replaces an earlier one).
        private static IContainer Pad(IContainer container, float? left, float? top, float? right, float? bottom)
        {
            var p = container as PaddingElement ?? Set(container, new PaddingElement());
            p.Left = left ?? p.Left; p.Top = top ?? p.Top; p.Right = right ?? p.Right; p.Bottom = bottom ?? p.Bottom;
            return p;
        }
        public static IContainer Padding(this IContainer c, float value) => Pad(c, value, value, value, value);
        public static IContainer PaddingHorizontal(this IContainer c, float value) => Pad(c, value, null, value, null);
        public static IContainer PaddingVertical(this IContainer c, float value) => Pad(c, null, value, null, value);
        public static IContainer PaddingLeft(this IContainer c, float value) => Pad(c, value, null, null, null);
        public static IContainer PaddingTop(this IContainer c, float value) => Pad(c, null, value, null, null);
        public static IContainer PaddingRight(this IContainer c, float value) => Pad(c, null, null, value, null);
        public static IContainer PaddingBottom(this IContainer c, float value) => Pad(c, null, null, null, value);

        // Border: consecutive calls (sides, colour) change the same border.
        private static IContainer Edge(IContainer container, float? left, float? top, float? right, float? bottom, string color = null)
        {
            var b = container as BorderElement ?? Set(container, new BorderElement());
            b.Left = left ?? b.Left; b.Top = top ?? b.Top; b.Right = right ?? b.Right; b.Bottom = bottom ?? b.Bottom;
            b.Color = color ?? b.Color;
            return b;
        }
        public static IContainer Border(this IContainer c, float value) => Edge(c, value, value, value, value);
        public static IContainer BorderLeft(this IContainer c, float value) => Edge(c, value, null, null, null);
        public static IContainer BorderTop(this IContainer c, float value) => Edge(c, null, value, null, null);
        public static IContainer BorderRight(this IContainer c, float value) => Edge(c, null, null, value, null);
        public static IContainer BorderBottom(this IContainer c, float value) => Edge(c, null, null, null, value);
        public static IContainer BorderColor(this IContainer c, string color) => Edge(c, null, null, null, null, color);

        public static IContainer Background(this IContainer container, string color) => Set(container, new BackgroundElement { Color = color });

        // Alignment: a horizontal and a vertical call in a row make one alignment.
        private static IContainer Align(IContainer container, HAlign? h, VAlign? v)
        {
            var a = container as AlignElement ?? Set(container, new AlignElement());
            a.H = h ?? a.H; a.V = v ?? a.V;
            return a;
        }
        public static IContainer AlignLeft(this IContainer c) => Align(c, HAlign.Left, null);
        public static IContainer AlignCenter(this IContainer c) => Align(c, HAlign.Center, null);
        public static IContainer AlignRight(this IContainer c) => Align(c, HAlign.Right, null);
        public static IContainer AlignTop(this IContainer c) => Align(c, null, VAlign.Top);
        public static IContainer AlignMiddle(this IContainer c) => Align(c, null, VAlign.Middle);
        public static IContainer AlignBottom(this IContainer c) => Align(c, null, VAlign.Bottom);

        public static IContainer Height(this IContainer container, float value) => Set(container, new ConstrainedElement { FixedHeight = value });
        public static IContainer MinHeight(this IContainer container, float value) => Set(container, new ConstrainedElement { MinHeight = value });

        public static IContainer ShowOnce(this IContainer container) => Set(container, new ShowOnceElement());
        public static void PageBreak(this IContainer container) => Set(container, new PageBreakElement());
        public static void LineHorizontal(this IContainer container, float thickness) => Set(container, new LineElement { Thickness = thickness });

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
            => handler(new ColumnDescriptor(Set(container, new ColumnElement())));

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
            => handler(new RowDescriptor(Set(container, new RowElement())));

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
            => handler(new TableDescriptor(Set(container, new TableElement())));

        public static TextBlockDescriptor Text(this IContainer container, string text)
        {
            var element = Set(container, new TextElement());
            return new TextBlockDescriptor(element, element.Add(text, SpanKind.Text));
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
            => handler(new TextDescriptor(Set(container, new TextElement())));
    }

    public class ColumnDescriptor
    {
        private readonly ColumnElement _column;
        internal ColumnDescriptor(ColumnElement column) { _column = column; }

        public IContainer Item()
        {
            var slot = new Container();
            _column.Items.Add(slot);
            return slot;
        }
    }

    public class RowDescriptor
    {
        private readonly RowElement _row;
        internal RowDescriptor(RowElement row) { _row = row; }

        public IContainer RelativeItem(float size = 1) => _row.Add(false, size);
        public IContainer ConstantItem(float size) => _row.Add(true, size);
    }

    public class TableDescriptor
    {
        private readonly TableElement _table;
        internal TableDescriptor(TableElement table) { _table = table; }

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(_table));
        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(_table.HeaderCells));
        public ITableCellContainer Cell() => TableElement.AddCellTo(_table.Cells);
    }

    public class TableColumnsDefinitionDescriptor
    {
        private readonly TableElement _table;
        internal TableColumnsDefinitionDescriptor(TableElement table) { _table = table; }

        public void ConstantColumn(float width) => _table.Columns.Add((true, width));
        public void RelativeColumn(float width = 1) => _table.Columns.Add((false, width));
    }

    public class TableCellDescriptor
    {
        private readonly List<TableCell> _cells;
        internal TableCellDescriptor(List<TableCell> cells) { _cells = cells; }

        public ITableCellContainer Cell() => TableElement.AddCellTo(_cells);
    }

    public static class TableCellExtensions
    {
        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint value)
        {
            ((TableCell)cell).ColumnSpan = (int)Math.Max(1, value);
            return cell;
        }

        public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint value)
        {
            ((TableCell)cell).RowSpan = (int)Math.Max(1, value);
            return cell;
        }
    }

    /// <summary>Styles one span (Span, CurrentPageNumber, TotalPages, or the text of Text(string)).</summary>
    public class TextSpanDescriptor
    {
        internal readonly TextSpan TextSpan;
        internal TextSpanDescriptor(TextSpan span) { TextSpan = span; }
    }

    /// <summary>The text of Text(string): span styles plus the paragraph alignment.</summary>
    public class TextBlockDescriptor : TextSpanDescriptor
    {
        private readonly TextElement _element;
        internal TextBlockDescriptor(TextElement element, TextSpan span) : base(span) { _element = element; }

        public TextBlockDescriptor AlignLeft() { _element.Alignment = HAlign.Left; return this; }
        public TextBlockDescriptor AlignCenter() { _element.Alignment = HAlign.Center; return this; }
        public TextBlockDescriptor AlignRight() { _element.Alignment = HAlign.Right; return this; }
    }

    public static class TextSpanDescriptorExtensions
    {
        private static T Style<T>(T d, Func<TextStyle, TextStyle> change) where T : TextSpanDescriptor
        {
            d.TextSpan.Style = change(d.TextSpan.Style);
            return d;
        }

        public static T FontFamily<T>(this T d, string value) where T : TextSpanDescriptor => Style(d, s => s.With(family: value));
        public static T FontSize<T>(this T d, float value) where T : TextSpanDescriptor => Style(d, s => s.With(size: value));
        public static T FontColor<T>(this T d, string color) where T : TextSpanDescriptor => Style(d, s => s.With(color: color));
        public static T Bold<T>(this T d) where T : TextSpanDescriptor => Style(d, s => s.With(weight: 700));
        public static T SemiBold<T>(this T d) where T : TextSpanDescriptor => Style(d, s => s.With(weight: 600));
        public static T LetterSpacing<T>(this T d, float value) where T : TextSpanDescriptor => Style(d, s => s.With(spacing: value));
        public static T LineHeight<T>(this T d, float value) where T : TextSpanDescriptor => Style(d, s => s.With(lineHeight: value));
    }

    /// <summary>Rich text: spans and page numbers with a shared default style.</summary>
    public class TextDescriptor
    {
        private readonly TextElement _element;
        internal TextDescriptor(TextElement element) { _element = element; }

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => _element.BlockStyle = handler(_element.BlockStyle) ?? _element.BlockStyle;
        public void AlignLeft() => _element.Alignment = HAlign.Left;
        public void AlignCenter() => _element.Alignment = HAlign.Center;
        public void AlignRight() => _element.Alignment = HAlign.Right;

        public TextSpanDescriptor Span(string text) => new TextSpanDescriptor(_element.Add(text, SpanKind.Text));
        public TextSpanDescriptor CurrentPageNumber() => new TextSpanDescriptor(_element.Add(null, SpanKind.PageNumber));
        public TextSpanDescriptor TotalPages() => new TextSpanDescriptor(_element.Add(null, SpanKind.TotalPages));
    }
}
