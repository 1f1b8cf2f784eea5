namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// What a lookup asks the update server for.
    /// </summary>
    public enum UpdateTarget
    {
        All = 0,
        Updater = 1,
    }
}
