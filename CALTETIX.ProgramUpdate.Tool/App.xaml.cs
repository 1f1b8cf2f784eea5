/*
 * Runs the WPF application. At startup it quits with a notice if the administrator mode disables
 * the process. Otherwise it applies a theme from the system background colour, opens the IPC
 * endpoint, may start the background module, and builds a hidden main window that shows the update
 * UI. Later launches reach it through SignalExternalCommandLineArgs, which either removes
 * notifications or passes the arguments to that main window. The IPC endpoint opened at startup is
 * disposed in OnExit.
 */
using Microsoft.Shell;
using CALTETIX.ProgramUpdate.Common.Helpers;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Notification;
using CALTETIX.ProgramUpdate.Tool.View;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Windows;
using Windows.UI;
using Windows.UI.ViewManagement;
using CALTETIX.ProgramUpdate.Tool.Common;
using CALTETIX.ProgramUpdate.Common.Utils;
using CALTETIX.ProgramUpdate.Common.Models.IPC;

namespace CALTETIX.ProgramUpdate.Tool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Set only at the end of startup; until then, passed-on arguments other than /UNINSTALL
        /// are ignored.
        /// </summary>
        private MainWindow window;

        /// <summary>
        /// Kept in a field so the ColorValuesChanged subscription stays attached for the life of
        /// the app.
        /// </summary>
        private UISettings uiSettings = new UISettings();
        public App()
        {
            // Raises the thread pool's minimum worker and I/O completion threads to 100 each, so
            // the pool creates threads up to that count without its usual ramp-up delay.
            ThreadPool.SetMinThreads(100, 100);
        }
        /// <summary>
        /// Always returns true, whether or not the arguments were acted on; an empty list with no
        /// /UNINSTALL does nothing.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args.Contains("/UNINSTALL"))
            {
                Logger.Log(LogLevel.INFO, "Uninstall", "SignalExternalCommandLineArgs");

                DesktopNotificationManager.Instance.UninstallNotificaiton();
            }
            else if ((args.Count > 0) && (window != null))
            {
                Logger.Log(LogLevel.INFO, "Show updates windows", "SignalExternalCommandLineArgs");

                window.ShowUpdatesWindow(args);
            }
            return true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Checked before any theme, IPC or window setup, so a disabled process only shows the
            // modal notice and then shuts down.
            if (SupervisorMode.ProcessDisable.Equals(CoreConfig.Instance.SupervisorMode))
            {
                TipWindow.Instance.Show(Strings.TextContentDisableAppByAdmin);
                Shutdown();
                return;
            }
            uiSettings.ColorValuesChanged += ColorValuesChanged;
            ChangeAppTheme(uiSettings.GetColorValue(UIColorType.Background));

            // Opened before the background module is started and before the main window exists.
            IPC.Pipe.Subject.InitIPCEndpoint(IPCStrings.IPC_CENTER_NAME);
            StartBackgroundProcess();

            window = new MainWindow();
            window.Hide();
        }

        private void ColorValuesChanged(UISettings sender, object args)
        {
            ChangeAppTheme(sender.GetColorValue(UIColorType.Background), true);
        }

        private void ChangeAppTheme(Color color, bool syncOtherWindow = false)
        {
            string newTheme = Color.FromArgb(255, 0, 0, 0) == color ? "LightTheme.xaml" : "LightTheme.xaml";
            // Compares against the source path of the first merged dictionary; themeRes is null
            // when that dictionary has no Source, and then nothing is replaced.
            var themeRes = Application.Current.Resources.MergedDictionaries[0].Source?.OriginalString?.Contains(newTheme);
            if ((themeRes != null) && !themeRes.Value)
            {
                Application.Current.Resources.MergedDictionaries[0] =
                        new ResourceDictionary { Source = new Uri("Resources/Themes/" + newTheme, UriKind.Relative) };

                // The UISettings event need not arrive on the UI thread, hence Dispatcher.Invoke;
                // NewInstance closes the old tip window and builds one that picks up the new
                // resources, then hides it, while a visible tip window is left alone.
                if (syncOtherWindow && (TipWindow.Instance.Visibility != Visibility.Visible))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        TipWindow.NewInstance.Hide();
                    }));
                }
            }
        }

        private void StartBackgroundProcess()
        {
            // The background module starts only in ProcessEnforcement mode, or in
            // DomainSceneCanDisable mode when EnableCheck is set; a missing module or a failed
            // Startup is only logged.
            if (SupervisorMode.ProcessEnforcement.Equals(CoreConfig.Instance.SupervisorMode) ||
                (SupervisorMode.DomainSceneCanDisable.Equals(CoreConfig.Instance.SupervisorMode) && CoreConfig.Instance.EnableCheck))
            {
                var module = AppModuleManager.Instance.GetModule(ModuleType.BACKGROUND);
                if ((module == null) || !module.Startup(false))
                {
                    Logger.Log(LogLevel.WARN, "Start ProgramUpdateBackground failure", "StartBackgroundProcess");
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            IPC.Pipe.Subject.DisposeIPCEndpoint();
            base.OnExit(e);
        }
    }
}
