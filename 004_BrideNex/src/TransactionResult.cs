using System;
using System.Collections.Generic;
using BrideNex.Core;

/// <summary>
/// A class for the log messages of a distinct Modbus operation
/// </summary>
/// <seealso cref="LogEntry" />
internal sealed class TransactionResult
{
    /// <summary>
    /// For internal use only!
    /// </summary>
    private int mLockHelper = -2;
    /// <summary>
    /// The empty buffer.
    /// </summary>
    internal byte[] emptyBuffer = new byte[] { };
    /// <summary>
    /// The log entries.
    /// </summary>
    internal List<LogEntry> logEntries = new List<LogEntry> { };
    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionResult"/> class.
    /// </summary>
    public TransactionResult()
    { }

    /// <summary>
    /// For internal use only!
    /// </summary>
    /// <returns>System.Int32.</returns>
    internal int GetIndex()
    {
        return mLockHelper;
    }
    /// <summary>
    /// For internal use only!
    /// </summary>
    /// <param name="v">The v.</param>
    internal void SetIndex(int v)
    {
        // No locking or range check; the caller fixes the meaning of the stored index.
        mLockHelper = v;
    }
}
