namespace CALTETIX.ProgramUpdate.Common.Log
{
    /// <summary>
    /// Log levels; Info, Warn and Error are other spellings of INFO, WARN and ERROR.
    /// </summary>
    public enum LogLevel
    {
        DEBUG = 0,
        INFO = 1,
        Info = INFO,
        WARN = 2,
        Warn = WARN,
        ERROR = 3,
        Error = ERROR,
        FATAL = 4,
    }
}
