/*
 * Builds an A4 PDF report with QuestPDF from a list of trade checklist items, in one of two
 * layouts chosen by the report type. The log layout is a single table with one row per group of
 * items that share an issue date and discipline names. The checklist layout gives each group of
 * items with the same date, disciplines and location its own form: a title, a header block, an
 * inspection table with merged category cells and a signature block, with a page break between
 * groups. Both layouts first sort items by parsed issue date and then by item id, and rely on
 * grouping keeping that order.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;
using System.Collections.Generic;
using System.Linq;
using Chicklist.Models;
using System;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// Holds every rendering option in readonly fields set once by the constructor, so a call to
    /// Compose depends only on those values.
    /// </summary>
    public class TradePdfDocument : IDocument
    {
        private readonly List<TradeItemModel> _items;
        private readonly ProjectModel _project;
        private readonly string _reportType;
        
        private readonly bool _showDocNum;
        private readonly bool _showPageNum;
        private readonly bool _showAttachSum;
        private readonly bool _showAttachList;
        private readonly string _supervisor;
        private readonly string _fontName;

        public TradePdfDocument(List<TradeItemModel> items, ProjectModel project, string reportType, 
                                bool showDocNum, bool showPageNum, bool showAttachSum, bool showAttachList, 
                                string supervisor, string fontName)
        {
            _items = items;
            _project = project;
            _reportType = reportType;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;
            _showAttachSum = showAttachSum;
            _showAttachList = showAttachList;
            // A null supervisor becomes "미지정", and a blank or null font name falls back to "굴림",
            // so later FontFamily calls always get a non-empty name.
            _supervisor = supervisor ?? "미지정";
            _fontName = string.IsNullOrWhiteSpace(fontName) ? "굴림" : fontName;
        }

        public void Compose(IDocumentContainer container)
        {
            // The whole report uses one page descriptor, so the footer's current and total page
            // numbers count across every checklist group.
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.5f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));
                // The comparison is exact and case-sensitive: any other value, null included,
                // renders the checklist layout.
                if (_reportType == "Log") ComposeTradeLog(page);
                else ComposeTradeChecklist(page);
                if (_showPageNum) page.Footer().PaddingTop(5).AlignRight().Text(x => { x.DefaultTextStyle(s => s.FontFamily(_fontName).FontSize(9)); x.Span("(페이지 "); x.CurrentPageNumber(); x.Span(" / "); x.TotalPages(); x.Span(")"); });
            });
        }

        private void ComposeTradeLog(PageDescriptor page)
        {
            page.Header().Column(col =>
            {
                col.Item().PaddingBottom(10).AlignCenter().Text("공종별 감리 체크리스트 대장").FontSize(20).SemiBold().FontFamily(_fontName);
            });

            page.Content().Table(table =>
            {
                table.ColumnsDefinition(columns => {
                    columns.ConstantColumn(30); columns.ConstantColumn(60); columns.ConstantColumn(45); columns.ConstantColumn(60); columns.ConstantColumn(60); columns.RelativeColumn();
                });

                table.Header(header => {
                    header.Cell().Element(HeaderStyle).Text("일련\n번호").SemiBold().FontFamily(_fontName);
                    header.Cell().Element(HeaderStyle).Text("날짜").SemiBold().FontFamily(_fontName);
                    header.Cell().Element(HeaderStyle).Text("구분").SemiBold().FontFamily(_fontName);
                    header.Cell().Element(HeaderStyle).Text("공종").SemiBold().FontFamily(_fontName);
                    header.Cell().Element(HeaderStyle).Text("세부공종").SemiBold().FontFamily(_fontName);
                    header.Cell().Element(HeaderStyle).Text("주요 업무 내용").SemiBold().FontFamily(_fontName);
                });

                // Items whose IssuedDate fails to parse sort first as DateTime.MinValue. The group
                // key uses the raw date string, so two strings for the same day written
                // differently form separate rows.
                var sortedGroups = _items.OrderBy(x => DateTime.TryParse(x.IssuedDate, out var d) ? d : DateTime.MinValue).ThenBy(x => x.ItemId)
                    .GroupBy(x => new { Date = x.IssuedDate, Main = x.MainDisciplineName, Sub = x.DisciplineName, SubSub = x.SubDisciplineName })
                    .ToList();

                // Numbers each group row from 1 in sorted order. An empty item list leaves only
                // the table header.
                int sequence = 1;
                foreach (var group in sortedGroups)
                {
                    table.Cell().Element(DataStyle).AlignCenter().Text(sequence++.ToString());
                    // When parsing fails, the raw string is shown unchanged, or "-" if it is null.
                    string dateStr = DateTime.TryParse(group.Key.Date, out var d) ? d.ToString("yyyy. MM. dd") : group.Key.Date ?? "-";
                    table.Cell().Element(DataStyle).AlignCenter().Text(dateStr);
                    table.Cell().Element(DataStyle).AlignCenter().Text(group.Key.Main ?? "-");
                    table.Cell().Element(DataStyle).AlignCenter().Text(group.Key.Sub ?? "-");
                    table.Cell().Element(DataStyle).AlignCenter().Text(group.Key.SubSub ?? "-");
                    // Stacks the review text of every item in the group in this one cell. Blank
                    // details are skipped, so a group whose details are all blank gets an empty
                    // cell.
                    table.Cell().Element(DataStyle).Padding(0).Column(col => {
                        foreach (var item in group) {
                            if (!string.IsNullOrWhiteSpace(item.ReviewDetail))
                                col.Item().Padding(2).PaddingHorizontal(5).AlignLeft().Text(item.ReviewDetail).FontFamily(_fontName);
                        }
                    });
                }
            });
        }

        private void ComposeTradeChecklist(PageDescriptor page)
        {
            // The Location key joins dong and floor with "_". A null dong and an empty dong both
            // concatenate to the same text, so they fall into one group.
            var groups = _items.OrderBy(x => DateTime.TryParse(x.IssuedDate, out var d) ? d : DateTime.MinValue).ThenBy(x => x.ItemId)
                .GroupBy(x => new { 
                    IssuedDate = x.IssuedDate, 
                    Discipline = x.DisciplineName, 
                    SubDiscipline = x.SubDisciplineName, 
                    Location = x.DongName + "_" + x.FloorInfo, 
                    LocationPos = x.Location ?? "-"
                })
                .ToList();

            page.Content().Column(mainCol =>
            {
                foreach (var group in groups)
                {
                    // The header and signature fields are taken from the first item only, so the
                    // other items in a group are assumed to share them.
                    var firstInGroup = group.First();
                    var items = group.ToList();
                    
                    string displayPart = "-";
                    string dongRaw = (firstInGroup.DongName ?? "").Trim(); 
                    string floorRaw = (firstInGroup.FloorInfo ?? "").Trim();

                                // Builds the 부위 text. For example, dong "101동" with floor "3층"
                                // gives "101 동 ( 3 층 )". A dong of "공통" gives just "공통". An empty
                                // dong with floor "B1층" gives "B1 층". With both empty, the text
                                // stays "-".
                                if (!string.IsNullOrWhiteSpace(dongRaw))
                {
                    if (dongRaw == "공통")
                    {
                        displayPart = "공통";
                    }
                    else
                    {
                        // 실제 동명에서 '동' 글자 제외하고 포맷팅
                        string dongNameClean = dongRaw.EndsWith("동") ? dongRaw.Substring(0, dongRaw.Length - 1).Trim() : dongRaw;
                        string dongStr = dongNameClean + " 동";
                        
                        if (floorRaw == "공통")
                        {
                            displayPart = $"{dongStr} (공통)";
                        }
                        else if (!string.IsNullOrWhiteSpace(floorRaw))
                        {
                            // Replace removes every "층" in the floor text, not only a trailing
                            // one, before the unit is added back.
                            string floorClean = floorRaw.Replace("층", "").Trim();
                            displayPart = $"{dongStr} ( {floorClean} 층 )";
                        }
                        else
                        {
                            displayPart = dongStr;
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(floorRaw))
                {
                    displayPart = floorRaw == "공통" ? "공통" : floorRaw.Replace("층", "").Trim() + " 층";
                }

                    // A null project or any id other than 1–3 gives the same title as id 1.
                    string supervisionName = _project?.SupervisionTypeId switch { 1 => "비상주", 2 => "상주", 3 => "책임상주", _ => "비상주" };

                    mainCol.Item().Column(groupCol =>
                    {
                        groupCol.Item().PaddingBottom(5).AlignCenter().Text($"{supervisionName} 공사감리 체크리스트").FontFamily(_fontName).FontSize(18).SemiBold();

                        groupCol.Item().Table(table =>
                        {
                            table.ColumnsDefinition(cols => 
                            { 
                                cols.RelativeColumn(); 
                                cols.ConstantColumn(80); 
                                cols.ConstantColumn(140); 
                            });

                            table.Cell().Element(HeaderStyle).AlignCenter().Text("공종별 감리 체크리스트").FontSize(14).SemiBold();
                            table.Cell().Element(HeaderStyle).Text("문서번호"); 
                            // When document numbers are hidden, the cell is still drawn empty, so
                            // the header grid keeps its three columns.
                            table.Cell().Element(ValueStyle).Text(_showDocNum ? firstInGroup.DocumentNumber : "");

                            // A nested four-column table spanning all three outer columns lays out
                            // two label/value pairs per row.
                            table.Cell().ColumnSpan(3).Table(t => 
                            {
                                t.ColumnsDefinition(c => { c.ConstantColumn(80); c.RelativeColumn(); c.ConstantColumn(80); c.ConstantColumn(140); });
                                t.Cell().Element(HeaderStyle).Text("공 종"); t.Cell().Element(ValueStyle).Text(firstInGroup.DisciplineName);
                                t.Cell().Element(HeaderStyle).Text("세부공종"); t.Cell().Element(ValueStyle).Text(firstInGroup.SubDisciplineName ?? "-");
                                t.Cell().Element(HeaderStyle).Text("부 위"); t.Cell().Element(ValueStyle).Text(displayPart);
                                t.Cell().Element(HeaderStyle).Text("위 치"); t.Cell().Element(ValueStyle).Text(firstInGroup.Location ?? "-");
                            });
                        });

                        groupCol.Item().PaddingTop(5).Table(table =>
                        {
                            table.ColumnsDefinition(columns => { 
                                columns.ConstantColumn(30); columns.ConstantColumn(50); columns.RelativeColumn(); columns.ConstantColumn(80); columns.ConstantColumn(25); columns.ConstantColumn(25); columns.ConstantColumn(90);
                            });
                            
                            table.Header(header => {
                                // The two-row header merges 구분 across the two leftmost columns and
                                // splits 검사결과 into 적합 and 부적합 sub-columns on the second row.
                                header.Cell().RowSpan(2).ColumnSpan(2).Element(HeaderStyle).Text("구분"); 
                                header.Cell().RowSpan(2).Element(HeaderStyle).Text("검 사 항 목");
                                header.Cell().RowSpan(2).Element(HeaderStyle).Text("기준, 참고사항"); 
                                header.Cell().ColumnSpan(2).Element(HeaderStyle).Text("검사결과"); 
                                header.Cell().RowSpan(2).Element(HeaderStyle).Text("조치사항");
                                header.Cell().Element(HeaderStyle).Text("적합").FontSize(7);
                                header.Cell().Element(HeaderStyle).Text("부적합").FontSize(7).LetterSpacing(-0.1f); 
                            });

                            // Each item adds one row. The first column's cell is emitted only at
                            // the start of a run of equal work types, and the second column's only
                            // at the start of a run of equal categories. QuestPDF then places the
                            // remaining cells around those row spans.
                            for (int i = 0; i < items.Count; i++)
                            {
                                var item = items[i];
                                // A null work type is treated as "기본업무" both here and in the run
                                // checks below, so null and that text merge into one run.
                                string currWork = item.WorkTypeName ?? "기본업무";
                                string currCat = item.ContentCategoryName ?? "-";
                                bool isBasicWork = (currWork == "기본업무");

                                // Counts how many consecutive items from i share the work type and
                                // spans that many rows. For work types W, W, X, the cell at i=0
                                // spans 2 rows and the one at i=2 spans 1.
                                if (i == 0 || (items[i-1].WorkTypeName ?? "기본업무") != currWork) {
                                    uint workRowSpan = 0;
                                    for (int k = i; k < items.Count; k++) { if ((items[k].WorkTypeName ?? "기본업무") != currWork) break; workRowSpan++; }
                                    table.Cell().RowSpan(workRowSpan).Element(DataStyle).AlignCenter().Text(isBasicWork ? "기본\n업무" : "기본외\n업무").FontSize(9).LetterSpacing(-0.1f); 
                                }

                                // A category run also ends where the work type changes, so a
                                // category cell never crosses a work-type cell. For work types W,
                                // W, X with categories A, B, B, this gives three category cells of
                                // span 1 each, because the two B rows fall under different work
                                // types.
                                if (i == 0 || (items[i-1].ContentCategoryName ?? "-") != currCat || (items[i-1].WorkTypeName ?? "기본업무") != currWork) {
                                    uint catRowSpan = 0;
                                    for (int k = i; k < items.Count; k++) {
                                        if ((items[k].ContentCategoryName ?? "-") != currCat) break;
                                        if ((items[k].WorkTypeName ?? "기본업무") != currWork) break;
                                        catRowSpan++;
                                    }
                                    table.Cell().RowSpan(catRowSpan).Element(DataStyle).AlignCenter().Text(currCat).FontSize(9).LetterSpacing(-0.1f); 
                                }

                                table.Cell().Element(DataStyle).PaddingLeft(3).Text(item.ReviewDetail).LetterSpacing(-0.1f);
                                table.Cell().Element(DataStyle).PaddingLeft(3).Text(item.StandardReference ?? "").FontSize(8).LetterSpacing(-0.1f);
                                // ResultStatus 1 marks the 적합 column and 2 marks 부적합. Any other
                                // value leaves both blank.
                                table.Cell().Element(DataStyle).AlignCenter().Text(item.ResultStatus == 1 ? "●" : "");
                                table.Cell().Element(DataStyle).AlignCenter().Text(item.ResultStatus == 2 ? "●" : "");
                                table.Cell().Element(DataStyle).PaddingLeft(3).Text(item.Remark ?? "").FontSize(8).LetterSpacing(-0.1f);
                            }
                        });

                        groupCol.Item().PaddingTop(5).Table(table =>
                        {
                            table.ColumnsDefinition(cols => { cols.ConstantColumn(80); cols.RelativeColumn(); cols.ConstantColumn(80); cols.ConstantColumn(140); });
                            table.Cell().RowSpan(2).Element(HeaderStyle).Text("시공자점검일"); 
                            // Each check date cell spans the two signer rows beside it. An
                            // unparseable date prints a blank form to be filled in by hand.
                            table.Cell().RowSpan(2).Element(ValueStyle).AlignCenter().AlignMiddle().Text(FormatCheckDate(firstInGroup.ContractorCheckDate));
                            table.Cell().Element(HeaderStyle).MinHeight(18).PaddingVertical(1).Column(c => { c.Item().AlignCenter().Text("총괄 시공 책임자").FontSize(8).LineHeight(1.0f); c.Item().AlignCenter().Text("(또는 현장관리인)").FontSize(6).LineHeight(1.0f); });
                            // Concatenating a null name with the stamp marker yields just "
                            // (인)", so the signature slot still appears.
                            table.Cell().Element(ValueStyle).MinHeight(18).PaddingRight(5).AlignRight().AlignMiddle().Text(firstInGroup.ContractorResponsiblePerson + "   (인)").FontSize(8);
                            table.Cell().Element(HeaderStyle).MinHeight(18).AlignCenter().AlignMiddle().Text("공종별 시공 관리자").FontSize(8);
                            table.Cell().Element(ValueStyle).MinHeight(18).PaddingRight(5).AlignRight().AlignMiddle().Text(firstInGroup.ManagerName + "   (인)").FontSize(8);
                            table.Cell().RowSpan(2).Element(HeaderStyle).Text("감리자점검일"); 
                            table.Cell().RowSpan(2).Element(ValueStyle).AlignCenter().AlignMiddle().Text(FormatCheckDate(firstInGroup.SupervisorCheckDate));
                            table.Cell().Element(HeaderStyle).MinHeight(18).AlignCenter().AlignMiddle().Text("총괄 감리 책임자").FontSize(8);
                            table.Cell().Element(ValueStyle).MinHeight(18).PaddingRight(5).AlignRight().AlignMiddle().Text(firstInGroup.TotalSupervisorName + "   (인)").FontSize(8);
                            table.Cell().Element(HeaderStyle).MinHeight(18).PaddingVertical(1).Column(c => { c.Item().AlignCenter().Text("건축사보").FontSize(8).LineHeight(1.0f); c.Item().AlignCenter().Text("(공종별 감리 책임자)").FontSize(6).LineHeight(1.0f); });
                            table.Cell().Element(ValueStyle).MinHeight(18).PaddingRight(5).AlignRight().AlignMiddle().Text(firstInGroup.AssistantName + "   (인)").FontSize(8);
                            table.Cell().Element(HeaderStyle).Text("첨부자료");
                            // The attachment row is always drawn as a fixed 20-point blank line
                            // spanning the remaining three columns.
                            table.Cell().ColumnSpan(3).Element(ValueStyle).Height(20).AlignLeft().AlignMiddle().PaddingLeft(5).Text(" ").FontSize(8);
                        });

                        // Adds a page break after every group except the last, so each checklist
                        // starts on a new page with no trailing blank page. The loop only runs
                        // when groups is non-empty, so Last() always has an element here.
                        if (group.Key.ToString() != groups.Last().Key.ToString())
                        {
                            groupCol.Item().PageBreak();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Shared cell styles used by Element(...): HeaderStyle gives a grey, centred, padded
        /// label, DataStyle a vertically padded table cell, and ValueStyle a left-padded value
        /// cell. Each one draws a 0.5-point border.
        /// </summary>
        private static IContainer HeaderStyle(IContainer container) => container.Border(0.5f).Background(Colors.Grey.Lighten4).AlignCenter().AlignMiddle().Padding(3);
        private static IContainer DataStyle(IContainer container) => container.Border(0.5f).AlignMiddle().PaddingVertical(5);
        private static IContainer ValueStyle(IContainer container) => container.Border(0.5f).PaddingLeft(5).AlignMiddle();
        
        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and formats as year, month and
        /// day with Korean unit labels. Null or unparseable input returns the same layout with
        /// blanks in place of numbers.
        /// </summary>
        internal static string FormatCheckDate(string date) {
            if (!DateTime.TryParse(date, out var dt)) return "    년    월    일";
            return dt.ToString("yyyy 년  MM 월  dd 일");
        }
    }
}
