using System;
using System.Diagnostics;

/// <summary>
/// Stoppuhr, die beim Erzeugen startet und beim Dispose anhält.
/// </summary>
internal sealed class ScopedTimer : Stopwatch, IDisposable
{
    internal ScopedTimer()
    {
        // Timing starts at construction, so a using block measures exactly its own scope.
        Start();
    }

    public void Dispose()
    {
        Stop();
    }
}
