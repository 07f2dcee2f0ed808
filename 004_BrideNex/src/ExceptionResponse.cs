using BrideNex.Core;

internal sealed class ExceptionResponse : ModbusRequest
{
    private OperationResult.eQuality m_eQ;
    private int m_details;

    internal ExceptionResponse(int details, OperationResult.eQuality eQ)
    {
       this.m_eQ = eQ;
       m_details = details;
    }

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

    internal int GetExceptionCode()
    {
        return this.m_details;
    }

    internal void SetExceptionCode(int details)
    {
        this.m_details = details;
    }
}
