using System;
using System.IO;
using System.Xml.Serialization;

namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// Where the programs keep their shared files (settings, logs, data). Read once from
    /// AppConfig.xml beside the program when that file is there; a relative folder is taken from the
    /// program's folder. Without the file: the machine's common application data folder.
    /// </summary>
    public class AppConfig
    {
        #region Properties

        public static AppConfig Instance { get; } = Read();

        public string CommonApplicationData { get; set; }

        #endregion

        #region Method

        private static AppConfig Read()
        {
            AppConfig config = null;
            var path = Path.Combine(AppContext.BaseDirectory, "AppConfig.xml");
            try
            {
                if (File.Exists(path))
                {
                    using (var reader = File.OpenRead(path))
                    {
                        config = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(reader);
                    }
                }
            }
            catch
            {
                // The defaults below apply; the log itself lives in this folder.
            }

            config = config ?? new AppConfig();
            if (string.IsNullOrEmpty(config.CommonApplicationData))
            {
                config.CommonApplicationData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX", "ProgramUpdate");
            }
            config.CommonApplicationData = Path.GetFullPath(config.CommonApplicationData, AppContext.BaseDirectory);
            return config;
        }

        #endregion
    }
}
