using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CALTETIX.IPC.Pipe;
using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using CALTETIX.ProgramUpdate.Background.Core;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Lib;
using CALTETIX.ProgramUpdate.Lib.Services;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    /// <summary>
    /// The Background's jobs through UpdateManager over the real IPC, as App.Application_Startup joins
    /// them: the center and the endpoint of SubjectFixture, the update-server stand-in of LibFixture.
    /// </summary>
    [Collection("Subject")]
    public class BackgroundTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private static readonly Lazy<bool> Initialized = new Lazy<bool>(() => { UpdateManager.Instance.Initialize(); return true; });
        private static readonly string[] Topics = { IPCTopic.GetUpdaterInfos, IPCTopic.GetHistoryUpdaterInfos, IPCTopic.UpdateUpdaters,
            IPCTopic.UpdateAgreePolicyTime, IPCTopic.UpdateLastNotifyTime, IPCTopic.BackgroundInitializeState, IPCTopic.InterruptUpdateUpdaters };

        private readonly LibFixture _lib;

        public BackgroundTests(LibFixture lib)
        {
            _lib = lib;
        }

        private static SystemManagedData Data => SystemDataManager.Instance;

        /// <summary>
        /// Initializes UpdateManager once and waits until the center holds its replies.
        /// </summary>
        private static async Task<TResponse> RequestAsync<TRequest, TResponse>(string topic, TRequest request)
        {
            _ = Initialized.Value;
            var watch = Stopwatch.StartNew();
            while ((await Subject.LookupTopic("")).Intersect(Topics).Count() < Topics.Length)
            {
                Assert.True(watch.Elapsed < Timeout, "replies not registered in time");
                await Task.Delay(100);
            }

            var response = await Subject.RequestAsync<TRequest, TResponse>(topic, request);
            Assert.Equal(RequestResultType.Success, response.RequestResult);
            return response.Content;
        }

        private static Task<UpdaterInfosResponse> RequestListAsync(string topic) => RequestAsync<EmptyRequest, UpdaterInfosResponse>(topic, new EmptyRequest());

        private static async Task<LookupUpdaterEventArgs> NextLookupAsync(Action start)
        {
            var completed = new TaskCompletionSource<LookupUpdaterEventArgs>();
            EventHandler<LookupUpdaterEventArgs> handler = (sender, e) => completed.TrySetResult(e);
            LookupUpdateTimerService.Instance.OnLookupUpdaterCompleted += handler;
            try
            {
                start();
                return await completed.Task.WaitAsync(Timeout);
            }
            finally
            {
                LookupUpdateTimerService.Instance.OnLookupUpdaterCompleted -= handler;
            }
        }

        [Fact]
        public async Task UpdateUpdaters_RunsALookupAgainstTheServerAndAnswersTheNewList()
        {
            Data.SetAndSaveUpdateDateTime(null);
            using (_lib.Serve())
            {
                var response = await RequestListAsync(IPCTopic.UpdateUpdaters);
                Assert.Equal(new[] { "UP001", "UP002" }, response.UpdaterInfos.Select(info => info.UpdaterID));
                Assert.NotNull(response.UpdateTime);
            }
        }

        [Fact]
        public async Task GetUpdaterInfosAndGetHistoryUpdaterInfos_AnswerTheLists()
        {
            using (_lib.Serve())
            {
                Assert.Equal(LookupUpdaterResult.Success, await Data.LookupUpdater());
            }
            using (_lib.Serve(folder => File.WriteAllText(Path.Combine(folder, "GetCheckList_P1.xml"),
                "<DataRoot><Updaters><Updater><UpdaterId>UP002</UpdaterId></Updater></Updaters></DataRoot>")))
            {
                Assert.Equal(LookupUpdaterResult.Success, await Data.LookupUpdater());
            }

            var infos = await RequestListAsync(IPCTopic.GetUpdaterInfos);
            Assert.Equal(new[] { "UP002" }, infos.UpdaterInfos.Select(info => info.UpdaterID));
            Assert.Equal(Data.UpdateDateTime, infos.UpdateTime);
            var history = await RequestListAsync(IPCTopic.GetHistoryUpdaterInfos);
            Assert.Equal(new[] { "UP001" }, history.UpdaterInfos.Select(info => info.UpdaterID));
        }

        [Fact]
        public async Task UpdateAgreePolicyTimeAndUpdateLastNotifyTime_AreSavedInSystemManagedData()
        {
            var agreed = new DateTime(2024, 6, 1, 8, 0, 0);
            var notified = new DateTime(2024, 6, 2, 9, 0, 0);
            await RequestAsync<UpdateAgreePolicyTimeRequest, EmptyResponse>(IPCTopic.UpdateAgreePolicyTime, new UpdateAgreePolicyTimeRequest { AgressPolicyTime = agreed });
            await RequestAsync<UpdateLastNotifyTimeRequest, EmptyResponse>(IPCTopic.UpdateLastNotifyTime, new UpdateLastNotifyTimeRequest { LastNotifyTime = notified });

            Data.AgreePolicyTime = Data.LastNotifyTime = null;
            SystemDataManager.Read();
            Assert.Equal(agreed, Data.AgreePolicyTime);
            Assert.Equal(notified, Data.LastNotifyTime);
        }

        [Fact]
        public async Task BackgroundInitializeState_AnswersTrueAfterInitialize()
        {
            var response = await RequestAsync<EmptyRequest, BackgroundInitializeStateResponse>(IPCTopic.BackgroundInitializeState, new EmptyRequest());
            Assert.True(response.Initialize);
        }

        [Fact]
        public async Task InterruptUpdateUpdaters_InterruptsARunningLookup()
        {
            // A server that holds the profile call until the interrupt is answered, then answers 204.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            APISettings.Instance.ServerAddress = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            try
            {
                var lookup = Data.LookupUpdater();
                using (var client = await listener.AcceptTcpClientAsync().WaitAsync(Timeout))
                using (var stream = client.GetStream())
                {
                    await stream.ReadAsync(new byte[4096]);
                    await RequestAsync<EmptyRequest, EmptyResponse>(IPCTopic.InterruptUpdateUpdaters, new EmptyRequest());
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
                Assert.Equal(LookupUpdaterResult.OperationCancelled, await lookup.WaitAsync(Timeout));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task CompletedLookup_PublishesUpdateUpdaterInfosToASubscriber()
        {
            _ = Initialized.Value;
            var published = new TaskCompletionSource<UpdateUpdaterInfosResponse>();
            Action<UpdateUpdaterInfosResponse> handler = response => published.TrySetResult(response);
            Subject.Subscribe(IPCTopic.UpdateUpdaterInfos, handler);
            using (_lib.Serve())
            {
                await LookupUpdateTimerService.Instance.RunWaitResultAsync();
            }

            var received = await published.Task.WaitAsync(Timeout);
            GC.KeepAlive(handler);
            Assert.Equal(LookupUpdaterResult.Success, received.Result);
            Assert.Equal(new[] { "UP001", "UP002" }, received.UpdaterInfos.Select(info => info.UpdaterID));
        }

        [Fact]
        public async Task CheckLastUpdateUpdaterTime_LastCheckOlderThanTheWakeupInterval_RunsALookup()
        {
            CoreConfig.Instance.UpdateCheckAtWakeupDayInterval = 1;
            CoreConfig.Instance.UpdateCheckNotifyDayInterval = 7;
            var lastCheck = DateTime.Now.AddDays(-3);
            Data.SetAndSaveUpdateDateTime(lastCheck);

            using (_lib.Serve())
            {
                var completed = await NextLookupAsync(UpdateManager.Instance.CheckLastUpdateUpdaterTime);
                Assert.Equal(LookupUpdaterResult.Success, completed.Result);
            }
            Assert.True(Data.UpdateDateTime > lastCheck);
        }

        [Fact]
        public async Task CheckLastUpdateUpdaterTime_LastCheckOlderThanTheNotifyInterval_RecordsItAndStartsTheToolToNotify()
        {
            CoreConfig.Instance.EnableNotify = true;
            CoreConfig.Instance.UpdateCheckAtWakeupDayInterval = 1;
            CoreConfig.Instance.UpdateCheckNotifyDayInterval = 7;
            Data.SetAndSaveUpdateDateTime(DateTime.Now.AddDays(-10));
            Data.SetAndSaveLastNotifyTime(DateTime.Now.AddDays(-10));

            // A script of the Tool's name in the program's folder writes down the arguments it is started with.
            var tool = Path.Combine(AppContext.BaseDirectory, "CALTETIX.ProgramUpdate.Tool");
            var args = tool + ".args";
            var kept = File.Exists(tool) ? File.ReadAllBytes(tool) : null;
            var before = DateTime.Now;
            try
            {
                File.WriteAllText(tool, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
                File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

                UpdateManager.Instance.CheckLastUpdateUpdaterTime();

                var watch = Stopwatch.StartNew();
                while (!File.Exists(args) || new FileInfo(args).Length == 0)
                {
                    Assert.True(watch.Elapsed < Timeout, "the Tool was not started");
                    await Task.Delay(100);
                }
                Assert.Equal("/UPDATENOTIFY", File.ReadAllText(args).Trim());
                Assert.True(Data.LastNotifyTime >= before);
            }
            finally
            {
                File.Delete(args);
                if (kept == null)
                {
                    File.Delete(tool);
                }
                else
                {
                    File.WriteAllBytes(tool, kept);
                }
            }
        }
    }
}
