using System.Collections.Generic;
using System.Xml.Serialization;
using CALTETIX.ProgramUpdate.Lib.Services;

namespace CALTETIX.ProgramUpdate.Lib.Models
{
    /// <summary>
    /// The answer of LookupProfile: the profiles of this client, in groups.
    /// </summary>
    public class XmlLookupProfile : XmlDataFile<XmlLookupProfile.Root>
    {
        public XmlLookupProfile() : base(APISettings.Instance.XmlFilePath("LookupProfile", null, null))
        {
        }

        [XmlRoot("DataRoot")]
        public class Root
        {
            public List<ProfileGroup> ProfileGroups;
        }
    }

    public class ProfileGroup
    {
        public List<Profile> Profiles;
    }

    public class Profile
    {
        public string ProfileId;
    }
}
