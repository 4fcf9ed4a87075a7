/*
 * Backs the main window by holding the project list, the selected project and a command for each
 * dialog the window opens. The constructor creates one project repository and fills the list from
 * it right away. Selecting a project updates the displayed name. Checklist and log commands need a
 * selection and refuse closed projects. The project manager and status commands reload the list
 * and clear the selection afterwards. Print gathers supervisor, discipline and contractor data,
 * puts "-" in place of any missing record, writes a PDF to the temp folder and shows it in a
 * preview.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Generic;
using Chicklist.Data;
using Chicklist.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.IO;
using System.Linq;


namespace Chicklist.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// This repository is used for loading the list and updating status, and is also passed
        /// into the step checklist view model.
        /// </summary>
        private readonly ProjectRepository _repo;

        /// <summary>
        /// The generated SelectedProject property also raises a change notification for
        /// CurrentProjectName, so a bound label refreshes when the selection changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentProjectName))]
        private ProjectModel? _selectedProject;

        /// <summary>
        /// Shows placeholder text when nothing is selected.
        /// </summary>
        public string CurrentProjectName => SelectedProject?.ProjectName ?? "(선택 없음)";

        /// <summary>
        /// LoadProjectList changes this collection in place rather than replacing it, so bindings
        /// keep the same instance.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ProjectModel> _projectList = new();

        public MainWindowViewModel()
        {
            _repo = new ProjectRepository();
            LoadProjectList();
        }

        public void LoadProjectList()
        {
            var list = _repo.LoadProjectList();
            // Clearing before adding stops a reload from duplicating entries; a null result leaves
            // the list empty.
            ProjectList.Clear();
            if (list != null)
                foreach (var p in list) ProjectList.Add(p);
        }

        /// <summary>
        /// Returns true and shows a notice only when the selected project's Status equals the
        /// closed value. A null selection returns false, so callers check for null first.
        /// </summary>
        private bool IsProjectClosed()
        {
            if (SelectedProject?.Status == "종료")
            {
                CustomMessageBox.Show($"「{SelectedProject.ProjectName}」은(는) 종료된 프로젝트입니다.\n종료된 프로젝트는 데이터를 수정할 수 없습니다.", "편집 제한", CustomMessageBox.MessageBoxType.Info);
                return true;
            }
            return false;
        }

        [RelayCommand]
        private void ProjectMgr()
        {
            try
            {
                // The view model is built before the selection check. With no selection the dialog
                // still opens, just without LoadProject being called.
                var vm = new ProjectOverviewViewModel();
                var v = new ProjectMGR { DataContext = vm };

                if (SelectedProject != null)
                {
                    // The closed-project check is written out here instead of calling
                    // IsProjectClosed because a null selection is allowed in this command.
                    if (SelectedProject.Status == "종료")
                    {
                        CustomMessageBox.Show($"「{SelectedProject.ProjectName}」은(는) 종료된 프로젝트입니다.\n종료된 프로젝트는 수정할 수 없습니다.", "편집 제한", CustomMessageBox.MessageBoxType.Info);
                        return;
                    }
                    vm.LoadProject(SelectedProject.ProjectId);
                }

                // ShowDialog blocks until the dialog closes. The list is then rebuilt to pick up
                // edits, and the selection is cleared because the list it came from was rebuilt.
                v.ShowDialog();
                LoadProjectList();
                SelectedProject = null;
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"프로젝트 관리 창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void ChangeStatus()
        {
            if (SelectedProject == null)
            {
                CustomMessageBox.Show("상태를 변경할 프로젝트를 먼저 선택해주세요.", "선택 필요", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            // 종료된 프로젝트(SelectedProject.Status == "종료")라면 newStatus는 "진행" 이 됩니다
            string newStatus = SelectedProject.Status == "진행" ? "종료" : "진행";

            string message = newStatus == "종료" 
                ? $"「{SelectedProject.ProjectName}」 프로젝트를 종료하시겠습니까?\n종료 후에는 데이터 수정이 제한됩니다."
                : $"이미 종료된 「{SelectedProject.ProjectName}」 프로젝트를 다시 '진행' 상태로 변경하시겠습니까?";

            // In Confirm mode the box returns a bool, and the repository is called only when the
            // user agrees.
            if (CustomMessageBox.Show(message, "상태 변경 확인", CustomMessageBox.MessageBoxType.Confirm))
            {
                try
                {
                    // A false result and a thrown exception get separate warnings; the list and
                    // selection are left unchanged in both cases.
                    bool success = _repo.UpdateProjectStatus(SelectedProject.ProjectId, newStatus);

                    if (success)
                    {
                        CustomMessageBox.Show($"상태가 '{newStatus}'(으)로 변경되었습니다.", "성공", CustomMessageBox.MessageBoxType.Info);
                        LoadProjectList();
                        SelectedProject = null;
                    }
                    else
                    {
                        CustomMessageBox.Show("상태 변경 중 오류가 발생했습니다.", "오류", CustomMessageBox.MessageBoxType.Warning);
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"실행 중 오류 발생: {ex.Message}", "실행 오류", CustomMessageBox.MessageBoxType.Warning);
                }
            }
        }

        [RelayCommand]
        private void CheckListTrade()
        {
            if (SelectedProject == null) { CustomMessageBox.Show("프로젝트를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info); return; }
            // The null check comes first because IsProjectClosed treats no selection as open.
            if (IsProjectClosed()) return;

            try
            {
                var v = new TradeChecklistWindow();
                var vm = new TradeChecklistViewModel(SelectedProject);
                v.DataContext = vm;
                v.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void SupervisionLog()
        {
            if (SelectedProject == null) { CustomMessageBox.Show("프로젝트를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info); return; }
            if (IsProjectClosed()) return;

            try
            {
                var v = new SupervisionLogWindow();
                var vm = new SupervisionLogViewModel(SelectedProject);
                v.DataContext = vm;
                v.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"감리일지 관리 창 열기 실패: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void CheckListStep()
        {
            if (SelectedProject == null) { CustomMessageBox.Show("프로젝트를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info); return; }
            if (IsProjectClosed()) return;

            try
            {
                // The connection string names a relative file, so which database gets opened
                // depends on the process working directory.
                var dataAccess = new StepRepository("Data Source=checklist.db;");
                // Only the project id is passed, together with the shared project repository,
                // rather than the selected model.
                var vm = new CLStepViewModel(dataAccess, _repo, SelectedProject.ProjectId);
                // Unlike the other dialogs, this window gets its view model through its
                // constructor instead of DataContext.
                var v = new StepChecklistWindow(vm);
                v.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"단계별 체크리스트 열기 실패: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Print()
        {
            // Print skips the closed-project check, so closed projects can still be previewed.
            if (SelectedProject == null) 
            { 
                CustomMessageBox.Show("인쇄할 프로젝트를 먼저 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info); 
                return; 
            }

            try
            {
                var setupRepo = new SetupRepository();
                var setupData = setupRepo.LoadSetup();
                // Falls back to a fixed font when the setup record or its font field is null.
                string fontName = setupData?.FontName_SummaryReport ?? "Malgun Gothic";

                var supDA = new SupervisorDataAccess();
                var supData = supDA.GetSupervisorByProjectId(SelectedProject.ProjectId);

                // null 가드: 감리업체 미등록 시 기본값 처리
                if (supData == null)
                {
                    // The "-" values keep the PDF's supervisor fields filled when no supervisor is
                    // registered.
                    supData = new SupervisorsModel
                    {
                        SupervisorName = "-",
                        LicenseNumber = "-"
                    };
                }

                var discDA = new DisciplineSupervisorDataAccess();
                // Records marked deleted are left out of the report.
                var discList = discDA.GetDisciplineSupervisorsByProjectId(SelectedProject.ProjectId).Where(d => !d.IsDeleted).ToList();

                var contractorDA = new ContractorRepository();
                var contractors = contractorDA.GetContractorsByProject(SelectedProject.ProjectId);
                // Only the first contractor is printed; an empty result falls through to the
                // placeholder below.
                var contData = contractors.FirstOrDefault();

                // null 가드: 시공사 미등록 시 기본값 처리
                if (contData == null)
                {
                    contData = new ContractorModel
                    {
                        ContractorName = "-",
                        RegistrationNumber = "-",
                        ProjectId = SelectedProject.ProjectId
                    };
                }

                var discManagers = new List<ContractorManagerModel>();
                // The placeholder keeps the default Id of 0, so managers are looked up only for a
                // stored contractor; with the placeholder the list stays empty.
                if (contData.Id > 0)
                {
                    discManagers = contractorDA.GetDisciplineManagers(contData.Id);
                }

                var doc = new SummaryPdfDocument(SelectedProject, supData, discList, contData, discManagers, fontName);
                // For project 7 printed at 14:05:09 the file is Summary_7_140509.pdf. Printing the
                // same project twice within one second gives the same name.
                string tempPdfPath = Path.Combine(Path.GetTempPath(), $"Summary_{SelectedProject.ProjectId}_{DateTime.Now:HHmmss}.pdf");
                doc.GeneratePdf(tempPdfPath);

                // Setting Owner to the main window ties the modal preview to it.
                var previewWindow = new StepReportViewerWindow(tempPdfPath)
                {
                    Owner = Application.Current.MainWindow,
                    Title = "[총괄표 미리보기] " + SelectedProject.ProjectName
                };
                previewWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"보고서 생성 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Setup()
        {
            // Opened without an Owner, unlike the preview and info windows.
            try { new SetupWindow().ShowDialog(); }
            catch (Exception ex) 
            {
                CustomMessageBox.Show($"설정 창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void OpenManager()
        {
            try
            {
                var vm = new ItemManagerViewModel();
                new ItemManagerWindow { DataContext = vm }.ShowDialog();
            }
            catch (Exception ex) 
            {
                CustomMessageBox.Show($"항목 관리 창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Close() => Application.Current.Shutdown();

        [RelayCommand]
        private void ShowInfo()
        {
            try
            {
                // CenterOwner uses the Owner set just above to center the dialog over the main
                // window.
                var infoWin = new InfoWindow
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                infoWin.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"정보 창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }
    }
}
