using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyriLio.Helpers;

/// <summary>
/// A command that cannot run again while a run is in flight, so a double tap runs it once.
/// CanExecuteChanged is raised when a run starts and when it ends.
/// </summary>
public class CanExecuteCommand : ICommand
{
    private readonly Func<object, Task> _execute;
    private bool _isRunning;

    public CanExecuteCommand(Action execute) : this(_ => { execute(); return Task.CompletedTask; })
    {
    }

    public CanExecuteCommand(Func<Task> execute) : this(_ => execute())
    {
    }

    public CanExecuteCommand(Func<object, Task> execute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => !_isRunning;

    /// <summary>
    /// A run that finishes synchronously (any Action) ends here and rethrows its exception to the
    /// caller; an async run keeps CanExecute false until its task completes.
    /// </summary>
    public void Execute(object parameter)
    {
        if (_isRunning)
            return;

        SetIsRunning(true);
        Task run;
        try
        {
            run = _execute(parameter);
        }
        catch
        {
            SetIsRunning(false);
            throw;
        }

        if (run.IsCompleted)
        {
            SetIsRunning(false);
            run.GetAwaiter().GetResult();
        }
        else
        {
            AwaitRun(run);
        }
    }

    private async void AwaitRun(Task run)
    {
        try
        {
            await run;
        }
        finally
        {
            SetIsRunning(false);
        }
    }

    private void SetIsRunning(bool isRunning)
    {
        _isRunning = isRunning;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// CanExecuteCommand with a typed parameter; a parameter of another type is passed as default(T).
/// </summary>
public class CanExecuteCommand<T> : CanExecuteCommand
{
    public CanExecuteCommand(Action<T> execute) : base(parameter => { execute(parameter is T value ? value : default); return Task.CompletedTask; })
    {
    }
}
