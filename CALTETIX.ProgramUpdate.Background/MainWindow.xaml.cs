/*
 * Subscribes the hidden window to system suspend and resume notifications through the native power
 * API, so an update check runs when the machine wakes. The constructor marshals a callback
 * structure into unmanaged memory and registers it. The static callback logs each event type and
 * calls the update manager only on automatic resume. OnClosed unregisters and frees the block.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

using CALTETIX.ProgramUpdate.Background.Core;
using CALTETIX.ProgramUpdate.Common.Log;

namespace CALTETIX.ProgramUpdate.Background
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Field order matches the native subscribe parameters block, since structs default to
        /// sequential layout when marshalled.
        /// </summary>
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        }

        private const int WM_POWERBROADCAST = 0x0218;

        /// <summary>
        /// PBT_APMPOWERSTATUSCHANGE below shares this value, so a 0x000A event is handled by the
        /// PBT_POWERINFOCHANGE case.
        /// </summary>
        private const int PBT_POWERINFOCHANGE = 0x000A;
        private const int PBT_APMQUERYSUSPEND = 0x0002;
        private const int PBT_APMQUERYSUSPENDFAILED = 0x0003;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        private const int PBT_APMRESUMECRITICAL = 0x0006;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_APMRESUMESTANDBY = 0x0008;
        private const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Tells the registration call that the recipient is a callback-parameters block rather
        /// than a window handle.
        /// </summary>
        private const int DEVICE_NOTIFY_CALLBACK = 2;

        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern UInt32 PowerRegisterSuspendResumeNotification(UInt32 flags, IntPtr receipient, ref IntPtr registrationHandle);
        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern UInt32 PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);
        IntPtr _pRecipient;
        IntPtr _registrationHandle;
        DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _recipient;
        /// <summary>
        /// Matches the native callback signature: context pointer, power event type and setting
        /// pointer; the return value goes back to the system.
        /// </summary>
        public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

        public MainWindow()
        {
            this.InitializeComponent();
            #region UpdateCheckAtWakeup Workaroud
            this._registrationHandle = new IntPtr(0);
            this._recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
            this._recipient.Callback = new DeviceNotifyCallbackRoutine(MainWindow.DeviceNotifyCallback);
            this._recipient.Context = IntPtr.Zero;

            // The block is sized for the struct's two pointer fields and is freed only in
            // OnClosed.
            this._pRecipient = Marshal.AllocHGlobal(Marshal.SizeOf(this._recipient));
            Marshal.StructureToPtr(this._recipient, this._pRecipient, false);

            // The native block stays for the registration's life; _recipient keeps its callback alive.
            UInt32 retVal = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, this._pRecipient, ref this._registrationHandle);
            // A nonzero return is the failure code; the last Win32 error is readable because the
            // import sets SetLastError.
            if (retVal != 0)
            {
                Logger.Log(LogLevel.DEBUG, "Error registering for power notifications: " + Marshal.GetLastWin32Error().ToString());
            }
            else
            {
                Logger.Log(LogLevel.DEBUG, "Successfully Registered for power notifications!");
            }
            #endregion
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering comes before freeing, because the registration still points at the
            // unmanaged block.
            PowerUnregisterSuspendResumeNotification(this._registrationHandle);
            Marshal.FreeHGlobal(this._pRecipient);
        }

        #region Power notification callback, checks for updates on resume
        /// <summary>
        /// Static so the delegate holds no window instance; context is ignored since it was
        /// registered as zero.
        /// </summary>
        private static int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
        {
            try
            {
                Logger.Log(LogLevel.DEBUG, "Device notify callback called: ");
                switch (type)
                {

                    case PBT_POWERINFOCHANGE:
                        Logger.Log(LogLevel.DEBUG, "\tPower status has changed.");
                        break;
                    case PBT_APMRESUMEAUTOMATIC:
                        // The update check is tied to this event alone; the user-input resume case
                        // below only logs.
                        UpdateManager.Instance.CheckLastUpdateUpdaterTime();
                        Logger.Log(LogLevel.DEBUG, "\tOperation is resuming automatically from a low-power state." +
                            "This message is sent every time the system resumes.");
                        break;
                    case PBT_APMRESUMESUSPEND:
                        Logger.Log(LogLevel.DEBUG, "\tOperation is resuming from a low-power state." +
                          "This message is sent after PBT_APMRESUMEAUTOMATIC if the resume is triggered by user input, such as pressing a key.");
                        break;
                    case PBT_APMSUSPEND:
                        Logger.Log(LogLevel.DEBUG, "\tSystem is suspending operation.");
                        break;
                    case PBT_POWERSETTINGCHANGE:
                        Logger.Log(LogLevel.DEBUG, "\tA power setting change event has been received. ");
                        break;
                    default:
                        Logger.Log(LogLevel.DEBUG, "unknown");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here so none escapes into the native caller, and 0 is
                // returned either way.
                Logger.Log(LogLevel.DEBUG, "Exception: " + ex.Message);
            }
            return 0;
        }
        #endregion
    }

}
