/*
 * Shows the updates a PC needs, the date of the last check and the notification setting, and
 * passes the user's clicks on to its view model. The constructor wires two view-model events
 * before calling InitUpdatesList, so results and notification state reach the page only through
 * OnListItemsRefresh and OnNotificationStateChanged. Both handlers move onto the dispatcher
 * thread. Any exception is logged instead of rethrown, so a failed refresh leaves the earlier
 * display in place. The button handlers only delegate: opening a link, opening the notification
 * settings, refreshing the list, or sending a navigation message.
 */
namespace CALTETIX.ProgramUpdate.Tool.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using CALTETIX.ProgramUpdate.Common.Models;
    using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
    using ViewModel;
    using Microsoft.Web.WebView2.Wpf;
    using CALTETIX.ProgramUpdate.Tool.Common;
    using CALTETIX.ProgramUpdate.Common.Log;
    using CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel;
    using CALTETIX.ProgramUpdate.Tool.Model.Message;
    using CommonStrings = CALTETIX.ProgramUpdate.Tool.Common.Strings;

    /// <summary>
    /// Interaction logic for UpdatesPage.xaml
    /// </summary>
    public partial class UpdatesPage : Page
    {
        private readonly UpdatesPageViewModel _updatesPageVM;

        public UpdatesPage()
        {
            this.InitializeComponent();
            _updatesPageVM = new UpdatesPageViewModel();
            _updatesPageVM.OnListItemsRefresh += OnListItemsRefresh;
            _updatesPageVM.OnNotificationStateChanged += OnNotificationStateChanged;
            _updatesPageVM.InitUpdatesList();
            // The button leading to the no-longer-needed history starts hidden, whatever the list
            // holds.
            btn_navigate_to_updates_no_need_page.Visibility = Visibility.Hidden;
            this.DataContext = _updatesPageVM;
        }

        public void Close()
        {
            _updatesPageVM?.Close();
        }

        private void OnListItemsRefresh(object sender, UpdaterUpdatedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // A null UpdateTime keeps the previously shown check date instead of clearing
                    // it.
                    if (e.UpdateTime != null)
                    {
                        // "d" is the current culture's short date pattern, so the shown format
                        // follows the user's regional settings.
                        txt_check_date.Text = e.UpdateTime.Value.ToString("d");
                    }
                    UpdatesList.ItemsSource = e.UpdaterInfos;
                    // A null or empty list gives the no-updates title, hides the list and shows
                    // the flag. One or more entries does the reverse, so exactly one of the list
                    // and the flag is visible.
                    _updatesPageVM.Title = e.UpdaterInfos?.Count > 0 ? CommonStrings.TitleUpdates : CommonStrings.TitleNoUpdates;
                    _updatesPageVM.UpdateListVisivility = e.UpdaterInfos?.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                    _updatesPageVM.UpdateFlagVisivility = e.UpdaterInfos?.Count > 0 ? Visibility.Hidden : Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke rethrows exceptions from the delegate on this thread. Catching
                // here logs them instead of passing them back to whoever raised the event.
                CALTETIX.ProgramUpdate.Common.Log.Logger.Log(LogLevel.Error, $"message: {ex.Message}" + "\n" + $"stack trace: {ex.StackTrace}");
            }
        }

        private void OnNotificationStateChanged(object sender, ToastNotificationStateChangedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // e.Enable only chooses between the two fixed status texts.
                    tb_notify_status.Text = e.Enable ? CommonStrings.NotifyOn : CommonStrings.NotifyOff;
                });
            }
            catch (Exception ex)
            {
                CALTETIX.ProgramUpdate.Common.Log.Logger.Log(LogLevel.Error, $"message: {ex.Message}" + "\n" + $"stack trace: {ex.StackTrace}");
            }
        }

        private void BtnOpenPageNotifyClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _updatesPageVM?.OpenNotificationsAndActionsPage();
        }

        private void BtnNavigateToUpdatesNoNeddPageClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _updatesPageVM?.SendMessage(Topics.TOPIC_NAVIGATE_TO_UPDATES_NO_NEED_PAGE, new NavigateToUpdatesNoNeedPageMessage());
        }

        private void BtnUpdateItemUriClick(object sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;
            if (button != null)
            {
                UpdaterInfo? updateItem = button.DataContext as UpdaterInfo;
                if (updateItem != null)
                {
                    _updatesPageVM?.OpenUri(updateItem.TitleLink);
                }
            }
        }

        /// <summary>
        /// UpdatesList.ItemsSource is set only in OnListItemsRefresh, so a refresh started here
        /// shows once the view model raises that event.
        /// </summary>
        private void BtnUpdateItemsSourceClick(object sender, RoutedEventArgs e)
        {
            _updatesPageVM?.UpdateItemsSource();
        }
    }
}
