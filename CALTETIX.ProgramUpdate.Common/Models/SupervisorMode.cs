namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// How the administrator lets the update checks run; several names read the same mode.
    /// </summary>
    public enum SupervisorMode
    {
        /// <summary>Checks run once the user agreed to the policy (EnableCheck).</summary>
        Enable = 0,
        DomainSceneCanDisable = Enable,
        Commercial = Enable,

        /// <summary>Checks always run; the user cannot switch them off.</summary>
        Disable = 1,
        ProcessEnforcement = Disable,

        /// <summary>The administrator disabled the tool: it shows a tip and exits, the background exits.</summary>
        DisableApp = 2,
        ProcessDisable = DisableApp,
        Enterprise = DisableApp,
    }
}
