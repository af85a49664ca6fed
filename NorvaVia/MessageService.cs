/*
 * Shows logged task dialogs through an IDialogManager supplied by the caller. It offers plain
 * messages with one button and option queries that return the chosen index; one of the query
 * variants serializes its callers with a static lock.
 */
using Solnoto.Properties;
using Milaren.Utilities.UI;
using Milaren.Utilities.Util;

namespace Solnoto
{
    internal class MessageService : IMessageService
    {
        /// <summary>
        /// Static, so queued dialogs are serialized across every MessageService instance in the
        /// process.
        /// </summary>
        private static readonly object queueLock = new object();

        /// <summary>
        /// Close maps to its own text; OK and any other value fall back to the OK text.
        /// </summary>
        public static string GetButtonText(MessageButton button)
        {
            switch (button)
            {
                case MessageButton.Close:
                    return Resources.CloseButtonText;
                case MessageButton.OK:
                    return Resources.OkButtonText;
                default:
                    return Resources.OkButtonText;
            }
        }

        public void ShowMessage(string content, string mainInstruction, MessageButton button, MessageIcon icon, IDialogManager dialogManager)
        {
            Logging.Info($"Showing message: {mainInstruction}, {content}, {button}, {icon}");

            // The dialog is built inside a factory delegate, so the dialog manager decides when
            // the TaskDialog is created.
            dialogManager.ShowTaskDialog(() =>
            {
                var taskDialog = new TaskDialog(mainInstruction, content, icon);
                taskDialog.SetButton(GetButtonText(button));

                return taskDialog;
            });
        }

        public int ShowQueryDialog(string message, IDialogManager dialogManager, params string[] options)
        {
            Logging.Info($"Showing query dialog: {message}, {options}");

            int selectedIndex = dialogManager.ShowTaskDialogAndGetSelectedIndex(() =>
            {
                var taskDialog = new TaskDialog(string.Empty, message, MessageIcon.Warning);
                // Passes the RecommendedOption resource as the second SetOptions argument, where
                // the queued variant passes an empty string.
                taskDialog.SetOptions(options, Resources.RecommendedOption);

                return taskDialog;
            });

            Logging.Info($"Query dialog selected option index: {selectedIndex}");

            return selectedIndex;
        }

        public int ShowQueuedQueryDialog(string message, IDialogManager dialogManager, params string[] options)
        {
            Logging.Info($"Showing queued query dialog: {message}, {options}");

            // The lock is held for the whole dialog, so a second caller blocks until the first
            // dialog has returned its index.
            lock (queueLock)
            {
                int selectedIndex = dialogManager.ShowTaskDialogAndGetSelectedIndex(() =>
                {
                    var taskDialog = new TaskDialog(string.Empty, message, MessageIcon.Warning);
                    taskDialog.SetOptions(options, string.Empty);
                    return taskDialog;
                });

                Logging.Info($"Queued query dialog selected option index: {selectedIndex}");

                return selectedIndex;
            }
        }
    }
}
