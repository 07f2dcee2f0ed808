using BrideNex.Core;

internal sealed class ExceptionResponse : ModbusRequest
{
    private OperationResult.eQuality m_eQ;
    private int m_functionCode;

    internal ExceptionResponse(int functionCode, OperationResult.eQuality eQ)
    {
       this.m_eQ = eQ;
       m_functionCode = functionCode;
    }

    /// <summary>
    /// Defaults the quality to BAD_UNEXPECTED_FUNCTION_CODE and leaves the function code at 0.
    /// </summary>
    internal ExceptionResponse()
    {
        this.m_eQ = OperationResult.eQuality.BAD_UNEXPECTED_FUNCTION_CODE;
    }

    internal OperationResult.eQuality GetQuality()
    {
        return this.m_eQ;
    }

    internal void SetQuality(OperationResult.eQuality eQ)
    {
        this.m_eQ = eQ;
    }

    internal int GetFunctionCode()
    {
        return this.m_functionCode;
    }

    internal void SetFunctionCode(int functionCode)
    {
        this.m_functionCode = functionCode;
    }
}
