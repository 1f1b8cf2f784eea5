using System;

namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// One updater as the Tool lists it.
    /// </summary>
    public class UpdaterInfo
    {
        public string UpdaterID { get; set; }

        public string UpdaterModuleID { get; set; }

        public DateTime Published { get; set; }

        public string Title { get; set; }

        public string TitleLink { get; set; }

        public string Description { get; set; }

        public long FileSize { get; set; }

        public string Importance { get; set; }

        public bool NeedAdminAuth { get; set; }

        public bool NeedReboot { get; set; }

        public bool CanBackgroundExec { get; set; }
    }
}
