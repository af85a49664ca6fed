/*
 * Creates and shows TaskDialog instances through an IUiInvoker, so the factory and the modal
 * display both run inside the invoker's delegate.
 */
using System;
using System.Windows;

namespace Milaren.Utilities.Util
{
    public class UIDialogManager: IDialogManager
    {
        private readonly IUiInvoker uiInvoker;

        public UIDialogManager(IUiInvoker uiInvoker)
        {
            this.uiInvoker = uiInvoker;
        }

        public void ShowTaskDialog(Func<object> createTaskDialog)
        {
            uiInvoker.Invoke(() =>
            {
                var dialog = (UI.TaskDialog)createTaskDialog();
                dialog.Show();
            });
        }

        /// <summary>
        /// The result starts at 0 and is overwritten only if the invoker runs the delegate before
        /// returning.
        /// </summary>
        public int ShowTaskDialogAndGetSelectedIndex(Func<object> createTaskDialog)
        {
            int selectedIndex = 0;
            uiInvoker.Invoke(() =>
            {
                var dialog = (UI.TaskDialog)createTaskDialog();
                dialog.Show();
                selectedIndex = dialog.SelectedOptionIndex;
            });
            return selectedIndex;
        }

        public void HideFromTaskSwitcher(Window window)
        {
            WindowExtensions.HideFromTaskSwitcher(window);
        }
    }
}
