using System.Collections.Generic;
using System.Threading;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Tool.Model.Message;
using CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel;
using CALTETIX.ProgramUpdate.Tool.ViewModel;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    /// <summary>
    /// The Tool's logic that loads without WPF: the in-process Messenger and the view models'
    /// plain methods.
    /// </summary>
    public class ToolTests
    {
        [Fact]
        public void Messenger_DeliversToTopicSubscribers_UntilUnsubscribed()
        {
            var received = new List<string>();
            System.Action<IMessage> first = m => received.Add("first");
            System.Action<IMessage> second = m => received.Add("second");
            System.Action<IMessage> other = m => received.Add("other");
            Messenger.Subscribe("test.topic", first);
            Messenger.Subscribe("test.topic", second);
            Messenger.Subscribe("test.other", other);

            Messenger.Publish("test.topic", new UpdateUpdaterMessage());
            Assert.Equal(new[] { "first", "second" }, received);

            received.Clear();
            Messenger.Unsubscribe("test.topic", first);
            Messenger.Publish("test.topic", new UpdateUpdaterMessage());
            Assert.Equal(new[] { "second" }, received);
            Messenger.Unsubscribe("test.topic", second);
            Messenger.Unsubscribe("test.other", other);
        }

        [Fact]
        public void AgreementOK_SendsAgreeBeforeItPostsTheUpdateRequest()
        {
            var received = new List<IMessage>();
            var posted = new ManualResetEventSlim();
            System.Action<IMessage> onAgree = m => { lock (received) received.Add(m); };
            System.Action<IMessage> onUpdate = m => { lock (received) received.Add(m); posted.Set(); };
            Messenger.Subscribe(Topics.TOPIC_AGREE_POLICY, onAgree);
            Messenger.Subscribe(Topics.TOPIC_UPDATE_UPDATER, onUpdate);
            try
            {
                new AgreementPageViewModel().OK();
                // Sent: delivered before OK returns; posted: delivered after it.
                lock (received) Assert.IsType<AgreePolicyMessage>(received[0]);
                Assert.True(posted.Wait(5000));
                Assert.Equal(2, received.Count);
                Assert.IsType<UpdateUpdaterMessage>(received[1]);
            }
            finally
            {
                Messenger.Unsubscribe(Topics.TOPIC_AGREE_POLICY, onAgree);
                Messenger.Unsubscribe(Topics.TOPIC_UPDATE_UPDATER, onUpdate);
            }
        }
    }

    /// <summary>
    /// CoreConfig is shared with the Lib's tests, which run in the collection "Subject".
    /// </summary>
    [Collection("Subject")]
    public class ToolCoreConfigTests
    {
        [Fact]
        public void EnableShowNotify_SetsEnableNotify_AndLeavesItForNull()
        {
            var config = CoreConfig.Instance;
            var before = config.EnableNotify;
            var viewModel = new CheckTipWindowViewModel();
            try
            {
                viewModel.EnableShowNotify(true);
                Assert.True(config.EnableNotify);
                viewModel.EnableShowNotify(null);
                Assert.True(config.EnableNotify);
                viewModel.EnableShowNotify(false);
                Assert.False(config.EnableNotify);
                viewModel.EnableShowNotify(null);
                Assert.False(config.EnableNotify);
            }
            finally
            {
                config.EnableNotify = before;
            }
        }
    }
}
