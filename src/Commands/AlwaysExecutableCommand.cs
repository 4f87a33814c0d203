using System;
using System.Windows.Input;

namespace Recap.Commands
{
    /// <summary>
    /// A command that can always run, so it never raises CanExecuteChanged.
    /// </summary>
    public abstract class AlwaysExecutableCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);
    }
}
