/*
 * Builds a QuestPDF document that lays out supervision log entries as a fixed inspection form, one
 * A4 page per log item, with a page-number footer. The constructor stores the items, the project,
 * the font name and the two display flags, and it sets the library licence. Compose then walks the
 * items in order and calls ComposeContent and ComposeFooter for each page. ComposeContent stacks
 * the form's tables and uses the style helpers and ComposeNoteSection for repeated cell and box
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public class SupervisionLogPdfDocument : IDocument
    {
        /// <summary>
        /// Each element becomes its own page sequence, so the list order is the page order.
        /// </summary>
        private readonly List<LogItemModel> _items;
        private readonly ProjectModel _project;
        /// <summary>
        /// Applied as the default font family for every page, so it must name a font QuestPDF can
        /// resolve.
        /// </summary>
        private readonly string _fontName;
        /// <summary>
        /// When false, the serial-number cell still renders but is left blank, keeping the form
        /// layout fixed.
        /// </summary>
        private readonly bool _showDocNum;
        private readonly bool _showPageNum;

        public SupervisionLogPdfDocument(List<LogItemModel> items, ProjectModel project, string fontName, bool showDocNum, bool showPageNum)
        {
            // This is a process-wide static setting, so it also applies to any other QuestPDF
            // document generated afterwards.
            QuestPDF.Settings.License = LicenseType.Community;
            _items = items;
            _project = project;
            _fontName = fontName;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;
        }

        /// <summary>
        /// Each item gets its own container.Page call, so its content starts on a fresh page and
        /// may flow onto further pages.
        /// </summary>
        public void Compose(IDocumentContainer container)
        {
            foreach (var item in _items)
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1.5f, Unit.Centimetre);
                    page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(10).LineHeight(1.2f)); // 폰트 크기/줄간격

                    ComposeContent(page, item);
                    ComposeFooter(page);
                });
            }
        }

        private void ComposeContent(PageDescriptor page, LogItemModel item)
        {
            // The left and right borders are drawn in white, so they add blank width on each side
            // without a visible line.
            page.Content().BorderLeft(1.5f).BorderRight(1.5f).BorderColor(Colors.White).PaddingTop(5)
                .Column(col =>
                {
                    col.Item().PaddingBottom(10).Text("■ 건축공사 감리세부기준 [별지 제2호서식] <개정 2017. 2. 4.>").FontSize(8);
                    col.Item().PaddingBottom(10).Text("공 사 감 리 일 지").FontSize(22).Bold().AlignCenter();

                    col.Item().Table(table =>
                    {
                        // 컬럼 너비 균형
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(80);
                            columns.RelativeColumn(1);
                        });

                        // CellStyle 적용
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Text("일련번호");
                        // A two-column table with an 80-point label column and a value column that
                        // takes the remaining width.
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Text(_showDocNum ? item.DocumentNumber : "");
                    });

                    // Four columns of 80, 200, 55 and the remaining width hold two label/value
                    // pairs per row; the last row uses ColumnSpan(2) so it still fills four
                    // columns.
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(80);
                            columns.ConstantColumn(200);
                            columns.ConstantColumn(55);
                            columns.RelativeColumn(1);
                        });
                        
                        table.Cell().Element(CellStyle).Height(20).AlignCenter().AlignMiddle().Text("총괄감리책임자");
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Row(row =>
                        {
                            row.RelativeItem().AlignMiddle().Text(item.SupervisorName);
                            // The fixed 60-point item keeps the small signature hint at the
                            // bottom-right of the cell while the name takes the remaining width.
                            row.ConstantItem(60).AlignBottom().AlignRight().Text("(서명 또는 인)").FontSize(7);
                        });
                        
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Text("건축사보");
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Row(row =>
                        {
                            row.RelativeItem().AlignMiddle().Text(item.AssistantName);
                            row.ConstantItem(60).AlignBottom().AlignRight().Text("(서명 또는 인)").FontSize(7);
                        });

                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Text("공사명");
                        // The null-conditional operator keeps a missing project from throwing; the
                        // cell then gets a null project name.
                        table.Cell().Element(CellStyle).Height(20).AlignMiddle().Text(_project?.ProjectName);

                        // A date string that fails to parse under the current culture silently
                        // falls back to the current date and time.
                        DateTime date = DateTime.TryParse(item.IssuedDate, out var d) ? d : DateTime.Now;
                        table.Cell().ColumnSpan(2).Element(CellStyle).Height(20).Row(row =>
                        {
                            // The weekday comes from the "ddd" format under the current culture
                            // with a fixed suffix added, so the output depends on that culture.
                            row.RelativeItem().AlignMiddle().Text($"{date:yyyy년 MM월 dd일} ({date.ToString("ddd")}요일)");
                            row.ConstantItem(80).AlignMiddle().Text($"날씨 : {item.Weather}");
                        });
                    });

                    col.Item().PaddingTop(5).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(130);
                            columns.ConstantColumn(130);
                            columns.RelativeColumn(1);
                        });

                        // Table headers repeat at the top of each page when the rows overflow, so
                        // the location summary repeats as well.
                        table.Header(header =>
                        {
                            // CellStyle 적용
                            header.Cell().Element(CellStyle).AlignCenter().Column(c =>
                            {
                                c.Item().AlignCenter().Text("공종 및 세부공정");
                                var parts = new List<string>();
                                // The suffix is added only when missing, so BuildingName "101",
                                // FloorInfo "3" and an empty Location give the line "( 101동 / 3층
                                // )".
                                if (!string.IsNullOrWhiteSpace(item.BuildingName)) parts.Add(item.BuildingName.EndsWith("동") ? item.BuildingName : $"{item.BuildingName}동");
                                if (!string.IsNullOrWhiteSpace(item.FloorInfo)) parts.Add($"{item.FloorInfo}층");
                                if (!string.IsNullOrWhiteSpace(item.Location)) parts.Add(item.Location);
                                string loc = string.Join(" / ", parts);
                                // When all three location parts are blank the caption line is
                                // omitted entirely.
                                if (!string.IsNullOrEmpty(loc)) c.Item().AlignCenter().Text($"( {loc} )").FontSize(9);
                            });
                            header.Cell().Element(CellStyle).AlignCenter().AlignMiddle().Text("감리항목").FontSize(10); // 폰트 크기
                            header.Cell().Element(CellStyle).AlignCenter().AlignMiddle().Text("감리내용").FontSize(10); // 폰트 크기
                        });

                        // --- 데이터 행 ---
                        var displayRows = new List<(string Col1, string Col2, string Col3)>();
                        // Rows from LinkedTrades come first and rows from UserCLTrades follow, and
                        // each null collection is skipped.
                        if (item.LinkedTrades != null)
                            foreach (var trade in item.LinkedTrades)
                                displayRows.Add((trade.DisciplineDisplay, trade.CheckItemName, trade.CheckResult));

                        if (item.UserCLTrades != null)
                            foreach (var trade in item.UserCLTrades)
                                displayRows.Add((trade.DisciplineAndSub, trade.WorkAndCategory, trade.ReviewDetail));

                        // These hold the original values of the previous row, not the blanked
                        // ones, so grouping still works after a blanked cell.
                        string? prevCol1 = null;
                        string? prevCol2 = null;

                        foreach (var row in displayRows)
                        {
                            string c1 = row.Col1 == prevCol1 ? "" : row.Col1;
                            // Column 2 is blanked only when column 1 also matches. For example,
                            // rows (A,x), (A,x), (A,y), (B,y) print as A/x, blank/blank, blank/y,
                            // B/y. If the first row's Col1 is null, it equals the initial null and
                            // is blanked.
                            string c2 = (row.Col1 == prevCol1 && row.Col2 == prevCol2) ? "" : row.Col2;

                            // VisibleSideStyle 적용, 폰트 크기 9
                            table.Cell().Element(VisibleSideStyle).Text(c1).FontSize(9);
                            // Data cells draw only side borders, so consecutive rows read as one
                            // merged block per group.
                            table.Cell().Element(VisibleSideStyle).Text(c2).FontSize(9).LetterSpacing(-0.1f);
                            table.Cell().Element(VisibleSideStyle).Text(row.Col3).FontSize(9).LetterSpacing(-0.1f);

                            prevCol1 = row.Col1;
                            prevCol2 = row.Col2;
                        }

                        // VisibleSideLastStyle 적용
                        table.Cell().Element(VisibleSideLastStyle).Text("");
                        // The three empty cells draw the bottom border that closes the
                        // side-bordered data rows. Without them the table would end open.
                        table.Cell().Element(VisibleSideLastStyle).Text("");
                        table.Cell().Element(VisibleSideLastStyle).Text("");
                    });

                    // The 50-point minimum keeps each note box visible with writing space even
                    // when its content is empty.
                    ComposeNoteSection(col, "특기사항", item.SpecialNote, 50);
                    ComposeNoteSection(col, "지적사항 및 처리결과", item.IssueAndAction, 50);

                    // 작성방법 섹션
                    col.Item().ShowOnce().PaddingTop(5).Column(innerCol =>
                    {
                        // ShowOnce on the enclosing column means these instructions are drawn a
                        // single time even if the item's content breaks across pages.
                        innerCol.Item().Height(20).Background(Colors.Grey.Lighten2).BorderTop(.5f).BorderBottom(.5f).AlignCenter().AlignMiddle().Text("작성방법").FontSize(9);
                        innerCol.Item().Padding(2).Text("1. 공종에는 주요공종 및 단위공종 그리고 해당 층수를 기재합니다.").FontSize(8).LetterSpacing(-0.1f);
                        innerCol.Item().Padding(2).Text("2. 감리항목은 공종별 감리 체크리스트를 기반으로 감리항목을 기재합니다.").FontSize(8).LetterSpacing(-0.1f);
                        innerCol.Item().Padding(2).Text("3. 감리내용에는 각 감리항목에 대하여 육안검사․입회․시험 등 통한 감리내용을 구체적으로 기재하고, 그 결과와 업무수행 근거료자료를 상세히 기재합니다.").FontSize(8).LetterSpacing(-0.1f);
                        innerCol.Item().Padding(2).Text("4. 특기사항은 특별히 명기되어 있지 아니한 내용의 발생·조치사항 등을 기재합니다.").FontSize(8).LetterSpacing(-0.1f);
                        innerCol.Item().Padding(2).Text("5. 지적사항 및 처리결과는 재시공 및 공사중지 등 구두 또는 서면에 의한 지시내용과 처리결과를 기재합니다.").FontSize(8).LetterSpacing(-0.1f);
                        innerCol.Item().BorderTop(.5f).Text(" ").FontSize(8);
                    });
                });
        }

        private void ComposeFooter(PageDescriptor page)
        {
            page.Footer().PaddingTop(2).Row(row =>
            {
                // When page numbers are off, the footer row has no items and stays empty. Page
                // numbers and totals count pages across the whole document, not per item.
                if (_showPageNum)
                    row.RelativeItem().AlignRight().Text(x =>
                {
                    x.DefaultTextStyle(t => t.FontSize(9));
                    x.Span("페이지 "); x.CurrentPageNumber(); x.Span(" / "); x.TotalPages();
                });
            });
        }

        // --- CellStyle ---
        private IContainer CellStyle(IContainer container) => container
            .Border(0.5f)
            .PaddingHorizontal(5).PaddingVertical(3)
            .AlignLeft()
            .AlignMiddle();

        // → 데이터 행 셀 (좌우 테두리만)
        private IContainer VisibleSideStyle(IContainer container) => container
            .BorderLeft(.5f)
            .BorderRight(.5f)
            .PaddingHorizontal(5).PaddingVertical(2)
            .AlignLeft()
            .AlignTop();   // 상단 정렬 유지(겹침 방지)

        // → 항목 끝 셀: 좌우와 아래 테두리
        private IContainer VisibleSideLastStyle(IContainer container) => container
            .BorderLeft(.5f)
            .BorderRight(.5f)
            .BorderBottom(.5f)
            .PaddingHorizontal(5);

        // ----------------------
        // 특기사항 + 지적사항 섹션
        // ----------------------        
        private void ComposeNoteSection(ColumnDescriptor col, string title, string content, float minHeight)
        {
            // A single-column table with a title cell bordered top and sides and a content cell
            // bordered sides and bottom, which together draw one closed box.
            col.Item().PaddingTop(5)
                .Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1);
                    });

                    // 제목 행
                    table.Cell()
                        .BorderTop(0.5f)
                        .BorderLeft(0.5f)
                        .BorderRight(0.5f)
                        .PaddingHorizontal(5)
                        .PaddingVertical(3)
                        .AlignMiddle()
                        .Text(title)
                        .FontSize(10);

                    // 내용 행 (minHeight 적용)
                    table.Cell()
                        .BorderLeft(0.5f)
                        .BorderRight(0.5f)
                        .BorderBottom(0.5f)
                        .PaddingHorizontal(5)
                        .PaddingVertical(3)
                        .MinHeight(minHeight)
                        .Text(content)
                        .FontSize(9);
                });
        }
    }
}
