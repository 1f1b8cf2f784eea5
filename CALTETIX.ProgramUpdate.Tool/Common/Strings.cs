namespace CALTETIX.ProgramUpdate.Tool.Common
{
    /// <summary>
    /// Texts shown by the tool.
    /// </summary>
    public static class Strings
    {
        public const string TitleAppName = "Program Update";
        public const string TitleUpdates = "Updates are available for this PC";
        public const string TitleNoUpdates = "This PC is up to date";
        public const string TitleNoNeedUpdates = "Programs no longer needed";
        public const string TitleNoNoNeedUpdates = "There are no programs that are no longer needed";
        public const string NotifyOn = "On";
        public const string NotifyOff = "Off";
        public const string TextContentLongTimeNoUpdateCheck = "No update check has been run for a long time. Check for updates now?";
        public const string TextContentDisableAppByAdmin = "Program Update has been disabled by your administrator.";
        public const string TextContentNetworkUnavailable = "The update server cannot be reached. Check the network connection and try again.";
        public const string TextContentUnknowError = "An unknown error occurred. Program Update will close.";
    }
}
