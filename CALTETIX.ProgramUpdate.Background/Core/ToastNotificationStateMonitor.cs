/*
 * Publishes whether desktop notifications are enabled over IPC once per second, so that IPC
 * subscribers can follow that state. A lazily created shared instance owns a
 * System.Threading.Timer that stays idle until Start arms it. Close stops further publishing and
 * then disposes the timer.
 */
using System;
using System.Threading;
using CALTETIX.IPC.Pipe;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Common.Notification;

namespace CALTETIX.ProgramUpdate.Background.Core
{
    /// <summary>
    ///Toast通知开启状态管理器
    /// </summary>
    public class ToastNotificationStateMonitor
    {
        private static ToastNotificationStateMonitor instance = null;
        private static readonly object instanceLock = new object();
        public static ToastNotificationStateMonitor Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        // The second null check inside the lock keeps two threads that both passed
                        // the outer check from creating two instances.
                        instance = instance ?? new ToastNotificationStateMonitor();
                    }
                }

                return instance;
            }
        }

        private readonly Timer _Timer;
        private const int _INTERVAL = 1000;
        private bool _initialize = false;
        public ToastNotificationStateMonitor()
        {
            _initialize = true;
            // This single-argument Timer constructor sets an infinite due time and period, so
            // nothing fires until Start calls Change.
            _Timer = new Timer((obj) =>
            {
                OnTimer();
            });
        }

        private void OnTimer()
        {
            try
            {
                // A tick already queued when Close runs sees false here and publishes nothing.
                if (_initialize)
                {
                    // The current flag is sent on every tick, whether or not it has changed.
                    Subject.Publish<ToastNotificationStateChangedResponse>(IPCTopic.ToastNotificationStateChanged, new ToastNotificationStateChangedResponse(DesktopNotificationManager.Instance.EnableNotification));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.ERROR,
                    $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        public void Start()
        {
            // A due time of 0 publishes at once, then repeats every 1000 ms.
            _Timer?.Change(0, _INTERVAL);
        }

        public void Close()
        {
            _initialize = false;
            _Timer?.Dispose();
        }
    }
}
