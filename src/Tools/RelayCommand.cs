namespace RtmsApp.Tools
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Command that always can execute and hands its parameter, cast to T, to the action. A XAML
    /// CommandParameter must therefore already be of type T (for an enum, use x:Static).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }

    /// <summary>
    /// Command that starts an asynchronous action; Execute returns at the first await of the action.
    /// </summary>
    public class RelayCommandAsync<T> : ICommand
    {
        private readonly Func<T, Task> _execute;

        public RelayCommandAsync(Func<T, Task> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await _execute((T)parameter);
    }
}
