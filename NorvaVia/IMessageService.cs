/*
 * User dialogs: plain messages with a single button, and query dialogs that take option labels and
 * return an int.
 */
using System.Windows.Forms;
using Milaren.Utilities.Util;
using Milaren.Utilities.UI;

namespace Solnoto
{
    /// <summary>
    /// The single button a ShowMessage call displays.
    /// </summary>
    public enum MessageButton
    {
        Close,
        OK
    }

    public interface IMessageService
    {
        void ShowMessage(string content, string mainInstruction, MessageButton button, Milaren.Utilities.UI.MessageIcon icon, IDialogManager dialogManager);
        int ShowQueryDialog(string message, IDialogManager dialogManager, params string[] options);
        int ShowQueuedQueryDialog(string message, IDialogManager dialogManager, params string[] options);
    }
}
