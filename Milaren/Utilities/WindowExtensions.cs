/*
 * Window extensions that move a window far off screen, or give it a hidden one-pixel tool-window
 * owner so it stays out of the task switcher.
 */
using System.Windows;
using System.Windows.Interop;

namespace Milaren.Utilities
{
    public static class WindowExtensions
    {
        public static void HideFromViewport(this Window window)
        {
            window.Left = -10000;
            window.Top = -10000;
        }

        public static void HideFromTaskSwitcher(this Window window)
        {
            var pseudoOwner = new Window();
            pseudoOwner.HideFromViewport();
            pseudoOwner.Width = 1;
            pseudoOwner.Height = 1;
            pseudoOwner.WindowStyle = WindowStyle.ToolWindow;

            pseudoOwner.Show();
            window.Owner = pseudoOwner;
            // Closes the hidden owner together with the window, since nothing else holds or closes
            // it.
            window.Closed += (sender, e) => pseudoOwner.Close();
            pseudoOwner.Hide();
        }
    }
}
