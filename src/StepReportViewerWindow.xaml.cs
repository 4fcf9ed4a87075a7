/*
 * Shows a PDF file inside a WebView2 control. The constructor only stores the path; the browser
 * engine starts from the Loaded event, and the file then opens through its file URI if it exists.
 * A missing file, or any failure while the engine starts or navigates, is shown to the user in a
 * warning box.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    public partial class StepReportViewerWindow : Window
    {
        private readonly string _pdfPath;

        public StepReportViewerWindow(string pdfPath)
        {
            InitializeComponent();
            _pdfPath = pdfPath;

            // UI가 완전히 뜬 후 브라우저 엔진을 가동하기 위해 Loaded 이벤트 구독
            this.Loaded += (s, e) => InitializeEdgeViewer();
        }

        /// <summary>
        /// Runs as async void from the Loaded handler, so the try block is what keeps an exception
        /// from escaping the handler.
        /// </summary>
        private async void InitializeEdgeViewer()
        {
            try
            {
                // 엣지 브라우저 엔진 초기화
                await pdfWebView.EnsureCoreWebView2Async(null);

                // Navigation needs an absolute file URI, so the path is converted only after it is
                // known to exist.
                if (File.Exists(_pdfPath))
                {
                    // file:/// 형식의 절대 경로로 PDF 로드
                    pdfWebView.CoreWebView2.Navigate(new Uri(_pdfPath).AbsoluteUri);
                }
                else
                {
                    CustomMessageBox.Show("표시할 PDF 파일을 찾을 수 없습니다.", "파일 오류",
                                          CustomMessageBox.MessageBoxType.Warning, this);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"미리보기 로드 중 오류가 발생했습니다.\n{ex.Message}", "브라우저 오류",
                                      CustomMessageBox.MessageBoxType.Warning, this);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
