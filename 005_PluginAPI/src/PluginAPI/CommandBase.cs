/*
 * ICommand for WPF bindings that wraps either a parameterless action or one that takes a
 * parameter, plus an optional condition. Each constructor fills one action field, and Execute
 * chooses by which field is set and whether a parameter was given.
 */
using System;
using System.Windows.Input;

namespace PluginAPI
{
    public class CommandBase : ICommand
    {
        private readonly Action<object> _commandpara;

        private readonly Action _command;
        private readonly Func<bool> _canExecute;


 
        public CommandBase(Action command, Func<bool> canExecute = null)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }
            _canExecute = canExecute;
            _command = command;
        }

        public CommandBase(Action<object> commandpara, Func<bool> canExecute = null)
        {
            if (commandpara == null)
            {
                throw new ArgumentNullException();
            }
            _canExecute = canExecute;
            _commandpara = commandpara;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is ignored, and a missing condition means the command is always
            // enabled.
            return _canExecute == null || _canExecute();
           
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers attach to CommandManager.RequerySuggested, so WPF asks CanExecute again
            // whenever it suggests a requery, for example after input or focus changes.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            // A non-null parameter goes to the parameter-taking action. With null, the
            // parameterless action runs, or else the parameter-taking one receives null.
            if (parameter != null && _commandpara != null)
            {
                _commandpara( parameter);
            }
            else
            {
                if (_command != null)
                {
                    _command();
                }
                else if (_commandpara != null)
                {
                    _commandpara(null);
                }
            }
                                 
        }
    }
}
