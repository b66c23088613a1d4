/*
 * Forwards each diagnostic event to a callback only while an Activity is current. It swallows any
 * exception the callback throws, so a failure stays out of the code that emitted the event.
 */
using System.Diagnostics;
namespace Aras.Telemetry.SqlClient;

#pragma warning disable CA1031

internal sealed class DiagnosticSourceListener(Action<string, object> onEventWritten) : IObserver<KeyValuePair<string, object>>
{
    private readonly Action<string, object> _onEventWritten = onEventWritten ?? throw new ArgumentNullException(nameof(onEventWritten));

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    public void OnNext(KeyValuePair<string, object> value)
    {
        if (Activity.Current == null)        {
            return;
        }

        try
        {
            _onEventWritten.Invoke(value.Key, value.Value);
        }
        catch (Exception)
        {
        }
    }
}
