using System.Windows;

namespace WPF
{
    internal static class WindowHelper
    {
        /// <summary>
        /// Centres the window on the work area of the primary screen, using its arranged size.
        /// </summary>
        internal static void MoveToCenter(Window window)
        {
            Rect workArea = SystemParameters.WorkArea;
            window.Left = workArea.Left + (workArea.Width - window.ActualWidth) / 2;
            window.Top = workArea.Top + (workArea.Height - window.ActualHeight) / 2;
        }
    }
}
