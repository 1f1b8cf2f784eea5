using System;

namespace CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs
{
    public class ToastNotificationStateChangedEventArgs : EventArgs
    {
        public bool Enable { get; }

        public ToastNotificationStateChangedEventArgs(bool enable)
        {
            Enable = enable;
        }
    }
}
