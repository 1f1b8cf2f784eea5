namespace CALTETIX.ProgramUpdate.Tool.Model.Message
{
    /// <summary>
    /// Messenger topics of the tool.
    /// </summary>
    public static class Topics
    {
        public const string TOPIC_NAVIGATE_TO_UPDATES_PAGE = "NavigateToUpdatesPage";
        public const string TOPIC_NAVIGATE_TO_UPDATES_NO_NEED_PAGE = "NavigateToUpdatesNoNeedPage";
        public const string TOPIC_AGREE_POLICY = "AgreePolicy";
        public const string TOPIC_DISAGREE_POLICY = "DisagreePolicy";
        public const string TOPIC_UPDATE_UPDATER = "UpdateUpdater";
        public const string TOPIC_CHECK_UPDATER = "CheckUpdater";
        public const string TOPIC_APP_EXIT = "AppExit";
    }
}
