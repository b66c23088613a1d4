/*
 * Subscribes to DiagnosticListener.AllListeners once Subscribe is called. For each listener the
 * filter accepts, it subscribes a DiagnosticSourceListener that passes events to the callback, and
 * it keeps that subscription in a list. Dispose ends the all-listeners subscription first, then
 * every per-listener subscription.
 */
using System.Diagnostics;

namespace Aras.Telemetry.SqlClient;

/// <summary>
/// Watches every DiagnosticListener in the process and hands the events of those that pass the
/// filter to the callback, through a DiagnosticSourceListener each.
/// </summary>
internal sealed class DiagnosticSourceSubscriber(Action<string, object> onEventWritten, Func<DiagnosticListener, bool> isEnabledFilter)
    : IObserver<DiagnosticListener>, IDisposable
{
    private readonly List<IDisposable> _listenerSubscriptions = new();
    private IDisposable? _allSourcesSubscription;
    private bool _disposed;

    public void Subscribe()
    {
        // ??= makes a second Subscribe call a no-op, so the process-wide observable is never
        // subscribed twice.
        _allSourcesSubscription ??= DiagnosticListener.AllListeners.Subscribe(this);
    }

    public void OnNext(DiagnosticListener value)
    {
        // After Dispose, listeners that appear late are ignored, so no subscription is left
        // undisposed.
        if (!_disposed && isEnabledFilter(value))
        {
            var subscription = value.Subscribe(new DiagnosticSourceListener(onEventWritten));
            // The lock keeps the list consistent when OnNext and Dispose run at the same time.
            lock (_listenerSubscriptions)
            {
                _listenerSubscriptions.Add(subscription);
            }
        }
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _allSourcesSubscription?.Dispose();
        lock (_listenerSubscriptions)
        {
            _listenerSubscriptions.ForEach(subscription => subscription.Dispose());
            _listenerSubscriptions.Clear();
        }
    }
}
