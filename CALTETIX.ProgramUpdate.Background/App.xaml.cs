/*
 * Starts the background update process. It first rules out an uninstall switch, supervisor
 * settings that disable it, or another instance in the same session. It then opens the IPC center
 * and endpoint, starts the update timer, update manager and toast monitor, and creates a hidden
 * main window. OnExit disposes these services, and a static field keeps the per-session mutex held
 * while the process runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using CALTETIX.IPC.Pipe;
using CALTETIX.ProgramUpdate.Background.Core;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Common.Notification;
using CALTETIX.ProgramUpdate.Lib.Services;
using CALTETIX.ProgramUpdate.Common;

namespace CALTETIX.ProgramUpdate.Background
{
    public partial class App : Application
    {
        private const string Unique = "Global\\F343A10B-7E47-463A-BFA9-4A2C4A17B43E";
        private static Mutex _SingleInstanceMutex;

        private MainWindow _mainWindow;
        public App()
        {
            //This is to address the slow performance of settings window. The root cause is still unknown.
            ThreadPool.SetMinThreads(100, 100);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                // /UNINSTALL only removes the notification registration and quits, skipping the
                // single-instance check and all service setup.
                if (args != null && args.Contains("/UNINSTALL"))
                {
                    DesktopNotificationManager.Instance.UninstallNotificaiton();
                    Shutdown();
                    return;
                }
                else if (SupervisorMode.Enterprise.Equals(CoreConfig.Instance.SupervisorMode)
                           || SupervisorMode.Commercial.Equals(CoreConfig.Instance.SupervisorMode) && !CoreConfig.Instance.EnableCheck
                           || !IsFirstInstanceCurrentSession())//Check if Background already run.
                {
                    Shutdown();
                    return;
                }

                Subject.InitIPCCenter(IPCStrings.IPC_CENTER_NAME);
                Subject.InitIPCEndpoint(IPCStrings.IPC_CENTER_NAME);

                // Blocks the startup thread until the timer service has started, so the update
                // manager initializes after it.
                LookupUpdateTimerService.Instance.RunAsync().Wait();
                UpdateManager.Instance.Initialize();
                ToastNotificationStateMonitor.Instance.Start();
                UpdateManager.Instance.CheckLastUpdateUpdaterTime();

                _mainWindow = new MainWindow();
                _mainWindow.Hide();
            }
            catch (Exception ex)
            {
                // Any startup failure is logged and the app quits rather than running
                // half-initialized.
                Logger.Log(LogLevel.ERROR, "Exception: " + ex.StackTrace);
                Shutdown();
            }

        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                ToastNotificationStateMonitor.Instance.Close();
                LookupUpdateTimerService.Instance.Dispose();
                UpdateManager.Instance.Release();
                Subject.DisposeIPCEndpoint();
                Subject.DisposeIPCCenter();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.ERROR, "Exception: " + ex.StackTrace);
            }

            base.OnExit(e);
        }

        private bool IsFirstInstanceCurrentSession()
        {
            bool isOne = false;
            try
            {
                // The name includes the session ID so each logon session gets its own instance; if
                // construction throws, isOne stays false and startup treats this process as a
                // duplicate.
                _SingleInstanceMutex = new Mutex(true, string.Format("{0}:SessionID:{1}", Unique, System.Diagnostics.Process.GetCurrentProcess().SessionId), out isOne);
            }
            catch
            {
            }
            return isOne;
        }
    }
}
