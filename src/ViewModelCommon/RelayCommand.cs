using System;
using System.Windows.Input;

namespace Ixtelin.Synapse3.ViewModelCommon
{
    /// <summary>
    /// A command that always runs its action with the command parameter.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
