/*
 * Keeps the configurator's translated interface texts in six static lookup tables, one for each
 * Context value, and returns them by key. Setup fills the tables with German text when given "de"
 * and with English text for any other value, then registers the message box button texts. Fetch
 * reads the table chosen by the context and returns the key itself when that table has no entry. A
 * Fetch made before Setup, or for a key the chosen language leaves out, therefore shows the raw
 * key. The category and description attributes in this namespace call Fetch to turn property
 * metadata keys into displayed text.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Services.ModbusConnect.Configurator.Data
{
    /// <summary>
    /// Static, so every table lives for the whole process and is shared by all callers. Setup only
    /// adds or overwrites entries and never clears a table. If Setup is called a second time,
    /// entries that only the earlier language wrote stay in place.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Table for Context.AttributeCategory. Only the "de" branch writes to it, so after an
        /// English Setup it stays empty and Fetch returns category keys such as "Common" unchanged.
        /// </summary>
        static Dictionary<string, string> _AttributeCategories = new Dictionary<string, string>();
        /// <summary>
        /// Table for Context.AttributeDescription. Both branches write the same keys to it,
        /// including the separate ".Object" variants.
        /// </summary>
        static Dictionary<string, string> _AttributeDescriptions = new Dictionary<string, string>();
        /// <summary>
        /// Table for Context.MessageBox. Several of its texts contain composite-format
        /// placeholders, which Fetch leaves unfilled.
        /// </summary>
        static Dictionary<string, string> _MessageBoxes = new Dictionary<string, string>();
        /// <summary>
        /// Table for Context.Dialog, holding file dialog titles and filters and the evaluation
        /// note.
        /// </summary>
        static Dictionary<string, string> _Dialogs = new Dictionary<string, string>();
        /// <summary>
        /// Table for Context.ErrorProvider, holding validation texts for IP address and object type
        /// input.
        /// </summary>
        static Dictionary<string, string> _ErrorProviders = new Dictionary<string, string>();
        /// <summary>
        /// Table for Context.Status, holding service state texts and the tree view filter pattern.
        /// </summary>
        static Dictionary<string, string> _Statuses = new Dictionary<string, string>();

        /// <summary>
        /// Selects the table that Fetch reads from. An integer cast to this enum outside 0 to 5
        /// matches no case in Fetch and gets the key back unchanged.
        /// </summary>
        public enum Context
        {
            AttributeCategory = 0,
            AttributeDescription = 1,
            MessageBox = 2,
            Dialog = 3,
            ErrorProvider = 4,
            Status = 5
        }


        

        /// <summary>
        /// The switch compares the whole string exactly and with case. Only "de" selects German;
        /// "DE", "de-DE", an empty string and null all fall to the English default branch. Call
        /// this before any attribute text or message is fetched, because entries added later do not
        /// reach text that was already looked up.
        /// </summary>
        public static void Setup(string language)
        {
            switch (language)
            {
                // German branch: sets button captions and then fills all six tables, including the
                // categories.
                case "de":
                    
                    // Only this branch assigns the Yes, No and Cancel captions. The English branch
                    // leaves whatever values MessageBoxManager already holds before Register is
                    // called.
                    MessageBoxManager.Yes = "&Ja";
                    MessageBoxManager.No = "&Nein";
                    MessageBoxManager.Cancel = "&Abbrechen";

                    // These four category keys get a German text only. No other branch writes
                    // category entries.
                    _AttributeCategories["Common"] = "Allgemein";
                    _AttributeCategories["Addressing"] = "Adressierung";
                    _AttributeCategories["Communication"] = "Kommunikation";
                    _AttributeCategories["Formula"] = "Formel";

                    // Every description key written here is written again in the default branch,
                    // so both languages cover the same set of description keys.
                    _AttributeDescriptions["Name"] = "Der Name ist eine frei wählbare Zeichenkette, welche in die Tag-Adressierung durch B-CON einfließt.";
                    _AttributeDescriptions["UseDeviceName"] = "Tag Adressierung in B-CON mit Gerätename (True) oder Geräte-Location (False).";
                    _AttributeDescriptions["UseObjectName"] = "Tag Adressierung in B-CON mit Objektname (True) oder Modbus-Objekttyp und -Adresse (False).";
                    _AttributeDescriptions["Location"] = "IP Adresse oder Hostname des Modbus Slave.";
                    _AttributeDescriptions["Port"] = "Der Standard-Kommunikationsport für Modbus TCP ist 502.";
                    _AttributeDescriptions["PollingInterval"] = "Zeitraum zwischen 2 Geräteabfragen in Millisekunden.";
                    _AttributeDescriptions["UnitId"] = "Zahlwert zur eindeutigen Modbus Geräte-Identifizierung.";
                    _AttributeDescriptions["SwapWords"] = "Drehung der gelesenen Wörter zur Zahlenauswertung (bei 4 Byte Datentypen). Bei WAGO Geräten notwendig.";
                    _AttributeDescriptions["SwapBytes"] = "Drehung der gelesenen Bytes zur Zahlenauswertung (bei 2 und 4 Byte Datentypen).";
                    // Availability and Value both point the user to the communication mode option
                    // and warn that configuration changes are not possible while it is set.
                    _AttributeDescriptions["Availability"] = "Information, ob das Gerät aktuell im Netzwerk erreichbar ist oder nicht. Um den Wert zu aktualisieren, setzen Sie die Option 'Kommunikations-Modus' im Menü 'Extras'. Achtung: Im Kommunikations-Modus sind keine Änderungen an der Konfiguration möglich!";

                    _AttributeDescriptions["ObjectType"] = "Der Objekttyp entscheidet darüber, ob Lese/Schreibzugriffe mit Binärfunktionen oder Registerfunktionen ausgeführt werden.";
                    _AttributeDescriptions["DataType"] = "Der Datentyp entscheidet über die Interpretation und Umwandlung der vom Gerät gelesenen Rohwerte.";
                    _AttributeDescriptions["Address"] = "Modbus Adresse für Lese- und Schreibzugriffe. Sie hängt ab vom Objekttyp und Speicherlayout der verwendeten Hardware.";
                    _AttributeDescriptions["BitPosition"] = "Die Bitposition wirkt sich nur beim Lesen und Schreiben boolescher Datentypen mittels Registerfunktion aus und wird ansonsten ignoriert.";
                    _AttributeDescriptions["ByteOrderFromDevice"] = "Soll die ByteOrder des Gerätes angewendet (True) oder für dieses Objekt eine eigene ByteOrder definiert werden (False)?";
                    // The ".Object" suffix makes these entries separate from "SwapWords" and
                    // "SwapBytes". An object-level property can therefore show text that also
                    // mentions ByteOrderFromDevice, while the device-level entries do not.
                    _AttributeDescriptions["SwapWords.Object"] = "Drehung der gelesenen Wörter zur Zahlenauswertung (bei 4 Byte Datentypen). Bei WAGO Geräten notwendig. Wenn 'ByteOrderFromDevice' auf 'True' gesetzt ist, wird diese Einstellung ignoriert.";
                    _AttributeDescriptions["SwapBytes.Object"] = "Drehung der gelesenen Bytes zur Zahlenauswertung. Wenn 'ByteOrderFromDevice' auf 'True' gesetzt ist, wird diese Einstellung ignoriert.";
                    _AttributeDescriptions["ReadOptimized"] = "Soll das Objekt mit Nachbarwerten zusammen gefasst abgerufen (True) oder explizit einzeln ausgelesen werden (False)?";

                    // FormulaUse, FormulaFactor and FormulaOffset describe the same linear mapping
                    // y = mx + b. For example, a factor of 2 and an offset of 5 turn a raw value
                    // of 10 into 25.
                    _AttributeDescriptions["FormulaUse"] = "Die vom Gerät erhaltenen Werte können vor der Weitergabe an B-CON und/oder beim Schreiben aus B-CON heraus optional durch eine Formel umgerechnet werden.";
                    _AttributeDescriptions["FormulaFactor"] = "Optionaler Faktor m für die Werteberechnung nach der Formel y = mx + b";
                    _AttributeDescriptions["FormulaOffset"] = "Optionaler Offset b für die Werteberechnung. nach der Formel y = mx + b";
                    _AttributeDescriptions["CovIncrement"] = "Bei Werten ungleich 0 werden nur Updates publiziert, wenn die Änderung mindestens so groß wie der eingestellte Wert ist.";
                    _AttributeDescriptions["Value"] = "Aktueller Wert des Objektes. Um den Wert zu aktualisieren, setzen Sie die Option 'Kommunikations-Modus' im Menü 'Extras'. Achtung: Im Kommunikations-Modus sind keine Änderungen an den Objekteigenschaften möglich!";

                    // The message box texts are full prompts. Where a prompt names its answers,
                    // the names have to match the captions the buttons actually show.
                    _MessageBoxes["CouldNotLoadConfig"] = "Die Konfiguration konnte nicht geladen werden. Bitte prüfen Sie, ob der Modbus2B-CON Server-Dienst aktuell ausgeführt wird!";
                    // The bracketed answers Ja, Nein and Abbrechen match the captions set at the
                    // top of this branch, so a change to one needs a matching change to the other.
                    _MessageBoxes["ConfirmConfigSave"] = "Die aktuelle Konfiguration wurde geändert. Wollen Sie die Änderungen jetzt speichern [Ja], die Änderungen verwerfen [Nein] oder das Schließen des Konfigurators [Abbrechen]?";
                    _MessageBoxes["CouldNotSaveConfigA"] = "Der Modbus2B-CON Datendienst wird aktuell nicht ausgeführt, die Änderungen können nicht gespeichert werden. Bitte starten Sie zuerst den Dienst mit dem Menüpunkt 'Extras|Server-Dienst starten'.";
                    _MessageBoxes["CouldNotSaveConfigB"] = "Die Konfiguration konnte nicht gespeichert werden. Bitte prüfen Sie, ob der Modbus2B-CON Server-Dienst aktuell ausgeführt wird!";
                    _MessageBoxes["ConfirmRecoverConfig"] = "Wollen Sie alle Änderungen verwerfen und den letzten Speicherstand wiederherstellen?";
                    _MessageBoxes["ConfirmSaveCSVexport"] = "Bevor die Konfiguration als CSV exportiert werden kann, müssen die aktuellen Änderungen gespeichert werden. Wollen Sie jetzt mit dem Speichern und Export fortfahren?";
                    _MessageBoxes["ConfirmImportCSV"] = "Der Imort einer Konfiguration von CSV ersetzt die aktuelle Konfiguration vollständig. Wollen Sie jetzt mit dem Import fortfahren?";
                    _MessageBoxes["ConfirmChangeMode"] = "Im Kommunikations-Modus können keine Änderungen an der Konfiguration vorgenommen werden. Möchten Sie jetzt in den Editier-Modus wechseln?";
                    _MessageBoxes["ConfirmSaveActivate"] = "Bevor die Konfiguration aktiviert werden kann, müssen die aktuellen Änderungen gespeichert werden. Wollen Sie jetzt mit dem Speichern und der Aktivierung fortfahren?";
                    _MessageBoxes["StopService"] = "Der Modbus Server-Dienst wird gestoppt, bitte warten Sie einen Moment...";
                    _MessageBoxes["StartService"] = "Der Modbus Server-Dienst wird gestartet, bitte warten Sie einen Moment...";
                    _MessageBoxes["RestartService"] = "Der Modbus Server-Dienst wird neu gestartet, bitte warten Sie einen Moment...";
                    // Composite-format text: the caller fills {0}. If the arguments are fewer than
                    // the highest placeholder needs, string.Format throws a FormatException.
                    _MessageBoxes["ConfirmRemoveDevice"] = "Sollen das Gerät '{0}' und dessen Datenpunkte wirklich aus der Konfiguration entfernt werden?";
                    _MessageBoxes["DeviceExistsName"] = "Es ist bereits ein Gerät mit dem Namen '{0}' vorhanden!";
                    // Needs three format arguments, {0}, {1} and {2}, in the order they appear in
                    // the text.
                    _MessageBoxes["DeviceExistsIpUnitId"] = "Es ist bereits ein Gerät mit derselben Kombination aus IP Adresse {0} und Unit ID {1} vorhanden: '{2}'";
                    _MessageBoxes["ObjectExistsName"] = "Es ist bereits ein Objekt mit dem Namen '{0}' vorhanden. Bitte ändern Sie die Einstellungen!";
                    _MessageBoxes["ObjectExistsTypeAddress"] = "Es ist bereits ein Datenobjekt mit gleichem Typ und gleicher Adresse vorhanden. Bitte ändern Sie die Einstellungen!";
                    // Needs two format arguments, {0} and {1}.
                    _MessageBoxes["IdentifierExists"] = "Warnung für Objekt '{0}': die Adresse '{1}' wird bereits verwendet. Dieses und alle weiteren Datenobjekte mit wiederkehrenden Adressen werden nicht importiert!";

                    // Dialog entries hold window titles, filters and one longer note.
                    _Dialogs["TitleExportCsv"] = "Export als CSV";
                    _Dialogs["TitleImportCsv"] = "Import von CSV";
                    // The filter follows the Windows Forms file dialog syntax of display text, a
                    // pipe character, then a wildcard pattern.
                    _Dialogs["FilterCsv"] = "CSV Dateien|*.csv";

                    _Dialogs["TitleImportSym"] = "Symboldatei importieren";
                    _Dialogs["FilterSym"] = "Symboldateien|*.sym";

                    // The text ends in an unfinished phrase with a trailing space. Fetch returns
                    // it exactly as written.
                    _Dialogs["EvalNote"] = "Achtung: der Modbus2B-CON Server wird im Evaluierungsmodus betrieben und stellt die Kommunikation nach einer Ausführungsdauer von 72 Stunden ein.\r\n\r\nDie Kommunikation endet ";

                    // Error provider texts; only InvalidIp contains a placeholder.
                    _ErrorProviders["EmptyIp"] = "IP Adresse darf nicht leer sein!";
                    _ErrorProviders["NoIPv4"] = "Bitte tragen Sie eine IPv4 Adresse in der Form 192.168.0.1 ein!";
                    // {0} is filled by the caller with the rejected input.
                    _ErrorProviders["InvalidIp"] = "'{0}' ist keine gültige IPv4 Adresse!";
                    _ErrorProviders["ObjectType"] = "Bitte wählen Sie einen gültigen Objekttyp aus!";

                    // Status texts; TreeViewFilter is a format pattern and the others are plain
                    // text.
                    _Statuses["ServiceRunning"] = "Modbus2B-CON Server-Dienst wird ausgeführt";
                    _Statuses["ServiceNotRunning"] = "Modbus2B-CON Server-Dienst wird nicht ausgeführt";
                    // Two placeholders. For example, formatting it with "Geräte" and "pump" gives
                    // "Geräte [Filter: 'pump', Löschen mit ESC]".
                    _Statuses["TreeViewFilter"] = "{0} [Filter: '{1}', Löschen mit ESC]";
                    break;

                // English branch, taken for every language value other than "de". It writes the
                // same description, message box, dialog, error provider and status keys as the
                // German branch. It does not touch the category table or the button captions.
                default:

                    // These descriptions use the same keys as the German entries, so Fetch finds a
                    // text for each of them in either language.
                    _AttributeDescriptions["Name"] = "The name is an arbitrary character string that may be used for tag addressing in B-CON.";
                    _AttributeDescriptions["UseDeviceName"] = "Tag addressing in B-CON is based on device name (True) or device location (False).";
                    _AttributeDescriptions["UseObjectName"] = "Tag addressing in B-CON is based on object name (True) or object type and address (False).";
                    _AttributeDescriptions["Location"] = "IP address or host name of Modbus slave.";
                    _AttributeDescriptions["Port"] = "The standard communication port for Modbus TCP is 502.";
                    _AttributeDescriptions["PollingInterval"] = "Time between 2 device data requests in milliseconds.";
                    _AttributeDescriptions["UnitId"] = "Numeric value for unique Modbus device identification.";
                    _AttributeDescriptions["SwapWords"] = "Swap the data words received for numeric evaluation (with 4 byte data types). Necessary with WAGO devices.";
                    _AttributeDescriptions["SwapBytes"] = "Swap the data bytes received for numeric evaluation (with 2 and 4 byte data types).";
                    _AttributeDescriptions["Availability"] = "Information, if the device is currently available on the network or not. To update the value, set the 'Communication mode' option of the 'Extras' menu. Attention: within communication mode, no further changes to the configuration are possible!";

                    _AttributeDescriptions["ObjectType"] = "The object type decides, whether read/write access is executed with binary or with register functions.";
                    _AttributeDescriptions["DataType"] = "The data type determines the interpretation and conversion of the raw data received from the device.";
                    _AttributeDescriptions["Address"] = "Modbus address for read and write access. It depends on the object type and memory layout of the involved hardware.";
                    _AttributeDescriptions["BitPosition"] = "The bit position takes effect only when reading and writing boolean data types with register functions. Otherwise, the setting will be ignored.";
                    _AttributeDescriptions["ByteOrderFromDevice"] = "Should the byte order of the device become applied (True) or is the object specific byte order to be used (False).";
                    _AttributeDescriptions["SwapWords.Object"] = "Swap the data words received for numeric evaluation (with 4 byte data types). Necessary with WAGO devices. When 'ByteOrderFromDevice' is set to 'True', this setting will be ignored.";
                    _AttributeDescriptions["SwapBytes.Object"] = "Swap the data bytes received for numeric evaluation. When 'ByteOrderFromDevice' is set to 'True', this setting will be ignored.";
                    _AttributeDescriptions["ReadOptimized"] = "Should the object become combined with neighbor values when reading (True) or should it be retrieved discrete (False)?";

                    _AttributeDescriptions["FormulaUse"] = "Any value can be converted by using a formula. The optional calculation takes places before handing valus to B-CON and/or before writing to the device.";
                    _AttributeDescriptions["FormulaFactor"] = "Optional factor m for value calculations using the formula y = mx + b";
                    _AttributeDescriptions["FormulaOffset"] = "Optional offset b for value calculations using the formula y = mx + b";
                    _AttributeDescriptions["CovIncrement"] = "Values unequal to 0 do only produce update events when the change amount is equal to or bigger than the value specified here.";
                    _AttributeDescriptions["Value"] = "Current object value. To update the value, set the 'Communication mode' option of the 'Extras' menu. Attention: within communication mode, no further changes to the configuration are possible!";

                    // The English message box texts use the same keys and the same placeholder
                    // numbers as the German ones, so the format arguments a caller passes work for
                    // both languages.
                    _MessageBoxes["CouldNotLoadConfig"] = "The configuration could not be loaded. Please make sure that the Modbus2B-CON service is currently running!";
                    // The bracketed [Yes], [No] and [Cancel] rely on the button captions matching
                    // these words, which this branch does not set itself.
                    _MessageBoxes["ConfirmConfigSave"] = "The configuration has been changed. Do you want to save the changes [Yes], discard them [No], or [Cancel] closing the configurator?";
                    _MessageBoxes["CouldNotSaveConfigA"] = "The Modbus2B-CON service is not running at the moment, the changes could not be saved. Please start the service by using the menu item 'Extras|Start service'.";
                    _MessageBoxes["CouldNotSaveConfigB"] = "The configuration could not be saved. Please make sure that the Modbus2B-CON service is currently running!";
                    _MessageBoxes["ConfirmRecoverConfig"] = "Do you want to reject all changes and recover the last saved configuration state?";
                    _MessageBoxes["ConfirmSaveCSVexport"] = "Before exporting the configuration as CSV, all changes need to be saved. Do you want to proceed saving and exporting now?";
                    _MessageBoxes["ConfirmImportCSV"] = "Importing a configuration from CSV does replace the current configuration completely. Do you want to proceed with the import now?";
                    _MessageBoxes["ConfirmChangeMode"] = "In communication mode, no changes to the configuration can be made. Do you want to change to edit mode now?";
                    _MessageBoxes["ConfirmSaveActivate"] = "Bevore activating the current configuration, any changes need to be saved. Do you want to proceed with saving and activating the configuration now?";
                    _MessageBoxes["StopService"] = "The Modbus data service is about to be stopped, please wait a moment...";
                    _MessageBoxes["StartService"] = "The Modbus data service is about to be started, please wait a moment...";
                    _MessageBoxes["RestartService"] = "The Modbus data service is about to be restarted, please wait a moment...";
                    _MessageBoxes["ConfirmRemoveDevice"] = "Do you want the device '{0}' and all its data points to be removed from the configuration?";
                    _MessageBoxes["DeviceExistsName"] = "A device with name '{0}' does already exist!";
                    // Three format arguments are needed here too, in the same order as in the
                    // German text.
                    _MessageBoxes["DeviceExistsIpUnitId"] = "A device with the same combination of IP address {0} and Unit ID {1} does already exist: '{2}'";
                    _MessageBoxes["ObjectExistsName"] = "An object with name '{0}' does already exist. Please change the settings!";
                    _MessageBoxes["ObjectExistsTypeAddress"] = "A data object with the same address and type does already exist. Please change the settings!";
                    _MessageBoxes["IdentifierExists"] = "Warning for object '{0}': address '{1}' is already in use. This data object and any following objects with recurring addresses will not become imported!";

                    _Dialogs["TitleExportCsv"] = "Export as CSV";
                    _Dialogs["TitleImportCsv"] = "Import from CSV";
                    _Dialogs["FilterCsv"] = "CSV files|*.csv";

                    _Dialogs["TitleImportSym"] = "Import symbol file";
                    _Dialogs["FilterSym"] = "Symbol files|*.sym";

                    // Like the German entry, this text ends in an open phrase with a trailing
                    // space.
                    _Dialogs["EvalNote"] = "Attention: the Modbus2B-CON server is running in evaluation mode and will stop communication after a runtime of 72 hours.\r\n\r\nCommunication ends ";

                    _ErrorProviders["EmptyIp"] = "IP address must not be empty!";
                    _ErrorProviders["NoIPv4"] = "Please specify an IPv4 address formatted like 192.168.0.1!";
                    _ErrorProviders["InvalidIp"] = "'{0}' is not a valid IPv4 address!";
                    _ErrorProviders["ObjectType"] = "Please select a valid object type!";

                    _Statuses["ServiceRunning"] = "Modbus2B-CON server service running";
                    _Statuses["ServiceNotRunning"] = "Modbus2B-CON server service not running";
                    // Same two placeholders as the German pattern; for example, "Devices" and
                    // "pump" give "Devices [Filter: 'pump', delete with ESC]".
                    _Statuses["TreeViewFilter"] = "{0} [Filter: '{1}', delete with ESC]";
                    break;
            }

            // register dialog message box button texts
            MessageBoxManager.Register();
        }


        /// <summary>
        /// Returns the text stored under key in the table chosen by context, or key itself when
        /// that table has no such entry. For example, Fetch(Context.MessageBox, "Missing") returns
        /// "Missing". A null key makes the dictionary lookup throw an ArgumentNullException.
        /// </summary>
        public static string Fetch(Context context, string key)
        {
            // Each case runs a ContainsKey test and then reads the same table, so a missing entry
            // never throws a KeyNotFoundException.
            switch (context)
            {
                case Context.AttributeCategory: 
                    // After an English Setup this table is empty, so for example "Addressing" is
                    // returned as "Addressing".
                    return _AttributeCategories.ContainsKey(key) ? _AttributeCategories[key] : key;

                case Context.AttributeDescription: 
                    return _AttributeDescriptions.ContainsKey(key) ? _AttributeDescriptions[key] : key;

                case Context.MessageBox: 
                    return _MessageBoxes.ContainsKey(key) ? _MessageBoxes[key] : key;

                case Context.Dialog: 
                    return _Dialogs.ContainsKey(key) ? _Dialogs[key] : key;

                case Context.ErrorProvider: 
                    return _ErrorProviders.ContainsKey(key) ? _ErrorProviders[key] : key;

                case Context.Status: 
                    return _Statuses.ContainsKey(key) ? _Statuses[key] : key;

                // Reached only by enum values without a case, and it also returns the key
                // unchanged.
                default: return key;
            }
        }
    }
}
