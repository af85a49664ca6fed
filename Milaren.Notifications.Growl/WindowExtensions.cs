using System.Windows;
 
namespace Milaren.Notifications.Growl
{
    /// <summary>
    /// WindowExtensions contains helper methods for manipulating windows.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Hides the window from showing in the viewable monitor area.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void HideFromViewport(this Window window)
        {
            window.Left = -10000;
            window.Top = -10000;
        }

        /// <summary>
        /// Hides the window from showing in the task switcher.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void HideFromTaskSwitcher(this Window window)
        {
            var dummy = new Window();
            dummy.HideFromViewport();
            dummy.Width = 1;
            dummy.Height = 1;
            dummy.WindowStyle = WindowStyle.ToolWindow;
            dummy.Show();
            window.Owner = dummy;
            window.Closed += (sender, e) => dummy.Close();
            dummy.Hide();
        }
    }
}
