namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// The programs that start one another.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>CALTETIX.ProgramUpdate.Background</summary>
        Background = 0,
        BACKGROUND = Background,

        /// <summary>CALTETIX.ProgramUpdate.Tool</summary>
        UpdaterUpdate = 1,
    }
}
