namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    using System.ComponentModel;

    /// <summary>
    /// Verfügbarkeit des Gerätes
    /// </summary>
    public enum DeviceAvailability { Unknown = 0, Available = 1, Unavailable = 2 };
}
