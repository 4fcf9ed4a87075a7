// Stand-in for QuestPDF, written for Chicklist: the layout elements behind the fluent calls, drawn with PDFsharp.
// Every element can measure itself for a width, draw itself into a rectangle, and split itself into the part
// that fits a page and the rest (Column between items, Table between rows, text between lines; others whole).
using PdfSharp.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing
{
    internal enum HAlign { Left, Center, Right }
    internal enum VAlign { Top, Middle, Bottom }

    /// <summary>What layout and drawing share: the page being laid out or drawn, page count, default style, fonts.</summary>
    internal class Ctx
    {
        internal XGraphics Measurer;
        internal XGraphics Gfx;
        internal int PageNumber;
        internal int TotalPages;
        internal double FreshHeight = double.MaxValue; // content height of an empty page
        internal TextStyle PageStyle = TextStyle.Default;

        internal static XColor ToColor(string color)
        {
            if (string.IsNullOrWhiteSpace(color)) return XColors.Black;
            var hex = color.Trim().TrimStart('#');
            if (hex.Length == 3) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            // An unreadable colour string is drawn black in this stub, unlike QuestPDF, which
            // throws on it.
            try { return XColor.FromArgb((int)Convert.ToUInt32(hex, 16)); }
            catch (FormatException) { return XColors.Black; }
        }
    }

    internal abstract class Element
    {
        internal const double Eps = 0.01;
        internal virtual IEnumerable<Element> Children => Array.Empty<Element>();

        private Dictionary<(double, TextStyle, int, int), XSize> _memo;

        /// <summary>Natural size of the element when given this width (remembered per width and page).</summary>
        internal XSize Measure(Ctx ctx, double width)
        {
            var key = (width, ctx.PageStyle, ctx.PageNumber, ctx.TotalPages);
            _memo ??= new();
            if (!_memo.TryGetValue(key, out var size)) _memo[key] = size = MeasureCore(ctx, width);
            return size;
        }

        protected abstract XSize MeasureCore(Ctx ctx, double width);

        /// <summary>A shallow copy that measures itself anew.</summary>
        internal Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy._memo = null;
            return copy;
        }

        /// <summary>Draws the element into the rectangle its parent gives it (at least its measured size).</summary>
        internal abstract void Draw(Ctx ctx, XRect r);

        /// <summary>The part that fits in <paramref name="height"/> and the rest (null when all fits / nothing fits).
        /// With <paramref name="force"/> (top of an empty page) something is always placed.</summary>
        internal virtual (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force) => Whole(ctx, width, height, force);

        internal (Element, Element) Whole(Ctx ctx, double width, double height, bool force)
            => force || Measure(ctx, width).Height <= height + Eps ? (this, null) : (null, this);
    }

    /// <summary>A slot with one child; the base of every wrapping element and what IContainer hands out.</summary>
    internal class Container : Element, IContainer
    {
        internal Element Child;
        internal override IEnumerable<Element> Children => Child == null ? Array.Empty<Element>() : new[] { Child };

        protected override XSize MeasureCore(Ctx ctx, double width) => Child?.Measure(ctx, width) ?? new XSize(0, 0);
        internal override void Draw(Ctx ctx, XRect r) => Child?.Draw(ctx, r);

        /// <summary>Width and height left for the child.</summary>
        protected virtual (double W, double H) Inner(double width, double height) => (width, height);

        internal Container With(Element child)
        {
            var copy = (Container)Copy();
            copy.Child = child;
            return copy;
        }

        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
        {
            if (Child == null) return Whole(ctx, width, height, force);
            var (w, h) = Inner(width, height);
            var (head, tail) = Child.Split(ctx, w, h, force);
            if (head == null) return (null, this);
            return (With(head), tail == null ? null : With(tail));
        }
    }

    internal class PaddingElement : Container
    {
        internal float Left, Top, Right, Bottom;

        protected override (double W, double H) Inner(double width, double height)
            => (Math.Max(0, width - Left - Right), height - Top - Bottom);

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            var s = base.MeasureCore(ctx, Inner(width, 0).W);
            return new XSize(s.Width + Left + Right, s.Height + Top + Bottom);
        }

        internal override void Draw(Ctx ctx, XRect r)
            => Child?.Draw(ctx, new XRect(r.X + Left, r.Y + Top, Math.Max(0, r.Width - Left - Right), Math.Max(0, r.Height - Top - Bottom)));
    }

    /// <summary>Lines on the edges of the given rectangle; takes no space.</summary>
    internal class BorderElement : Container
    {
        internal float Left, Top, Right, Bottom;
        internal string Color = Colors.Black;

        internal override void Draw(Ctx ctx, XRect r)
        {
            Child?.Draw(ctx, r);
            var color = Ctx.ToColor(Color);
            void Line(float w, double x1, double y1, double x2, double y2)
            {
                if (w <= 0) return;
                ctx.Gfx.DrawLine(new XPen(color, w) { LineCap = XLineCap.Square }, x1, y1, x2, y2);
            }
            Line(Top, r.Left, r.Top, r.Right, r.Top);
            Line(Bottom, r.Left, r.Bottom, r.Right, r.Bottom);
            Line(Left, r.Left, r.Top, r.Left, r.Bottom);
            Line(Right, r.Right, r.Top, r.Right, r.Bottom);
        }
    }

    internal class BackgroundElement : Container
    {
        internal string Color;

        internal override void Draw(Ctx ctx, XRect r)
        {
            ctx.Gfx.DrawRectangle(new XSolidBrush(Ctx.ToColor(Color)), r);
            Child?.Draw(ctx, r);
        }
    }

    /// <summary>Places the child at its measured size; an unset direction gives the child the full extent.</summary>
    internal class AlignElement : Container
    {
        internal HAlign? H;
        internal VAlign? V;

        internal override void Draw(Ctx ctx, XRect r)
        {
            if (Child == null) return;
            var s = Child.Measure(ctx, r.Width);
            double w = H == null ? r.Width : Math.Min(s.Width, r.Width);
            double h = V == null ? r.Height : Math.Min(s.Height, r.Height);
            double x = r.X + H switch { HAlign.Center => (r.Width - w) / 2, HAlign.Right => r.Width - w, _ => 0 };
            double y = r.Y + V switch { VAlign.Middle => (r.Height - h) / 2, VAlign.Bottom => r.Height - h, _ => 0 };
            Child.Draw(ctx, new XRect(x, y, w, h));
        }
    }

    /// <summary>Height (fixed, kept whole) or MinHeight.</summary>
    internal class ConstrainedElement : Container
    {
        internal float? FixedHeight;
        internal float? MinHeight;

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            var s = base.MeasureCore(ctx, width);
            double h = FixedHeight ?? Math.Max(s.Height, MinHeight ?? 0);
            return new XSize(s.Width, h);
        }

        internal override void Draw(Ctx ctx, XRect r) => Child?.Draw(ctx, new XRect(r.X, r.Y, r.Width, FixedHeight ?? r.Height));

        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
            => FixedHeight != null ? Whole(ctx, width, height, force) : base.Split(ctx, width, height, force);
    }

    /// <summary>Shown on the first page it is placed on only (matters in headers and footers, which repeat).</summary>
    internal class ShowOnceElement : Container
    {
        internal int ShownOn;
        private bool Hidden(Ctx ctx) => ShownOn != 0 && ShownOn != ctx.PageNumber;

        protected override XSize MeasureCore(Ctx ctx, double width) => Hidden(ctx) ? new XSize(0, 0) : base.MeasureCore(ctx, width);
        internal override void Draw(Ctx ctx, XRect r) { if (!Hidden(ctx)) base.Draw(ctx, r); }
        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
            => Hidden(ctx) ? (this, null) : base.Split(ctx, width, height, force);
    }

    internal class PageBreakElement : Element
    {
        protected override XSize MeasureCore(Ctx ctx, double width) => new XSize(0, 0);
        internal override void Draw(Ctx ctx, XRect r) { }
    }

    internal class LineElement : Element
    {
        internal float Thickness;
        protected override XSize MeasureCore(Ctx ctx, double width) => new XSize(width, Thickness);
        internal override void Draw(Ctx ctx, XRect r)
            => ctx.Gfx.DrawLine(new XPen(XColors.Black, Thickness), r.Left, r.Top + Thickness / 2, r.Right, r.Top + Thickness / 2);
    }

    /// <summary>Items stacked top to bottom; breaks between items (and inside a splittable item); PageBreak items force a new page.</summary>
    internal class ColumnElement : Element
    {
        internal List<Element> Items = new List<Element>();
        internal override IEnumerable<Element> Children => Items;

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            double w = 0, h = 0;
            foreach (var item in Items)
            {
                var s = item.Measure(ctx, width);
                w = Math.Max(w, s.Width);
                h += s.Height;
            }
            return new XSize(w, h);
        }

        internal override void Draw(Ctx ctx, XRect r)
        {
            double y = r.Y;
            foreach (var item in Items)
            {
                double h = item.Measure(ctx, r.Width).Height;
                item.Draw(ctx, new XRect(r.X, y, r.Width, h));
                y += h;
            }
        }

        private static bool IsPageBreak(Element e)
        {
            while (e is Container c && e is not ShowOnceElement) e = c.Child;
            return e is PageBreakElement;
        }

        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
        {
            var head = new List<Element>();
            double used = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (IsPageBreak(item))
                {
                    // A break at the very top of a page adds no blank page.
                    if (force && head.Count == 0 && used <= 0) continue;
                    return (new ColumnElement { Items = head }, new ColumnElement { Items = Items.Skip(i + 1).ToList() });
                }
                var (a, b) = item.Split(ctx, width, height - used, force && used <= 0);
                if (a != null)
                {
                    head.Add(a);
                    used += a.Measure(ctx, width).Height;
                }
                if (b != null)
                {
                    if (head.Count == 0) return (null, this);
                    var rest = new List<Element> { b };
                    rest.AddRange(Items.Skip(i + 1));
                    return (new ColumnElement { Items = head }, new ColumnElement { Items = rest });
                }
            }
            return (head.Count == Items.Count ? this : new ColumnElement { Items = head }, null);
        }
    }

    /// <summary>Items side by side: constant widths first, the rest shared by the relative weights; kept whole.</summary>
    internal class RowElement : Element
    {
        private readonly List<(Container Slot, bool Constant, float Size)> _items = new();
        internal override IEnumerable<Element> Children => _items.Select(i => i.Slot);

        internal IContainer Add(bool constant, float size)
        {
            var slot = new Container();
            _items.Add((slot, constant, size));
            return slot;
        }

        private double[] Widths(double width)
        {
            double fixedSum = _items.Where(i => i.Constant).Sum(i => (double)i.Size);
            double weights = _items.Where(i => !i.Constant).Sum(i => (double)i.Size);
            double free = Math.Max(0, width - fixedSum);
            return _items.Select(i => i.Constant ? i.Size : (weights > 0 ? free * i.Size / weights : 0)).ToArray();
        }

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            var widths = Widths(width);
            double h = 0;
            for (int i = 0; i < _items.Count; i++) h = Math.Max(h, _items[i].Slot.Measure(ctx, widths[i]).Height);
            bool anyRelative = _items.Any(i => !i.Constant);
            return new XSize(anyRelative ? width : widths.Sum(), h);
        }

        internal override void Draw(Ctx ctx, XRect r)
        {
            var widths = Widths(r.Width);
            double x = r.X;
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Slot.Draw(ctx, new XRect(x, r.Y, widths[i], r.Height));
                x += widths[i];
            }
        }
    }
}
