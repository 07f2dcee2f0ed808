/*
 * Acts as an HTTP JSON client for a Modbus data access server. Start settles the server address
 * and HTTP port, builds the base URL, probes readiness and starts a five-second timer that keeps
 * ServerAvailable current. Each public call names its remote method after itself through
 * reflection and goes through doRequestResponseExchange. That method builds a RequestCarrier,
 * posts it with getContentFromConnector to the base URL plus method name plus ".json", and unwraps
 * the result's Value object into a ValueWrapper. Exchanges other than ServerIsReady are refused
 * while ServerAvailable is false, so Start must run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using VALTABEX.Project.Extensions.Connectivity.Clients;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Storage;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using JsonNetWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValueWrapper = JsonNetWrapper.ValueWrapper;

namespace VALTABEX.Project.Extensions.ModbusConnectClient
{
  /// <summary>
  /// Each instance keeps one base URL and one availability timer. Stop disables and drops the
  /// timer, and a later Start creates a new one.
  /// </summary>
  public class Controller : ControllerBase
  {
    private string _ServerUrlBase = string.Empty;
    /// <summary>
    /// Prepended to the caller's parameters in each exchange, or sent alone when a method passes no
    /// parameters and is not listed in _ZeroParameterMethods.
    /// </summary>
    private object[] _Identification = new object[] { "ModbusConnectClient", string.Empty };
    /// <summary>
    /// Methods listed here send an empty parameter array instead of the identification when called
    /// without parameters.
    /// </summary>
    private string[] _ZeroParameterMethods = new string[] { "GetConfiguration" };
    private object[] _ZeroParameters = new object[] { };
    /// <summary>
    /// Created on the first Start and set to null by Stop; the elapsed handler checks for null to
    /// tell that a stop has happened.
    /// </summary>
    private System.Timers.Timer _AvailabilityTimer = null;

    public Controller(ExtensionSettings settings)
    {
      Settings = settings;
    }

    public ExtensionSettings Settings { get; private set; }

    /// <summary>
    /// Returns the result of the first readiness probe. Any exception is logged and yields false,
    /// and if it happens before the timer block, no polling starts.
    /// </summary>
    public bool Start()
    {
      bool result = false;
      try
      {
        // HttpPort comes from settings, is overridden by a positive value in the shared memory
        // mapping, and then by a positive port fetched from the server.
        int mmfValue = 0;
        try
        {
          // If the mapping is missing or cannot be read, the empty catch swallows the error and
          // HttpPort keeps its configured value.
          using (var mmf = MemoryMappedFile.OpenExisting(@"Global\VALTABEX.ModbusConnect.HttpPort", MemoryMappedFileRights.Read))
          {
            using (var va = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
            {
              // Reads a 4-byte int at offset 0; zero or a negative value is ignored.
              va.Read(0, out mmfValue);
              if (mmfValue > 0) Settings.HttpPort = mmfValue;
            }
          }
        }
        catch { }

        if (Settings.UseDPNetworkIni)
        {
          DirectoryInfo assemblyFolder = new DirectoryInfo(Extension.AssemblyFolder);
          // The ini file is looked up two folders above the assembly folder. Its Modbus keys
          // replace the server location and port, and absent keys default to the current settings.
          // A non-numeric port throws, which the outer catch logs, and Start returns false.
          IniFile hmiIni = new IniFile(Path.Combine(assemblyFolder.Parent.Parent.FullName, "DPNetwork.ini"));

          if (hmiIni.Exists)
          {
            Settings.ServerLocation = hmiIni.ReadValue("Modbus", "ModbusServerIP", Settings.ServerLocation);
            Settings.B2ValtabexPort = Convert.ToInt32(hmiIni.ReadValue("Modbus", "ModbusPort", Settings.B2ValtabexPort.ToString()));
          }
        }

        // The server is asked for its HTTP port on the B2Valtabex port; only a positive answer
        // replaces HttpPort.
        int httpPortValue = fetchHttpPortFromServer(Settings.ServerLocation, Settings.B2ValtabexPort, true);
        if (httpPortValue > 0)
        {
          Settings.HttpPort = httpPortValue;
        }

        _ServerUrlBase = string.Format(@"http://{0}:{1}/{2}/post/", Settings.ServerLocation, Settings.HttpPort, Settings.VirtualPath);
        // ServerIsReady runs before ServerAvailable is set. This works because the exchange
        // exempts that method from the availability check.
        result = ServerIsReady();
        ServerAvailable = result;

        // Reusing the existing timer on a repeated Start keeps the handler from being attached
        // twice.
        if (_AvailabilityTimer == null)
        {
          _AvailabilityTimer = new System.Timers.Timer(5000);
          _AvailabilityTimer.Elapsed += _AvailabilityTimer_Elapsed;
        }
        _AvailabilityTimer.Enabled = true;
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }

    public bool Stop()
    {
      bool result = false;
      try
      {
        // Clearing the flag first makes every exchange except ServerIsReady throw from this point
        // on.
        ServerAvailable = false;
        if (_AvailabilityTimer != null)
        {
          _AvailabilityTimer.Enabled = false;
          _AvailabilityTimer.Elapsed -= _AvailabilityTimer_Elapsed;
          // The timer handler checks this null to avoid restoring the flag or re-enabling itself
          // after Stop.
          _AvailabilityTimer = null;
        }
        result = true;
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }

    #region b2bcon communication
    /// <summary>
    /// Sends a GET when postData is null or empty, and otherwise a POST with the JSON body.
    /// Failures are logged and return an empty string, which the caller treats as no response.
    /// </summary>
    private string getContentFromConnector(string url, string postData)
    {
      string result = string.Empty;

      try
      {
        using (WebClient wc = new WebClient())
        {
          wc.Headers[HttpRequestHeader.ContentType] = "application/json;charset=UTF-8";
          wc.Encoding = Encoding.UTF8;
          // With no proxy set, the request goes straight to the server instead of through a system
          // proxy.
          wc.Proxy = null;
          result = string.IsNullOrEmpty(postData) ? wc.DownloadString(url) : wc.UploadString(url, postData);
        }
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
      }

      return result;
    }
    #endregion

    #region RequestResponseClient
    /// <summary>
    /// While unavailable, any method other than ServerIsReady gets an ApplicationException. That
    /// throw sits outside the try, so it reaches the caller; later failures are logged and a fresh
    /// ValueWrapper is returned.
    /// </summary>
    private ValueWrapper doRequestResponseExchange(string methodName, object[] parameters)
    {
      if (!methodName.Equals("ServerIsReady") && !ServerAvailable)
      {
        throw new ApplicationException("The Modbus2B-CON server is not available.");
      }

      ValueWrapper result = new ValueWrapper();

      try
      {
        #region RequestContent
        // With null parameters, zero-parameter methods send an empty array and others send the
        // identification alone. If the first element is a carrier ValueWrapper, the parameters go
        // unchanged without identification. Otherwise the identification is followed by the
        // parameters, e.g. { path } becomes { "ModbusConnectClient", "", path }.
        object[] parameterList = null;
        if (parameters == null)
        {
          parameterList = _ZeroParameterMethods.Contains(methodName) ? _ZeroParameters : _Identification;
        }
        else if (parameters[0] is VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier.ValueWrapper)
        {
          parameterList = parameters;
        }
        else
        {
          parameterList = new object[_Identification.Length + parameters.Length];
          _Identification.CopyTo(parameterList, 0);
          parameters.CopyTo(parameterList, _Identification.Length);
        }

        IBasicSerializer serializer = new BasicJsonSerializer();
        RequestCarrier requestCarrier = new RequestCarrier();
        requestCarrier.Method.Name = methodName;
        requestCarrier.Method.Parameters = parameterList;

        string serverUrl = string.Format("{0}{1}.json", _ServerUrlBase, methodName);
        string requestContent = serializer.SerializeRequest(requestCarrier);
        #endregion

        string responseContent = getContentFromConnector(serverUrl, requestContent);
        if (!string.IsNullOrEmpty(responseContent))
        {
          ResponseCarrier responseCarrier = serializer.DeserializeResponse(responseContent);
          // The response result must be a JSON object with a Value member, whose text is
          // deserialized into the JsonNetWrapper ValueWrapper. Any other shape throws, and the
          // catch below logs it.
          string jsonResult = ((JObject)responseCarrier.Method.Result).Value<JObject>(@"Value").ToString();
          result = JsonConvert.DeserializeObject<ValueWrapper>(jsonResult);
        }
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
      }

      return result;
    }

    private ValueWrapper doRequestResponseExchange(string methodName)
    {
      return doRequestResponseExchange(methodName, null);
    }
    #endregion

    /// <summary>
    /// The timer is disabled during the probe so slow checks do not overlap. The finally block
    /// re-enables it unless Stop has set the field to null.
    /// </summary>
    private void _AvailabilityTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      try
      {
        _AvailabilityTimer.Enabled = false;
        bool ready = ServerIsReady();
        // A Stop during the check has cleared the flag, which stays cleared.
        if (_AvailabilityTimer != null)
        {
          ServerAvailable = ready;
        }
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
      }
      finally
      {
        if (_AvailabilityTimer != null)
        {
          _AvailabilityTimer.Enabled = true;
        }
      }
    }

    #region Interacting methods
    /// <summary>
    /// Returns true only when the server answers with BoolValues[0][0] set to true; an empty
    /// response or any exception gives false.
    /// </summary>
    public bool ServerIsReady()
    {
      bool result;

      try
      {
        ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name);
        result = (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
        result = false;
      }

      return result;
    }

    public bool ActivateConfiguration(string configurationFilePath)
    {
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name, new object[] { configurationFilePath });
      return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
    }

    public byte[] ReadConfigurationFile(string configurationFilePath)
    {
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name, new object[] { configurationFilePath });
      byte[] allBytes = new byte[] { };

      // When the flag is false or BoolValues is absent, the method returns an empty array, not
      // null.
      if ((wrapper.BoolValues != null) && wrapper.BoolValues[0][0])
      {
        // Each int is cast to a byte, which keeps only its low 8 bits, e.g. 300 becomes 44.
        allBytes = wrapper.IntValues[0].Select(i => (byte)(i)).ToArray();
      }

      return allBytes;
    }

    public bool WriteConfigurationFile(string configurationFilePath, byte[] allBytes)
    {
      // Bytes are sent as ints from 0 to 255, the same form ReadConfigurationFile casts back.
      int[] allBytesAsInt = allBytes.Select(b => (int)(b)).ToArray();
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name, new object[] { configurationFilePath, allBytesAsInt });
      return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
    }

    public string[] ListTemplateFiles(string rootFolder, string searchPattern)
    {
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name, new object[] { rootFolder, searchPattern });
      // On success returns the first string array; otherwise returns an empty array.
      return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0] ? wrapper.StringValues[0] : new string[] { };
    }

    public bool UpdateEssentialsFromConfigurator(string serializedEssentials)
    {
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name, new object[] { serializedEssentials });
      return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
    }

    public string[] GetEvalInfo()
    {
      ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name);
      // Returns two strings: "1" or "0" from the flag, then the first text value.
      string evalInfo = wrapper.BoolValues[0][0] ? @"1" : @"0";
      string evalText = wrapper.StringValues[0][0];
      return new string[] { evalInfo, evalText };
    }
    #endregion

    #region Services
    /// <summary>
    /// Unlike the configuration calls, the service calls catch the unavailability exception and
    /// return false.
    /// </summary>
    public bool StopService()
    {
      try
      {
        ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name);
        return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
        return false;
      }
    }

    public bool StartService()
    {
      try
      {
        ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name);
        return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
        return false;
      }
    }

    public bool RestartServer()
    {
      try
      {
        ValueWrapper wrapper = doRequestResponseExchange(MethodBase.GetCurrentMethod().Name);
        return (wrapper.BoolValues != null) && wrapper.BoolValues[0][0];
      }
      catch (Exception ex)
      {
        string debugPrefix = string.Format(@"[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
        return false;
      }
    }
    #endregion
  }
}
