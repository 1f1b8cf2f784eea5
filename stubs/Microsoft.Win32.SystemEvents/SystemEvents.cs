// Stand-in for the Microsoft.Win32.SystemEvents package, used outside Windows only, where the real
// package throws when a handler is added. It holds only the members the IPC library uses: adding
// a handler succeeds and nothing raises the event, as there are no sessions to switch here.
namespace Microsoft.Win32
{
    public enum SessionSwitchReason
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9,
    }

    public class SessionSwitchEventArgs : System.EventArgs
    {
        public SessionSwitchEventArgs(SessionSwitchReason reason)
        {
            Reason = reason;
        }

        public SessionSwitchReason Reason { get; }
    }

    public delegate void SessionSwitchEventHandler(object sender, SessionSwitchEventArgs e);

    public static class SystemEvents
    {
        public static event SessionSwitchEventHandler SessionSwitch;
    }
}
