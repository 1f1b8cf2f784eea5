/*
 * Looks up and starts the program update installer, an executable that ships beside the tool.
 */
namespace CALTETIX.ProgramUpdate.Tool.Common.Extensions
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using CALTETIX.ProgramUpdate.Common.Log;

    public static class ProcessEx
    {
        private const string PROGRAM_UPDATE_INSTALLER = "CALTETIX.ProgramUpdate.Installer";

        public static bool IsProgramUpdateInstallerRunning
        {
            get
            {
                return Process.GetProcessesByName(PROGRAM_UPDATE_INSTALLER).Length > 0;
            }
        }

        /// <summary>
        /// A failed start is logged and gives false.
        /// </summary>
        public static bool StartProgramUpdateInstaller()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PROGRAM_UPDATE_INSTALLER + ".exe");
                return Process.Start(path) != null;
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, $"Start {PROGRAM_UPDATE_INSTALLER} failure: {ex.Message}");
                return false;
            }
        }
    }
}
