using System;
using System.Diagnostics;
using CALTETIX.ProgramUpdate.Common.Log;

namespace CALTETIX.ProgramUpdate.Common.Utils
{
    public class SystemSettingsUtils
    {
        /// <summary>
        /// Opens the Windows settings page "Notifications &amp; actions"; a failure is logged.
        /// </summary>
        public static void OpenNotificationsAndActionsPage()
        {
            try
            {
                Process.Start(new ProcessStartInfo("ms-settings:notifications") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Open notifications settings failed, exception: " + ex.Message);
            }
        }
    }
}
