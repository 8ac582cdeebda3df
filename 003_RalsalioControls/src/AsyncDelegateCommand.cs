/*
 * Runs an Action<T> as a WPF command on a BackgroundWorker, passing the Execute parameter through
 * to the action. The constructor wires the DoWork and completion handlers. CanExecute returns
 * false during a run. Completion sends the outcome to the completed or the error callback and then
 * triggers a command requery.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;

namespace Ralsalio.Controls
{
    public class AsyncDelegateCommand<T> : ICommand
    {
        private Func<bool> _canExecute;
        private BackgroundWorker _worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public AsyncDelegateCommand(Action<T> action, Func<bool> canExecute = null, Action<object> completed = null, Action<Exception> error = null)
        {
            _worker.DoWork += (s, e) =>
            {
                CommandManager.InvalidateRequerySuggested();
                // The Execute parameter comes back as e.Argument and is cast to T, so a value of
                // another type makes the cast throw inside DoWork, and that exception reaches the
                // error callback.
                action((T)e.Argument);
            };
            _worker.RunWorkerCompleted += (s, e) =>
            {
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
            _worker.RunWorkerAsync(parameter);
        }
    }
}
