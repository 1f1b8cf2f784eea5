using System;
using System.Threading;
using System.Threading.Tasks;
using CALTETIX.ProgramUpdate.Common.Helpers;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;

namespace CALTETIX.ProgramUpdate.Lib.Services
{
    /// <summary>
    /// Looks up the updaters on the timer (at start, then once a day) or at once, and tells the result.
    /// </summary>
    public class LookupUpdateTimerService : AbstractTimerService
    {
        public static LookupUpdateTimerService Instance { get; } = new LookupUpdateTimerService();

        public event EventHandler<LookupUpdaterEventArgs> OnLookupUpdaterCompleted;

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private LookupUpdateTimerService() : base(0, 24 * 60 * 60 * 1000)
        {
        }

        public override SemaphoreLock Lock()
        {
            return new SemaphoreLock(_semaphore);
        }

        /// <summary>
        /// Interrupts the running lookup, if any.
        /// </summary>
        public void InterruptOnce()
        {
            SystemDataManager.Instance.InterruptLookupUpdatersOnce();
        }

        protected override async Task OnAction(CancellationToken ct)
        {
            var result = await SystemDataManager.Instance.LookupUpdater();
            OnLookupUpdaterCompleted?.Invoke(this, new LookupUpdaterEventArgs(result, SystemDataManager.Instance.UpdateDateTime));
        }
    }
}
