/*
 * Dispatches in two steps. "lcs-application-name", compared case-insensitively, selects the
 * application. The request type string, matched case-sensitively, then selects the command class.
 * Commands are obtained from objectFactory rather than created directly. Unknown values throw. The
 * NorvaVia branch throws a plain Exception, while the smart-card branch throws
 * UnknownCommandException, and the message handler turns these into different responses.
 */
using System;
using Solnoto.IoC;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class MilarenCommandFactory : IMilarenCommandFactory
    {
        const string NorvaViaApp = "norvavia";
        const string MilarenSmartCardApp = "boxsmartcard";

        private readonly IObjectFactory objectFactory;
        public MilarenCommandFactory(IObjectFactory objectFactory)
        {
            this.objectFactory = objectFactory;
        }
        public IMilarenCommand GetFor(JObject request)
        {
            // A missing name throws a plain Exception. The message handler's general catch turns
            // that into an empty response.
            object lcsApplicationName = request["lcs-application-name"];
            if (lcsApplicationName == null)
            {
                throw new Exception("Unknown application");
            }
            // Lower-casing lets "NorvaVia" and "NORVAVIA" match the constant.
            switch (lcsApplicationName.ToString().ToLower())
            {
                case NorvaViaApp:
                    return GetForNorvaVia(request);
                case MilarenSmartCardApp:
                    return GetForMilarenSmartCard(request);
            }

            throw new Exception("Unknown application");
        }
        private IMilarenCommand GetForNorvaVia(JObject request)
        {
            // "request_type" wins when both keys are present.
            object requestType = request["request_type"] ?? request["command_type"];
            if (requestType == null)
            {
                throw new Exception("Unknown command");
            }
            switch (requestType.ToString())
            {
                case "get_default_application":
                    return objectFactory.GetInstance<GetDefaultApplicationCommand>();
                case "launch_application":
                    return objectFactory.GetInstance<LaunchEditorCommand>();
            }

            throw new Exception("Unknown command");
        }
        private IMilarenCommand GetForMilarenSmartCard(JObject request)
        {
            // Here the fallback key is "command". Failures throw UnknownCommandException, which
            // the handler maps to an "UnknownCommand" error reply instead of an empty one.
            var requestType = request["request_type"] ?? request["command"];
            if (requestType == null)
            {
                // With an empty name the message reads "Unknown Command: ".
                throw new UnknownCommandException(string.Empty);
            }

            switch (requestType.ToString())
            {
                case "supportedAlgorithms":
                    return objectFactory.GetInstance<SupportedAlgorithmsCommand>();
                case "listIdentities":
                    return objectFactory.GetInstance<ListIdentitiesCommand>();
                case "signHash":
                    return objectFactory.GetInstance<SignHashCommand>();
            }

            throw new UnknownCommandException(requestType.ToString());
        }
    }
}
