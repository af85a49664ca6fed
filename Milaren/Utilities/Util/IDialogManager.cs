using System;

namespace Milaren.Utilities.Util
{
    public interface IDialogManager
    {
        // The dialog is a UI.TaskDialog. Its type (WPF) stays out of these signatures: Mono, which has no WPF,
        // can't load a class whose virtual members name a WPF type.
        void ShowTaskDialog(Func<object> createTaskDialog);

        int ShowTaskDialogAndGetSelectedIndex(Func<object> createTaskDialog);
    }
}
