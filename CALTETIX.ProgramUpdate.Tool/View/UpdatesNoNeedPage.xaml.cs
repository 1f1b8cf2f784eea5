/*
 * Shows the list of update entries that are no longer needed, and lets the user open an entry's
 * link or go back to the updates page. The page creates its own view model and attaches to its
 * refresh event before asking it to load the list. Only then does it set the view model as the
 * data context. Each refresh arrives through that event and is moved onto the UI thread, where the
 * list source, title and list visibility are set together. Close passes shutdown on to the view
 * model.
 */
namespace CALTETIX.ProgramUpdate.Tool.View
{
    using System.Diagnostics.Eventing.Reader;
    using System.Windows;
    using CommonStrings = CALTETIX.ProgramUpdate.Tool.Common.Strings;
    using CALTETIX.ProgramUpdate.Common.Models;
    using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
    using CALTETIX.ProgramUpdate.Common.Utils;
    using ViewModel;
    using System.Windows.Controls;
    using Microsoft.Web.WebView2.Wpf;
    using CALTETIX.ProgramUpdate.Tool.Common;
    using CALTETIX.ProgramUpdate.Common.Log;
    using CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel;
    using CALTETIX.ProgramUpdate.Tool.Model.Message;
    using static CALTETIX.ProgramUpdate.Common.Models.IPC.IPCTopic;
    using CALTETIX.ProgramUpdate.Common.Models.IPC;

    /// <summary>
    /// Interaction logic for UpdatesNoNeedPage.xaml
    /// </summary>
    public partial class UpdatesNoNeedPage : Page
    {
        private readonly UpdatesNoNeedPageViewModel _updatesNoNeedPageVM;


        public UpdatesNoNeedPage()
        {
            this.InitializeComponent();
            _updatesNoNeedPageVM = new UpdatesNoNeedPageViewModel();
            // Attached before InitUpdatesList, so results from the initial load reach this page.
            _updatesNoNeedPageVM.OnListItemsRefresh += OnListItemsRefresh;
            _updatesNoNeedPageVM.InitUpdatesList();
            this.DataContext = _updatesNoNeedPageVM;
        }

        public void Close()
        {
            _updatesNoNeedPageVM?.Close();
        }

        private void OnListItemsRefresh(object sender, UpdaterUpdatedEventArgs e)
        {
            // The event can be raised off the UI thread. Invoke runs the updates on the dispatcher
            // thread and blocks the raiser until they finish.
            this.Dispatcher.Invoke(() =>
            {
                HistoryUpdatesList.ItemsSource = e.HistoryUpdaterInfos;
                // A null list and an empty list behave the same, because a null Count compared
                // with 0 is false. Both give the "no" title and a hidden list.
                _updatesNoNeedPageVM.Title = e.HistoryUpdaterInfos?.Count > 0 ? CommonStrings.TitleNoNeedUpdates : CommonStrings.TitleNoNoNeedUpdates;
                _updatesNoNeedPageVM.UpdateListVisivility = e.HistoryUpdaterInfos?.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            });
        }


        private void BtnNavigateToUpdatesPageClick(object sender, RoutedEventArgs e)
        {
            _updatesNoNeedPageVM.SendMessage(Topics.TOPIC_NAVIGATE_TO_UPDATES_PAGE, new NavigateToUpdatesPageMessage());
        }

        private void BtnUpdatesNoNeedItemClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the UpdaterInfo of its list row. A click whose sender or
            // context is anything else does nothing.
            Button? button = sender as Button;
            if (button != null)
            {
                UpdaterInfo? updateItem = button.DataContext as UpdaterInfo;
                if (updateItem != null)
                {
                    _updatesNoNeedPageVM?.OpenUri(updateItem.TitleLink);
                }
            }
        }
    }
}
