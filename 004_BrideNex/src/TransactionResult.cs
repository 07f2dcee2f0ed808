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
    /// The quality code: 0 (GOOD) on success, otherwise the eQuality value of the error.
    /// </summary>
    private int mQualityCode = (int)OperationResult.eQuality.BAD_UNKNOWN_ERROR;
    /// <summary>
    /// The received frame.
    /// </summary>
    internal byte[] receivedFrame = new byte[] { };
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
    /// Gets the quality code.
    /// </summary>
    /// <returns>System.Int32.</returns>
    internal int GetQualityCode()
    {
        return mQualityCode;
    }
    /// <summary>
    /// Sets the quality code.
    /// </summary>
    /// <param name="v">The quality code.</param>
    internal void SetQualityCode(int v)
    {
        // No locking or range check; the caller fixes the meaning of the stored code.
        mQualityCode = v;
    }
}
