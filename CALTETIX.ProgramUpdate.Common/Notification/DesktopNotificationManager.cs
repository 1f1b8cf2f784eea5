using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace CALTETIX.ProgramUpdate.Common.Notification
{
    /// <summary>
    /// The Windows toast notifications of this program (Windows only).
    /// </summary>
    public class DesktopNotificationManager
    {
        public static DesktopNotificationManager Instance { get; } = new DesktopNotificationManager();

        /// <summary>
        /// Whether the user and the system let this program show toasts.
        /// </summary>
        public bool EnableNotification => ToastNotificationManagerCompat.CreateToastNotifier().Setting == NotificationSetting.Enabled;

        /// <summary>
        /// Removes this program's toasts and its notification registration (on uninstall).
        /// </summary>
        public void UninstallNotificaiton()
        {
            ToastNotificationManagerCompat.Uninstall();
        }
    }
}
