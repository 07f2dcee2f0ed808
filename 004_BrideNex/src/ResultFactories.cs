using System.Diagnostics.CodeAnalysis;
using BrideNex.Core;

/// <summary>
/// Factories creating the results of the current Modbus operations
/// </summary>
internal sealed class ResultFactories
{
    /// <summary>
    /// Creates the result of the read/write register request
    /// </summary>
    internal sealed class ReadWriteRegisterResultFactory
    {
        /// <summary>
        /// Creates the result of the request 'ReadWriteRegister'
        /// </summary>
        /// <param name="o">The <see cref="BrideNex.Core.ReadWriteRegisterRequest"/> instance containing the event data.</param>
        /// <param name="p">The register mode.</param>
        /// <returns></returns>
        internal static ReadWriteRegisterResult Create(ReadWriteRegisterRequest o , eRegisterMode p)
        {
            ReadWriteRegisterResult readwriteregisterresult = new ReadWriteRegisterResult(o);

            // The log entry is stamped with local time, not UTC.
            readwriteregisterresult.Diagnostics.Add(new LogEntry(System.DateTime.Now, 
                                         "Singlewrite then multiread has been executed",
                                         o.ToString(), eLogLevel.Information));

            // The request's text is stored as the error detail even though the operation is
            // reported as executed.
            readwriteregisterresult.SetErrorDetail(o.ToString());

            // Data type and quantity are copied from the request so the result can decode its
            // registers without the request.
            readwriteregisterresult.SetDatatype(o.Target_Datatype);

            readwriteregisterresult.SetResultQuantity(o.Quantity);

            // The register mode is given by the caller because the request does not supply it
            // here.
            readwriteregisterresult.SetRegisterMode(p);

            return readwriteregisterresult;
        }
    }

    internal sealed class SlaveDiagnosticResultFactory
    {
        /// <summary>
        /// Creates the result of the slave's diagnostic request (function 08)
        /// </summary>
        internal static SlaveDiagnosticResult Create(SlaveDiagnosticRequest o)
        {
            SlaveDiagnosticResult diagnosticresult = new SlaveDiagnosticResult(o);

            diagnosticresult.Diagnostics.Add(new LogEntry(System.DateTime.Now,
                                         "Diagnostic request has been executed",
                                         o.ToString(), eLogLevel.Information));

            diagnosticresult.SetErrorDetail(o.ToString());

            return diagnosticresult;
        }
    }

    /// <summary>
    /// Creates the result of the report server id request
    /// </summary>
    internal sealed class ReportServerIdResultFactory
    {
        /// <summary>
        /// Contains the request 'IdentifyServer'
        /// </summary>
        /// <param name="o">The <see cref="BrideNex.Core.OperationRequest"/> instance containing the event data.</param>
        /// <returns></returns>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Ausstehend>")]
        internal static ReportServerIDResult Create(OperationRequest o)
        {
            ReportServerIDResult reportserveridresult = new ReportServerIDResult(o);

            // The message names function 0x11, which matches the user function factory's 17
            // (0x11).
            reportserveridresult.Diagnostics.Add(new LogEntry(System.DateTime.Now, 
                                      "Report the slaveid of the server will be done by Modbus function 0x11",
                                      o.ToString(), eLogLevel.Information));

            reportserveridresult.SetErrorDetail(o.ToString());

            return reportserveridresult;
        }
    }

    /// <summary>
    /// Creates the result of the user function request
    /// </summary>
    internal sealed class UserFunctionResultFactory
    {
        /// <summary>
        /// Identifies the server return 17.
        /// </summary>
        /// <param name="o">The <see cref="BrideNex.Core.OperationRequest"/> instance containing the event data.</param>
        /// <returns></returns>
        internal static UserFunctionResult Create(OperationRequest o) 
        {
            // Only a log entry and the error detail are set; no data type, quantity or register
            // mode.
            UserFunctionResult userfunctionresult = new UserFunctionResult(o);

            userfunctionresult.Diagnostics.Add(new LogEntry(System.DateTime.Now, 
                                                "User function 17 (0x11) has been initiated",
                                                o.ToString(), BrideNex.Core.eLogLevel.Information));
            userfunctionresult.SetErrorDetail(o.ToString());

            return userfunctionresult;
        }
    }

    /// <summary>
    /// Creates the result of the write request
    /// </summary>
    internal sealed class WriteResultFactory
    {
        /// <summary>
        /// Creates the result of the request 'WriteRegister'
        /// </summary>
        /// <param name="o">The <see cref="BrideNex.Core.WriteRequest"/> instance containing the event data.</param>
        /// <param name="p">The register mode.</param>
        /// <returns></returns>
        internal static WriteResult Create(WriteRequest o , eRegisterMode p)
        {
            WriteResult writeresult = new WriteResult(o);

            writeresult.Diagnostics.Add(new LogEntry(System.DateTime.Now, 
                                                  "Write operation has been executed", o.ToString(), 
                                         eLogLevel.Information));

            // The request's text again serves as error detail on success.
            writeresult.SetErrorDetail(o.ToString());

            writeresult.SetDatatype(o.Target_Datatype);

            writeresult.SetResultQuantity(o.Quantity);

            // Register mode, data type and quantity together fix how the written value is
            // interpreted.
            writeresult.SetRegisterMode(p);

            return writeresult;
        }
    }

    internal sealed class ReadResultFactory
    {
        /// <summary>
        /// Creates the result of the read request
        /// </summary>
        internal static ReadResult Create(ReadRequest o, eRegisterMode p)
        {
            ReadResult readresult = new ReadResult(o);

            readresult.Diagnostics.Add(new LogEntry(System.DateTime.Now,
                                         "Read operation has been executed", o.ToString(),
                                         eLogLevel.Information));

            readresult.SetErrorDetail(o.ToString());

            readresult.SetRegisterMode(p);

            return readresult;
        }
    }
}
