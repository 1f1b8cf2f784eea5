/*
 * Wraps an action and a condition as a WPF ICommand for binding to buttons. CanExecuteChanged is
 * forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own input
 * events instead of on a signal from the command. The command parameter is ignored by both
 * methods.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using System;
    using System.Windows.Input;

    public class CommandHandler : ICommand
    {
        private Action _action;
        private Func<bool> _canExecute;
        public CommandHandler(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute.Invoke(); 
        }

        public void Execute(object parameter)
        {
            _action.Invoke();
        }
    }
}
