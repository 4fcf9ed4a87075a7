/*
 * Wraps the WPF MessageBox so one enum picks both the buttons and the icon. When the caller gives
 * no owner, the box is parented to an active window.
 */
using System.Windows;

namespace Chicklist
{
    // 프로그램 전체에서 쓰는 메시지 창: Confirm 은 예/아니오를 묻고 그 답을, 나머지는 true 를 돌려준다.
    public static class CustomMessageBox
    {
        public enum MessageBoxType { Info, Warning, Confirm }

        public static bool Show(string message, string title, MessageBoxType icon = MessageBoxType.Info, Window owner = null)
        {
            // With no owner given, the first active window is used. With no window active, or no
            // current Application, the box opens unowned.
            owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            var button = icon == MessageBoxType.Confirm ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var image = icon switch
            {
                MessageBoxType.Warning => MessageBoxImage.Warning,
                MessageBoxType.Confirm => MessageBoxImage.Question,
                _ => MessageBoxImage.Information
            };
            var result = owner != null
                ? MessageBox.Show(owner, message, title, button, image)
                : MessageBox.Show(message, title, button, image);
            // Info and Warning give true whatever the result; Confirm gives true only for Yes.
            return icon != MessageBoxType.Confirm || result == MessageBoxResult.Yes;
        }
    }
}
