using System;
using System.IO;
using System.Xml.Serialization;
using CALTETIX.ProgramUpdate.Common.Log;

namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// The user's and the administrator's settings, kept in one file, CoreConfig.xml under AppConfig's
    /// CommonApplicationData, which the Tool and the Background share: every get reads the file and
    /// every set writes it, so a value set by one program is what the other reads next.
    /// </summary>
    public class CoreConfig
    {
        #region Properties

        public static CoreConfig Instance { get; } = new CoreConfig();

        public SupervisorMode SupervisorMode
        {
            get => Read().SupervisorMode;
            set => Save(s => s.SupervisorMode = value);
        }

        public bool EnableCheck
        {
            get => Read().EnableCheck;
            set => Save(s => s.EnableCheck = value);
        }

        public bool EnableNotify
        {
            get => Read().EnableNotify;
            set => Save(s => s.EnableNotify = value);
        }

        public bool DisablePolicy
        {
            get => Read().DisablePolicy;
            set => Save(s => s.DisablePolicy = value);
        }

        public int UpdateCheckNotifyDayInterval
        {
            get => Read().UpdateCheckNotifyDayInterval;
            set => Save(s => s.UpdateCheckNotifyDayInterval = value);
        }

        public int UpdateCheckAtWakeupDayInterval
        {
            get => Read().UpdateCheckAtWakeupDayInterval;
            set => Save(s => s.UpdateCheckAtWakeupDayInterval = value);
        }

        /// <summary>
        /// The file's form. Before the policy is agreed: mode Enable, EnableCheck and DisablePolicy false.
        /// </summary>
        public class Settings
        {
            public SupervisorMode SupervisorMode = SupervisorMode.Enable;
            public bool EnableCheck;
            public bool EnableNotify;
            public bool DisablePolicy;
            public int UpdateCheckNotifyDayInterval;
            public int UpdateCheckAtWakeupDayInterval;
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Settings));
        private static readonly object fileLock = new object();
        private Settings _settings = new Settings();

        private static string FilePath => Path.Combine(AppConfig.Instance.CommonApplicationData, "CoreConfig.xml");

        #endregion

        #region Method

        /// <summary>
        /// Reads the file; while it cannot be read (another program writing it), the last values stay.
        /// </summary>
        private Settings Read()
        {
            lock (fileLock)
            {
                try
                {
                    if (File.Exists(FilePath))
                    {
                        using (var reader = File.OpenRead(FilePath))
                        {
                            _settings = (Settings)Serializer.Deserialize(reader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.WARN, $"Read {FilePath} failed: {ex.Message}", "CoreConfig");
                }

                return _settings;
            }
        }

        private void Save(Action<Settings> set)
        {
            lock (fileLock)
            {
                var settings = Read();
                set(settings);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    using (var writer = File.Create(FilePath))
                    {
                        Serializer.Serialize(writer, settings);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.ERROR, $"Save {FilePath} failed: {ex.Message}", "CoreConfig");
                }
            }
        }

        #endregion
    }
}
