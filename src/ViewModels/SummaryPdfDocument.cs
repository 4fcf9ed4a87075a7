/*
 * Builds the supervision checklist summary as a single-page-template PDF using QuestPDF's
 * IDocument contract. Compose sets up A4 pages with a header title, a body of three bordered
 * tables (project overview, supervisors, contractor), and a footer page counter. ComposeContent
 * reads only the fields captured by the constructor, so every value shown comes from the models
 * passed in at construction. The supervisor and contractor tables always reserve at least three
 * person rows, so a blank printout still has space to fill in by hand. Missing data is never
 * dropped: each null value is swapped for a dash, a blank, or a dotted placeholder.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using Chicklist.Models;
using System.Linq;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 공종별 감리 체크리스트 총괄표 PDF 문서
    /// </summary>
    public class SummaryPdfDocument : IDocument
    {
        /// <summary>
        /// Project, supervisor and contractor models may be null; every read of them below goes
        /// through a null-conditional access.
        /// </summary>
        private readonly ProjectModel _project;
        private readonly SupervisorsModel _supervisor;
        /// <summary>
        /// The constructor never leaves this null, so ComposeContent can read Count and index it
        /// without a check.
        /// </summary>
        private readonly List<DisciplineSupervisorModel> _disciplineSupervisors;
        private readonly ContractorModel _contractor;
        private readonly List<ContractorManagerModel> _contractorManagers;
        /// <summary>
        /// Applied as the page-wide default font family in Compose; text that sets its own size
        /// still inherits this family.
        /// </summary>
        private readonly string _fontName;

        public SummaryPdfDocument(
            ProjectModel project,
            SupervisorsModel supervisor,
            List<DisciplineSupervisorModel> disciplineSupervisors,
            ContractorModel contractor,
            List<ContractorManagerModel> contractorManagers,
            string fontName = "Malgun Gothic")
        {
            _project = project;
            _supervisor = supervisor;
            // Null lists become empty lists so the minimum-of-three row logic still produces
            // all-blank rows instead of throwing.
            _disciplineSupervisors = disciplineSupervisors ?? new List<DisciplineSupervisorModel>();
            _contractor = contractor;
            _contractorManagers = contractorManagers ?? new List<ContractorManagerModel>();
            _fontName = fontName;
        }

        public void Compose(IDocumentContainer container)
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // A 1.5 cm margin on all sides leaves the table width that the relative columns
                // divide up.
                page.Margin(1.5f, Unit.Centimetre);
                // Body text defaults to size 9; the small grey field captions override this with
                // size 8.
                page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));

                page.Header().Element(ComposeHeader);
                page.Content().Element(ComposeContent);
                // QuestPDF fills in the current page number and total page count at render time,
                // so a long supervisor list that spills onto a second page still numbers
                // correctly.
                page.Footer().AlignRight().Text(x =>
                {
                    x.Span("(페이지 ");
                    x.CurrentPageNumber();
                    x.Span(" / ");
                    x.TotalPages();
                    x.Span(")");
                });
            });
        }

        private void ComposeHeader(IContainer container)
        {
            container.PaddingBottom(20).Column(col =>
            {
                col.Item().AlignCenter().Text("공종별 감리 체크리스트 총괄표")
                    .FontSize(22).Bold();
            });
        }

        private void ComposeContent(IContainer container)
        {
            container.Column(col =>
            {
                // [섹션 1] 사업 개요
                col.Item().PaddingBottom(20).Table(table =>
                {
                    // QuestPDF places cells left to right and wraps to the next row when the five
                    // columns are used, so the order of the Cell() calls below sets the layout.
                    // Each of the six rows must add up to four columns next to the spanning
                    // category cell.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(40); // 구분 (사업개요, 건축관계자 등)
                        columns.ConstantColumn(80); // 항목 (사업명, 건축주 등)
                        columns.RelativeColumn(1);  // 값
                        columns.ConstantColumn(80); // 항목 (사업규모, 건축주 등)
                        columns.RelativeColumn(1);  // 값
                    });

                    // 1. 사업 개요
                    table.Cell().RowSpan(6).Element(CategoryStyle).Text("사업\n개요");
                    
                    // 1행: 사업명
                    table.Cell().Element(HeaderStyle).Text("사 업 명");
                    // A null project name prints as empty text, and a null permit number prints as
                    // a single space, so the parentheses and label always appear.
                    table.Cell().ColumnSpan(3).Element(ValueStyle).Text($"{_project?.ProjectName} (허가번호: {_project?.PermitNumber ?? " "})");
                   
                    // 2행: 건축관계자
                    table.Cell().Element(HeaderStyle).Text("건축관계자");
                    // The owner and architect lines stack inside one cell spanning the three
                    // remaining columns, keeping this row at five columns.
                    table.Cell().ColumnSpan(3).Element(ValueStyle).Column(innerCol => 
                    {
                        innerCol.Item().Text($"1) 건축주: {_project?.ArchitecturalOwner ?? "-"}");
                        innerCol.Item().Text($"2) 설계자: {_project?.Architect ?? "-"}");
                    });
                    
                    // 3행: 사업일정
                    table.Cell().Element(HeaderStyle).Text("사업일정");
                    table.Cell().ColumnSpan(3).Element(ValueStyle).Column(innerCol => 
                    {
                        // A missing date prints a spaced dot pattern instead of nothing, which
                        // leaves room to write the date by hand.
                        innerCol.Item().Text($"1) 허가일: {_project?.PermitDate?.ToString("yyyy. MM. dd.") ?? "    .    .    ."}");
                        innerCol.Item().Text($"2) 착공일: {_project?.StartDate?.ToString("yyyy. MM. dd.") ?? "    .    .    ."}");
                        innerCol.Item().Text($"3) 준공예정일: {_project?.PlannedCompletionDate?.ToString("yyyy. MM. dd.") ?? "    .    .    ."}");
                    });
                    
                    // 4행: 사업규모
                    table.Cell().Element(HeaderStyle).Text("사업규모");
                    table.Cell().Element(ValueStyle).Text(_project?.ProjectScale ?? "-");
                    // Negative letter spacing tightens this longer label so it fits the fixed
                    // 80-point label column.
                    table.Cell().Element(HeaderStyle).Text("계약 공사감리 기간").LetterSpacing(-0.2f);
                    // The range is shown only when a start date exists. If the end date is null,
                    // the text ends after the tilde. With no start date, a dash is shown no matter
                    // what the end date is.
                    table.Cell().Element(ValueStyle).Text(_project?.ContractPeriodStart != null ? 
                        $"{_project.ContractPeriodStart.Value.ToString("yyyy.MM.dd")} ~ {_project.ContractPeriodEnd?.ToString("yyyy.MM.dd")}" : "-");


                    // 5행: 스펙
                    table.Cell().Element(HeaderStyle).Text("연 면 적");
                    // The unit is always appended, so a missing area reads as zero square metres
                    // rather than blank.
                    table.Cell().Element(ValueStyle).Text($"{_project?.TotalArea ?? "0"} ㎡");
                    table.Cell().Element(HeaderStyle).Text("층 수");
                    table.Cell().Element(ValueStyle).Text(_project?.Floors ?? "-");

                    // 6행: 용도/구조
                    table.Cell().Element(HeaderStyle).Text("주 용 도");
                    table.Cell().Element(ValueStyle).Text(_project?.MainPurpose ?? "-");
                    table.Cell().Element(HeaderStyle).Text("주 구 조");
                    table.Cell().Element(ValueStyle).Text(_project?.MainStructure ?? "-");
                });

                // [섹션 2] 감리자 관계
               
                col.Item().PaddingBottom(20).Table(table =>
                {
                    // Six columns here: category, label, then four equal value columns that
                    // two-column cells pair into halves.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(40); // 구분 (감리자)
                        columns.ConstantColumn(80); // 항목 (감리업무종류구분, 감리자, 총괄감리책임자, 공종별감리책임자, 점검기간)
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(1);
                    });

                    // 첫 번째 행: 감리업무종류구분
                    table.Cell().ColumnSpan(2).Element(HeaderStyle).Text("감리업무 종류구분");
                    // Maps the numeric supervision type to its label. Ids 1, 2 and 3 each have a
                    // label, and any other id, or a null project, falls to the undetermined label.
                    string status;
                    if (_project != null)
                    {
                        switch (_project.SupervisionTypeId)
                        {
                            case 1: status = "비상주감리"; break;
                            case 2: status = "상주감리"; break;
                            case 3: status = "책임상주감리"; break;
                            default: status = "미정"; break;
                        }
                    }
                    else
                    {
                        status = "미정";
                    }
                    // The two-column label plus this four-column value fill all six columns, so
                    // this row needs no category cell.
                    table.Cell().ColumnSpan(4).Element(ValueStyle).Text(status); // 감리업무종류구분 값

                    // 동적으로 필요한 행 수 계산 (최소 3명 기반 레이아웃)
                    int dsCount = Math.Max(_disciplineSupervisors.Count, 3);
                    
                    // ==== [처음 감리자] ====
                    table.Cell().RowSpan((uint)(3 + dsCount)).Element(CategoryStyle).Text("감리자");
                    table.Cell().Element(HeaderStyle).Text("감리자");
                    // The name row pads the name 40 points on the left to balance the 40-point
                    // seal mark on the right, so the name looks centred in the cell.
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(col => 
                    {
                        col.Item().PaddingLeft(2).Text("성명").FontSize(8).FontColor(Colors.Grey.Darken1);
                        col.Item().PaddingTop(2).Row(row => 
                        {
                            row.RelativeItem(1).PaddingLeft(40).AlignCenter().Text(_supervisor?.SupervisorName ?? "").FontSize(9);
                            row.ConstantItem(40).PaddingRight(5).AlignRight().Text($"(인)").FontSize(9);
                        });
                    });
                    // Label, two-column name, and two-column licence number fill the five columns
                    // next to the category cell.
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(col => 
                    {
                        col.Item().PaddingLeft(2).Text("자격번호").FontSize(8).FontColor(Colors.Grey.Darken1);
                        col.Item().PaddingTop(2).AlignCenter().Text(_supervisor?.LicenseNumber ?? "").FontSize(9);
                    });

                    table.Cell().Element(HeaderStyle).Text("총괄 감리 책임자").LetterSpacing(-0.2f);
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(col =>
                    {
                        col.Item().PaddingLeft(2).Text("성명").FontSize(8).FontColor(Colors.Grey.Darken1);
                        col.Item().PaddingTop(2).AlignCenter().Text(_supervisor?.ResponsiblePerson ?? "").FontSize(9);
                    });

                    // An empty two-column cell completes the row so the next Cell() call starts a
                    // new row instead of shifting the layout.
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Text(""); // 총괄책임자 자격번호 빈칸

                    // 건축사보 (반복 가능)
                    for (int i = 0; i < dsCount; i++)
                    {
                        // Rows past the end of the list get a null entry and render their caption
                        // cells with empty values. Example: with one supervisor and dsCount 3,
                        // indexes 1 and 2 are blank.
                        var ds = i < _disciplineSupervisors.Count ? _disciplineSupervisors[i] : null;

                        // Each row is label (1) + name (1) + period (2) + discipline (1),
                        // totalling five columns beside the category cell.
                        table.Cell().Element(HeaderStyle).Text("건축사보\n(공종별 감리 책임자)").LetterSpacing(-0.2f);
                        table.Cell().Element(ValueStyle2).Column(col =>
                        {
                            col.Item().PaddingLeft(2).Text("성명").FontSize(8).FontColor(Colors.Grey.Darken1);
                            col.Item().PaddingTop(2).AlignCenter().Text(ds?.SupervisorName ?? "").FontSize(9);
                        });
                        
                        // A present supervisor with no dates still prints a bare tilde; only an
                        // absent supervisor yields an empty period.
                        string dsPeriod = ds != null ? $"{ds.SupervisionStartDate?.ToString("yyyy.MM.dd")} ~ {ds.SupervisionEndDate?.ToString("yyyy.MM.dd")}" : "";
                        table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(col =>
                        {
                            col.Item().PaddingLeft(2).Text("참여기간").FontSize(8).FontColor(Colors.Grey.Darken1);
                            col.Item().PaddingTop(2).AlignCenter().Text(dsPeriod ?? "").FontSize(9);
                        });

                        table.Cell().Element(ValueStyle2).Column(col =>
                        {
                            col.Item().PaddingLeft(2).Text("참여공종").FontSize(8).FontColor(Colors.Grey.Darken1);
                            col.Item().PaddingTop(2).AlignCenter().Text(ds?.DisciplineName ?? "").FontSize(9);
                        });
                    }

                    // 점검기간
                    table.Cell().Element(HeaderStyle).Text("점검기간");
                    // Null contract dates or a null project leave empty text on either side of the
                    // tilde.
                    string period = $"{_project?.ContractPeriodStart?.ToString("yyyy. MM. dd.")} ~ {_project?.ContractPeriodEnd?.ToString("yyyy. MM. dd.")}";
                    // If the project is null, the day count becomes two spaces, so the parentheses
                    // still leave a fill-in gap.
                    table.Cell().ColumnSpan(4).Element(ValueStyle2).AlignMiddle().AlignCenter().Text($"{period} ( {_project?.ContractPeriodDays.ToString() ?? "  "} 일간)");
                });

                // [섹션 3] 시공자 관계
                col.Item().Table(table =>
                {
                    // Same six-column grid as the supervisor table, so the two sections line up
                    // vertically on the page.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(40); // 구분 (시공자)
                        columns.ConstantColumn(80); // 항목 (시공자, 총괄시공책임자, 공종별시공관리자, 점검기간)
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(1);  
                        columns.RelativeColumn(1);  
                    });

                    // 동적 행 수 계산 (최소 3명)
                    int mCount = Math.Max(_contractorManagers.Count, 3);
                    
                    // ==== [처음 시공자] ==== 
                    table.Cell().RowSpan((uint)(3 + mCount)).Element(CategoryStyle).Text("시공자");
                    
                    // 시공자
                    table.Cell().Element(HeaderStyle).Text("시공자");
                    // Mirrors the supervisor name cell, using the same 40-point padding to balance
                    // the seal mark.
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(c => 
                    {
                        c.Item().PaddingLeft(2).Text("성명(상호)").FontSize(8).FontColor(Colors.Grey.Darken1);
                        c.Item().PaddingTop(2).Row(row => 
                        {
                            row.RelativeItem(1).PaddingLeft(40).AlignCenter().Text(_contractor?.ContractorName ?? "").FontSize(9);
                            row.ConstantItem(40).PaddingRight(5).AlignRight().Text("(인)").FontSize(9);
                        });
                    });
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(c => 
                    {
                        c.Item().PaddingLeft(2).Text("등록번호").FontSize(8).FontColor(Colors.Grey.Darken1);
                        c.Item().PaddingTop(2).AlignCenter().Text(_contractor?.RegistrationNumber ?? "").FontSize(9);
                    });

                    // 총괄시공 책임자
                    table.Cell().Element(HeaderStyle).Text("총괄 시공 책임자").LetterSpacing(-0.2f);
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(c =>
                    {
                        c.Item().PaddingLeft(2).Text("성명").FontSize(8).FontColor(Colors.Grey.Darken1);
                        c.Item().PaddingTop(2).AlignCenter().Text(_contractor?.ResponsiblePerson ?? "").FontSize(9);
                    });
                    // An empty filler cell, like the one in the supervisor table, keeps the
                    // responsible-person row at five columns.
                    table.Cell().ColumnSpan(2).Element(ValueStyle2).Text("");

                    // 시공관리자 (동적 반복)
                    for (int i = 0; i < mCount; i++)
                    {
                        // Indexes past the real managers yield null, producing caption-only rows
                        // until the minimum of three is reached.
                        var manager = i < _contractorManagers.Count ? _contractorManagers[i] : null;
                        
                        table.Cell().Element(HeaderStyle).Text("공종별\n시공 관리자");
                        table.Cell().Element(ValueStyle2).Column(c => 
                        {
                            c.Item().PaddingLeft(2).Text("성명").FontSize(8).FontColor(Colors.Grey.Darken1);
                            // Unlike the supervisor rows, the value line is added only when a
                            // manager exists, so padding rows show just the caption.
                            if (manager != null) c.Item().PaddingTop(2).AlignCenter().Text(manager.ManagerName ?? "").FontSize(9);
                        });

                        // The period text is built only when a start date exists. A manager with a
                        // start but no end date shows the start followed by a tilde, and one with
                        // no start date gets an empty string.
                        string? mPeriod = manager?.ParticipationStartDate != null ? $"{manager.ParticipationStartDate?.ToString("yyyy.MM.dd")} ~ {manager.ParticipationEndDate?.ToString("yyyy.MM.dd")}" : "";
                        table.Cell().ColumnSpan(2).Element(ValueStyle2).Column(c => 
                        {
                            c.Item().PaddingTop(2).PaddingLeft(2).Text("참여기간").FontSize(8).FontColor(Colors.Grey.Darken1);
                            // The period line is added only when there is text, leaving
                            // placeholder rows with just the caption.
                            if (!string.IsNullOrEmpty(mPeriod)) c.Item().AlignCenter().Text(mPeriod).FontSize(9);
                        });

                        table.Cell().Element(ValueStyle2).Column(c => 
                        {
                            c.Item().PaddingLeft(2).Text("참여공종").FontSize(8).FontColor(Colors.Grey.Darken1);
                            if (manager != null) c.Item().PaddingTop(2).AlignCenter().Text(manager.DisciplineName ?? "").FontSize(9);
                        });
                    }

                    // 점검기간
                    table.Cell().Element(HeaderStyle).Text("점검기간");
                    // With no start date, or no contractor, a spaced year-month-day pattern is
                    // printed for handwriting; otherwise both dates use the dotted format, and a
                    // null end date leaves text only before the tilde.
                    string inspectionPeriod = _contractor?.InspectionStartDate == null ? "      년   월   일 ~       년   월   일" : $"{_contractor.InspectionStartDate?.ToString("yyyy. MM. dd.")} ~ {_contractor.InspectionEndDate?.ToString("yyyy. MM. dd.")}";
                    string inspectionDays = "  ";
                    if (_contractor?.InspectionStartDate != null && _contractor?.InspectionEndDate != null)
                    {
                        // Counts days inclusively from the whole-day difference plus one. For
                        // example, a start on day 1 and an end on day 10 give 9 + 1 = 10, and
                        // equal dates give 1.
                        inspectionDays = ((_contractor.InspectionEndDate.Value - _contractor.InspectionStartDate.Value).Days + 1).ToString();
                    }
                    // Two spaces remain for the count when either inspection date is missing.
                    table.Cell().ColumnSpan(4).Element(ValueStyle2).AlignMiddle().AlignCenter().Text($"{inspectionPeriod} ( {inspectionDays} 일간)");
                });
            });
        }

        /// <summary>
        /// The category cell has a darker background than the label cells and is centred both ways,
        /// so its text sits in the middle of the full row span.
        /// </summary>
        private static IContainer CategoryStyle(IContainer container) => container.Border(0.5f).Background(Colors.Grey.Lighten3).AlignCenter().AlignMiddle();
        private static IContainer HeaderStyle(IContainer container) => container.Border(0.5f).Background(Colors.Grey.Lighten4).Padding(3).AlignCenter().AlignMiddle();
        /// <summary>
        /// MinHeight lets overview cells grow for multi-line content such as the three schedule
        /// dates, while keeping short rows at 28 points.
        /// </summary>
        private static IContainer ValueStyle(IContainer container) => container.Border(0.5f).MinHeight(28).Padding(5).AlignLeft().AlignMiddle();
        /// <summary>
        /// A fixed 28-point height with no padding keeps every person row uniform; the inner items
        /// apply their own padding.
        /// </summary>
        private static IContainer ValueStyle2(IContainer container) => container.Border(0.5f).Height(28);

        /// <summary>
        /// No custom title or author is set; QuestPDF's default metadata is returned.
        /// </summary>
        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;
    }
}
