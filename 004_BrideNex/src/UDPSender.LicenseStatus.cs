internal sealed partial class LicenseValidator
{
    /// <summary>
    /// Kind of licence found by ValidateLicense; 0 means none was found.
    /// </summary>
    internal enum LicenseStatus
    {
        None = 0,
        Coil,
        DiscreteInput,
        HoldingRegister,
        InputRegister,
        MicrosoftACE
    }
}
