using System;
using System.Windows.Input;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Command
{
    /// <summary>
    /// Command that runs an action, while an optional check allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        /// <summary>
        /// Makes a command that runs the action, while the check, if any, allows it.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// True when there is no check, or the check allows the parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Raised when the command's state changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises CanExecuteChanged.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action with the parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
