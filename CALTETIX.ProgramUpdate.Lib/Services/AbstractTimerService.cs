/*
 * Runs a subclass's OnAction on a System.Threading.Timer and tracks the one current run through a
 * cancellation token source, its task and an optional end signal. Run, RunAsync and RunNowAsync
 * arm the timer, and the two async variants first await any run still in progress.
 * RunWaitResultAsync also blocks until the triggered run ends or times out. Each tick in OnTimer
 * cancels the previous run's token before starting a new one, so only the newest run clears the
 * shared state and sets the end signal.
 */
using CALTETIX.ProgramUpdate.Common.Log;
using System;
using System.Threading;
using System.Threading.Tasks;
using CALTETIX.ProgramUpdate.Common.Helpers;

namespace CALTETIX.ProgramUpdate.Lib.Services
{
    /// <summary>
    /// Abstract class to define timing processing inherited by class of each process on the client side regularly.
    /// </summary>
    public abstract class AbstractTimerService : IDisposable
    {
        protected Timer _Timer;
        /// <summary>
        /// Token source of the newest OnTimer run; each run compares it with its own local copy to
        /// tell whether a later tick has taken over.
        /// </summary>
        protected CancellationTokenSource _CTS;
        protected Task _WorkingTask;
        /// <summary>
        /// Non-null only while RunWaitResultAsync is waiting; the cleanup of the newest OnTimer run
        /// sets it.
        /// </summary>
        protected EndActionSignal _Signal;

        /// <summary>
        /// True from RunNowAsync until the run's cleanup or until Run or RunAsync reschedules;
        /// exposed to subclasses through Quick.
        /// </summary>
        private bool _Quick;

        protected Task WorkingTask
        {
            get
            {
                // The base Lock() returns null, and a using statement over null disposes nothing,
                // so without an override these accessors take no lock.
                using (Lock())
                {
                    return _WorkingTask;
                }
            }
            set
            {
                using (Lock())
                {
                    _WorkingTask = value;
                }
            }
        }

        protected long DelayTime { get; private set; }

        protected long Interval { get; private set; }

        protected bool Quick
        {
            get
            {
                using (Lock())
                {
                    return _Quick;
                }
            }
            set
            {
                using (Lock())
                {
                    _Quick = value;
                }
            }
        }

        /// <summary>
        /// Times are in milliseconds: once armed with the defaults, the first tick comes at once
        /// and later ticks every 60000 ms.
        /// </summary>
        public AbstractTimerService(long delay = 0, long interval = 60000) // 一分間
        {
            DelayTime = delay;
            Interval = interval;
            // The single-callback Timer constructor starts with no due time or period, so nothing
            // fires until Run, RunAsync, RunNowAsync or Change arms it.
            _Timer = new Timer((state) => OnTimer());
        }

        /// <summary>
        /// Returning null keeps the using blocks in the accessors legal; an override can return a
        /// SemaphoreLock that the accessors then hold for each get and set.
        /// </summary>
        public virtual SemaphoreLock Lock()
        {
            return null;
        }

        /// <summary>
        /// Called by a subclass timer that performs a task/process,
        /// indicating that it is started after the timer interval has elapsed
        /// </summary>
        /// <returns></returns>
        public async Task RunAsync()
        {
            try
            {
                if (WorkingTask != null)
                {
                    // Waiting here keeps a reschedule from landing on a run in progress; if that
                    // run faulted, the exception goes to the catch below and the timer is not
                    // re-armed.
                    await WorkingTask;
                }

                Quick = false;

                _Timer.Change(DelayTime, Interval);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Instructs the sub-class timer to execute the task/process.
        /// </summary>
        /// <returns></returns>
        public async Task RunNowAsync()
        {
            try
            {
                if (WorkingTask != null)
                {
                    await WorkingTask;
                }

                Quick = true;

                _Timer.Change(0, Interval);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Unlike RunAsync, this does not wait for a run in progress; a tick that arrives while one
        /// is running cancels it in OnTimer.
        /// </summary>
        public void Run()
        {
            try
            {
                Quick = false;
                _Timer.Change(DelayTime, Interval);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Change to change the setting time when it is stopped or executed
        /// </summary>
        /// <param name="dueTime"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public bool Change(long dueTime, long period)
        {
            // The new period is kept, so later Run, RunAsync and RunNowAsync calls reuse it;
            // DelayTime stays as it was.
            Interval = period;
            return _Timer != null && _Timer.Change(dueTime, Interval);
        }

        protected class EndActionSignal : IDisposable
        {
            private System.Threading.AutoResetEvent Event = new System.Threading.AutoResetEvent(false);

            public bool Wait(int timeout)
            {
                return Event.WaitOne(timeout);
            }

            public bool Set()
            {
                return Event.Set();
            }

            public void Dispose()
            {
                if (Event != null)
                {
                    Event.Dispose();
                    Event = null;
                }
            }
        }

        /// <summary>
        /// 直列実行
        /// </summary>
        /// <returns></returns>
        public async Task RunWaitResultAsync(int timeout = 60000 /* 1 minute */ )
        {
            try
            {
                // _Signal has to exist before RunNowAsync arms the timer, so that the run's
                // cleanup in OnTimer can find it and set it.
                using (_Signal = new EndActionSignal())
                {
                    await RunNowAsync();
                    // Holds a pool thread until the signal is set or timeout ms pass; the bool
                    // saying which one happened is discarded.
                    await Task.Run(() => _Signal?.Wait(timeout));
                }
            }
            finally
            {
                _Signal = null;
            }
        }

        /// <summary>
        /// async void: exceptions cannot reach the timer, so every failure has to be handled in
        /// here.
        /// </summary>
        protected async void OnTimer()
        {
            if (_CTS != null)
            {
                _CTS.Cancel();
            }

            var cts = new CancellationTokenSource();
            _CTS = cts;

            try
            {
                WorkingTask = OnAction(_CTS.Token);
                await WorkingTask;
                if (_CTS == cts)
                {
                    WorkingTask = null;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled run still goes through finally, where it resets the shared state
                // only if no newer run has replaced _CTS.
                return;
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
            finally
            {
                // A newer run that took over on a later tick owns the task, the token source and
                // the end signal.
                if (_CTS == cts)
                {
                    WorkingTask = null;
                    _CTS = null;
                    Quick = false;

                    if (_Signal != null)
                    {
                        _Signal.Set();
                    }
                }
            }
        }

        protected abstract Task OnAction(CancellationToken ct);

        public virtual void Dispose()
        {
            if (_Timer != null)
            {
                _Timer.Dispose();
            }
        }
    }
}
