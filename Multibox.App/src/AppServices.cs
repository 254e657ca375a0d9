/*
 * The app's shared services: the loaded config, the busy orchestrator, and a way back onto the UI
 * thread for work that finishes elsewhere.
 */
using Microsoft.UI.Dispatching;

namespace Multibox.App;

internal static class AppServices
{
    private static DispatcherQueue? _uiQueue;

    public static AppConfig Config { get; private set; } = new();

    public static OperationOrchestrator Orchestrator { get; } = new();

    /// <summary>Called once on the UI thread at launch.</summary>
    public static void Initialize(AppConfig config)
    {
        Config = config;
        _uiQueue = DispatcherQueue.GetForCurrentThread();
    }

    /// <summary>Runs at once when already on the UI thread, else queues it there.</summary>
    public static void RunOnUiThread(Action action)
    {
        if (_uiQueue is null || _uiQueue.HasThreadAccess)
            action();
        else
            _uiQueue.TryEnqueue(() => action());
    }
}
