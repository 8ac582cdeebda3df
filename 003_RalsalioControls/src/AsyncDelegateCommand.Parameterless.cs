/*
 * Wraps a parameterless action as a WPF command that runs it on a BackgroundWorker, away from the
 * calling thread. The constructor wires the worker's handlers once. Execute starts a run, and
 * CanExecute reports false while the worker is busy. On completion, either the completed or the
 * error callback runs, and then WPF is asked to requery command states.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;

namespace Ralsalio.Controls
{
    public class AsyncDelegateCommand : ICommand
    {
        private Func<bool> _canExecute;
        private BackgroundWorker _worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public AsyncDelegateCommand(Action action, Func<bool> canExecute = null, Action<object> completed = null, Action<Exception> error = null)
        {
            _worker.DoWork += (s, e) =>
            {
                CommandManager.InvalidateRequerySuggested();
                action();
            };
            _worker.RunWorkerCompleted += (s, e) =>
            {
                // An exception thrown by the action arrives here as e.Error, so at most one of
                // completed and error runs per execution.
                if (completed != null && e.Error == null)
                    completed(e.Result);
                if (error != null && e.Error != null)
                    error(e.Error);
                CommandManager.InvalidateRequerySuggested();
            };

            _canExecute = canExecute;
        }

        public void Cancel()
        {
            if (_worker.IsBusy)
                _worker.CancelAsync();
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute != null)
                return !_worker.IsBusy && _canExecute();

            return !_worker.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The parameter becomes the worker argument, which the parameterless action ignores;
            // BackgroundWorker throws if a run is already busy, the state CanExecute reports as
            // false.
            _worker.RunWorkerAsync(parameter);
        }
    }
}
