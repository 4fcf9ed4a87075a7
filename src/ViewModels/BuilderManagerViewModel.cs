/*
 * Edits one contractor of a project and the per-discipline managers listed under it, and stores
 * both through ContractorRepository. The projectId constructor loads the project's contractors.
 * The first one fills CurrentContractor, and the managers of all of them fill Contractors. Save
 * writes CurrentContractor first so that a new contractor gets an Id, then gives that Id to any
 * manager without one before saving each manager. Adding a manager requires a saved contractor.
 * Delete soft-deletes the contractor, empties the form and closes the window. DurationDays is
 * raised again whenever CurrentContractor is replaced or its participation dates change.
 */
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Chicklist.ViewModels
{
    public class BuilderManagerViewModel : ObservableObject
    {
        /// <summary>
        /// Only the projectId constructor assigns this, so Save, Delete and manager deletion depend
        /// on the view model having been built that way.
        /// </summary>
        private readonly ContractorRepository _repository;

        private ContractorManagerModel _currentContractor;
        public ContractorManagerModel CurrentContractor
        {
            get => _currentContractor;
            // Moving the PropertyChanged handler from the old model to the new one keeps date
            // edits on the current model updating DurationDays, and stops a replaced model from
            // raising it.
            set
            {
                if (_currentContractor != null)
                    _currentContractor.PropertyChanged -= CurrentContractor_PropertyChanged;

                SetProperty(ref _currentContractor, value);

                if (_currentContractor != null)
                    _currentContractor.PropertyChanged += CurrentContractor_PropertyChanged;

                // SetProperty only announces CurrentContractor, so the dependent DurationDays has
                // to be announced separately.
                OnPropertyChanged(nameof(DurationDays));
            }

        }

        private void CurrentContractor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ContractorManagerModel.ParticipationStartDate)
             || e.PropertyName == nameof(ContractorManagerModel.ParticipationEndDate))
            {
                OnPropertyChanged(nameof(DurationDays));
            }
        }

        // 계산속성 (DB에 저장되지 않음)
        public int DurationDays => CurrentContractor?.DurationDays ?? 0;

        // 좌측 DataGrid 바인딩 리스트
        public ObservableCollection<ContractorManagerModel> Contractors { get; set; }

        // 선택된 공종 (바인딩)
        private ContractorManagerModel _selectedContractor;
        public ContractorManagerModel SelectedContractor
        {
            get => _selectedContractor;
            set
            {
                SetProperty(ref _selectedContractor, value);
                // The selection drives CanDeleteContractorManager, so the delete button is checked
                // again on each change, including the reset to null after a deletion.
                DeleteContractorManagerCommand.NotifyCanExecuteChanged();
            }
        }

        public int ProjectId { get; private set; }
        public IRelayCommand SaveCommand { get; }
        /// <summary>
        /// DeleteCommand receives the hosting Window as its command parameter; it goes to the
        /// confirmation box and is closed after deleting.
        /// </summary>
        public IRelayCommand<Window> DeleteCommand { get; }
        public IRelayCommand AddContractorManagerCommand { get; }
        public IRelayCommand DeleteContractorManagerCommand { get; }
        public IRelayCommand CloseCommand { get; }

        // 생성자
        public BuilderManagerViewModel(int projectId) : this()
        {
            // this() runs first, so the commands and a blank CurrentContractor already exist
            // before the repository is created and the data is loaded.
            ProjectId = projectId;

            _repository = new ContractorRepository(null);

            Contractors = new ObservableCollection<ContractorManagerModel>();
            LoadContractors(projectId);
        }

        // 기본 생성자
        public BuilderManagerViewModel()
        {
            Contractors = new ObservableCollection<ContractorManagerModel>();
            SaveCommand = new RelayCommand(Save);
            DeleteCommand = new RelayCommand<Window>(Delete);
            AddContractorManagerCommand = new RelayCommand(AddContractorManager);
            DeleteContractorManagerCommand = new RelayCommand(DeleteContractorManager, CanDeleteContractorManager);
            CloseCommand = new RelayCommand<Window>(window => window?.Close());

            // An empty model gives the form something to bind to until a loaded contractor
            // replaces it, or for good if the project has none.
            CurrentContractor = new ContractorManagerModel();
            // CurrentContractor 내부 날짜 변화와 DurationDays 계산 자동 트리거
            CurrentContractor.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ContractorManagerModel.ParticipationStartDate) ||
                    e.PropertyName == nameof(ContractorManagerModel.ParticipationEndDate))
                {
                    OnPropertyChanged(nameof(DurationDays));
                }
            };
        }

        // 데이터 로딩 ("수정") - ContractorManagerModel 사용
        private void LoadContractors(int projectId)
        {
            try
            {
                // Clearing first keeps a reload from duplicating rows. An exception later leaves
                // whatever managers were added before it, and only a message box reports the
                // failure.
                Contractors.Clear();
                var contractorList = _repository.GetContractorsByProject(projectId);

                if (contractorList.Count > 0)
                {
                    // Only the first contractor of the project is edited on screen, and its
                    // inspection dates map onto the participation dates. With no contractors,
                    // CurrentContractor keeps the blank model from the other constructor.
                    var contractor = contractorList[0];

                    // CurrentContractor 초기화 (현재 화면용)
                    CurrentContractor = new ContractorManagerModel
                    {
                        ContractorId = contractor.Id,
                        ContractorName = contractor.ContractorName,
                        RegistrationNumber = contractor.RegistrationNumber,
                        ResponsiblePerson = contractor.ResponsiblePerson,
                        ParticipationStartDate = contractor.InspectionStartDate,
                        ParticipationEndDate = contractor.InspectionEndDate
                    };

                    // 프로젝트에 등록된 모든 시공자 → DisciplineManagers 조회
                    foreach (var c in contractorList)
                    {
                        // The managers of every contractor in the project go into one list, not
                        // only those of the contractor shown, so the grid can mix contractors.
                        var managers = _repository.GetDisciplineManagers(c.Id);

                        foreach (var manager in managers)
                        {
                            Contractors.Add(manager);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"데이터 로딩 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info, null);
            }
        }

        // 저장 ("저장") - ContractorManagerModel 사용
        private void Save()
        {
            if (CurrentContractor == null) return;

            var contractor = new ContractorModel
            {
                Id = CurrentContractor.ContractorId,
                ProjectId = ProjectId,
                ContractorName = CurrentContractor.ContractorName,
                RegistrationNumber = CurrentContractor.RegistrationNumber,
                ResponsiblePerson = CurrentContractor.ResponsiblePerson,
                InspectionStartDate = CurrentContractor.ParticipationStartDate,
                InspectionEndDate = CurrentContractor.ParticipationEndDate,
                IsDeleted = CurrentContractor.IsDeleted
            };

            // For a new contractor, the Id is read back from the ContractorModel object after
            // SaveContractor, so the managers saved below can reference it. An existing contractor
            // keeps its Id.
            _repository.SaveContractor(contractor);

            // 추가된 경우 Id를 CurrentContractor에 반영
            if (CurrentContractor.ContractorId == 0)
                CurrentContractor.ContractorId = contractor.Id;


            // DisciplineManagers 저장
            foreach (var mgr in Contractors)
            {
                // Rows without a contractor are attached to the current one. Rows loaded from
                // other contractors of the project keep their own.
                if (mgr.ContractorId == 0) mgr.ContractorId = CurrentContractor.ContractorId;
                _repository.SaveDisciplineManager(mgr);
            }

            CustomMessageBox.Show("저장 완료되었습니다.", "저장", CustomMessageBox.MessageBoxType.Info, null);

            // 버튼 상태 갱신
            AddContractorManagerCommand.NotifyCanExecuteChanged();
        }

        // 삭제 ("삭제") - ContractorManagerModel 사용
        private void Delete(Window window)
        {
            // An unsaved contractor (Id 0) has nothing stored, so deletion stops silently before
            // asking.
            if (CurrentContractor == null || CurrentContractor.ContractorId == 0)
                return;

            if (!CustomMessageBox.Show("시공자 정보를 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm, window))
                return;

            _repository.SoftDeleteContractor(CurrentContractor.ContractorId);

            // Only the contractor is soft-deleted through the repository. The local list and model
            // are then reset so the form shows empty, and the setter raises DurationDays for the
            // new blank model.
            Contractors.Clear();
            CurrentContractor = new ContractorManagerModel();



            CustomMessageBox.Show("시공자 및 공종별 시공관리자가 삭제되었습니다.", "삭제 완료", CustomMessageBox.MessageBoxType.Info, null);
            // The null check lets the command run without a window parameter; in that case the
            // form simply stays open and empty.
            window?.Close();
        }

        // 리본 분리 버튼 추가
        private void AddContractorManager()
        {
            // Managers need a stored contractor Id, so adding is refused until Save has given the
            // contractor one.
            if (CurrentContractor == null || CurrentContractor.ContractorId == 0)
            {
                CustomMessageBox.Show("시공자를 먼저 저장하세요.", "알림", CustomMessageBox.MessageBoxType.Info, null);
                return;
            }

            // New rows start with today as both start and end date, and are stored only on the
            // next Save.
            var newContractorManager = new ContractorManagerModel
            {
                ContractorId = CurrentContractor.ContractorId,
                DisciplineName= "새 공종",
                ParticipationStartDate = DateTime.Today,
                ParticipationEndDate = DateTime.Today
            };

            Contractors.Add(newContractorManager);
            SelectedContractor = newContractorManager; // 새 항목 선택
        }

        // 리본 삭제 버튼
        private void DeleteContractorManager()
        {
            if (SelectedContractor == null) return;

            if (!CustomMessageBox.Show($"선택한 공종 관리자를 삭제하시겠습니까?", "공종 삭제", CustomMessageBox.MessageBoxType.Confirm, null))
                return;

            // DB에 저장된 항목이면 삭제
            _repository.SoftDeleteDisciplineManager(SelectedContractor.Id);

            // Removing the row and clearing the selection disables the delete command until
            // another row is chosen.
            Contractors.Remove(SelectedContractor);
            SelectedContractor = null;
        }

        private bool CanDeleteContractorManager() => SelectedContractor != null;

        private Window GetActiveWindow()
        {
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                   ?? Application.Current.MainWindow;
        }
    }
}
