/*
 * ICommand that runs the action it was built with, passing the command parameter on; it can
 * always execute.
 */
using System;
using System.Windows.Input;

namespace Livewire316.Utilities {
    public class RelayCommand : ICommand {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute) {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            execute(parameter);
        }
    }
}
