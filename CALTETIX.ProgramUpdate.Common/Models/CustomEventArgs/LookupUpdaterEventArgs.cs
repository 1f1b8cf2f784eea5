using System;

namespace CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs
{
    public class LookupUpdaterEventArgs : EventArgs
    {
        public LookupUpdaterResult Result { get; }

        public DateTime? UpdateTime { get; }

        public LookupUpdaterEventArgs(LookupUpdaterResult result, DateTime? updateTime)
        {
            Result = result;
            UpdateTime = updateTime;
        }
    }
}
