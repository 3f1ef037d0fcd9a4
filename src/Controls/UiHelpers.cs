/*
 * Extension methods that show or collapse any UI element; a collapsed element also gives up its
 * layout space.
 */
using System.Windows;

namespace VimeoViewer.Controls
{
    public static class UiHelpers
    {
        public static void Show(this UIElement ui)
        {
            ui.Visibility = Visibility.Visible;
        }

        public static void Hide(this UIElement ui)
        {
            ui.Visibility = Visibility.Collapsed;
        }
    }
}
