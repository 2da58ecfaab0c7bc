/*
 * An ICommand that awaits an async delegate. It refuses to execute again while a previous call is
 * still running. CanExecuteChanged is routed through WPF's CommandManager, and flipping
 * IsExecuting asks WPF to requery every bound command.
 */
using System.Windows.Input;

namespace CynoRa.ViewModels.Common;

public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<object?, Task> _execute;
    private readonly Predicate<object?>? _canExecute;
    /// <summary>
    /// True from just before the delegate starts until it finishes or throws.
    /// </summary>
    private bool _isExecuting;

    public bool IsExecuting
    {
        get => _isExecuting;
        private set
        {
            _isExecuting = value;
            RaiseCanExecuteChanged();
        }
    }

    public AsyncRelayCommand(Func<object?, Task> execute, Predicate<object?>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        : this(_ => execute(), _ => canExecute == null || canExecute())
    { }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// A running execution disables the command whatever the predicate says.
    /// </summary>
    public bool CanExecute(object? parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

    public async Task ExecuteAsync(object? parameter = null)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        IsExecuting = true;
        try
        {
            await _execute(parameter);
        }
        finally
        {
            // This runs even if the delegate throws, so the command becomes usable again.
            IsExecuting = false;
        }
    }

    /// <summary>
    /// This is async void because ICommand.Execute returns void. An exception from the delegate is
    /// not caught here.
    /// </summary>
    public async void Execute(object? parameter)
    {
        await ExecuteAsync(parameter);
    }

    public void RaiseCanExecuteChanged()
    {
        CommandManager.InvalidateRequerySuggested();
    }
}
