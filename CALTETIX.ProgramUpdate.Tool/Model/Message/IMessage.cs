namespace CALTETIX.ProgramUpdate.Tool.Model.Message
{
    /// <summary>
    /// A message passed through the Messenger.
    /// </summary>
    public interface IMessage
    {
    }
}
