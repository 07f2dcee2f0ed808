using System.Collections.Generic;

namespace BrideNex.Core
{
    /// <summary>
    /// The log entries collected while an operation ran; every result carries one.
    /// </summary>
    internal sealed class DiagnosticLog : List<LogEntry>
    {
        /// <summary>Returns the entries as a new list.</summary>
        internal List<LogEntry> GetEntries()
        {
            return new List<LogEntry>(this);
        }

        /// <summary>Adds an entry.</summary>
        internal void AddEntry(LogEntry entry)
        {
            this.Add(entry);
        }

        /// <summary>Adds an entry.</summary>
        internal void addLogEntry(LogEntry entry)
        {
            this.Add(entry);
        }
    }
}
