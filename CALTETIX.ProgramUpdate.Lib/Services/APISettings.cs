using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;

namespace CALTETIX.ProgramUpdate.Lib.Services
{
    /// <summary>
    /// The update server's base address and the folder of the local data, read once from
    /// APISettings.xml beside the program. A relative DataFolder is taken from the program's folder;
    /// without one, the data live in Data under AppConfig's CommonApplicationData.
    /// </summary>
    public class APISettings
    {
        #region Properties

        public static APISettings Instance { get; } = Read();

        /// <summary>
        /// Base address of the update server, e.g. http://127.0.0.1:8080/ for the stand-in.
        /// </summary>
        public string ServerAddress { get; set; }

        public string DataFolder { get; set; }

        public string SystemManagedDataXMLPath => DataPath("SystemManagedData.xml");

        #endregion

        #region Method

        /// <summary>
        /// The file that keeps the server's answer to a call: {name}[_{profileId}][_{updaterId}].xml
        /// </summary>
        public string XmlFilePath(string name, string profileId, string updaterId)
        {
            return DataPath(string.Join("_", new[] { name, profileId, updaterId }.Where(s => !string.IsNullOrEmpty(s))) + ".xml");
        }

        /// <summary>
        /// The files of the updaters that the newest check list no longer names.
        /// </summary>
        public IEnumerable<string> XmlHistoryFilePaths()
        {
            return Directory.GetFiles(Folder, "LookupUpdaterHistory_*.xml").OrderBy(path => path);
        }

        private string DataPath(string fileName)
        {
            return Path.Combine(Folder, fileName);
        }

        private string Folder
        {
            get
            {
                var folder = string.IsNullOrEmpty(DataFolder)
                    ? Path.Combine(AppConfig.Instance.CommonApplicationData, "Data")
                    : Path.GetFullPath(DataFolder, AppContext.BaseDirectory);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static APISettings Read()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "APISettings.xml");
            try
            {
                using (var reader = File.OpenRead(path))
                {
                    return (APISettings)new XmlSerializer(typeof(APISettings)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"Read {path} failed, message: {ex.Message}");
                return new APISettings();
            }
        }

        #endregion
    }
}
