using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALTETIX.ProgramUpdate.Lib.Models
{
    /// <summary>
    /// The answer of GetCheckList: the updaters of the profile, each with its check items.
    /// </summary>
    public class XmlGetCheckList : XmlDataFile<XmlGetCheckList.Root>
    {
        public XmlGetCheckList(string path) : base(path)
        {
        }

        [XmlRoot("DataRoot")]
        public class Root
        {
            public UpdatersChecklist Updaters;
        }
    }

    public class UpdatersChecklist : List<UpdaterCheckList>
    {
        public UpdaterCheckList GetUpdaterCheckList(string updaterId)
        {
            return Find(item => item.UpdaterId == updaterId);
        }
    }

    [XmlType("Updater")]
    public class UpdaterCheckList
    {
        public string UpdaterId;

        [XmlArrayItem("CheckItem")]
        public List<string> CheckItems;

        [XmlIgnore]
        public bool HasValidCheckItem => CheckItems != null && CheckItems.Exists(item => !string.IsNullOrWhiteSpace(item));
    }
}
