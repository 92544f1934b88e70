using System;
using System.Windows.Input;

namespace ZALLAFEN.PrivacyFence.UI.ViewModels
{
    /// <summary>
    /// A command over an action and a predicate. CanExecuteChanged goes through
    /// CommandManager.RequerySuggested, so WPF asks CanExecute again after each input.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
