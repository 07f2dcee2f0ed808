using BrideNex.Core;

/// <summary>
/// A modbus result holding an integer value.
/// </summary>
/// <seealso cref="BrideNex.Core.ModbusResult" />
internal sealed class IntegerResult : ModbusResult
{
    /// <summary>
    /// The value
    /// </summary>
    private int mValue;
    /// <summary>
    /// Initializes a new instance of the <see cref="IntegerResult"/> class.
    /// </summary>
    /// <param name="n">The value</param>
    /// <param name="q">The quality</param>
    internal IntegerResult(int n, OperationResult.eQuality q) : base()
    {
        // Quality is set before the value; the base constructor runs first.
        SetQuality(q);
        mValue = n;
    }
    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <returns>int.</returns>
    internal int GetValue()
    {
        return mValue;
    }
    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="v">The value</param>
    internal void SetValue(int v)
    {
        mValue = v;
    }
}
