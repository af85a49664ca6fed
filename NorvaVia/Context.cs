/*
 * Starts the tray application. The constructor builds a hidden window and a SimpleInjector
 * container and registers every dependency. It stops early if signature validation fails;
 * otherwise it sets up logging, runs startup initialization, starts the built-in
 * NorvaViaRegistryKeyMonitorService and the services reported by IServices, and ends with two
 * component checks whose failures are only logged. Two early exits set Program.Out and return, so
 * later steps never run, and Dispose allows for the tray icon never having been created. All
 * registration must happen before the first GetInstance call, because a SimpleInjector container
 * locks on its first resolve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Solnoto.App;
using Solnoto.Commands;
using Solnoto.ContextMenu;
using Solnoto.Files;
using Solnoto.IoC;
using Solnoto.Notifications;
using Solnoto.Properties;
using Solnoto.Services;
using Solnoto.Util;
using NorvaVia.Abstractions;
using NorvaVia.Api;
using NorvaVia.Api.V2;
using Milaren.FileSharing.Providers.V2;
using Milaren.LocalComServer.Abstractions;
using Milaren.Notifications;
using Milaren.Notifications.Growl;
using Milaren.Utilities.Configuration;
using Milaren.Utilities.IO;
using Milaren.Utilities.UI;
using Milaren.Utilities.Util;
using SimpleInjector;

namespace Solnoto
{
    [ExcludeFromCodeCoverage]
    public class Context : System.Windows.Forms.ApplicationContext
    {
        /// <summary>
        /// Created first in the constructor, so Dispose can always dispose it; it is also the form
        /// handed to the UI invoker registered below.
        /// </summary>
        internal Window HiddenWindow { get; private set; }
        private NotifyIcon NotificationIcon { get; set; }
        private Container container;

        public Context()
        {
            this.HiddenWindow = new Window();

            this.container = new Container();
            RegisterDependencyInjection(this.container, this.HiddenWindow);
            // This first resolve locks the container, so no registration may follow it. A false
            // result shows an error and exits before logging is configured.
            bool signatureIsValid = this.container.GetInstance<SignatureValidator>().ValidateSignatures();
            if (!signatureIsValid)
            {
                this.container.GetInstance<IMessageService>().ShowMessage(Resources.SecurityBreachMessageText, Resources.SecurityBreachMessageTitle, MessageButton.Close,
                    MessageIcon.Error, this.container.GetInstance<IDialogManager>());
                Application.Exit();
                // InitializeServices sets the same flag on its own failure, and it is tested right
                // after that call, so both failures end startup the same way.
                Program.Out = true;
                return;
            }

            // The logs folder comes from the INorvaViaEnvironment implementation loaded during
            // registration, and it is set before the first log line below.
            Logging.Folder = this.container.GetInstance<INorvaViaEnvironment>().GetFolderPath(NorvaViaFolder.Logs);
            Logging.Log("========== NorvaVia v" + Application.ProductVersion + " ==========", Logging.LogLevel.Info);
            Logging.Log("Command Line: " + Environment.CommandLine, Logging.LogLevel.Info);

            if (this.container.GetInstance<INorvaViaEnvironment>().IsFedRampEnabled())
            {
                Logging.Log("FedRAMP mode enabled", Logging.LogLevel.Info);
            }
            // Reads the debug logging flag once now; the built-in registry monitor is given this
            // same method so it can run it again.
            this.ConfigureDebugLogging();
            this.InitializeServices();
            // Set by InitializeServices when the application context fails to initialize.
            if (Program.Out)
            {
                return;
            }

            // built-in services
            foreach (IService s in this.GetBuiltinServices())
            {
                // Built-in services are created directly rather than through the container, and
                // they start before any discovered service.
                s.Start();
            }

            // Resolved here so each discovered service can be added to its RegisteredServices list
            // once it has started.
            NorvaViaContextMenu menu = this.container.GetInstance<NorvaViaContextMenu>();
            // registered services are not started by default.
            // so, discover services and register in container before starting them
            Type[] serviceTypes = this.container.GetInstance<IServices>().GetServices();
            foreach (Type serviceType in serviceTypes)
            {
                // These types are never registered explicitly; ResolveUnregisteredConcreteTypes
                // lets the container build them as transients. An exception from Start ends the
                // loop and leaves the constructor.
                var service = (IService)this.container.GetInstance(serviceType);
                service.Start();
                menu.RegisteredServices.Add(service);
            }

            // Each check has its own try, so a failure in the first still lets the second run, and
            // neither failure stops startup.
            try
            {
                container.GetInstance<IComponentChecker>().CheckComServerStatus();
            }
            catch (Exception ex)
            {
                Logging.Log("Error while checking Com Server status." + ex.Message);
            }

            try
            {
                container.GetInstance<IComponentChecker>().CheckMicrosoftAzureRootCertificate();
            }
            catch (Exception ex)
            {
                Logging.Log("Error while checking signature for test file: " + ex.Message);
            }
        }

        /// <summary>
        /// Lifestyle.Singleton gives one shared instance per container. The registrations without
        /// it (IFileWatcher and the two command types) are transient, so each resolve builds a new
        /// object. The three helper calls at the end load implementations from assemblies beside
        /// the running one.
        /// </summary>
        internal static void RegisterDependencyInjection(Container container, Form hiddenWindow)
        {
            // SimpleInjector 5 defaults differ from the ones this was written for: resolve unregistered concrete types
            // (commands, services) and verify nothing on first use.
            container.Options.ResolveUnregisteredConcreteTypes = true;
            container.Options.EnableAutoVerification = false;
            // Built once and returned from a lambda, so every IObjectFactory resolve gives this
            // same object.
            var objectFactory = new SimpleInjectorObjectFactory(container);
            RegisterNorvaViaEnvironment(container);
            container.Register<IUiInvoker>(() => new WinFormsUiInvoker(hiddenWindow), Lifestyle.Singleton);
            container.Register<IDialogManager, UIDialogManager>(Lifestyle.Singleton);
            container.Register<IObjectFactory>(() => objectFactory, Lifestyle.Singleton);
            container.Register<IFileSystem, FileSystem>(Lifestyle.Singleton);
            container.Register<IPipeServerFactory, PipeServerFactory>(Lifestyle.Singleton);
            container.Register<IApplicationContext, global::Solnoto.ApplicationContext>(Lifestyle.Singleton);
            container.Register<IMilarenFileManager, MilarenFileManager>(Lifestyle.Singleton);
            container.Register<ISyncedFileFactory, SyncedFileFactory>(Lifestyle.Singleton);
            container.Register<ISyncedFileMetadataFactory, SyncedFileMetadataFactory>(Lifestyle.Singleton);
            // A delegate registration lets the notification controller fetch the dialog manager
            // from the container on first resolve and set its title there.
            container.Register<INotificationController>(() =>
                new GrowlNotifications(container.GetInstance<IDialogManager>()) { Title = "NorvaVia" }, 
                Lifestyle.Singleton);
            container.Register<INotificationService, NotificationService>(Lifestyle.Singleton);
            container.Register<IMessageService, MessageService>(Lifestyle.Singleton);
            container.Register<FileChecksumCalculator>(Lifestyle.Singleton);
            container.Register<IFileWatcher, FileWatcher>();
            container.Register<NorvaViaContextMenu>(Lifestyle.Singleton);
            container.Register<IFileExtensionValidator, FileExtensionValidator>(Lifestyle.Singleton);
            container.Register<MilarenAppName>(Lifestyle.Singleton);
            container.Register<ILaunchEditor, LaunchEditor>(Lifestyle.Singleton);
            container.Register<IFileWatcherCollection, FileWatcherCollection>(Lifestyle.Singleton);
            container.Register<IComponentChecker, ComponentChecker>(Lifestyle.Singleton);
            container.Register<IConfigurationManagerWrapper, ConfigurationManagerWrapper>(Lifestyle.Singleton);
            container.Register<IIOManagerFactory, IOManagerFactory>(Lifestyle.Singleton);
            container.Register<IRestClientFactory, RestClientFactory>(Lifestyle.Singleton);
            container.Register<IClientInfoFactory, ClientInfoFactory>(Lifestyle.Singleton);
            container.Register<IMetricsSenderBuilder, MetricsSenderBuilder>(Lifestyle.Singleton);
            container.Register<SignatureValidator>(Lifestyle.Singleton);
            container.Register<IFileSessionFactory, FileSessionFactory>(Lifestyle.Singleton);
            container.Register<ISystemTime, SystemTime>(Lifestyle.Singleton);
            container.Register<INetworkState, NetworkState>(Lifestyle.Singleton);
            RegisterServices(container);
            RegisterLocalComServerEnvironment(container);
            RegisterCommands(container);
        }

        private static void RegisterNorvaViaEnvironment(Container container)
        {
            // Loads the assembly by full path from the running assembly's directory, so a missing
            // file makes LoadFile throw during registration, before the signature check. First()
            // takes the first concrete INorvaViaEnvironment type found and throws if there is
            // none.
            var assembly = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NorvaVia.Environment.dll"));
            container.RegisterSingleton(typeof(INorvaViaEnvironment), container.GetTypesToRegister(typeof(INorvaViaEnvironment), assembly).First());
        }

        private static void RegisterLocalComServerEnvironment(Container container)
        {
            var assembly = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                @"Milaren.LocalComServer.Environment.dll"));
            // Same load-by-path pattern as RegisterNorvaViaEnvironment, here for the local COM
            // server environment.
            container.RegisterSingleton(typeof(ILocalComServerEnvironment), container.GetTypesToRegister(typeof(ILocalComServerEnvironment), assembly).First());
        }

        private static void RegisterServices(Container container)
        {
            var assembly = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "NorvaVia.Services.dll"));
            // Only the IServices locator is registered here; the service types it reports are
            // resolved later in the constructor without any prior registration.
            container.RegisterSingleton(typeof(IServices), container.GetTypesToRegister(typeof(IServices), assembly).First());
        }

        private static void RegisterCommands(Container container)
        {
            container.Register<IMilarenCommandFactory, MilarenCommandFactory>(Lifestyle.Singleton);
            container.Register<IMilarenMessageHandler, MilarenMessageHandler>(Lifestyle.Singleton);
            container.Register<GetDefaultApplicationCommand>();
            container.Register<LaunchEditorCommand>();
        }

        private IEnumerable<IService> GetBuiltinServices()
        {
            // Builds a fresh array on every call; the constructor calls it once.
            return new IService[] {
                new global::Solnoto.Services.NorvaViaRegistryKeyMonitorService(this.ConfigureDebugLogging)
            };
        }

        private void ConfigureDebugLogging()
        {
            // Overwrites the global flag on every call, so a later call can switch debug logging
            // off as well as on.
            Logging.DebugLoggingEnabled = this.container.GetInstance<INorvaViaEnvironment>().GetDebugLogging();
        }

        private void InitializeServices()
        {
            // Initialize creates the documents directory, so an I/O failure there lands in this
            // catch, which shows an error, exits and sets Program.Out.
            try
            {
                this.container.GetInstance<IApplicationContext>().Initialize();
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName());
                this.container.GetInstance<IMessageService>().ShowMessage(Resources.CantStartNorvaViaMessageText, Resources.CantStartNorvaViaMessageTitle, MessageButton.Close, MessageIcon.Error, this.container.GetInstance<IDialogManager>());
                Application.Exit();
                Program.Out = true;
                return;
            }

            // Not guarded: an exception here leaves the constructor.
            this.container.GetInstance<IMilarenFileManager>().Initialize();

            NorvaViaContextMenu menu = this.container.GetInstance<NorvaViaContextMenu>();
            this.InitializeNotificationAreaIcon(menu);
            // Made visible only after InitializeNotificationAreaIcon has attached its context
            // menu.
            this.NotificationIcon.Visible = true;           
        }

        private void InitializeNotificationAreaIcon(NorvaViaContextMenu contextMenu)
        {
            this.NotificationIcon = new NotifyIcon
            {
                ContextMenuStrip = contextMenu.GetContextMenu(),
                Icon = Resources.NorvaVia,
                Text = "NorvaVia"
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.HiddenWindow.Dispose();

                // Null when startup stopped at the signature check or at the application context
                // failure, because the icon is only created inside InitializeServices.
                if (this.NotificationIcon != null)
                {
                    this.NotificationIcon.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
