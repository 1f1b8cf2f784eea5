using System;
using System.Collections.Generic;

namespace CALTETIX.ProgramUpdate.Common.Models.IPC
{
    // Answers and publications of the Background. They cross the IPC library as JSON: settable
    // properties, or constructor parameters named as the properties.

    public class EmptyResponse
    {
    }

    public class UpdaterInfosResponse
    {
        public List<UpdaterInfo> UpdaterInfos { get; }

        public DateTime? UpdateTime { get; }

        public UpdaterInfosResponse(IEnumerable<UpdaterInfo> updaterInfos, DateTime? updateTime)
        {
            UpdaterInfos = updaterInfos == null ? null : new List<UpdaterInfo>(updaterInfos);
            UpdateTime = updateTime;
        }
    }

    public class UpdateUpdaterInfosResponse
    {
        public LookupUpdaterResult Result { get; }

        public DateTime? UpdateTime { get; }

        public List<UpdaterInfo> UpdaterInfos { get; }

        public List<UpdaterInfo> HistoryUpdaterInfos { get; }

        public UpdateUpdaterInfosResponse(LookupUpdaterResult result, DateTime? updateTime,
            IEnumerable<UpdaterInfo> updaterInfos, IEnumerable<UpdaterInfo> historyUpdaterInfos)
        {
            Result = result;
            UpdateTime = updateTime;
            UpdaterInfos = updaterInfos == null ? null : new List<UpdaterInfo>(updaterInfos);
            HistoryUpdaterInfos = historyUpdaterInfos == null ? null : new List<UpdaterInfo>(historyUpdaterInfos);
        }
    }

    public class BackgroundInitializeStateResponse
    {
        public bool Initialize { get; }

        public BackgroundInitializeStateResponse(bool initialize)
        {
            Initialize = initialize;
        }
    }

    public class ToastNotificationStateChangedResponse
    {
        public bool Enable { get; }

        public ToastNotificationStateChangedResponse(bool enable)
        {
            Enable = enable;
        }
    }

    public class UpdateProgramsResponse
    {
    }

    public class UpdateProgramsProgressResponse
    {
    }
}
