using BrideNex.Core;
using System;

/// <summary>
/// Result of function 08; ResultDatatype is always BYTE, and responseData stays null until
/// SetResponseData.
/// </summary>
internal sealed class SlaveDiagnosticResult : ModbusResult
{
    private UInt16 subFunction;
    private Byte[] requestData;
    private Byte[] responseData;

    /// <summary>
    /// Leaves subFunction 0, both arrays null and SlaveAddress unset.
    /// </summary>
    internal SlaveDiagnosticResult()
    {
        this.SetFunction(eMBFunction.F08_Diagnostic);
        this.ResultDatatype = eDataType.BYTE;
    }

    internal SlaveDiagnosticResult(DiagnosticRequest request)
    {
        this.SetFunction(eMBFunction.F08_Diagnostic);
        subFunction = request.SubFunction;
        requestData = request.RequestData;
        SlaveAddress = request.SlaveID;
        this.ResultDatatype = eDataType.BYTE;
    }

    internal SlaveDiagnosticResult(SlaveDiagnosticRequest request)
    {
        this.SetFunction(eMBFunction.F08_Diagnostic);
        subFunction = request.GetSubFunction();
        // This is the request's own array from GetData, not a copy, so later changes through
        // either show in both.
        requestData = request.GetData();
        SlaveAddress = request.SlaveID;
        this.ResultDatatype = eDataType.BYTE;
    }

    internal UInt16 GetSubFunction()
    {
        return subFunction;
    }

    internal void SetSubFunction(UInt16 value)
    {
        subFunction = value;
    }

    internal Byte[] GetRequestData()
    {
        return requestData;
    }

    internal void SetRequestData(Byte[] value)
    {
        requestData = value;
    }

    internal Byte[] GetResponseData()
    {
        return responseData;
    }

    internal void SetResponseData(Byte[] value)
    {
        responseData = value;
    }
}
