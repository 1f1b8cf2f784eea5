/*
 * Backs a simple message window. TextContent holds the shown text and raises a change notification
 * only when the value differs. The always-executable OK command raises OnBtnClickOK for the window
 * to act on.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using System;
    using System.Windows.Input;

    public class TipWindowViewModel : BaseViewModel
    {

        private ICommand? _btnOkCommand;

        public event EventHandler OnBtnClickOK;

        private string _textCotent = string.Empty;
        public bool CanExecute
        {
            get
            {
                return true;
            }
        }
        public ICommand BtnOKCommand => _btnOkCommand ?? (_btnOkCommand = new CommandHandler(() => OnBtnClickOk(), () => CanExecute));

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


        private void OnBtnClickOk()
        {
            // Raised with empty EventArgs. Nothing happens if no handler is attached.
            OnBtnClickOK?.Invoke(this, new EventArgs());
        }

    }
}
