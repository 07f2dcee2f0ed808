/// <summary>
/// Contracts for opening device sessions, reading their payload, and releasing or resetting them.
/// </summary>
internal interface ISessionFactory
{
    IDeviceSession OpenSession();
}

internal interface IResettable
{
    void Reset();
}

internal interface IDeviceSession
{
    bool IsOpen();
    object GetPayload();
    void Release();
}
