using System;
using System.Collections.Generic;

namespace CALTETIX.ProgramUpdate.Common.Models.IPC
{
    // Requests the Tool sends to the Background. They cross the IPC library as JSON: settable
    // properties, or constructor parameters named as the properties.

    public class EmptyRequest
    {
    }

    public class UpdateAgreePolicyTimeRequest
    {
        public DateTime? AgressPolicyTime { get; set; }
    }

    public class UpdateLastNotifyTimeRequest
    {
        public DateTime? LastNotifyTime { get; set; }
    }

    public class UpdateProgramsRequest
    {
        public List<string> UpdaterIDs { get; }

        public UpdateProgramsRequest(List<string> updaterIDs)
        {
            UpdaterIDs = updaterIDs;
        }
    }
}
