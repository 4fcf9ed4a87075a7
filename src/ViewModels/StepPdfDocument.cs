/*
 * Builds a QuestPDF document of review steps. It can render a log table, a checklist, or both,
 * each as its own page set. Compose picks the page sets from the type string, and PreparePage
 * gives each one the same size, margin and font. ComposeLog groups the step items by building,
 * period and category into numbered table rows. ComposeChecklist groups them by building and
 * period, giving each group a title, an info table, a result table with row spans, and a signature
 * block. All rendering reads the fields set once in the constructor.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Linq;
using System.Collections.Generic;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// Exposes the two IDocument members QuestPDF calls, Compose for layout and GetMetadata for
    /// document properties.
    /// </summary>
    public class StepPdfDocument : IDocument
    {
        /// <summary>
        /// Source rows for both layouts; both composers enumerate it in its original order.
        /// </summary>
        private readonly List<StepItem> _data;
        private readonly ProjectModel _project;
        /// <summary>
        /// Selects the page sets: "Both", "Log", or anything else, which renders the checklist
        /// only.
        /// </summary>
        private readonly string _type;
        /// <summary>
        /// When false, the document number cell in the checklist info table is left empty.
        /// </summary>
        private readonly bool _showDocNum;
        /// <summary>
        /// Controls the page-number footer in both layouts.
        /// </summary>
        private readonly bool _showPageNum;
        private readonly string _fontName;

        /// <summary>
        /// Names printed in the checklist signature block.
        /// </summary>
        private readonly string _generalManager;
        private readonly string _subManager;

        public StepPdfDocument(
            List<StepItem> data,
            ProjectModel project,
            string type,
            bool showDocNum,
            bool showPageNum,
            string generalManager,
            string subManager,
            string fontName = "Malgun Gothic")
        {
            _data = data;
            _project = project;
            _type = type;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;

            // A null manager name is replaced by a fixed placeholder, so the signature rows never
            // receive null.
            _generalManager = generalManager ?? "미지정";
            _subManager = subManager ?? "미지정";
            _fontName = fontName;
        }

        public void Compose(IDocumentContainer container)
        {
            // With "Both", the log page set comes first and the checklist second, each prepared
            // separately.
            if (_type == "Both")
            {
                container.Page(page => { PreparePage(page); ComposeLog(page); });
                container.Page(page => { PreparePage(page); ComposeChecklist(page); });
                return;
            }

            // A null or unrecognised type falls to the else branch, so the checklist is the
            // fallback.
            container.Page(page =>
            {
                PreparePage(page);
                if (_type == "Log") ComposeLog(page);
                else ComposeChecklist(page);
            });
        }

        /// <summary>
        /// Settings apply per page set, so every Page call must run this before composing content.
        /// </summary>
        private void PreparePage(PageDescriptor page)
        {
            // On A4 (about 595 pt wide), 1.5 cm margins leave roughly 510 pt of content width for
            // the tables below.
            page.Size(PageSizes.A4);
            page.Margin(1.5f, Unit.Centimetre);
            page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9.0f));
        }

        private void ComposeLog(PageDescriptor page)
        {
            // 1. 헤더
            page.Header().Column(col =>
            {
                col.Item().Text("[별표 1] <개정 2020. 12. 24.>").FontSize(8.0f);
                col.Item().PaddingBottom(10).Text("단계별 감리 체크리스트 대장").FontSize(20.0f).SemiBold().AlignCenter();
            });

            // 2. 대장 표
            page.Content().Table(table =>
            {
                // The fixed columns take 275 pt, so the relative detail column gets roughly 235 pt
                // of the 510 pt content width.
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(35);  // 번호
                    columns.ConstantColumn(80);  // 기간
                    columns.ConstantColumn(80);  // 단계
                    columns.ConstantColumn(80);  // 세부단계
                    columns.RelativeColumn();    // 주요업무내용
                });

                // 테이블 헤더
                table.Header(header =>
                {
                    header.Cell().Element(HeaderStyle).Text("일련\n번호").SemiBold().AlignCenter();
                    header.Cell().Element(HeaderStyle).Text("기간").SemiBold().AlignCenter();
                    header.Cell().Element(HeaderStyle).Text("단계").SemiBold().AlignCenter();
                    header.Cell().Element(HeaderStyle).Text("세부 단계").SemiBold().AlignCenter();
                    header.Cell().Element(HeaderStyle).Text("주요 업무 내용").SemiBold().AlignCenter();
                });

                // The anonymous-type key compares by value, and GroupBy keeps the order in which
                // each key first appears. For example, items A1, B1, A2 with keys A, B, A give two
                // rows: A (A1, A2), then B.
                var grouped = _data.GroupBy(x => new { x.DongId, x.PeriodStart, x.PeriodEnd, x.ReviewCategory }).ToList();
                // The serial number counts groups, not items, starting at 1.
                int count = 1;

                foreach (var group in grouped)
                {
                    var key = group.Key;
                    // The stage name is taken from the group's first item only, since StageName is
                    // not part of the key.
                    var firstItem = group.First();

                    // 일련번호
                    table.Cell()
                        .Background(Colors.Grey.Lighten4)
                        .Element(LogCellStyle)
                        .AlignCenter()
                        .Text(count++.ToString());

                    // 기간
                    table.Cell()
                        .Element(LogCellStyle)
                        .AlignCenter()
                        .Text($"{key.PeriodStart:yyyy.MM.dd} \n~ {key.PeriodEnd:yyyy.MM.dd}");
                    // 단계
                    table.Cell()
                        .Element(LogCellStyle)
                        .AlignCenter()
                        .Text(firstItem.StageName ?? "");

                    // 세부 단계 (ReviewCategory)
                    table.Cell()
                        .Element(LogCellStyle)
                        .AlignCenter()
                        .Text(key.ReviewCategory ?? "")
                        .LetterSpacing(-0.1f);

                    // 주요 업무 내용 (ReviewDetail)
                    table.Cell().Element(LogCellStyle).Padding(0).Column(col =>
                    {
                        // Every item in the group adds one line, so one row grows taller with its
                        // details instead of adding table rows.
                        foreach (var item in group)
                        {
                            col.Item()
                                .Padding(2)
                                .PaddingHorizontal(5)
                                .AlignLeft()
                                .Text(item.ReviewDetail ?? "")
                                .LetterSpacing(-0.1f);
                        }
                    });
                }
            });

            // 3. 푸터 (페이지 번호)
            if (_showPageNum)
            {
                page.Footer()
                    .AlignRight()
                    .Text(x => {
                        x.Span("(페이지 ");
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                        x.Span(")");
                    });
            }
        }
        private void ComposeChecklist(PageDescriptor page)
        {
            // Checklist grouping leaves out ReviewCategory, so each building and period becomes
            // one checklist. Categories are grouped again inside it.
            var periodGroups = _data.GroupBy(x => new { x.DongId, x.PeriodStart, x.PeriodEnd }).ToList();

            // 상단 헤더(Header)는 두지 않고, 푸터(Footer)만 둡니다.
            if (_showPageNum)
            {
                page.Footer()
                    .PaddingBottom(10) // 하단 여백 확보
                    .AlignRight()
                    .Text(x =>
                    {
                        x.DefaultTextStyle(s => s.FontSize(9));
                        x.Span("(페이지 ");
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                        x.Span(")");
                    });
            }

            page.Content().Column(mainCol =>
            {
                // Each period group produces a full block: title, info table, result table and
                // signatures.
                foreach (var periodGroup in periodGroups)
                {
                    // Groups from GroupBy are never empty, so First always finds an item here.
                    var firstInGroup = periodGroup.First();
                    var issuedDateStr = firstInGroup?.IssuedDate ?? "";

                    // A null project makes the switch input null, which matches the discard arm
                    // and yields an empty label. The same happens for ids other than 1 to 3.
                    var supervisionName = _project?.SupervisionTypeId switch
                    {
                        1 => "비상주감리",
                        2 => "상주감리",
                        3 => "책임상주감리",
                        _ => ""
                    };

                    // 메인 제목과 표를 감싸는 틀
                    mainCol.Item().Column(groupCol =>
                    {
                        // 1. 단계별 감리업무 Check List 제목
                        groupCol.Item().PaddingBottom(5).Text("단계별 감리업무 Check List")
                            .FontSize(20).SemiBold().AlignCenter();

                        // 2. 상단 정보 표
                        groupCol.Item().BorderLeft(1).BorderColor(Colors.White)
                                .BorderRight(1).BorderColor(Colors.White)
                                .Table(table =>
                                {
                                    // Two 70 pt label columns leave about 370 pt, split evenly
                                    // between the two value columns.
                                    table.ColumnsDefinition(columns =>
                                    {
                                        columns.ConstantColumn(70);
                                        columns.RelativeColumn();
                                        columns.ConstantColumn(70);
                                        columns.RelativeColumn();
                                    });

                                    // 첫 번째 줄: 공사명 / 문서번호
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("공사명").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(_project?.ProjectName ?? "");
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("문서번호").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(_showDocNum ? firstInGroup?.DocumentNumber : "");

                                    // 두 번째 줄: 건축주 / 발행일시
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("건축주").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(_project?.ArchitecturalOwner ?? "");
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("발행일시").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(issuedDateStr);

                                    // 세 번째 줄: 공사단계 / 업무구분
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("공사단계").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(firstInGroup?.StageName);
                                    table.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(5).AlignMiddle().AlignCenter().Text("업무구분").SemiBold();
                                    table.Cell().Border(0.5f).Padding(5).AlignMiddle().AlignLeft().Text(supervisionName);
                                });

                        // 3. 실제 검토 내용 표 (계단식)
                        groupCol.Item().PaddingTop(5).BorderLeft(1).BorderColor(Colors.White)
                                .BorderRight(1).BorderColor(Colors.White)
                                .Table(table => {
                                    // Four 35 pt columns and the 100 pt action column take 240 pt,
                                    // which leaves about 270 pt for the review detail text.
                                    table.ColumnsDefinition(columns => {
                                        columns.ConstantColumn(35);  // 기본 구분
                                        columns.ConstantColumn(35);  // 기본 외 구분
                                        columns.RelativeColumn();    // 검토항목
                                        columns.ConstantColumn(35);  // 적/부
                                        columns.ConstantColumn(35);  // 적/부
                                        columns.ConstantColumn(100);  // 조치사항
                                    });

                                    // In header row 1, the spans cover columns 1–2 (two rows), 3
                                    // (two rows), 4–5 (one row) and 6 (two rows). Only columns 4
                                    // and 5 are free in row 2, so it takes exactly two cells.
                                    table.Header(header =>
                                    {
                                        // 제목 행 1
                                        header.Cell().RowSpan(2).ColumnSpan(2).Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("검토항목").SemiBold();
                                        header.Cell().RowSpan(2).Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("세부검토사항").SemiBold();
                                        header.Cell().ColumnSpan(2).Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("검토결과").SemiBold();
                                        header.Cell().RowSpan(2).Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("조치사항").SemiBold();

                                        // 제목 행 2 (적합 / 부적합)
                                        header.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("적합").SemiBold().FontSize(8);
                                        header.Cell().Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle().AlignCenter().Text("부적합").SemiBold().FontSize(8);
                                    });

                                    // 데이터 반복 (계단식)
                                    var groupedByCategory = periodGroup.GroupBy(x => new { x.WorkTypeId, x.ReviewCategory }).ToList();

                                    foreach (var catGroup in groupedByCategory)
                                    {
                                        var itemsInCategory = catGroup.ToList();
                                        var firstItem = itemsInCategory.First();

                                        string basicText;
                                        // Work type 1 and 2 choose the two label texts. Any other
                                        // id leaves the label cell empty.
                                        switch (firstItem.WorkTypeId)
                                        {
                                            case 1:
                                                basicText = "기본\n업무";
                                                break;
                                            case 2:
                                                basicText = "기본\n외\n업무";
                                                break;
                                            default:
                                                basicText = "";
                                                break;
                                        }

                                        for (int i = 0; i < itemsInCategory.Count; i++)
                                        {
                                            var item = itemsInCategory[i];

                                            // '기본 구분' 칸 병합
                                            if (i == 0)
                                            {
                                                table.Cell().RowSpan((uint)itemsInCategory.Count)
                                                    .Border(0.5f).Padding(3).AlignMiddle().AlignCenter()
                                                    .Text(basicText);

                                                table.Cell().RowSpan((uint)itemsInCategory.Count)
                                                    .Border(0.5f).Padding(3).AlignMiddle().AlignCenter()
                                                    .Text(firstItem.ReviewCategory ?? "");
                                            }

                                            // 세부검토사항 (자간 -0.1f)
                                            table.Cell().Border(0.5f).Padding(5).AlignMiddle()
                                                .Text(item.ReviewDetail ?? "")
                                                .LetterSpacing(-0.1f);

                                            // 적합 (●)
                                            table.Cell().Border(0.5f).AlignMiddle().AlignCenter()
                                                .Text(item.IsCompliant == 1 ? "●" : "");

                                            // 부적합 (●)
                                            table.Cell().Border(0.5f).AlignMiddle().AlignCenter()
                                                .Text(item.IsCompliant == 2 ? "●" : "");

                                            // 조치사항 (자간 -0.1f)
                                            table.Cell().Border(0.5f).Padding(5).AlignMiddle()
                                                .Text(item.ActionRequired ?? "")
                                                .LetterSpacing(-0.1f);
                                        }
                                    }
                                });

                        // 4. 하단 결재란
                        groupCol.Item().PaddingTop(10).Column(footerCol =>
                        {
                            footerCol.Item().AlignRight().Text("상기와 같이 단계별 감리업무에 따른 검토 사항을 확인하여 제출합니다.")
                                .FontSize(10);

                            // Each signature row is 17 pt high. The relative item takes the
                            // leftover width, pushing the 270 pt label, name and seal block to the
                            // right edge.
                            footerCol.Item().PaddingTop(10).Column(sigCol =>
                            {
                                // 총괄 감리 책임자
                                sigCol.Item().Height(17).AlignMiddle().Row(row =>
                                {
                                    row.RelativeItem(); // 왼쪽 여백

                                    // 라벨(160) | 데이터(80) | 인(30)
                                    row.ConstantItem(160).Text("총괄 감리 책임자 :").AlignRight();
                                    row.ConstantItem(80).PaddingLeft(5).Text(_generalManager).AlignLeft();
                                    row.ConstantItem(30).Text("(인)").AlignRight();
                                });

                                // 건축사보 - 동일한 비율 및 간격 적용
                                sigCol.Item().Height(17).AlignMiddle().Row(row =>
                                {
                                    row.RelativeItem(); // 왼쪽 여백

                                    row.ConstantItem(160).Text("건축사보(공종별 감리 책임자) :").AlignRight();
                                    row.ConstantItem(80).PaddingLeft(5).Text(_subManager).AlignLeft();
                                    row.ConstantItem(30).Text("(인)").AlignRight();
                                });

                                // Draws a rule under the signatures to close the block.
                                sigCol.Item().PaddingTop(5).LineHorizontal(0.7f);
                            });
                        });

                        // 마지막 그룹이 아니면 페이지 나누기
                        if (periodGroup.Key != periodGroups.Last().Key)
                        {
                            groupCol.Item().PageBreak();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Style helpers passed to Element so header cells and log cells share one border, padding
        /// and alignment. Headers also get a grey background.
        /// </summary>
        private static IContainer HeaderStyle(IContainer container) => container.Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignMiddle();
        private static IContainer LogCellStyle(IContainer container) => container.Border(0.5f).Padding(3).AlignMiddle();

        /// <summary>
        /// Uses the library's default metadata; no title or author is set.
        /// </summary>
        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;
    }
}
