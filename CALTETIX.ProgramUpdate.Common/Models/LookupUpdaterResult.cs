namespace CALTETIX.ProgramUpdate.Common.Models
{
    public enum LookupUpdaterResult
    {
        Success = 0,
        Succeed = Success,
        Updated,
        AllIsLatest,
        ProfileIsUnusable,
        RemoteServerUnavailable,
        OperationCancelled,
        Disconnected,
        UncategorizedFailure,
    }
}
