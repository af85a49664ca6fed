/*
 * Starts the editor launch on a background task and returns "ok" at once. The caller never learns
 * whether the launch worked.
 */
using System;
using System.Threading.Tasks;
using Solnoto.Files;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class LaunchEditorCommand : IMilarenCommand
    {
        readonly IMilarenFileManager milarenFileManager;
        readonly IMessageService messageService;
        public LaunchEditorCommand(IMilarenFileManager milarenFileManager, IMessageService messageService)
        {
            this.milarenFileManager = milarenFileManager;
            this.messageService = messageService;
        }

        public string Execute(JObject rawJsonCommandRequest)
        {
            // The task is not awaited, so every exception is caught and logged here instead of
            // being lost.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Logging.Info("Processing LaunchEditorCommand");
                    milarenFileManager.LaunchEditorForFile(rawJsonCommandRequest);
                }
                catch (Exception exception)
                {
                    Logging.LogException(exception);
                }
            });
            return "ok";
        }
    }
}
