/*
 * Loads a stored setup record into bindable properties for a settings window and writes those
 * properties back when the user saves. The constructor starts an asynchronous load that keeps the
 * record in _currentSetup and copies its values onto the properties on the UI dispatcher, but only
 * while a window still uses this view model as its DataContext. Choosing a signature file writes
 * the image bytes straight into _currentSetup. Saving copies every property back into that same
 * object and passes it to the repository on a background thread.
 */
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist.ViewModels
{
    public partial class SetupWindowViewModel : ObservableObject
    {
        private readonly SetupRepository _repo;
        /// <summary>
        /// Starts as an empty model so the signature and save commands have an object to write into
        /// before the load finishes.
        /// </summary>
        private SetupModel _currentSetup = new();

        public SetupWindowViewModel()
        {
            _repo = new SetupRepository(null);
            // The task is discarded; LoadSetupAsync catches its own exceptions and reports them in
            // a message box.
            _ = LoadSetupAsync();
        }

        public async Task LoadSetupAsync()
        {
            try
            {
                // The repository call runs off the UI thread, and a null result becomes a fresh
                // SetupModel with its default values.
                var setup = await Task.Run(() => _repo.LoadSetup()) ?? new SetupModel();
                _currentSetup = setup;

                // UI 스레드에서 직접 갱신
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // If the window closed before the load returned, the values are dropped
                    // because nothing is bound to them.
                    if (!IsWindowOpen()) return;

                    SupervisorName = setup.SupervisorName;
                    LicenseNumber = setup.LicenseNumber;
                    SummaryReportFont = setup.FontName_SummaryReport;
                    StepSupervisionLogFont = setup.StepSupervisionLogFont;
                    StepChecklistFont = setup.StepChecklistFont;
                    TradeSupervisionLogFont = setup.TradeSupervisionLogFont;
                    TradeChecklistFont = setup.TradeChecklistFont;
                    DailySupervisionLogFont = setup.FontName_DailySupervisionLog;
                    // The stored flag is an integer, and only 1 turns it on; 0 or any other value
                    // gives false.
                    UseDocumentNumber = setup.UseDocumentNumber == 1;
                    DocumentNumberPrefix = setup.DocumentNumberPrefix;
                    SignFileName = setup.SignatureFileName ;
                });
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"설정 불러오기 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning, null);
            }
        }

        /// <summary>
        /// These are the font names offered for each report font property below.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _fontList = new()
        {
            "굴림", "맑은 고딕", "돋음", "바탕체"
        };

        [ObservableProperty]
        private string _supervisorName = "";

        [ObservableProperty]
        private string _licenseNumber = "";

        [ObservableProperty]
        private string _summaryReportFont = "굴림";

        [ObservableProperty]
        private string _stepSupervisionLogFont = "굴림";

        [ObservableProperty]
        private string _stepChecklistFont = "굴림";

        [ObservableProperty]
        private string _tradeSupervisionLogFont = "굴림";

        [ObservableProperty]
        private string _tradeChecklistFont = "굴림";

        [ObservableProperty]
        private string _dailySupervisionLogFont = "굴림";

        [ObservableProperty]
        private bool _useDocumentNumber = true;

        /// <summary>
        /// Holds the inverse of UseDocumentNumber so a second binding can use the opposite state;
        /// the defaults true and false already agree.
        /// </summary>
        [ObservableProperty]
        private bool _nonUseDocumentNumber = false;   // 초기값

        // 문서 번호를 사용함 값이 변경될 때 호출됩니다.
        // value 가 true 이면 문서 번호를 사용합니다.
        // value 가 false 이면 문서 번호를 사용하지 않습니다.
        // 이 메서드는 문서 번호를 사용함 값이 변경될 때 호출되는 CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute 에 의해 자동으로 호출됩니다.
        partial void OnUseDocumentNumberChanged(bool value)
        {
            // The toolkit calls this only when UseDocumentNumber actually changes, so the inverse
            // is kept in step with every later change.
            NonUseDocumentNumber = !value;  // 반대값 갱신
        }

        [ObservableProperty]
        private string _documentNumberPrefix = "";

        [ObservableProperty]
        private string _signFileName = "";

        #region 커멘드 선언

        [RelayCommand]
        private void SelectSignFile()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "이미지 파일|*.png;*.jpg;*.jpeg;*.bmp",
                Title = "서명 이미지 선택"
            };

            // ShowDialog returns bool?, so a cancelled or dismissed dialog gives false or null and
            // leaves the setup unchanged.
            if (dlg.ShowDialog() == true)
            {
                //파일 선택시 만 이미지 바이트 생성
                try
                {
                    _currentSetup.SignatureImage = File.ReadAllBytes(dlg.FileName);
                    SignFileName = dlg.FileName; // 읽은 뒤에만 이름을 바꿔 이름과 이미지가 어긋나지 않게 한다

                    // The image bytes and their timestamp stay in memory until SaveAsync persists
                    // them.
                    _currentSetup.SignatureImageUpdatedAt = DateTime.Now;
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"파일을 읽는 중 오류가 발생했습니다.\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning, null);
                }

            }
        }

        [RelayCommand]
        private async Task SaveAsync()
        {
            try
            {
                _currentSetup.SupervisorName = SupervisorName;
                _currentSetup.LicenseNumber = LicenseNumber;
                _currentSetup.FontName_SummaryReport = SummaryReportFont;
                _currentSetup.StepSupervisionLogFont = StepSupervisionLogFont;
                _currentSetup.StepChecklistFont = StepChecklistFont;
                _currentSetup.TradeSupervisionLogFont = TradeSupervisionLogFont;
                _currentSetup.TradeChecklistFont = TradeChecklistFont;
                _currentSetup.FontName_DailySupervisionLog = DailySupervisionLogFont;
                // Converts the flag back to 1 or 0, matching the check made when loading.
                _currentSetup.UseDocumentNumber = UseDocumentNumber ? 1 : 0;
                _currentSetup.DocumentNumberPrefix = DocumentNumberPrefix;
                _currentSetup.SignatureFileName = SignFileName;

                // 서명 이미지가 있으면 갱신 시각 기록
                if (_currentSetup.SignatureImage != null)
                {
                    _currentSetup.SignatureImageUpdatedAt = DateTime.Now;
                }

                await Task.Run(() => _repo.SaveSetup(_currentSetup));
                // The confirmation appears only after SaveSetup returns without throwing; a
                // failure shows the warning below instead.
                CustomMessageBox.Show("설정이 저장되었습니다.", "저장 완료", CustomMessageBox.MessageBoxType.Info, null);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"설정 저장 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning, null);
            }
        }

        /// <summary>
        /// Closes without saving, so any edits made since the last save are not persisted.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            // 이 ViewModel을 DataContext로 가진 Window 찾기
            var window = Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.DataContext == this);

            window?.Close();
        }

        /// <summary>
        /// Matches by reference on DataContext, so only a window bound to this exact instance
        /// counts as open.
        /// </summary>
        private bool IsWindowOpen()
        {
            return Application.Current.Windows
                .OfType<Window>()
                .Any(w => w.DataContext == this);
        }
        #endregion 커멘드 선언

    }

}
