namespace CALTETIX.ProgramUpdate.Common.Models.IPC
{
    /// <summary>
    /// The topics the Tool and the Background exchange over IPC.
    /// </summary>
    public static class IPCTopic
    {
        public const string GetUpdaterInfos = "GetUpdaterInfos";
        public const string GetHistoryUpdaterInfos = "GetHistoryUpdaterInfos";
        public const string UpdateUpdaters = "UpdateUpdaters";
        public const string UpdateAgreePolicyTime = "UpdateAgreePolicyTime";
        public const string UpdateLastNotifyTime = "UpdateLastNotifyTime";
        public const string BackgroundInitializeState = "BackgroundInitializeState";
        public const string InterruptUpdateUpdaters = "InterruptUpdateUpdaters";
        public const string UpdateUpdaterInfos = "UpdateUpdaterInfos";
        public const string ToastNotificationStateChanged = "ToastNotificationStateChanged";
        public const string UpdatePrograms = "UpdatePrograms";
        public const string UpdateProgramsProgress = "UpdateProgramsProgress";
    }
}
