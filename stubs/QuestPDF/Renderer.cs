// Stand-in for QuestPDF, written for Chicklist: pagination and drawing with PDFsharp.
// First every page sequence (one per container.Page call) is laid out into pages: header and footer are
// measured for the page, the content is split into the part that fits between them and the rest, which goes
// on the next page. Then, the page count known, every page is drawn: header, content, footer.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Drawing
{
    internal static class Renderer
    {
        private const int MaxPages = 5000;

        private record PageLayout(PageDescriptor Sequence, Element Content, double HeaderHeight, double FooterHeight);

        internal static void Render(List<PageDescriptor> sequences, string filePath)
        {
            HangulFontResolver.Install();
            var ctx = new Ctx { Measurer = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards) };
            var pages = new List<PageLayout>();

            foreach (var seq in sequences)
            {
                ctx.PageStyle = seq.TextStyle;
                var (width, height) = Area(seq);
                Element rest = seq.ContentSlot;
                while (rest != null)
                {
                    ctx.PageNumber = pages.Count + 1;
                    double header = seq.HeaderSlot.Measure(ctx, width).Height;
                    double footer = seq.FooterSlot.Measure(ctx, width).Height;
                    ctx.FreshHeight = Math.Max(0, height - header - footer);
                    var (head, tail) = rest.Split(ctx, width, ctx.FreshHeight, true);
                    if (head == null || pages.Count >= MaxPages) (head, tail) = (rest, null);
                    pages.Add(new PageLayout(seq, head, header, footer));
                    MarkShown(ctx.PageNumber, seq.HeaderSlot, seq.FooterSlot, head);
                    rest = tail;
                }
            }

            using var document = new PdfDocument();
            ctx.TotalPages = pages.Count;
            foreach (var page in pages)
            {
                var seq = page.Sequence;
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromPoint(seq.PageSize.Width);
                pdfPage.Height = XUnit.FromPoint(seq.PageSize.Height);
                using var gfx = XGraphics.FromPdfPage(pdfPage);
                ctx.Gfx = gfx;
                ctx.PageNumber = document.PageCount;
                ctx.PageStyle = seq.TextStyle;
                var (width, height) = Area(seq);
                double x = seq.MarginLeft, y = seq.MarginTop;
                seq.HeaderSlot.Draw(ctx, new XRect(x, y, width, page.HeaderHeight));
                page.Content.Draw(ctx, new XRect(x, y + page.HeaderHeight, width, Math.Max(0, height - page.HeaderHeight - page.FooterHeight)));
                seq.FooterSlot.Draw(ctx, new XRect(x, y + height - page.FooterHeight, width, page.FooterHeight));
            }
            if (document.PageCount == 0) document.AddPage();
            document.Save(filePath);
        }

        private static (double Width, double Height) Area(PageDescriptor seq)
            => (Math.Max(0, seq.PageSize.Width - seq.MarginLeft - seq.MarginRight),
                Math.Max(0, seq.PageSize.Height - seq.MarginTop - seq.MarginBottom));

        /// <summary>ShowOnce elements placed on this page stay hidden on the later ones.</summary>
        private static void MarkShown(int pageNumber, params Element[] roots)
        {
            var stack = new Stack<Element>(roots.Where(r => r != null));
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is ShowOnceElement once)
                {
                    if (once.ShownOn != 0) continue;
                    once.ShownOn = pageNumber;
                }
                foreach (var child in e.Children) stack.Push(child);
            }
        }
    }
}
