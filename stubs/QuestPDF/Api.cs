// Stand-in for QuestPDF, written for Chicklist: the document-level members the program calls,
// drawn with PDFsharp (see Renderer.cs). Not the QuestPDF library.
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    /// <summary>Accepted for compatibility; the stand-in checks no licence.</summary>
    public static class Settings
    {
        /// <summary>
        /// QuestPDF itself throws when a document is generated with no licence type set; the
        /// generation path in this stub makes no such check.
        /// </summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    public enum Unit { Point, Centimetre, Millimetre, Inch }

    public interface IDocument
    {
        void Compose(IDocumentContainer container);
        DocumentMetadata GetMetadata() => DocumentMetadata.Default;
    }

    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    /// <summary>A place in the layout that takes one child (built with the extension methods in QuestPDF.Fluent).</summary>
    public interface IContainer { }

    public interface ITableCellContainer : IContainer { }

    public class DocumentMetadata
    {
        public static DocumentMetadata Default => new DocumentMetadata();
    }

    /// <summary>Immutable text style; unset values are inherited (page DefaultTextStyle -> text -> span).</summary>
    public class TextStyle
    {
        internal string Family { get; private init; }
        internal float? Size { get; private init; }
        internal int? Weight { get; private init; }
        internal string Color { get; private init; }
        internal float? Spacing { get; private init; }
        internal float? LineHeightFactor { get; private init; }

        public static TextStyle Default => new TextStyle();

        public TextStyle FontFamily(string value) => With(family: value);
        public TextStyle FontSize(float value) => With(size: value);
        public TextStyle LineHeight(float value) => With(lineHeight: value);

        internal TextStyle With(string family = null, float? size = null, int? weight = null, string color = null,
            float? spacing = null, float? lineHeight = null) => new TextStyle
        {
            Family = family ?? Family,
            Size = size ?? Size,
            Weight = weight ?? Weight,
            Color = color ?? Color,
            Spacing = spacing ?? Spacing,
            LineHeightFactor = lineHeight ?? LineHeightFactor
        };

        /// <summary>This style with the values of <paramref name="over"/> laid on top.</summary>
        internal TextStyle Overlay(TextStyle over) => over == null ? this
            : With(over.Family, over.Size, over.Weight, over.Color, over.Spacing, over.LineHeightFactor);
    }
}

namespace QuestPDF.Helpers
{
    public class PageSize
    {
        public float Width { get; }
        public float Height { get; }
        public PageSize(float width, float height) { Width = width; Height = height; }
    }

    public static class PageSizes
    {
        public static PageSize A4 => new PageSize(595.4f, 842f);
    }

    /// <summary>Colours as "#RRGGBB" strings (Material palette values).</summary>
    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Lighten5 = "#FAFAFA";
            public const string Lighten4 = "#F5F5F5";
            public const string Lighten3 = "#EEEEEE";
            public const string Lighten2 = "#E0E0E0";
            public const string Lighten1 = "#BDBDBD";
            public const string Medium = "#9E9E9E";
            public const string Darken1 = "#757575";
            public const string Darken2 = "#616161";
            public const string Darken3 = "#424242";
            public const string Darken4 = "#212121";
        }
    }
}

namespace QuestPDF.Fluent
{
    /// <summary>A document built from a compose action (Document.Create).</summary>
    public class Document : IDocument
    {
        private readonly Action<IDocumentContainer> _handler;
        private Document(Action<IDocumentContainer> handler) { _handler = handler; }

        public static Document Create(Action<IDocumentContainer> handler) => new Document(handler);

        public void Compose(IDocumentContainer container) => _handler(container);
    }

    public class PageDescriptor
    {
        internal PageSize PageSize { get; private set; } = PageSizes.A4;
        internal float MarginLeft, MarginTop, MarginRight, MarginBottom;
        internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
        internal readonly Container HeaderSlot = new Container();
        internal readonly Container ContentSlot = new Container();
        internal readonly Container FooterSlot = new Container();

        public void Size(PageSize pageSize) => PageSize = pageSize;

        public void Margin(float value, Unit unit = Unit.Point)
        {
            var points = value * UnitToPoints(unit);
            MarginLeft = MarginTop = MarginRight = MarginBottom = points;
        }

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle) ?? TextStyle;

        public IContainer Header() => HeaderSlot;
        public IContainer Content() => ContentSlot;
        public IContainer Footer() => FooterSlot;

        internal static float UnitToPoints(Unit unit) => unit switch
        {
            Unit.Centimetre => 72f / 2.54f,
            Unit.Millimetre => 7.2f / 2.54f,
            Unit.Inch => 72f,
            _ => 1f
        };
    }

    public static class GenerateExtensions
    {
        /// <summary>Lays the document out (all pages, so TotalPages is known), then draws it to a PDF file.</summary>
        public static void GeneratePdf(this IDocument document, string filePath)
        {
            var container = new DocumentContainer();
            document.Compose(container);
            Renderer.Render(container.Pages, filePath);
        }
    }

    internal class DocumentContainer : IDocumentContainer
    {
        internal readonly List<PageDescriptor> Pages = new List<PageDescriptor>();

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }
}
