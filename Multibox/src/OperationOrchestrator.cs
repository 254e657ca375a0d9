/*
 * Tracks whether a long operation is running, so the UI can show busy and lock its inputs.
 * RunAsync marks the app busy for the length of one operation; Changed is raised on each
 * busy/idle change, from the thread that caused it.
 */
namespace Multibox;

public sealed class OperationOrchestrator
{
    private int _running;

    public event Action? Changed;

    public bool IsBusy => Volatile.Read(ref _running) > 0;

    /// <summary>
    /// Overlapping operations keep the app busy until the last one ends; it ends idle whether the
    /// operation completes or throws, and the exception reaches the caller.
    /// </summary>
    public async Task RunAsync(Func<Task> operation)
    {
        if (Interlocked.Increment(ref _running) == 1)
            Changed?.Invoke();
        try
        {
            await operation();
        }
        finally
        {
            if (Interlocked.Decrement(ref _running) == 0)
                Changed?.Invoke();
        }
    }
}
