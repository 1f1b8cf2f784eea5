using System;
using System.Collections.Generic;

namespace CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs
{
    /// <summary>
    /// A lookup's result with the updater lists it left; a list passed as null stays null.
    /// </summary>
    public class UpdaterUpdatedEventArgs : EventArgs
    {
        public LookupUpdaterResult Result { get; set; }

        public DateTime? UpdateTime { get; }

        public List<UpdaterInfo> UpdaterInfos { get; }

        public List<UpdaterInfo> HistoryUpdaterInfos { get; }

        public UpdaterUpdatedEventArgs(LookupUpdaterResult result, DateTime? updateTime,
            IEnumerable<UpdaterInfo> updaterInfos, IEnumerable<UpdaterInfo> historyUpdaterInfos = null)
        {
            Result = result;
            UpdateTime = updateTime;
            UpdaterInfos = updaterInfos == null ? null : new List<UpdaterInfo>(updaterInfos);
            HistoryUpdaterInfos = historyUpdaterInfos == null ? null : new List<UpdaterInfo>(historyUpdaterInfos);
        }
    }
}
