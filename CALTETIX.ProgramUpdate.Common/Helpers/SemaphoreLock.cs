using System;
using System.Threading;

namespace CALTETIX.ProgramUpdate.Common.Helpers
{
    /// <summary>
    /// Holds a semaphore from construction until Dispose, for <c>using (Lock()) { ... }</c>.
    /// </summary>
    public sealed class SemaphoreLock : IDisposable
    {
        private SemaphoreSlim _semaphore;

        public SemaphoreLock(SemaphoreSlim semaphore)
        {
            semaphore.Wait();
            _semaphore = semaphore;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }
}
