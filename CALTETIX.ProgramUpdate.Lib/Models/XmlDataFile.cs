using System;
using System.IO;
using System.Xml.Serialization;
using CALTETIX.ProgramUpdate.Common.Log;

namespace CALTETIX.ProgramUpdate.Lib.Models
{
    /// <summary>
    /// An update server's answer as saved on disk: its DataRoot is read from the file, and is empty
    /// (never null) where the file is missing or unreadable.
    /// </summary>
    public abstract class XmlDataFile<TDataRoot> where TDataRoot : new()
    {
        public TDataRoot DataRoot { get; }

        protected XmlDataFile(string path)
        {
            DataRoot = Read(path) ?? new TDataRoot();
        }

        private static TDataRoot Read(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (var reader = File.OpenRead(path))
                    {
                        return (TDataRoot)new XmlSerializer(typeof(TDataRoot)).Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"Read {path} failed, message: {ex.Message}");
            }

            return default;
        }
    }
}
