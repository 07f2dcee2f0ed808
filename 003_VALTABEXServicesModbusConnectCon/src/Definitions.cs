namespace VALTABEX.Services.ModbusConnect.Configurator {
    using System;

    /// <summary>
    /// Konfigurationsengine Event Delegate
    /// </summary>
    /// <param name="sender">Absendendes Objekt</param>
    /// <param name="e">Event Parameter</param>
    public delegate void ConfigurationEngineEvent(object sender, ConfigurationEngineEventArgs e);

    /// <summary>
    /// Element aus einem PLC Datensatz auslesen
    /// </summary>
    public enum SymbolElement { Name = 0, DataType = 1, Segment = 2, Offset = 3, Size = 4, Access = 5, Bitflags = 6 };

    /// <summary>
    /// This contract matches the Enabled property that EnableItem sets on the items it is given.
    /// </summary>
    public interface IEnabled {
        bool Enabled { get; set; }
    }
}
