/*
 * Adapts a parameterless Action to ICommand, ignoring the command parameter; CanExecute always
 * returns true and CanExecuteChanged is never raised.
 */
using System;
using System.Windows.Input;

namespace GuiInstaller
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        public void Execute(object parameter)
        {
            _action();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
