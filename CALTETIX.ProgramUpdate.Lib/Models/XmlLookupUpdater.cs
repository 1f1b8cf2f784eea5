using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALTETIX.ProgramUpdate.Lib.Models
{
    /// <summary>
    /// The answer of LookupUpdater for one updater of the check list.
    /// </summary>
    public class XmlLookupUpdater : XmlDataFile<XmlLookupUpdater.Root>
    {
        public XmlLookupUpdater(string path) : base(path)
        {
        }

        [XmlRoot("DataRoot")]
        public class Root
        {
            public List<Updater> Updaters;
        }
    }

    public class Updater
    {
        public string UpdaterId;
        public string UpdaterModuleId;
        public string Published;
        public string Title;
        public List<Link> Links;
        public string Description;
        public UpdateProcedure UpdateProcedure;
        public string Importance;
        public string IsNecessityAdminAuth;
        public bool NeedReboot;
        public bool CanBackgroundExec;
    }

    public class Link
    {
        public string URL;
    }

    public class UpdateProcedure
    {
        public Download Download;
    }

    public class Download
    {
        public string FileSize;
    }
}
