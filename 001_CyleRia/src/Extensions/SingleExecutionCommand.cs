using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyleRia.Extensions
{
    /// <summary>
    /// ICommand that ignores Execute calls while a previous run is still in progress, so a double
    /// tap does not start the same work twice.
    /// </summary>
    public class SingleExecutionCommand : ICommand
    {
        #region Fields

        // Task to execute (task version)
        private readonly Func<object, Task> _task;

        // Task to execute (non-task version)
        private readonly Action _func;

        // ICommand.CanExecute condition
        private bool _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="SingleExecutionCommand"/> class.
        /// </summary>
        /// <param name="task">Task to execute</param>
        public SingleExecutionCommand(Func<Task> task)
        {
            // Wraps the parameterless task so both task constructors share one delegate; the
            // command parameter is discarded.
            _task = async obj => await task();
            _canExecute = true;
        }

        public SingleExecutionCommand(Action func)
        {
            _func = func;

            _canExecute = true;
        }

        public SingleExecutionCommand(Func<object, Task> task)
        {
            _task = task;
            _canExecute = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether command can be executed.
        /// </summary>
        /// <param name="parameter">Command parameter, not used</param>
        /// <returns><see langword="true"/> if command can be executed, <see langword="false"/> otherwise</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        public async void Execute(object parameter)
        {
            // A call made while an earlier task is still being awaited returns here without
            // running anything.
            if (_canExecute == false)
                return;

            // Cleared before the await so re-entrant calls during the await are rejected. Each
            // constructor sets only one of _task or _func, and _task is checked first.
            _canExecute = false;

            try
            {
                if (_task != null)
                    await _task(parameter);
                else if (_func != null)
                    _func();
            }
            finally
            {
                // Restored only after the task completes or throws; CanExecute reports false for
                // the whole run.
                _canExecute = true;
            }
        }

        #endregion

        /// <summary>
        /// Required by ICommand; the guard works through the early return in Execute rather than
        /// through this event.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }

    /// <summary>
    /// Typed-parameter version of the same guard. The parameter is cast to T, so a parameter of
    /// another type throws, as does null when T is a value type.
    /// </summary>
    public class SingleExecutionCommand<T> : ICommand
    {
        #region Fields

        // Task to execute (task version)
        private readonly Func<T, Task> _task;

        // Task to execute (non-task version)
        private readonly Action<T> _func;

        // ICommand.CanExecute condition
        private bool _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="SingleExecutionCommand"/> class.
        /// </summary>
        /// <param name="task">Task to execute</param>
        public SingleExecutionCommand(Func<T, Task> task)
        {
            _task = task;
            _canExecute = true;
        }

        public SingleExecutionCommand(Action<T> func)
        {
            _func = func;

            _canExecute = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether command can be executed.
        /// </summary>
        /// <param name="parameter">Command parameter, not used</param>
        /// <returns><see langword="true"/> if command can be executed, <see langword="false"/> otherwise</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        public async void Execute(object parameter)
        {
            if (_canExecute == false)
                return;

            _canExecute = false;

            try
            {
                if (_task != null)
                    await _task((T)parameter);
                else if (_func != null)
                    _func((T)parameter);
            }
            finally
            {
                _canExecute = true;
            }
        }

        #endregion

        public event EventHandler CanExecuteChanged;
    }
}
