/*
 * Backs the reminder window that tells the user no update check has been run for a long time. The
 * window binds its buttons to three commands. Each is created on first use, is always executable,
 * and raises a matching event for the window to handle. The check command first publishes an
 * update request. The notification flag read and written here lives in the shared CoreConfig
 * singleton, so any other code reading that singleton sees the change.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using System;
    using System.Windows.Input;
    using CALTETIX.ProgramUpdate.Common.Models;
    using Model.Message;
    using Model.Message.ViewModel;
    using CommonStrings = Common.Strings;
    public class CheckTipWindowViewModel : BaseViewModel
    {
        private ICommand? _closeCommand;
        private ICommand? _showNotifyCommand;
        private ICommand? _updateCheckCommand;

        private string _title = CommonStrings.TitleAppName;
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

        private string _textCotent = CommonStrings.TextContentLongTimeNoUpdateCheck;
        public string TextContent
        {    
            get => _textCotent;
            set
            {
                if (_textCotent != value)
                {
                    _textCotent = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// These are public delegate fields rather than events, so any holder can assign or invoke
        /// them. Each is raised with null event args.
        /// </summary>
        public EventHandler? UpdateCheckEvent;
        public EventHandler? ShowNotifyEvent;
        public EventHandler? CloseEvent;
        
        public bool CanExecute
        {
            get
            {
                return true;
            }
        }

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new CommandHandler( () => OnClose(), () => CanExecute));
        public ICommand ShowNotifyCommand => _showNotifyCommand ?? (_showNotifyCommand = new CommandHandler(() => OnShowNotify(), () => CanExecute));
        public ICommand UpdateCheckCommand => _updateCheckCommand ?? (_updateCheckCommand = new CommandHandler(() => OnUpdateCheck(), () => CanExecute));

        /// <summary>
        /// A null value, such as an indeterminate check box state, leaves the stored setting
        /// unchanged.
        /// </summary>
        public void EnableShowNotify(bool? enable)
        {
            if (enable != null)
            {
                CoreConfig.Instance.EnableNotify = enable.Value;
            }
        }

        public bool IsEnableShowNotify()
        {
            return CoreConfig.Instance.EnableNotify;
        }

        private void OnUpdateCheck()
        {
            // The publish is not awaited, so UpdateCheckEvent is raised as soon as the call
            // returns, without waiting for the request to complete.
            PostMessage(Topics.TOPIC_UPDATE_UPDATER, new UpdateUpdaterMessage());          
            UpdateCheckEvent?.Invoke(this, null);
        }

        private void OnShowNotify()
        {
            ShowNotifyEvent?.Invoke(this, null);
        }

        private void OnClose()
        {
            CloseEvent?.Invoke(this, null);
        }
    }
}
