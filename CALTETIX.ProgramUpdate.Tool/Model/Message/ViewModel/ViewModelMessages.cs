/*
 * Messages that the view models and views send each other through the Messenger.
 */
namespace CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel
{
    public class NavigateToUpdatesPageMessage : IMessage
    {
    }

    public class NavigateToUpdatesNoNeedPageMessage : IMessage
    {
    }

    public class AgreePolicyMessage : IMessage
    {
    }

    public class DisagreePolicyMessage : IMessage
    {
    }

    /// <summary>
    /// Asks for a new update check.
    /// </summary>
    public class UpdateUpdaterMessage : IMessage
    {
    }

    /// <summary>
    /// Tells whether an update check is running.
    /// </summary>
    public class CheckUpdaterMessage : IMessage
    {
        public bool Checking { get; }

        public CheckUpdaterMessage(bool checking)
        {
            Checking = checking;
        }
    }
}
