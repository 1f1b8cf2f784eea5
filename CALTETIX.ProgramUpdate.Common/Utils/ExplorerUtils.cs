/*
 * Hands a URI or path to the shell to open with its default handler, logging a start failure and
 * returning whether Process.Start threw nothing.
 */
using System;
using System.Diagnostics;
using CALTETIX.ProgramUpdate.Common.Log;

namespace CALTETIX.ProgramUpdate.Common.Utils
{
    public class ExplorerUtils
    {
        public static bool OpenUri(string uri)
        {
            bool opened = false;

            try
            {
                // UseShellExecute lets the shell resolve non-executable targets.
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                opened = true;
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Open uri:" + uri + " failed, exception: " + ex.Message);
            }

            return opened;
        }
    }
}
