using System.Windows;
using System.Windows.Media;

namespace Chicklist
{
    public static class VisualTreeExtensions
    {
        // child 에서 시각 트리를 거슬러 올라가 처음 만나는 T 를 찾는다.
        public static T FindVisualParent<T>(this DependencyObject _, DependencyObject child) where T : DependencyObject
        {
            // The search starts at child itself, and the result is null when no ancestor is a T.
            while (child != null && child is not T)
                child = child is Visual ? VisualTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);
            return child as T;
        }
    }
}
