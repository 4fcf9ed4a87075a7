using UglyToad.PdfPig;

namespace Chicklist.Tests
{
    // 보고서 PDF의 글자를 모든 페이지에 걸쳐 공백 없이 읽는다.
    internal static class PdfText
    {
        internal static string Read(string path)
        {
            using var pdf = PdfDocument.Open(path);
            // Spaces are removed, so callers must strip them from the text they search for.
            return string.Concat(pdf.GetPages().Select(p => p.Text)).Replace(" ", "");
        }
    }
}
