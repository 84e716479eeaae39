/*
 * Bootstraps the Prism/Unity application. CreateShell sets up NLog logging, resources and two
 * environment variables, then resolves MainWindow from the container. It ties the window's closing
 * to app-level closing handlers and lock-file cleanup, and waits until the window has loaded to
 * start crash reporting and App Center. CreateModuleCatalog adds PrismModule to the catalog Prism
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Views;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Belsarel.VI.Core.Diagnosis;
using Belsarel.VI.App.Common.Components.Prism;

namespace Belsarel.VI.App.ModelingTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication, IAppConfigRegistry
    {
        IContainerRegistry _containerRegistry = null;

        /// <summary>
        /// Its AppClosing delegate receives the main window's Closing sender and arguments, before
        /// the lock file is cleaned up.
        /// </summary>
        AppEventHandler _appEventHandler = new AppEventHandler();

        /// <summary>
        /// Rejects a null config with ArgumentNullException, otherwise registers that object as an
        /// instance in the container registry.
        /// </summary>
        public void RegisterConfig(AppConfig appConfig)
        {
            if (appConfig is null)
            {
                throw new ArgumentNullException(nameof(appConfig));
            }

            this._containerRegistry.RegisterInstance(appConfig);
        }

        protected override Window CreateShell()
        {
            // The logger is set first because the crash reporter later reads its
            // OutputDirectoryPath as the folder for attachments.
            LogManager.Logger = new NLogLogger(null, AppData.AppDataDirectoryPath);

            ResourceDictionaryInitializer.Initialize();

            // An empty value removes each variable from the current process environment.
            Environment.SetEnvironmentVariable(mc.ddz(22468), "");
            Environment.SetEnvironmentVariable(mc.ddz(22483), "");

            var root = Container.Resolve<MainWindow>();
            root.Closing += (sender, eventArgs) => {
                this._appEventHandler.AppClosing?.Invoke(sender, eventArgs);
                LockFile.Cleanup();
            };
            root.Loaded += (sender, eventArgs) =>
            {
                if (sender is Window mainWindow)
                {
                    // BeginInvoke queues this setup on the window's dispatcher, so it runs after
                    // the Loaded handler returns.
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AppCrashReportSender.Initialize(mainWindow, new List<string>() { LogManager.Logger.OutputDirectoryPath });

                        // Removing the handler before adding it keeps a single subscription if
                        // Loaded fires more than once.
                        Crashes.ShouldAwaitUserConfirmation -= AppCrashReportSender.ConfirmSendErrorReport;
                        Crashes.ShouldAwaitUserConfirmation += AppCrashReportSender.ConfirmSendErrorReport;

                        Crashes.GetErrorAttachments -= AppCrashReportSender.GetErrorAttachments;
                        Crashes.GetErrorAttachments += AppCrashReportSender.GetErrorAttachments;

                        // The user id is set before App Center starts Analytics and Crashes.
                        AppCenter.SetUserId(SystemInformation.GetDeviceId());
                        AppCenter.Start("YOUR_APP_CENTER_APP_SECRET",
                            typeof(Analytics), typeof(Crashes));
                    }));
                }
            };
            return root;
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            var moduleCatalog = base.CreateModuleCatalog();

            moduleCatalog.AddModule(typeof(PrismModule));

            return moduleCatalog;
        }
    }
}
