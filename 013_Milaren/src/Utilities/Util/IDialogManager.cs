using System;

namespace Milaren.Utilities.Util
{
    public interface IDialogManager
    {
        void ShowTaskDialog(Func<UI.TaskDialog> createTaskDialog);

        int ShowTaskDialogAndGetSelectedIndex(Func<UI.TaskDialog> createTaskDialog);
    }
}
