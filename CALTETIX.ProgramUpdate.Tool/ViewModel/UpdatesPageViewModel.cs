/*
 * Drives the updates page by talking to a background service over IPC and to the rest of the tool
 * through an in-process messenger. InitUpdatesList polls the service for the current updater list.
 * UpdateItemsSource checks the supervisor mode, starts the background module if needed and asks it
 * to refresh updaters. Refreshed results arrive asynchronously through the UpdateUpdaterInfos
 * subscription and reach the view through OnListItemsRefresh. TOPIC_CHECK_UPDATER messages mark
 * the start and end of a check, and UpdatePrograms launches the installer before sending it the
 * chosen updater IDs.
 */
using CALTETIX.IPC.Pipe;
using CALTETIX.ProgramUpdate.Common.Helpers;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Common.Utils;
using CALTETIX.ProgramUpdate.Tool.Common;
using CALTETIX.ProgramUpdate.Tool.Common.Extensions;
using CALTETIX.ProgramUpdate.Tool.Model.Message;
using CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel;
using CALTETIX.ProgramUpdate.Tool.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    public class UpdatesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// These are public delegate fields, not events, and the view assigns them.
        /// OnListItemsRefresh is raised both by the startup poll in InitUpdatesList and by service
        /// pushes in OnUpdaterUpdated.
        /// </summary>
        public EventHandler<UpdaterUpdatedEventArgs> OnListItemsRefresh;
        public EventHandler<ToastNotificationStateChangedEventArgs> OnNotificationStateChanged;

        Visibility _updateListVisivility = Visibility.Hidden;

        public Visibility UpdateListVisivility
        {
            get => _updateListVisivility;
            set
            {
                if (_updateListVisivility != value)
                {
                    _updateListVisivility = value;
                    RaisePropertyChanged("UpdateListVisivility");
                }
            }
        }

        Visibility _updateFlagVisivility;

        public Visibility UpdateFlagVisivility
        {
            get => _updateFlagVisivility;
            set
            {
                if (_updateFlagVisivility != value)
                {
                    _updateFlagVisivility = value;
                    RaisePropertyChanged("UpdateFlagVisivility");
                }
            }
        }

        string _title = Strings.TitleNoUpdates;

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public UpdatesPageViewModel()
        {
            // The IPC subscriptions made here last for the object's lifetime; Close only removes
            // the messenger subscription added by SubscribeTopics.
            Subject.Subscribe<UpdateUpdaterInfosResponse>(IPCTopic.UpdateUpdaterInfos, OnUpdaterUpdated);
            Subject.Subscribe<UpdateProgramsProgressResponse>(IPCTopic.UpdateProgramsProgress, OnUpdateProgramsProgress);
            Subject.Subscribe<ToastNotificationStateChangedResponse>(IPCTopic.ToastNotificationStateChanged, OnToastNotificationStateChanged);
            SubscribeTopics();
        }

        public void Close()
        {
            UnsubscribeTopics();
        }

        private void SubscribeTopics()
        {
            Messenger.Subscribe(Topics.TOPIC_UPDATE_UPDATER, OnMessage);
        }

        private void UnsubscribeTopics()
        {
            Messenger.Unsubscribe(Topics.TOPIC_UPDATE_UPDATER, OnMessage);
        }

        private void OnMessage(IMessage msg)
        {
            // Any other message type arriving on this topic is ignored.
            if (msg is UpdateUpdaterMessage)
            {
                UpdateItemsSource();
            }
        }

        public async void InitUpdatesList()
        {
            // This allows up to five attempts, with a one-second pause after each miss. The
            // post-decrement test runs the body for retry values 5 down to 1. If all five attempts
            // return no content, the list is not refreshed and no error is raised.
            int retry = 5;
            while (retry-- > 0)
            {
                var response = await Subject.RequestAsync<EmptyRequest, UpdaterInfosResponse>(IPCTopic.GetUpdaterInfos, new EmptyRequest());
                if (response.Content != null && response.Content.UpdaterInfos != null)
                {
                    // The result is always reported as Updated here, whatever the service did, and
                    // the fourth argument is passed as null.
                    OnListItemsRefresh?.Invoke(this, new UpdaterUpdatedEventArgs(LookupUpdaterResult.Updated, response.Content?.UpdateTime, response.Content?.UpdaterInfos, null));
                    break;
                }
                await Task.Delay(1000);
            }
        }

        public void OpenNotificationsAndActionsPage()
        {
            SystemSettingsUtils.OpenNotificationsAndActionsPage();
        }

        public void OpenUri(string uri)
        {
            ExplorerUtils.OpenUri(uri);
        }

        public async void UpdateItemsSource()
        {
            try
            {
                // DisableApp ends the tool: a tip is shown and TOPIC_APP_EXIT is published, which
                // UpdateWindowViewModel turns into a window Close.
                if (SupervisorMode.DisableApp.Equals(CoreConfig.Instance.SupervisorMode))
                {
                    TipWindow.Instance.Show(Strings.TextContentDisableAppByAdmin);
                    Logger.Log(LogLevel.Info, "Disable by admin");
                    Messenger.Publish(Topics.TOPIC_APP_EXIT, null);
                    return;
                }

                // Because && binds tighter than ||, this reads Disable || (Enable && EnableCheck).
                // For example, Enable with EnableCheck false falls to the else branch and exits
                // with the unknown-error tip. Disable proceeds whatever EnableCheck holds.
                if (SupervisorMode.Disable.Equals(CoreConfig.Instance.SupervisorMode) || SupervisorMode.Enable.Equals(CoreConfig.Instance.SupervisorMode) && CoreConfig.Instance.EnableCheck)
                {
                    // The true flag marks a check in progress, and UpdateWindowViewModel relays
                    // this topic to the view. The matching false is sent from finally and again
                    // from OnUpdaterUpdated.
                    Messenger.Publish(Topics.TOPIC_CHECK_UPDATER, new CheckUpdaterMessage(true));
                    // Tool not have license infomation, let background start CheckUpdater flow
                    await NotifyBackgroundToUpdateUpdaters();
                }
                else
                {
                    TipWindow.Instance.Show(Strings.TextContentUnknowError);
                    Logger.Log(LogLevel.Error, "Unknow error!");
                    Messenger.Publish(Topics.TOPIC_APP_EXIT, null);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
            finally
            {
                // The finally block also runs after the early returns and after caught exceptions,
                // so the check-in-progress state is always cleared here.
                Logger.Log(LogLevel.Info, "Update updaters finished");
                Messenger.Publish(Topics.TOPIC_CHECK_UPDATER, new CheckUpdaterMessage(false));
            }
        }

        public async void UpdatePrograms(IEnumerable<UpdaterInfo> updaterInfos)
        {
            // Nothing happens when the installer is already running or fails to start; the request
            // is sent only after a successful start.
            if (!ProcessEx.IsProgramUpdateInstallerRunning)
            {
                if (ProcessEx.StartProgramUpdateInstaller())
                {
                    // The sequence is copied into a list so ConvertAll can project each
                    // UpdaterInfo to its UpdaterID, and only the IDs travel over IPC.
                    var updaterIDs = new List<UpdaterInfo>(updaterInfos).ConvertAll(item => item.UpdaterID);
                    await Subject.RequestAsync<UpdateProgramsRequest, UpdateProgramsResponse>(IPCTopic.UpdatePrograms, new UpdateProgramsRequest(updaterIDs));
                }
            }
        }


        /// <summary>
        /// Notify background update updaters
        /// </summary>
        private async Task NotifyBackgroundToUpdateUpdaters()
        {
            // Polls until the background reports it is initialized, for up to ten rounds. Each
            // round sends a state query, then an UpdateUpdaters request, then waits one second on
            // failure. The logged retry count runs from 9 down to 0.
            AppModuleManager.Module moduleBackground = AppModuleManager.Instance.GetModule(ModuleType.Background);
            if (!moduleBackground.IsRunning)
            {
                moduleBackground.Startup();
            }

            var retry = 10;
            while (retry-- > 0)
            {
                // check ProgramUpdateBackground is or not initialized
                var emptyRequest = new EmptyRequest();
                var backgroundState = await Subject.RequestAsync<EmptyRequest, BackgroundInitializeStateResponse>(IPCTopic.BackgroundInitializeState, emptyRequest);
                if (backgroundState.Content != null && backgroundState.Content.Initialize)
                {
                    // if initialized, update updaters
                    var response = await Subject.RequestAsync<EmptyRequest, UpdaterInfosResponse>(IPCTopic.UpdateUpdaters, emptyRequest);
                    // Any non-null content ends the loop. The content itself is not read, so the
                    // list reaches the view only through OnUpdaterUpdated or InitUpdatesList.
                    if (response.Content != null)
                    {
                        break;
                    }
                }
                Logger.Log(LogLevel.Error, $"Update updaters failure, retry count: {retry}, check if ProgramUpdateService is working");
                await Task.Delay(1000);
            }
        }

        private void OnUpdaterUpdated(UpdateUpdaterInfosResponse response)
        {
            try
            {
                // Publishing first means the check-in-progress state is cleared even if the
                // refresh handler below throws.
                Messenger.Publish(Topics.TOPIC_CHECK_UPDATER, new CheckUpdaterMessage(false));
                Logger.Log(LogLevel.Info, $"OnLookupUpdaterCompleted， result: {response.Result}");
                OnListItemsRefresh?.Invoke(this, new UpdaterUpdatedEventArgs(response.Result, response.UpdateTime, response.UpdaterInfos));
                // A Disconnected result is still forwarded to the view before the network tip is
                // shown.
                if (response.Result == LookupUpdaterResult.Disconnected)
                {
                    TipWindow.Instance.Show(Strings.TextContentNetworkUnavailable);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, $"message: {e.Message}\nstack trace: {e.StackTrace}");
            }
        }

        private void OnUpdateProgramsProgress(UpdateProgramsProgressResponse response)
        {
        }

        private void OnToastNotificationStateChanged(ToastNotificationStateChangedResponse response)
        {
            OnNotificationStateChanged?.Invoke(this, new ToastNotificationStateChangedEventArgs(response.Enable));
        }
    }
}
