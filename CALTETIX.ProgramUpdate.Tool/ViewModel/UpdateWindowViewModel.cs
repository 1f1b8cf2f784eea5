/*
 * Backs the main window: window buttons become commands that raise request events for the view to
 * act on, and a thread-pool timer drives the loading animation. On construction it subscribes to
 * navigation, policy, check-updater and app-exit topics. All but app-exit are relayed unchanged
 * through OnHandleMessage, while app-exit closes the window. On first run the view calls
 * IsFirstLaunch, and AgreePolicy then writes the user config, starts the background module and
 * records the consent time with the service. Topics stay subscribed through Close while the
 * animation timer exists.
 */
using CALTETIX.IPC.Pipe;
using CALTETIX.ProgramUpdate.Common.Helpers;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Tool.Common;
using CALTETIX.ProgramUpdate.Tool.Common.Extensions;
using CALTETIX.ProgramUpdate.Tool.Model;
using CALTETIX.ProgramUpdate.Tool.Model.Message;
using CALTETIX.ProgramUpdate.Tool.Model.CustomEventArgs;
using CALTETIX.ProgramUpdate.Tool.View;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;

namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    public class UpdateWindowViewModel : BaseViewModel
    {
        #region Events

        /// <summary>
        /// Request close window event,
        /// </summary>
        public event EventHandler OnRequestClose;
        /// <summary>
        /// Request minimize window event
        /// </summary>
        public event EventHandler OnRequestMinimize;
        /// <summary>
        /// Request maximize window event
        /// </summary>
        public event EventHandler OnRequestMaximize;
        /// <summary>
        /// Request restore window event
        /// </summary>
        public event EventHandler OnRequestRestore;
        /// <summary>
        /// Request handle message event
        /// </summary>
        public event EventHandler<MessageEventArgs> OnHandleMessage;

        #endregion

        #region Visibility

        private Visibility _maximizeVisiblity;

        /// <summary>
        /// Unlike the updates page properties, these setters raise a change notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public Visibility MaximizeVisiblity
        {
            get => _maximizeVisiblity;
            set
            {
                _maximizeVisiblity = value;
                RaisePropertyChanged("MaximizeVisiblity");
            }
        }

        private Visibility _restoreVisiblity = Visibility.Collapsed;

        public Visibility RestoreVisiblity
        {
            get => _restoreVisiblity;
            set
            {
                _restoreVisiblity = value;
                RaisePropertyChanged("RestoreVisiblity");
            }
        }

        #endregion

        #region WindowControl Buttons

        private ICommand _closeCommand;

        /// <summary>
        /// This always returns true, so every window button command is always enabled.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                return true;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Commands are created on first access and cached, so bindings get the same
                    // instance each time.
                    _closeCommand = new CommandHandler(() => Close(), () => CanExecute);
                }

                return _closeCommand;
            }
        }

        private ICommand _minimizeCommand;

        public ICommand MinimizeCommand
        {
            get
            {
                if (_minimizeCommand == null)
                {
                    _minimizeCommand = new CommandHandler(() => Minimize(), () => CanExecute);
                }

                return _minimizeCommand;
            }
        }

        private ICommand _maximizeCommand;

        public ICommand MaximizeCommand
        {
            get
            {
                if (_maximizeCommand == null)
                {
                    _maximizeCommand = new CommandHandler(() => Maximize(), () => CanExecute);
                }

                return _maximizeCommand;
            }
        }

        private ICommand _restoreCommand;

        public ICommand RestoreCommand
        {
            get
            {
                if (_restoreCommand == null)
                {
                    _restoreCommand = new CommandHandler(() => Restore(), () => CanExecute);
                }

                return _restoreCommand;
            }
        }

        #endregion

        #region LoadAnimation
        private Timer _animationTimer;
        #endregion

        public UpdateWindowViewModel()
        {
            SubscribeTopics();
        }

        public void Minimize()
        {
            OnRequestMinimize(this, new EventArgs());
        }

        public void Maximize()
        {
            OnRequestMaximize(this, new EventArgs());
        }

        public void Restore()
        {
            OnRequestRestore(this, new EventArgs());
        }

        public void Close()
        {
            // if playing load animation, do not unsubscribe all the Topics.
            if (_animationTimer == null)
            {
                // StopLoadAnimation sets the timer to null, so a Close after the animation stops
                // removes every subscription. While the animation runs, TOPIC_APP_EXIT can still
                // reach OnClose and call Close again.
                UnsubscribeTopics();
            }

            // To close if the window was close method call
            OnRequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Start load animation, 
        /// </summary>
        /// <param name="func"></param>
        public void StartLoadAnimation(Action func)
        {
            // The timer is created once and reused, so a second call only restarts its schedule
            // and keeps the first func.
            if (_animationTimer == null)
            {
                _animationTimer = new Timer(e =>
                {
                    func();
                });
            }
            // With a due time of 0 and a period of 50 ms, func runs at once and then about 20
            // times a second on a thread-pool thread, not the UI thread.
            _animationTimer.Change(0, 50);
        }

        public void StopLoadAnimation()
        {
            // Calling this with no running animation does nothing. Afterwards, the next
            // StartLoadAnimation creates a new timer with its own func.
            _animationTimer?.Dispose();
            _animationTimer = null;
        }

        /// <summary>
        /// Easy event for binding with widow state changed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void StateChanged(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                // Minimized and any other state leave both button visibilities unchanged.
                if (window.WindowState == WindowState.Maximized)
                {
                    MaximizeVisiblity = System.Windows.Visibility.Collapsed;
                    RestoreVisiblity = Visibility.Visible;
                }
                else if (window.WindowState == WindowState.Normal)
                {
                    MaximizeVisiblity = Visibility.Visible;
                    RestoreVisiblity = Visibility.Collapsed;
                }
            }
        }

        public bool IsFirstLaunch()
        {
            // DisablePolicy false means consent has not been given. AgreePolicy sets it to true
            // through InitUserConfig, so later launches return false.
            return !CoreConfig.Instance.DisablePolicy;
        }

        public void AgreePolicy()
        {
            // The order matters: the config comes first so the tool passes the
            // Enable-and-EnableCheck test in UpdateItemsSource. The background module starts next,
            // since it must be running to answer the consent-time request. The recording task is
            // started without being awaited, so AgreePolicy returns before it completes.
            InitUserConfig();

            StartBackgroundProcess();

            RecordAgreePolicyTime(DateTime.Now);
        }

        public async Task InterruptUpdateUpdaters()
        {
            // Sends an empty InterruptUpdateUpdaters request and completes when the reply arrives.
            await Subject.RequestAsync<EmptyRequest, EmptyResponse>(IPCTopic.InterruptUpdateUpdaters, new EmptyRequest());
        }

        #region Message processing

        private void SubscribeTopics()
        {
            Messenger.Subscribe(Topics.TOPIC_NAVIGATE_TO_UPDATES_NO_NEED_PAGE, OnMessage);
            Messenger.Subscribe(Topics.TOPIC_NAVIGATE_TO_UPDATES_PAGE, OnMessage);
            Messenger.Subscribe(Topics.TOPIC_AGREE_POLICY, OnMessage);
            Messenger.Subscribe(Topics.TOPIC_DISAGREE_POLICY, OnMessage);
            Messenger.Subscribe(Topics.TOPIC_CHECK_UPDATER, OnMessage);
            // TOPIC_APP_EXIT goes to OnClose rather than OnMessage. App exit is therefore not
            // relayed to the view; it closes the window through the Close path.
            Messenger.Subscribe(Topics.TOPIC_APP_EXIT, OnClose);
        }

        private void UnsubscribeTopics()
        {
            Messenger.Unsubscribe(Topics.TOPIC_NAVIGATE_TO_UPDATES_NO_NEED_PAGE, OnMessage);
            Messenger.Unsubscribe(Topics.TOPIC_NAVIGATE_TO_UPDATES_PAGE, OnMessage);
            Messenger.Unsubscribe(Topics.TOPIC_AGREE_POLICY, OnMessage);
            Messenger.Unsubscribe(Topics.TOPIC_DISAGREE_POLICY, OnMessage);
            Messenger.Unsubscribe(Topics.TOPIC_CHECK_UPDATER, OnMessage);
            Messenger.Unsubscribe(Topics.TOPIC_APP_EXIT, OnClose);
        }

        private void OnMessage(IMessage message)
        {
            // Messages that arrive with no handler attached are dropped.
            OnHandleMessage?.Invoke(this, new MessageEventArgs(message));
        }

        private void OnClose(IMessage message)
        {
            Close();
        }
        #endregion


        private void StartBackgroundProcess()
        {
            AppModuleManager.Module moduleBackground = AppModuleManager.Instance.GetModule(ModuleType.Background);
            // A missing module or a failed startup only logs a warning, and AgreePolicy continues
            // either way.
            if (moduleBackground == null || !moduleBackground.Startup())
            {
                Logger.Log(LogLevel.Warn, "Start ProgramUpdateBackground failure");
            }
        }

        /// <summary>
        /// Follow the ‘Policy_Update’ flow chart to configure the user config values
        /// </summary>
        private void InitUserConfig()
        {
            // Setting DisablePolicy to true marks consent as given. Setting EnableCheck to true
            // lets UpdateItemsSource proceed when the supervisor mode is Enable.
            CoreConfig.Instance.DisablePolicy = true;
            CoreConfig.Instance.EnableCheck = true;
        }

        private Task RecordAgreePolicyTime(DateTime date)
        {
            // This runs on a pool thread and blocks on each request's Result and on Task.Delay, so
            // the UI thread is not held. It makes up to five attempts one second apart. The logged
            // count runs from 4 to 0 and is written after the wait.
            return Task.Run(() =>
            {
                var retry = 5;
                while (retry-- > 0)
                {
                    var request = new UpdateAgreePolicyTimeRequest()
                    {
                        AgressPolicyTime = date
                    };
                    var response = Subject.RequestAsync<UpdateAgreePolicyTimeRequest, EmptyResponse>(IPCTopic.UpdateAgreePolicyTime, request);
                    if (response.Result.Content != null)
                    {
                        break;
                    }
                    Task.Delay(1000).Wait();
                    Logger.Log(LogLevel.Error, $"Notify background record agree policy time failure, retry count: {retry}, check if ProgramUpdateBackground is working");
                }
            });
        }
    }
}
