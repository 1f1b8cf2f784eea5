using CALTETIX.IPC.Pipe;
using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests.IPC
{
    [Collection("Subject")]
    public class SubjectTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static string Echo(IPCRequest<string> request) => "echo: " + request.Content;

        private static string Throw(IPCRequest<string> request) => throw new InvalidOperationException("reply failed");

        /// <summary>
        /// The example program joins the test center as a second endpoint (another process) and
        /// registers a reply for the topic.
        /// </summary>
        private static async Task<Process> StartSecondEndpoint(string topic)
        {
            var process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "IPCExample"), $"{SubjectFixture.CenterName} {topic}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.Equal($"Regist {topic}: Success", await process.StandardOutput.ReadLineAsync().WaitAsync(Timeout));
            return process;
        }

        private static async Task WaitUntil(Func<Task<bool>> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!await condition())
            {
                Assert.True(watch.Elapsed < Timeout, "condition not met in time");
                await Task.Delay(200);
            }
        }

        [Fact]
        public async Task Request_WithConditionThatMatches_IsAnsweredByTheReply()
        {
            Assert.Equal(RegistResponseResultType.Success, await Subject.RegistReply<string, string>("ipc.echo", Echo));

            var response = await Subject.RequestAsync<string, string>("ipc.echo", "ping", RequestCondition.SameSession | RequestCondition.SameProcessName);

            Assert.Equal(RequestResultType.Success, response.RequestResult);
            Assert.Equal("echo: ping", response.Content);
        }

        [Fact]
        public async Task Request_ToOtherProcess_IsAnswered_UnlessTheConditionExcludesIt()
        {
            using var process = await StartSecondEndpoint("ipc.remote");

            var response = await Subject.RequestAsync<string, string>("ipc.remote", "ping");
            var excluded = await Subject.RequestAsync<string, string>("ipc.remote", "ping", RequestCondition.SameProcessName);
            process.StandardInput.Close();

            Assert.Equal(RequestResultType.Success, response.RequestResult);
            Assert.Equal($"echo from {Process.GetCurrentProcess().ProcessName} to process {process.Id}: ping", response.Content);
            Assert.Equal(RequestResultType.Unregistered, excluded.RequestResult);
        }

        [Fact]
        public async Task Request_ForUnregisteredTopic_AnswersUnregistered()
        {
            var response = await Subject.RequestAsync<string, string>("ipc.nobody", "ping");

            Assert.Equal(RequestResultType.Unregistered, response.RequestResult);
            Assert.Null(response.Content);
        }

        [Fact]
        public async Task Request_ToReplyThatThrows_AnswersInternalErrorWithItsMessage()
        {
            await Subject.RegistReply<string, string>("ipc.throw", Throw);

            var response = await Subject.RequestAsync<string, string>("ipc.throw", "ping");

            Assert.Equal(RequestResultType.ResponseInternelError, response.RequestResult);
            Assert.Equal("reply failed", response.ResultMessage);
        }

        [Fact]
        public async Task Request_WithoutCenter_AnswersIPCError()
        {
            Subject.DisposeIPCCenter();
            try
            {
                var response = await Subject.RequestAsync<string, string>("ipc.echo", "ping");

                Assert.Equal(RequestResultType.IPCError, response.RequestResult);
            }
            finally
            {
                Subject.InitIPCCenter(SubjectFixture.CenterName);
            }
        }

        [Fact]
        public async Task Publish_ReachesSubscribersOfItsTopicOnly()
        {
            var news = new TaskCompletionSource<string>();
            var other = new TaskCompletionSource<string>();
            Subject.Subscribe<string>("ipc.news", news.SetResult);
            Subject.Subscribe<string>("ipc.other", other.SetResult);

            Subject.Publish("ipc.news", "hello");

            Assert.Equal("hello", await news.Task.WaitAsync(Timeout));
            await Task.Delay(300);
            Assert.False(other.Task.IsCompleted);
        }

        [Fact]
        public async Task RegistReply_OfTopicRegisteredElsewhere_IsRefused()
        {
            using var process = await StartSecondEndpoint("ipc.double");

            var result = await Subject.RegistReply<string, string>("ipc.double", Echo);
            var response = await Subject.RequestAsync<string, string>("ipc.double", "ping");
            process.StandardInput.Close();

            Assert.Equal(RegistResponseResultType.DoubleRegist, result);
            Assert.StartsWith("echo from", response.Content);
        }

        [Fact]
        public async Task LookupTopic_FindsRepliesAndSubscriptionsByPartOfTheName()
        {
            var news = new TaskCompletionSource<string>();
            await Subject.RegistReply<string, string>("lookup.alpha.reply", Echo);
            Subject.Subscribe<string>("lookup.alpha.news", news.SetResult);
            Subject.Subscribe<string>("lookup.beta.news", news.SetResult);

            var topics = await Subject.LookupTopic("alpha");

            Assert.Equal(new[] { "lookup.alpha.news", "lookup.alpha.reply" }, topics.OrderBy(t => t));
        }

        [Fact]
        public async Task EndpointStartedBeforeCenter_ResubscribesAndReregisters_WhenCenterComesUp()
        {
            var news = new TaskCompletionSource<string>();
            Subject.DisposeIPCCenter();
            try
            {
                Assert.Equal(RegistResponseResultType.IPCError, await Subject.RegistReply<string, string>("late.echo", Echo));
                Subject.Subscribe<string>("late.news", news.SetResult);
            }
            finally
            {
                Subject.InitIPCCenter(SubjectFixture.CenterName);
            }

            await WaitUntil(async () => (await Subject.LookupTopic("late.")).Count() == 2);
            var response = await Subject.RequestAsync<string, string>("late.echo", "ping");
            Subject.Publish("late.news", "back");

            Assert.Equal("echo: ping", response.Content);
            Assert.Equal("back", await news.Task.WaitAsync(Timeout));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task EndpointThatGoesAway_IsDroppedByCenter(bool killed)
        {
            string topic = killed ? "ipc.killed" : "ipc.closed";
            using var process = await StartSecondEndpoint(topic);
            Assert.Single(await Subject.LookupTopic(topic));

            if (killed)
                process.Kill();
            else
                process.StandardInput.Close();

            await WaitUntil(async () => !(await Subject.LookupTopic(topic)).Any());
        }
    }
}
