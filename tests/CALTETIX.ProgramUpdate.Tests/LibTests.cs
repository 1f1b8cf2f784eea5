using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
using CALTETIX.ProgramUpdate.Lib;
using CALTETIX.ProgramUpdate.Lib.Services;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    [Collection("Subject")]
    public class LibTests
    {
        private readonly LibFixture _lib;

        public LibTests(LibFixture lib)
        {
            _lib = lib;
        }

        private static SystemManagedData Data => SystemDataManager.Instance;

        private static async Task<LookupUpdaterResult> LookupAsync(IDisposable server)
        {
            using (server)
            {
                return await Data.LookupUpdater();
            }
        }

        [Fact]
        public async Task Lookup_GivesBothUpdatersSortedByIdWithFieldsConverted()
        {
            Assert.Equal(LookupUpdaterResult.Success, await LookupAsync(_lib.Serve()));

            var infos = UpdaterInfoManager.Instance.GetUpdaterInfos().ToList();
            Assert.Equal(new[] { "UP001", "UP002" }, infos.Select(info => info.UpdaterID));
            Assert.Equal(new DateTime(2024, 5, 1, 9, 30, 0), infos[0].Published);
            Assert.Equal("https://example.com/updates/UP001", infos[0].TitleLink);
            Assert.Equal(1048576, infos[0].FileSize);
            Assert.True(infos[0].NeedAdminAuth);
            Assert.True(infos[0].NeedReboot);
            // No download size given: 0; "0" is no admin authentication.
            Assert.Equal(0, infos[1].FileSize);
            Assert.False(infos[1].NeedAdminAuth);
        }

        [Fact]
        public async Task Lookup_SavesUpdateDateTimeAndAFreshReadGivesItBack()
        {
            Assert.Equal(LookupUpdaterResult.Success, await LookupAsync(_lib.Serve()));
            var saved = Data.UpdateDateTime;
            Assert.NotNull(saved);

            Data.UpdateDateTime = null;
            SystemDataManager.Read();
            Assert.Equal(saved, Data.UpdateDateTime);
        }

        [Fact]
        public async Task Lookup_ProfileAnsweredNoContent_GivesAllIsLatest()
        {
            var server = _lib.Serve(folder => File.Delete(Path.Combine(folder, "LookupProfile.xml")));
            Assert.Equal(LookupUpdaterResult.AllIsLatest, await LookupAsync(server));
        }

        [Fact]
        public async Task Lookup_ProfileWithNoGroups_AsksForTheCheckListWithoutProfile()
        {
            var server = _lib.Serve(folder => File.WriteAllText(Path.Combine(folder, "LookupProfile.xml"),
                "<DataRoot><ProfileGroups /></DataRoot>"));
            Assert.Equal(LookupUpdaterResult.AllIsLatest, await LookupAsync(server));
        }

        [Fact]
        public async Task Lookup_CheckListAnsweredServiceUnavailableEachTime_GivesRemoteServerUnavailable()
        {
            // The stand-in answers 503 for a name it cannot read: here a folder.
            var server = _lib.Serve(folder =>
            {
                File.Delete(Path.Combine(folder, "GetCheckList_P1.xml"));
                Directory.CreateDirectory(Path.Combine(folder, "GetCheckList_P1.xml"));
            });
            Assert.Equal(LookupUpdaterResult.RemoteServerUnavailable, await LookupAsync(server));
        }

        [Fact]
        public async Task Lookup_ServerUnreachable_GivesUncategorizedFailure()
        {
            APISettings.Instance.ServerAddress = $"http://127.0.0.1:{LibFixture.FreePort()}/";
            Assert.Equal(LookupUpdaterResult.UncategorizedFailure, await Data.LookupUpdater());
        }

        [Fact]
        public async Task InterruptLookupUpdatersOnce_DuringALookup_GivesOperationCancelled()
        {
            using (_lib.Serve())
            {
                var lookup = Data.LookupUpdater();
                Data.InterruptLookupUpdatersOnce();
                Assert.Equal(LookupUpdaterResult.OperationCancelled, await lookup);
            }
        }

        [Fact]
        public async Task Lookup_UpdaterTheNewestCheckListNoLongerNames_IsInTheHistory()
        {
            Assert.Equal(LookupUpdaterResult.Success, await LookupAsync(_lib.Serve()));
            var server = _lib.Serve(folder => File.WriteAllText(Path.Combine(folder, "GetCheckList_P1.xml"),
                "<DataRoot><Updaters><Updater><UpdaterId>UP001</UpdaterId></Updater></Updaters></DataRoot>"));
            Assert.Equal(LookupUpdaterResult.Success, await LookupAsync(server));

            Assert.Equal(new[] { "UP001" }, UpdaterInfoManager.Instance.GetUpdaterInfos().Select(info => info.UpdaterID));
            Assert.Equal(new[] { "UP002" }, UpdaterInfoManager.Instance.GetHistoryUpdaterInfos().Select(info => info.UpdaterID));
        }

        [Fact]
        public async Task RunWaitResultAsync_RaisesOnLookupUpdaterCompletedWithTheResult()
        {
            LookupUpdaterEventArgs completed = null;
            EventHandler<LookupUpdaterEventArgs> handler = (sender, e) => completed = e;
            LookupUpdateTimerService.Instance.OnLookupUpdaterCompleted += handler;
            try
            {
                using (_lib.Serve(folder => File.Delete(Path.Combine(folder, "LookupProfile.xml"))))
                {
                    await LookupUpdateTimerService.Instance.RunWaitResultAsync();
                }
            }
            finally
            {
                LookupUpdateTimerService.Instance.OnLookupUpdaterCompleted -= handler;
            }

            Assert.Equal(LookupUpdaterResult.AllIsLatest, completed?.Result);
        }

        private class GatedTimerService : AbstractTimerService
        {
            public readonly List<TaskCompletionSource> Runs = new List<TaskCompletionSource>();

            public GatedTimerService() : base(0, Timeout.Infinite)
            {
            }

            protected override Task OnAction(CancellationToken ct)
            {
                var run = new TaskCompletionSource();
                lock (Runs)
                {
                    Runs.Add(run);
                }
                return run.Task;
            }
        }

        [Fact]
        public async Task RunWaitResultAsync_TickDuringTheRun_WaitsForTheNewerRun()
        {
            using (var service = new GatedTimerService())
            {
                var wait = service.RunWaitResultAsync(10000);
                Assert.True(SpinWait.SpinUntil(() => service.Runs.Count == 1, 5000));
                service.Change(0, Timeout.Infinite);
                Assert.True(SpinWait.SpinUntil(() => service.Runs.Count == 2, 5000));

                service.Runs[0].SetCanceled();
                await Task.Delay(300);
                Assert.False(wait.IsCompleted);

                service.Runs[1].SetResult();
                Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
            }
        }

        [Fact]
        public void CoreConfig_ValueSetThroughOneInstance_IsReadByAnother()
        {
            var other = new CoreConfig();
            CoreConfig.Instance.UpdateCheckAtWakeupDayInterval = 5;
            Assert.Equal(5, new CoreConfig().UpdateCheckAtWakeupDayInterval);
            other.UpdateCheckAtWakeupDayInterval = 7;
            Assert.Equal(7, CoreConfig.Instance.UpdateCheckAtWakeupDayInterval);
        }
    }
}
