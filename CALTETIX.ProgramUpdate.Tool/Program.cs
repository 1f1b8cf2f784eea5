/*
 * Entry point. An /UNINSTALL argument removes desktop notifications and exits without running any
 * UI. The first instance runs the App unless /CLOSE is given. A later launch runs its own App only
 * when the existing instance belongs to another user, and otherwise it just returns.
 */
using Microsoft.Shell;
using CALTETIX.ProgramUpdate.Common.Notification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALTETIX.ProgramUpdate.Tool
{
    public static class Program
    {
        private const string APPLICATION_ID = "Global\\6C143AC8-B1BF-4E7F-88A6-8963DF015225";

        [STAThread]
        public static void Main()
        {
            // Checked before single-instance registration, so uninstall never starts or signals an
            // instance.
            if (CheckUninstall()) return;

            if (SingleInstance<App>.InitializeAsFirstInstance(APPLICATION_ID))
            {
                if (CheckCommandLine())
                {
                    var application = new App();
                    application.InitializeComponent();
                    application.Run();
                    // Reached only after Run returns, that is, once the application has shut down.
                    SingleInstance<App>.Cleanup();
                }
            }
            else if (SingleInstance<App>.IsInstanceExistInOtherUser(APPLICATION_ID))
            {
                // This copy did not register as the first instance, so no Cleanup follows its Run.
                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
        }

        private static bool CheckCommandLine()
        {
            var args = Environment.GetCommandLineArgs();
            if (args != null)
            {
                if (new List<string>(args).Contains("/CLOSE")) return false;
            }
            return true;
        }

        private static bool CheckUninstall()
        {
            var args = Environment.GetCommandLineArgs();
            if (args != null)
            {
                if (args.Contains("/UNINSTALL"))
                {
                    DesktopNotificationManager.Instance.UninstallNotificaiton();
                    return true;
                }
            }
            return false;
        }
    }
}
