/*
 * Loads the list of updates that are no longer needed, keeps it current, and hands it to the page
 * through the OnListItemsRefresh event. Data arrives over IPC in two ways. InitUpdatesList
 * requests the history once, with retries, and the constructor subscribes to pushed
 * UpdateUpdaterInfos notifications for later changes. Both paths build UpdaterUpdatedEventArgs
 * with only the history list set and the current-updates list null. Title and UpdateListVisivility
 * raise change notifications only when their values actually change.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using CALTETIX.IPC.Pipe;
    using System;
    using System.Diagnostics;
    using System.Windows;

    using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
    using CALTETIX.ProgramUpdate.Common.Models;
    using CALTETIX.ProgramUpdate.Tool.Common;
    using CALTETIX.ProgramUpdate.Tool.Model.Message;
    using CALTETIX.ProgramUpdate.Common.Log;

    using CommonStrings = Common.Strings;
    using System.Threading.Tasks;
    using CALTETIX.ProgramUpdate.Common.Utils;
    using CALTETIX.ProgramUpdate.Common.Models.IPC;
    using static CALTETIX.ProgramUpdate.Common.Models.IPC.IPCTopic;

    public class UpdatesNoNeedPageViewModel : BaseViewModel
    {
        /// <summary>
        /// A public delegate field. The page's handler moves work onto the UI thread because it can
        /// be raised from the IPC subscription as well as from the initial load.
        /// </summary>
        public EventHandler<UpdaterUpdatedEventArgs>? OnListItemsRefresh;

        private Visibility _updateListVisivility = Visibility.Hidden;
        public Visibility UpdateListVisivility
        {
            get => _updateListVisivility;
            set
            {
                if (_updateListVisivility != value)
                {
                    _updateListVisivility = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _title = CommonStrings.TitleNoNoNeedUpdates;
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged();

                }
            }
        }

        public UpdatesNoNeedPageViewModel()
        {
            IPC.Pipe.Subject.Subscribe<UpdateUpdaterInfosResponse>(IPCTopic.UpdateUpdaterInfos, OnUpdaterUpdated);
            SubscribeTopics();
        }

        public async void InitUpdatesList()
        {
            // Up to five attempts. If none returns a list, no refresh is raised and the page keeps
            // its initial hidden list and "no" title.
            int retry = 5;
            while (retry > 0)
            {
                var ipcResponse = await IPC.Pipe.Subject.RequestAsync<EmptyRequest, UpdaterInfosResponse>(IPCTopic.GetHistoryUpdaterInfos, new EmptyRequest());
                // Only a non-null list counts as success. An empty list still stops the retries,
                // while null content or a null list leads to another attempt.
                if (ipcResponse.Content?.UpdaterInfos != null)
                {
                    OnListItemsRefresh?.Invoke(this, new UpdaterUpdatedEventArgs(LookupUpdaterResult.Succeed, ipcResponse.Content?.UpdateTime,
                        updaterInfos: null, historyUpdaterInfos: ipcResponse.Content?.UpdaterInfos));
                    break;
                }
                // Waits one second between attempts without blocking the caller's thread, so five
                // failures take about five seconds plus the time of the requests.
                await Task.Delay(1000);
                retry--;
            }
        }

        public void Close()
        {
            UnsubscribeTopics();
        }

        public void OpenUri(string uri)
        {
            ExplorerUtils.OpenUri(uri);
        }

        private void SubscribeTopics()
        {
        }

        private void UnsubscribeTopics()
        {
        }

        private void OnMessage(IMessage obj)
        {
            Console.WriteLine("UpdatesNoNeedPage");
        }

        private void OnUpdaterUpdated(UpdateUpdaterInfosResponse response)
        {
            try
            {
                // Pushed updates carry their own result and time. A null history list is passed
                // through as is, so the page then shows the "no" title and hides the list.
                OnListItemsRefresh?.Invoke(this, new UpdaterUpdatedEventArgs(response.Result, response.UpdateTime,
                    updaterInfos: null, historyUpdaterInfos: response.HistoryUpdaterInfos));
            }
            catch (Exception ex)
            {
                // Exceptions from the page's handler are logged here instead of reaching the IPC
                // subscription that called this method.
                CALTETIX.ProgramUpdate.Common.Log.Logger.Log(LogLevel.Error, $"message: {ex.Message}" + "\n" + $"stack trace: {ex.StackTrace}");
            }
        }
    }
}
