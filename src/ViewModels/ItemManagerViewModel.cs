/*
 * View model for a three-tab editor of step, trade and weather items, backed by the shared
 * DatabaseHelper. Construction starts a background load that fills the three item collections and
 * seven lookup lists. AddItem and DeleteItem act on whichever collection matches CurrentTabIndex,
 * and delete only flags the item. SaveAndClose writes all three collections in one transaction and
 * then closes the window passed in. Any change of selection or tab makes the delete command
 * re-check whether it can run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.Sqlite;

namespace Chicklist.ViewModels
{
    public partial class ItemManagerViewModel : ObservableObject
    {
        private readonly DatabaseHelper _dbHelper = DatabaseHelper.Instance;

        /// <summary>
        /// Editable collections, one per tab. Each is replaced as a whole on load, not cleared and
        /// refilled.
        /// </summary>
        [ObservableProperty] private ObservableCollection<StepItemModel> _stepItems = new();
        [ObservableProperty] private ObservableCollection<TradeItemModel> _tradeItems = new();
        [ObservableProperty] private ObservableCollection<WeatherInfoModel> _weatherItems = new();

        [ObservableProperty] private StepItemModel? _selectedStepItem;
        [ObservableProperty] private TradeItemModel? _selectedTradeItem;
        [ObservableProperty] private WeatherInfoModel? _selectedWeatherItem;

        /// <summary>
        /// Lookup values that supply the defaults for new step and trade items.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _stageNameList = new();
        [ObservableProperty] private ObservableCollection<string> _supervisionTypeList = new();
        [ObservableProperty] private ObservableCollection<string> _mainDisciplineList = new();
        [ObservableProperty] private ObservableCollection<string> _disciplineList = new();
        [ObservableProperty] private ObservableCollection<string> _subDisciplineList = new();
        [ObservableProperty] private ObservableCollection<string> _workTypeList = new();
        [ObservableProperty] private ObservableCollection<string> _contentCategoryList = new();

        [ObservableProperty] private int _currentTabIndex;
        [ObservableProperty] private bool _isBusy;

        public ItemManagerViewModel()
        {
            CurrentTabIndex = 0;
            // The returned task is not awaited, so the constructor returns before loading ends.
            // The collections stay empty until the UI-thread block in LoadDataAsync swaps them in.
            LoadDataAsync();
        }

        /// <summary>
        /// CanDeleteItem reads the three selections and the tab index, so each of these hooks makes
        /// the command re-evaluate it.
        /// </summary>
        partial void OnSelectedStepItemChanged(StepItemModel? value) => DeleteItemCommand.NotifyCanExecuteChanged();

        partial void OnSelectedTradeItemChanged(TradeItemModel? value) => DeleteItemCommand.NotifyCanExecuteChanged();

        partial void OnSelectedWeatherItemChanged(WeatherInfoModel? value) => DeleteItemCommand.NotifyCanExecuteChanged();

        partial void OnCurrentTabIndexChanged(int value) => DeleteItemCommand.NotifyCanExecuteChanged();

        private async Task LoadDataAsync()
        {
            // Skips the call while a load is already running, so two loads cannot overlap.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // The database reads run on a pool thread. Collections bound to the UI are swapped
                // only through Dispatcher.Invoke.
                await Task.Run(() => {
                    // 1. 백그라운드에서 DB 데이터 로드
                    var steps = _dbHelper.LoadStepItems();
                    var stages = _dbHelper.LoadStageNames();
                    var supTypes = _dbHelper.LoadSupervisionTypes();
                    var mainDis = _dbHelper.LoadMainDisciplines();
                    var dis = _dbHelper.LoadDisciplines();
                    var subDis = _dbHelper.LoadSubDisciplines();
                    var works = _dbHelper.LoadWorkTypes();
                    var contents = _dbHelper.LoadContentCategories();
                    var trades = _dbHelper.LoadTradeItems();
                    var weathers = _dbHelper.LoadWeatherInfo();

                    // 2. UI 스레드에서 컬렉션 갱신 (Dispatcher 명시)
                    System.Windows.Application.Current.Dispatcher.Invoke(() => {
                        // Assigning new instances raises property-changed for each list, which
                        // rebinds the views. Existing selections are not cleared.
                        StepItems = new ObservableCollection<StepItemModel>(steps);
                        StageNameList = new ObservableCollection<string>(stages);
                        SupervisionTypeList = new ObservableCollection<string>(supTypes);
                        MainDisciplineList = new ObservableCollection<string>(mainDis);
                        DisciplineList = new ObservableCollection<string>(dis);
                        SubDisciplineList = new ObservableCollection<string>(subDis);
                        WorkTypeList = new ObservableCollection<string>(works);
                        ContentCategoryList = new ObservableCollection<string>(contents);
                        TradeItems = new ObservableCollection<TradeItemModel>(trades);
                        WeatherItems = new ObservableCollection<WeatherInfoModel>(weathers);
                    });
                });
            }
            catch (Exception ex)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => CustomMessageBox.Show($"DB 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning));
            }
            finally
            {
                // Runs on success and on failure, so a failed load does not block later loads.
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void AddItem()
        {
            // Index 0 is the step tab, 1 the trade tab and 2 the weather tab. Any other index adds
            // nothing.
            switch (CurrentTabIndex)
            {
                case 0:
                    // If the lookup list is still empty, for example before loading finishes,
                    // FirstOrDefault yields null and the stage name becomes an empty string.
                    // Selecting the new item enables delete through its change hook.
                    var newStepItem = new StepItemModel { StageName = StageNameList.FirstOrDefault() ?? "", ReviewDetail = "새 항목 입력" };
                    StepItems.Add(newStepItem);
                    SelectedStepItem = newStepItem;
                    break;
                case 1:
                    var newTradeItem = new TradeItemModel { ReviewDetail = "새 항목 입력", DisciplineName = DisciplineList.FirstOrDefault() ?? "", MainDisciplineName = MainDisciplineList.FirstOrDefault() ?? "" };
                    TradeItems.Add(newTradeItem);
                    SelectedTradeItem = newTradeItem;
                    break;
                case 2:
                    var newWeatherItem = new WeatherInfoModel { SkyCondition = "맑음" };
                    WeatherItems.Add(newWeatherItem);
                    SelectedWeatherItem = newWeatherItem;
                    break;
            }
        }

        [RelayCommand(CanExecute = nameof(CanDeleteItem))]
        private void DeleteItem()
        {
            // Returns without any change when the confirmation is declined.
            if (!CustomMessageBox.Show("선택한 항목을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;

            // Soft delete: the item stays in its collection and stays selected. It reaches the
            // save calls with IsDeleted set to 1.
            if (CurrentTabIndex == 0 && SelectedStepItem != null) SelectedStepItem.IsDeleted = 1;
            else if (CurrentTabIndex == 1 && SelectedTradeItem != null) SelectedTradeItem.IsDeleted = 1;
            else if (CurrentTabIndex == 2 && SelectedWeatherItem != null) SelectedWeatherItem.IsDeleted = 1;

            DeleteItemCommand.NotifyCanExecuteChanged();
        }

        private bool CanDeleteItem()
        {
            // Only the current tab's selection counts. For example, tab 1 with a trade item
            // selected returns true even when no step item is selected.
            return CurrentTabIndex switch
            {
                0 => SelectedStepItem != null,
                1 => SelectedTradeItem != null,
                2 => SelectedWeatherItem != null,
                _ => false
            };
        }

        [RelayCommand]
        private void SaveAndClose(object? parameter)
        {
            try
            {
                // Opens its own connection from the helper's connection string, and all three
                // saves share it.
                using var conn = new SqliteConnection(_dbHelper.ConnectionString);
                conn.Open();

                using (var tran = conn.BeginTransaction())
                {
                    // All three saves use one transaction. An exception before Commit disposes the
                    // transaction uncommitted, so Microsoft.Data.Sqlite rolls back every write.
                    _dbHelper.SaveStepItems(StepItems, conn, tran);
                    _dbHelper.SaveTradeItems(TradeItems, conn, tran);
                    _dbHelper.SaveWeatherInfo(WeatherItems, conn, tran);

                    tran.Commit();

                    // The success message appears before the window closes. The window closes only
                    // if the command parameter is a Window. On error it stays open with the edits
                    // intact.
                    CustomMessageBox.Show("정상적으로 저장되었습니다.", "성공", CustomMessageBox.MessageBoxType.Info);

                    if (parameter is Window window) window.Close();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void CloseWindow(object? parameter)
        {
            // Closes without saving, so in-memory adds and delete flags are not written.
            if (parameter is Window window) window.Close();
        }
    }
}
