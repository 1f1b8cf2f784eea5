using System.Xml.Serialization;

namespace CALTETIX.ProgramUpdate.Lib.Models
{
    /// <summary>
    /// The answer of GetProfileState: the state of the client's profile on the server.
    /// </summary>
    public class XmlGetProfileState : XmlDataFile<XmlGetProfileState.Root>
    {
        public XmlGetProfileState(string path) : base(path)
        {
        }

        [XmlRoot("DataRoot")]
        public class Root
        {
            public string State;
        }
    }
}
