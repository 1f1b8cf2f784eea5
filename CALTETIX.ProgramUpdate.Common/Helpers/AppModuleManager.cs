using System;
using System.Diagnostics;
using System.IO;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;

namespace CALTETIX.ProgramUpdate.Common.Helpers
{
    /// <summary>
    /// Starts the other program of the client from the install folder (the running program's folder)
    /// and tells whether it runs in this session.
    /// </summary>
    public class AppModuleManager
    {
        public static AppModuleManager Instance { get; } = new AppModuleManager();

        public Module GetModule(ModuleType type)
        {
            switch (type)
            {
                case ModuleType.Background:
                    return new Module("CALTETIX.ProgramUpdate.Background");
                case ModuleType.UpdaterUpdate:
                    return new Module("CALTETIX.ProgramUpdate.Tool");
                default:
                    return null;
            }
        }

        public class Module
        {
            private readonly string _name;

            public Module(string name)
            {
                _name = name;
            }

            public string FilePath => Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? _name + ".exe" : _name);

            public bool IsRunning
            {
                get
                {
                    var sessionId = Process.GetCurrentProcess().SessionId;
                    foreach (var process in Process.GetProcessesByName(_name))
                    {
                        if (process.SessionId == sessionId)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public bool Startup()
            {
                return Startup(string.Empty, false);
            }

            public bool Startup(bool evenIfRunning)
            {
                return Startup(string.Empty, evenIfRunning);
            }

            /// <summary>
            /// Starts the program with the arguments; unless evenIfRunning, a program already running
            /// counts as started. The Tool is single instance: a second start hands its arguments on.
            /// </summary>
            public bool Startup(string args, bool evenIfRunning)
            {
                if (!evenIfRunning && IsRunning)
                {
                    return true;
                }

                try
                {
                    Process.Start(new ProcessStartInfo(FilePath, args ?? string.Empty) { UseShellExecute = false });
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.ERROR, $"Start {FilePath} {args} failed: {ex.Message}", "Startup");
                    return false;
                }
            }
        }
    }
}
