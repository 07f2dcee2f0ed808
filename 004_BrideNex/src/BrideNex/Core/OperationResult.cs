using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;

namespace BrideNex.Core
{
    /// <summary>
    /// A class containining information on the results from an operation running on a PLC or any other (Modbus TCP) Server device.
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// Definition of potential quality messages for operations, including GOOD, BAD, UNDEFINED and Modbus error codes.
        /// </summary>
        public enum eQuality
        {
            /// <summary>
            /// Internal use
            /// </summary>
            UNDEFINED = -9999,
            /// <summary>
            /// According to Original Modbus Specification indicates, that a Server receives a function code not contained in the list of supported functions.
            /// </summary>
            BAD_MB_ERROR_01_ILLEGAL_FUNCTION = 1,
            /// <summary>Modbus Error Code; According to Original Modbus Specification indicates, that an incorrect address has been used in the request.</summary>
            BAD_MB_ERROR_02_ILLEGAL_DATA_ADDRESS = 2,
            /// <summary>Modbus Error Code; According to Original Modbus Specification indicates, that an Server receives incorrect data in the request.</summary>
            BAD_MB_ERROR_03_ILLEGAL_DATA_VALUE = 3,
            /// <summary>Modbus Error Code</summary>
            BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE = 4,
            BAD_MB_ERROR_05_ACKNOWLEDGE = 5,
            BAD_MB_ERROR_06_SERVER_DEVICE_BUSY = 6,
            BAD_MB_ERROR_08_MEMORY_PARITY_ERROR = 8,
            BAD_MB_ERROR_0A_GATEWAY_PATH_UNAVAILABLE = 10,
            BAD_MB_ERROR_0B_GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND = 11,
            /// <summary>
            /// GOOD is 0, positive values match Modbus exception codes, and negative values are
            /// library-side failures.
            /// </summary>
            GOOD = 0,
            BAD = -1,
            BAD_UNKNOWN_ERROR = -2,
            BAD_UNEXPECTED_FUNCTION_CODE = -3,
            BAD_TIMEOUT = -4,
            BAD_CANNOT_CONNECT_TO_DEVICE = -5,
            BAD_CANNOT_OPEN_SERIAL_PORT = -6,
            BAD_NO_REQUEST_DATA_IN_CALL = -7,
            BAD_DEVICE_IS_NOT_CONNECTED = -8,
            BAD_LICENSE_ERROR = -9,
            BAD_OPERATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE = -10,
            BAD_NO_DATA_IN_ANSWER_AVAILABLE = -11,
            BAD_WRONG_BUS_IDENTIFIER_IN_ANSWER = -12,
            BAD_WRONG_FUNCTIONCODE_IN_ANSWER = -13,
            BAD_WRONG_TRANSACTIONID_IN_ANSWER = -14,
            BAD_WRONG_PROTOKOLLID_IN_ANSWER = -15,
            BAD_WRONG_QUANTITY_IN_ANSWER = -16,
            BAD_USERFUNCTION_NOT_AVAILABLE_WITH_CONNECTIONTYPE_RTU = -17,
            BAD_INVALID_DATA_IN_RESPONSE = -18,
            BAD_INVALID_CHECKSUM_IN_ANSWER = -19,
            BAD_ILLEGAL_32BIT_WRITE_OPERATION = -20

        }

        /// <summary>Internal Member</summary>
        private Exception innerException;

        /// <summary>Internal Member</summary>
        internal DiagnosticLog Diagnostics = new DiagnosticLog();

        /// <summary>Internal Member</summary>
        internal int SlaveAddress = 1;

        /// <summary>Internal Member</summary>
        internal string ErrorDetail = string.Empty;

        /// <summary>Internal Member</summary>
        internal string senderName = string.Empty;

        /// <summary>Internal Member</summary>
        private ComponentResourceManager resourceManager = new ComponentResourceManager(typeof(OperationResult));

        /// <summary>Internal Member</summary>
        private string message = string.Empty;

        /// <summary>Internal Member</summary>
        private int lastCode = -1;

        /// <summary>
        /// Field containing the Quality of an operation
        /// </summary>
        internal eQuality CurrentQuality = eQuality.UNDEFINED;


        /// <summary>Default constructor</summary>
        public OperationResult()
        {
        }

        /// <summary>This methods returns the Diagnostic Log in form of a collection of LogEntry objects.</summary>
        public List<LogEntry> GetDiagnosticLog()
        {
            return this.Diagnostics.GetEntries();
        }
        /// <summary>This methods writes the Diagnostic Log to a file.</summary>
        public void GetDiagnosticLog(string FileNameWithPath)
        {
            StringBuilder builder;
            // The file is created or overwritten. Writer and stream are disposed on leaving, so an
            // exception before Close does not leave the file handle open.
            using System.IO.FileStream stream = System.IO.File.Create(FileNameWithPath);
            using BinaryWriter writer = new BinaryWriter(stream);

            builder = new StringBuilder();
            foreach (LogEntry entry in this.Diagnostics.GetEntries())
            {
                builder.Append(entry.ToString());
                builder.Append(System.Environment.NewLine);
            }
            // Encodes as ASCII, so any non-ASCII character in the log is written as '?'. The text
            // is written as raw bytes with no length prefix.
            writer.Write(System.Text.Encoding.ASCII.GetBytes(builder.ToString().Replace("LogEntryType._buffer", String.Empty).Replace("LogEntryType._string", String.Empty)));
            writer.Close();
            stream.Close();

        }

