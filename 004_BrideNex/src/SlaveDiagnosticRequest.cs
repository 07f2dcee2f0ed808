using System;
using BrideNex.Core;

/// <summary>
/// A derived class of <see cref="ModbusRequest"/>. This class represents Modbus function request -
/// diagnostics (See "Modbus Application Protocol V1.1b3", chapter 6.8)
/// </summary>
/// <seealso cref="BrideNex.Core.ModbusRequest" />
internal sealed class SlaveDiagnosticRequest : ModbusRequest
{
    /// <summary>
    /// The diagnostic function
    /// </summary>
    private UInt16 diagnosticfunction;
    /// <summary>
    /// The request data
    /// </summary>
    private byte[] mReq_Data = default(byte[]);

    /// <summary>
    /// Initializes a new instance of the <see cref="SlaveDiagnosticRequest"/> class.
    /// </summary>
    internal SlaveDiagnosticRequest() : base()
    {
        SetFunction(eMBFunction.F08_Diagnostic);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SlaveDiagnosticRequest"/> class.
    /// </summary>
    /// <param name="id">The identifier</param>
    /// <param name="df">The df.</param>
    /// <param name="rqd">The rqd.</param>
    internal SlaveDiagnosticRequest(int id, UInt16 df, byte[] rqd) : base()
    {
        SetFunction(eMBFunction.F08_Diagnostic);
        diagnosticfunction = df;
        mSlaveID = id;
        if (rqd != null)
        {
            // An array of two or more bytes is kept by reference and only its first two bytes are
            // rewritten with themselves; shorter input is padded to two bytes with zeros.
            mReq_Data = rqd.Length >= 2 ? rqd : new byte[2];
            // Here rqd is never null, so only the length checks decide; a one-byte array gives {
            // rqd[0], 0 }.
            mReq_Data[0] = (rqd is null || rqd.Length == 0 ? (byte)0 : rqd[0]);
            mReq_Data[1] = (rqd is null || rqd.Length < 2 ? (byte)0 : rqd[1]);
        }
        else mReq_Data = new byte[2];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SlaveDiagnosticRequest"/> class.
    /// </summary>
    /// <param name="id">The identifier</param>
    /// <param name="df">The df</param>
    internal SlaveDiagnosticRequest(int id, UInt16 df) : base()
    {
        SetFunction(eMBFunction.F08_Diagnostic);
        diagnosticfunction = df;
        // Both constructors that take a sub-function leave at least two data bytes.
        mReq_Data = new byte[2];
        mSlaveID = id;
    }
    /// <summary>
    /// A string that represents this instance.
    /// </summary>
    /// <returns>A string that represents this instance.</returns>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("Diagnostic request: Function ");
        // Sub-function 10 prints as "0A"; values above 0xFF print with more digits.
        sb.Append(diagnosticfunction.ToString("X2"));
        sb.Append(" at slaveid ");
        sb.Append(SlaveID.ToString());
        // The text is used as a format string, so a brace in it would make String.Format throw.
        return String.Format(System.Globalization.CultureInfo.InvariantCulture, sb.ToString());

    }

    /// <summary>
    /// Gets the Diagnostic function.
    /// </summary>
    /// <returns>UInt16.</returns>
    internal UInt16 GetSubFunction()
    {
        return diagnosticfunction;
    }
    /// <summary>
    /// Sets the Diagnostic function.
    /// </summary>
    /// <param name="v">The v.</param>
    internal void SetSubFunction(UInt16 v)
    {
        diagnosticfunction = v;
    }
    /// <summary>
    /// Gets the array holding the request data.
    /// </summary>
    /// <returns>byte[].</returns>
    internal byte[] GetData()
    {
        return mReq_Data;
    }
    /// <summary>
    /// Sets the array holding the request data.
    /// </summary>
    /// <param name="v">The byte array</param>
    internal void SetData(byte[] v)
    {
        // No length check here, so SetData can leave fewer than two bytes or null.
        mReq_Data = v;
    }

}
