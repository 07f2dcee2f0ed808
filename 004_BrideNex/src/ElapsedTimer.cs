using System;
using System.Diagnostics;

/// <summary>
/// Stoppuhr, die beim Erzeugen startet und beim Dispose anhält.
/// </summary>
internal sealed class ElapsedTimer : Stopwatch, IDisposable
{
    internal ElapsedTimer()
    {
        // Timing starts at construction, so a using block measures exactly its own scope.
        Start();
    }

    public void Dispose()
    {
        Stop();
    }
}
