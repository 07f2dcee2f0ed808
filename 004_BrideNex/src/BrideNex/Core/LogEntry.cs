using System;
using System.Text;

namespace BrideNex.Core
{
    /// <summary>
    /// A class containing information about results of events which may occur during operations, e.g. Connecting or Disconnection from a device.
    /// If one uses the event OnDiagnosticEntry available with the Class PLCcommModbus_TCP, he will obtain, among other
    /// things, an object of type LogEntry with a timestamp indicating the time at which this event has occured.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    public class LogEntry : EventArgs
    {

        /// <summary>
        /// The kind chosen by the constructor decides whether ToString appends the hex dump held in
        /// mMessage.
        /// </summary>
        private enum LogContentKind : byte
        {
            _string = 0,
            _buffer = 1
        }
        private LogContentKind logType;
        private DateTime mCreated;
        private string mText;
        private string mMessage;
        private string mObject;
        private eLogLevel mLevel;

        /// <summary> A timestamp indicating the time at which the event has occured</summary>
        public DateTime getTimeStamp() { return mCreated; }

        /// <summary> Type of the object which has created this entry (e.g. BelbeVikMB16_TCP, Request, etc.</summary>
        public string getSender() { return mObject; }

        /// <summary>
        /// A text providing information about the event
        /// </summary>
        public string getText() { return mMessage == null ? mText : mText + ", " + mMessage; }

        /// <summary>
        /// Tyoe of the LogEntry object.
        /// Based on the configuration of an esisting instance of BrideNexTCP in this DLL released for the AdvancedLogging, it is possible that not all messages are logged and, hence, shown in the diagnostic log.
        /// The settings are controlled by the Member DiagnosticLevel of BrideNexTCP
        /// </summary>
        public eLogLevel getLogLevel() { return mLevel; }

        /// <summary>Internal Constructor</summary>
        private LogEntry()
        {
        }
        /// <summary>Internal Constructor</summary>
        internal LogEntry(DateTime created, string sender, string text, eLogLevel level)
        {
            // Text-only entries leave mMessage null, so getText returns the text alone.
            mLevel = level;
            mCreated = created;
            mText = text;
            mObject = sender;
            logType = LogContentKind._string;
        }
        /// <summary>Internal Constructor</summary>
        internal LogEntry(DateTime created, string sender, string text, byte[] data, eLogLevel level)
        {
            mLevel = level;
            mCreated = created;
            mText = text;
            mObject = sender;
            logType = LogContentKind._buffer;


            // Each byte becomes "0x" plus uppercase hex without zero padding and a trailing space,
            // e.g. {0x0A, 0xFF} gives "0xA 0xFF ". A null data array throws here.
            StringBuilder builder = new StringBuilder();
            foreach (byte item in data)
            {
                builder.Append("0x");
                builder.Append(item.ToString("X"));
                builder.Append(' ');
            }
            mMessage = builder.ToString();
        }
        /// <summary>Internal Method</summary>
        public override string ToString()
        {
            // Both kinds start with timestamp, level and sender; only the buffer kind adds the hex
            // dump. The default branch is reached only if logType holds a value outside the enum.
            switch (logType)
            {
                case LogContentKind._string:
                    // DateTime.ToString uses the current culture, so the timestamp format differs
                    // between machines.
                    return mCreated.ToString() + ", " + mLevel.ToString() + ", " + mObject + ", " + mText;

                case LogContentKind._buffer:
                    return mCreated.ToString() + ", " + mLevel.ToString() + ", " + mObject + ", " + mText + ", " + mMessage;

                default:
                    return mCreated.ToString() + ", " + mLevel.ToString() + ", " + mText;

            }
        }
    }

}
