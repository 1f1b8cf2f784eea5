namespace CALTETIX.ProgramUpdate.Tool.Model.CustomEventArgs
{
    using System;
    using Message;

    /// <summary>
    /// Carries a Messenger message to the view.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public IMessage Msg { get; }

        public MessageEventArgs(IMessage msg)
        {
            Msg = msg;
        }
    }
}
