// Stand-in for QuestPDF, written for Chicklist: text layout and fonts, drawn with PDFsharp.
// Text wraps at spaces, a word wider than the line breaks between characters (Korean included), '\n' starts a line.
// Every font family is drawn with one Hangul-capable font found on the machine, embedded with Unicode encoding.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing
{
    internal enum SpanKind { Text, PageNumber, TotalPages }

    internal class TextSpan
    {
        internal string Text;
        internal SpanKind Kind;
        internal TextStyle Style = TextStyle.Default;
    }

    /// <summary>Maps any family to the Hangul font of the machine: Malgun Gothic on Windows, NanumGothic (fonts-nanum) on Linux.</summary>
    internal class HangulFontResolver : IFontResolver
    {
        private const string RegularFace = "Hangul", BoldFace = "Hangul-Bold";
        private static readonly object Gate = new object();
        private readonly string _regular, _bold;

        private HangulFontResolver(string regular, string bold) { _regular = regular; _bold = bold; }

        internal static void Install()
        {
            lock (Gate)
            {
                if (GlobalFontSettings.FontResolver != null) return;
                var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                var candidates = new List<(string Regular, string Bold)>
                {
                    (Path.Combine(windows, "malgun.ttf"), Path.Combine(windows, "malgunbd.ttf")),
                    ("/usr/share/fonts/truetype/nanum/NanumGothic.ttf", "/usr/share/fonts/truetype/nanum/NanumGothicBold.ttf"),
                    ("/usr/share/fonts/truetype/nanum/NanumBarunGothic.ttf", "/usr/share/fonts/truetype/nanum/NanumBarunGothicBold.ttf"),
                };
                if (string.IsNullOrEmpty(windows)) candidates.RemoveAt(0);
                var found = candidates.FirstOrDefault(c => File.Exists(c.Regular));
                if (found.Regular == null)
                    throw new FileNotFoundException("No Hangul font found: install Malgun Gothic (Windows) or fonts-nanum (Linux).");
                GlobalFontSettings.FontResolver = new HangulFontResolver(found.Regular, File.Exists(found.Bold) ? found.Bold : null);
            }
        }

        /// <summary>
        /// This stub ignores the requested family name and the italic flag: every request resolves
        /// to the one Hangul face, or to the regular face with simulated bold when no bold file was
        /// found. QuestPDF instead draws the family and italic style that the text style asks for.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            if (!bold) return new FontResolverInfo(RegularFace);
            return _bold != null ? new FontResolverInfo(BoldFace) : new FontResolverInfo(RegularFace, true, false);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName == BoldFace ? _bold : _regular);
    }

    internal class TextElement : Element
    {
        internal readonly List<TextSpan> Spans = new();
        internal TextStyle BlockStyle = TextStyle.Default;
        internal HAlign Alignment = HAlign.Left;
        private readonly Dictionary<(double, TextStyle), List<Line>> _cache = new();
        private static readonly Dictionary<(double, bool), XFont> Fonts = new();

        internal TextSpan Add(string text, SpanKind kind)
        {
            var span = new TextSpan { Text = text ?? "", Kind = kind };
            Spans.Add(span);
            return span;
        }

        /// <summary>A span's style made concrete: font, colour, spacing per character, line metrics.</summary>
        private class Look
        {
            internal XFont Font;
            internal XColor Color;
            internal double Spacing, LineHeight, Baseline;
        }

        private class Piece { internal string Text; internal Look Look; internal double Width; internal bool Space; }

        private class Line
        {
            internal readonly List<Piece> Pieces = new();
            internal double Height, Baseline;
            internal bool Wrapped;
            internal double Used => Pieces.Sum(p => p.Width);
            internal double Width => Pieces.Count == 0 ? 0 : Pieces.Take(Pieces.FindLastIndex(p => !p.Space) + 1).Sum(p => p.Width);
            internal bool HasWord => Pieces.Any(p => !p.Space);
            internal void Touch(Look look) { Height = Math.Max(Height, look.LineHeight); Baseline = Math.Max(Baseline, look.Baseline); }
        }

        private Look Resolve(Ctx ctx, TextSpan span)
        {
            // In this stub the style's font family is never used and the font is always the
            // "Hangul" face, while QuestPDF renders with the family set in the style.
            var style = ctx.PageStyle.Overlay(BlockStyle).Overlay(span.Style);
            double size = style.Size ?? 12;
            // Weights collapse to two faces here, bold from 600 up and regular below, whereas
            // QuestPDF accepts the full range of font weights.
            bool bold = (style.Weight ?? 400) >= 600;
            XFont font;
            lock (Fonts)
            {
                if (!Fonts.TryGetValue((size, bold), out font))
                    Fonts[(size, bold)] = font = new XFont("Hangul", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                        new XPdfFontOptions(PdfFontEncoding.Unicode));
            }
            double ascent = font.Metrics.Ascent * size / font.Metrics.UnitsPerEm;
            double descent = Math.Abs(font.Metrics.Descent) * size / font.Metrics.UnitsPerEm;
            double lineHeight = style.LineHeightFactor is float f ? size * f : font.GetHeight();
            return new Look
            {
                Font = font,
                Color = Ctx.ToColor(style.Color),
                Spacing = (style.Spacing ?? 0) * size,
                LineHeight = lineHeight,
                Baseline = (lineHeight - ascent - descent) / 2 + ascent
            };
        }

        private static double Width(Ctx ctx, Look look, string s)
            => s.Length == 0 ? 0 : ctx.Measurer.MeasureString(s, look.Font).Width + look.Spacing * s.Length;

        private bool Dynamic => Spans.Any(s => s.Kind != SpanKind.Text);
        private List<Line> _fixedLines;

        /// <summary>Whole lines that fit go on this page, the others on the next (page numbers kept whole).</summary>
        internal override (Element Head, Element Tail) Split(Ctx ctx, double width, double height, bool force)
        {
            var lines = Lines(ctx, width);
            if (Dynamic || lines.Count < 2 || lines.Sum(l => l.Height) <= height + Eps) return Whole(ctx, width, height, force);
            int n = 0;
            for (double used = 0; n < lines.Count && used + lines[n].Height <= height + Eps; n++) used += lines[n].Height;
            if (n == 0 && !force) return (null, this);
            n = Math.Max(n, 1);
            return (WithLines(lines.Take(n).ToList()), WithLines(lines.Skip(n).ToList()));
        }

        private TextElement WithLines(List<Line> lines)
        {
            var copy = (TextElement)Copy();
            copy._fixedLines = lines;
            return copy;
        }

        private List<Line> Lines(Ctx ctx, double width)
        {
            if (_fixedLines != null) return _fixedLines;
            if (!Dynamic && _cache.TryGetValue((width, ctx.PageStyle), out var cached)) return cached;
            var lines = new List<Line>();
            var line = new Line();
            foreach (var span in Spans)
            {
                var look = Resolve(ctx, span);
                line.Touch(look);
                string text = span.Kind switch
                {
                    SpanKind.PageNumber => ctx.PageNumber.ToString(),
                    SpanKind.TotalPages => (ctx.TotalPages > 0 ? ctx.TotalPages : Math.Max(ctx.PageNumber, 99)).ToString(),
                    _ => span.Text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ')
                };
                foreach (var token in Tokens(text))
                {
                    if (token == "\n")
                    {
                        lines.Add(line);
                        line = new Line();
                        line.Touch(look);
                        continue;
                    }
                    bool space = token[0] == ' ';
                    double w = Width(ctx, look, token);
                    if (space)
                    {
                        if (line.Pieces.Count > 0 || !line.Wrapped)
                            line.Pieces.Add(new Piece { Text = token, Look = look, Width = w, Space = true });
                        continue;
                    }
                    if (line.HasWord && line.Used + w > width + Eps)
                    {
                        while (line.Pieces[^1].Space) line.Pieces.RemoveAt(line.Pieces.Count - 1);
                        lines.Add(line);
                        line = new Line { Wrapped = true };
                        line.Touch(look);
                    }
                    if (line.Used + w <= width + Eps)
                    {
                        line.Pieces.Add(new Piece { Text = token, Look = look, Width = w });
                        continue;
                    }
                    // a word wider than the line: break it between characters
                    foreach (var ch in token)
                    {
                        string c = ch.ToString();
                        double cw = Width(ctx, look, c);
                        if (line.HasWord && line.Used + cw > width + Eps)
                        {
                            lines.Add(line);
                            line = new Line { Wrapped = true };
                            line.Touch(look);
                        }
                        line.Pieces.Add(new Piece { Text = c, Look = look, Width = cw });
                    }
                }
            }
            lines.Add(line);
            if (!Dynamic) _cache[(width, ctx.PageStyle)] = lines;
            return lines;
        }

        /// <summary>"\n", runs of spaces and runs of other characters.</summary>
        private static IEnumerable<string> Tokens(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\n') { yield return "\n"; i++; continue; }
                bool space = text[i] == ' ';
                int j = i;
                while (j < text.Length && text[j] != '\n' && (text[j] == ' ') == space) j++;
                yield return text.Substring(i, j - i);
                i = j;
            }
        }

        protected override XSize MeasureCore(Ctx ctx, double width)
        {
            var lines = Lines(ctx, width);
            return new XSize(lines.Max(l => l.Width), lines.Sum(l => l.Height));
        }

        internal override void Draw(Ctx ctx, XRect r)
        {
            double y = r.Y;
            foreach (var line in Lines(ctx, r.Width))
            {
                double x = r.X + Alignment switch
                {
                    HAlign.Center => (r.Width - line.Width) / 2,
                    HAlign.Right => r.Width - line.Width,
                    _ => 0
                };
                double baseline = y + line.Baseline;
                int last = line.Pieces.FindLastIndex(p => !p.Space);
                for (int i = 0; i <= last;)
                {
                    // pieces of one look drawn as one string (spaces included, so the text extracts with them)
                    var look = line.Pieces[i].Look;
                    int j = i;
                    while (j <= last && line.Pieces[j].Look == look) j++;
                    string s = string.Concat(line.Pieces.Skip(i).Take(j - i).Select(p => p.Text));
                    var brush = new XSolidBrush(look.Color);
                    if (look.Spacing == 0)
                        ctx.Gfx.DrawString(s, look.Font, brush, x, baseline, XStringFormats.BaseLineLeft);
                    else
                    {
                        double cx = x;
                        foreach (var ch in s)
                        {
                            var c = ch.ToString();
                            ctx.Gfx.DrawString(c, look.Font, brush, cx, baseline, XStringFormats.BaseLineLeft);
                            cx += Width(ctx, look, c);
                        }
                    }
                    x += line.Pieces.Skip(i).Take(j - i).Sum(p => p.Width);
                    i = j;
                }
                y += line.Height;
            }
        }
    }
}