        /// <summary>This methods returns the Diagnostic Log in form of a string.</summary>
        public string GetDiagnosticLogString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (LogEntry entry in this.Diagnostics.GetEntries())
            {
                builder.Append(entry.ToString());
                builder.Append(System.Environment.NewLine);
            }
            return builder.ToString();
        }

        /// <summary>The CLass Operation Result provides further details in the Message property of an object querieing this property.</summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // With error detail present the text starts with " for " and leaves out the type name.
            if (!string.IsNullOrEmpty(this.ErrorDetail))
            {
                builder.Append(" for ");
                builder.Append(this.CurrentQuality.ToString());
                builder.Append(" using ");
                builder.Append(this.ErrorDetail);
            }
            else
            {
                builder.Append(this.GetType().ToString());
            }
            return builder.ToString();
        }

        /// <summary>Unit- (for TCP) or Slave- (for RTU or ASCII) ID used in the operation</summary>
        public int SlaveID
        {
            get
            {
                return this.SlaveAddress;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetSlaveAddress(int value)
        {
            this.SlaveAddress = value;
        }
        /// <summary>Internal Method</summary>
        internal void SetQuality(eQuality value)
        {
            this.CurrentQuality = value;
        }
        /// <summary>Performance value with regard to the performance characteristics of this operation.</summary>
        public eQuality Quality
        {
            get
            {
                return this.CurrentQuality;
            }
        }

        /// <summary>Exception which caused a failed operation.</summary>
        public System.Exception InnerException
        {
            get
            {
                return this.innerException;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetInnerException(System.Exception value)
        {
            // Only the first exception is kept, so the original cause is not replaced by later
            // failures.
            if (this.innerException == null)
            {
                this.innerException = value;
            }
        }

        /// <summary>Detailed diagnostic text in case of a failed operation.</summary>
        public string Message
        {
            get
            {
                // With no message set, the quality name is used instead, so this never returns
                // empty.
                if ((this.message != null) && ((this.message != string.Empty)))
                {
                    return this.message;
                }
                else
                {
                    return this.CurrentQuality.ToString();
                }
            }
        }

        /// <summary>Internal Method</summary>
        internal void SetMessage(string value)
        {
            this.message = value;
        }

        /// <summary>Internal Method</summary>
        internal int GetLastCode()
        {
            return this.lastCode;
        }

        /// <summary>Internal Method</summary>
        [DebuggerNonUserCode()]
        internal void SetQualityAndLog(eQuality quality)
        {
            // The numeric code is recorded even when the quality does not change.
            this.lastCode = (int)quality;
            // Logs only on a change of quality, so repeating the same quality adds no log entry.
            if (this.CurrentQuality != quality)
            {
                this.Diagnostics.AddEntry(new LogEntry(System.DateTime.Now, this.GetType().Name + ", " + this.senderName, "Result of Operation: " + quality.ToString(), eLogLevel.Information));
            }
            this.CurrentQuality = quality;
            try
            {
                // Looks up localized text by the enum name. A missing resource gives null rather
                // than an exception; the catch falls back to the text for BAD.
                this.message = resourceManager.GetString(this.CurrentQuality.ToString());
            }
            catch
            {
                this.message = resourceManager.GetString(OperationResult.eQuality.BAD.ToString());
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetErrorDetail(string value)
        {
            this.ErrorDetail = value;
        }
        /// <summary>Internal Method</summary>
        [DebuggerNonUserCode()]
        internal void SetQualityFromCode(int code)
        {
            this.lastCode = code;
            eQuality quality;
            // Codes not defined in eQuality, such as an unlisted Modbus exception 7, become BAD
            // and keep the raw number in the message.
            if (Enum.IsDefined(typeof(eQuality), code))
            {
                quality = (OperationResult.eQuality)Enum.ToObject(typeof(OperationResult.eQuality), code);
            }
            else
            {
                quality = OperationResult.eQuality.BAD;
            }
            if (this.CurrentQuality != quality)
            {
                this.Diagnostics.AddEntry(new LogEntry(System.DateTime.Now, this.GetType().Name, "Result of Operation: " + quality.ToString(), eLogLevel.Information));
            }
            this.CurrentQuality = quality;
            try
            {
                if (this.CurrentQuality == OperationResult.eQuality.BAD)
                {
                    // For BAD the code number is appended, e.g. code 7 gives the BAD text followed
                    // by "7 [Modbus]".
                    this.message = resourceManager.GetString(this.CurrentQuality.ToString()) + code + " [Modbus]";
                }
                else
                {
                    this.message = resourceManager.GetString(this.CurrentQuality.ToString());
                }
            }
            catch
            {
                this.message = resourceManager.GetString(OperationResult.eQuality.BAD.ToString()) + code + " [Modbus]";

            }
        }
    }
}
