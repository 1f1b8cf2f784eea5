/*
 * Backs the privacy-policy agreement page, exposing the policy address and the buttons' enabled
 * state for binding. Agreeing sends an agree-policy message and then posts an update request, so a
 * check is requested right after consent. Cancelling only sends the disagree message. Both
 * commands are created lazily on first access and are always executable.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using System.Windows.Input;
    using Model.Message;
    using Model.Message.ViewModel;

    public class AgreementPageViewModel : BaseViewModel
    {
        private string _privacyPolicyURL = string.Empty;
        private bool _btnEnabled = false;

        private ICommand? _okCommand;
        private ICommand? _cancelCommand;
        public string PrivacyPolicyURL
        {
            get => _privacyPolicyURL;
            set => this.Set<string>(ref _privacyPolicyURL, value);
        }
        public bool BtnEnabled
        {
            get => _btnEnabled;
            set => this.Set<bool>(ref _btnEnabled, value);
        }

        public bool CanExecute
        {
            get
            {
                return true;
            }
        }
        public ICommand OKCommand => _okCommand ?? (_okCommand = new CommandHandler(() => OK(), () => CanExecute));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new CommandHandler(() => Cancel(), () => CanExecute));

        public void OK()
        {            
            SendMessage(Topics.TOPIC_AGREE_POLICY, new AgreePolicyMessage());
            PostMessage(Topics.TOPIC_UPDATE_UPDATER, new UpdateUpdaterMessage());
        }

        public void Cancel()
        {
            SendMessage(Topics.TOPIC_DISAGREE_POLICY, new DisagreePolicyMessage());
        }
    }
}
