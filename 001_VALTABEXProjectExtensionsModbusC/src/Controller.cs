/*
 * Runs the Modbus extension's HTTP front end. A Controller built from ExtensionSettings owns a
 * ModbusConnector, a LogicPost instance, a B2ValtabexAdapter and four SimpleWebServer listeners
 * that share one port and differ only by URL prefix. Start must follow construction: on first use
 * it picks a port and saves it, publishes the port in a named shared-memory block, starts the
 * listeners and the adapter on thread-pool threads, and loads the device configuration file.
 * Requests under the virtual path are served as static resources, under post/ as JSON method
 * calls, under get/ as query-string method calls and under debug/ as debug pages; the last three
 * call LogicPost methods by name. Stop tears everything down and raises the process-wide Stopping
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Web;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using VALTABEX.Project.Extensions.ModbusConnect.Logic;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Repository;
using System.Diagnostics;

namespace VALTABEX.Project.Extensions.ModbusConnect
{
    /// <summary>
    /// Every handler reads VirtualPath, Settings and _Logic, so Start has to have run before
    /// requests can be answered meaningfully; after Stop, DataConnector is null and Start on the
    /// same instance returns false, so a new Controller is needed.
    /// </summary>
    public class Controller : IController
    {
        #region constructor and sharing
        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// It takes some initial parameters regarding the environment and sets up the
        /// embedded resource cache as well as the localized resource caching folder.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Controller(ExtensionSettings settings)
        {
            // set the configured cache instance
            if (settings != null)
            {
                // Only with real settings is file-system caching switched off; with null settings
                // the cache keeps its own default.
                _ResourceCache.FileSystemCaching = false;

                // A path starting with ".\" is taken as relative to this assembly's folder, e.g.
                // ".\web" with the assembly in C:\app\bin becomes C:\app\bin\web; any other path
                // is used unchanged.
                string path = settings.LocalResourcePath;
                if (path.StartsWith(@".\"))
                {
                    // EscapedCodeBase gives a file URI, so a folder containing spaces appears as
                    // %20 and is unescaped on the next line before it is combined.
                    Uri info = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
                    string dir = Uri.UnescapeDataString(Path.GetDirectoryName(info.AbsolutePath));
                    path = Path.Combine(dir, path.Remove(0, 2));
                }

                // Goes through the VirtualPath setter, so the stored value is already normalized
                // to a leading and trailing slash.
                this.VirtualPath = settings.VirtualPath;
                this.LocalResourcePath = path;
                this.Settings = settings;
                this.DataConnector = new ModbusConnector(settings);
            }
            else
            {
                // Settings and DataConnector stay null on this branch, so Start will report false.
                LocalResourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Gets the stopping flag
        /// </summary>
        public static bool Stopping { get; private set; }

        /// <summary>
        /// Gets the stopping flag
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is stopping; otherwise, <c>false</c>.
        /// </value>
        public bool IsStopping
        {
            // Reads the static flag, so every Controller in the process reports the same value.
            get { return Stopping; }
        }
        #endregion

        #region fields and properties
        /// <summary>
        /// The four listeners all use Settings.HttpPort and are told apart only by their prefixes:
        /// VirtualPath, then VirtualPath plus post/, get/ and debug/.
        /// </summary>
        private SimpleWebServer _WebServerStatic;
        private SimpleWebServer _WebServerPost;
        private SimpleWebServer _WebServerGet;
        private SimpleWebServer _WebServerDebug;

        /// <summary>
        /// 32 &lt;&lt; 20 is 33,554,432 bytes.
        /// </summary>
        private readonly ResourceCache _ResourceCache = new ResourceCache(32 << 20); // 32 MB

        /// <summary>
        /// One caller is shared by the post, get and debug handlers, which may run on different
        /// listener threads.
        /// </summary>
        private MethodCaller _MethodCaller = new MethodCaller();

        private string _VirtualPath = string.Empty;

        /// <summary>
        /// Gets or sets the virtual path.
        /// </summary>
        public string VirtualPath
        {
            get
            {
                return _VirtualPath;
            }
            // Splitting on '/' and dropping empty entries collapses duplicate slashes, e.g.
            // "app//modbus" gives "/app/modbus/" and an empty string gives "/"; a null value
            // throws in Split.
            set
            {
                // build a reduced and normalized virtual path
                string normalized = "/";
                string[] elements = value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string oneElement in elements)
                {
                    normalized += oneElement + "/";
                }

                _VirtualPath = normalized;
            }
        }

        /// <summary>
        /// Created in Start; the handlers invoke methods on this object by name, and _LogicType is
        /// its runtime type, used by the get handler to look methods up.
        /// </summary>
        private Logic.LogicPost _Logic = null;
        private Type _LogicType = null;

        /// <summary>
        /// Gets or sets the local resource path.
        /// </summary>
        public string LocalResourcePath
        {
            get
            {
                return _ResourceCache.LocalResourcePath;
            }
            set
            {
                _ResourceCache.LocalResourcePath = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is listening for HTTP requests.
        /// Will return true if any of the four HTTP web servers are listening.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is listening; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            get
            {
                // A server that was never created or was already stopped counts as not listening,
                // so one listening server is enough for true.
                bool running = false;
                running |= _WebServerStatic == null ? false : _WebServerStatic.IsListening;
                running |= _WebServerPost == null ? false : _WebServerPost.IsListening;
                running |= _WebServerGet == null ? false : _WebServerGet.IsListening;
                running |= _WebServerDebug == null ? false : _WebServerDebug.IsListening;

                return running;
            }
        }

        private B2ValtabexAdapter _B2Valtabex = null;
        /// <summary>
        /// Created as soon as the Controller is constructed; CreateNew throws if a block with this
        /// name already exists, so a second Controller cannot be built until Stop has disposed this
        /// one. Only the first 4 bytes are written, holding the port as an int.
        /// </summary>
        private MemoryMappedFile _MemoryFile = MemoryMappedFile.CreateNew("Global\\VALTABEX.ModbusConnect.HttpPort", 32L, MemoryMappedFileAccess.ReadWrite);

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        public ExtensionSettings Settings { get; private set; }

        /// <summary>
        /// Gets the device data connector instance.
        /// </summary>
        public ModbusConnector DataConnector { get; private set; }
        #endregion

        #region methods
        /// <summary>
        /// Runs the HTTP server.
        /// </summary>
        public bool Start()
        {
            // With no connector the method can only return false, because nothing later sets
            // success to true.
            bool success = DataConnector != null;
            Stopping = false; // an earlier instance in this process may have stopped
            try
            {
                // The logic object is created anew on each Start, and the adapter created below
                // receives this same instance.
                _Logic = new LogicPost(DataConnector, this.Settings);
                _LogicType = _Logic.GetType();

                // on the first time start (port not configured, so search a free one)
                if (Settings.HttpPort == 0)
                {
                    // Ports are probed from 80 upward; when 200 is also busy, httpPort reaches 201
                    // and the exception ends Start with false, so at most 121 ports are tried.
                    int httpPort = 80;
                    while (! SimpleWebServer.HttpListenerPortAvailable(httpPort))
                    {
                        httpPort++;
                        if (httpPort > 200)
                        {
                            throw new ApplicationException(
                                    "No free HTTP port found, Controller instance cannot be started. Maybe the host application does not have sufficient security privileges for starting HTTP services?");
                        }
                    }

                    // Saving the port means later starts skip the search and reuse it, and the
                    // shared-memory block is written only on this first-search path.
                    Settings.HttpPort = httpPort;
                    Settings.SaveToFile();

                    // announce found port at an interprocess shared memory location
                    using (MemoryMappedViewAccessor memoryWriter = _MemoryFile.CreateViewAccessor())
                    {
                        // Offset 0 holds the port, so another process opening the same name can
                        // read it back as an int.
                        memoryWriter.Write(0L, httpPort);
                        memoryWriter.Flush();
                    }
                }

                // Each listener is created only while its field is null, so calling Start again
                // does not open a second listener on the same prefix.
                if (_WebServerStatic == null)
                {
                    _WebServerStatic = new SimpleWebServer(
                                            Settings.HttpPort,
                                            this.VirtualPath, 
                                            this.OnHandleEmbeddedContentDelivery);

                    // Start is queued rather than called, so this method returns without waiting
                    // for the listener to come up, and IsRunning may still be false right
                    // afterwards.
                    System.Threading.ThreadPool.QueueUserWorkItem(_WebServerStatic.Start);
                }

                if (_WebServerPost == null)
                {
                    _WebServerPost = new SimpleWebServer(
                                            Settings.HttpPort,
                                            this.VirtualPath + "post/",
                                            this.OnHandlePostRequest);

                    System.Threading.ThreadPool.QueueUserWorkItem(_WebServerPost.Start);
                }

                if (_WebServerGet == null)
                {
                    _WebServerGet = new SimpleWebServer(
                                            Settings.HttpPort,
                                            this.VirtualPath + "get/",
                                            this.OnHandleGetRequest);

                    System.Threading.ThreadPool.QueueUserWorkItem(_WebServerGet.Start);
                }

                if (_WebServerDebug == null)
                {
                    _WebServerDebug = new SimpleWebServer(
                                            Settings.HttpPort,
                                            this.VirtualPath + "debug/",
                                            this.OnHandleDebugRequest);

                    System.Threading.ThreadPool.QueueUserWorkItem(_WebServerDebug.Start);
                }

                
                if (_B2Valtabex == null)
                {
                    // convert possibly NIC connection Guid into current IP
                    Guid nicGuid = new Guid();
                    string localIp = string.Empty;
                    // The setting holds either a literal IP or a network connection Guid; only a
                    // Guid triggers the lookup in the connector's NIC table.
                    if (Guid.TryParse(Settings.B2ValtabexLocalIp, out nicGuid))
                    {
                        // only for a guid, a nic connection object is expected
                        Func<string[], bool> matchesNic = (string[] oneNic) => (oneNic[0] == nicGuid.ToString("B").ToUpper());
                        // Rows are matched on column 0 against the Guid in brace format and upper
                        // case, e.g. "{0A1B...}", and column 2 of each matching row is taken as
                        // the IP.
                        IEnumerable<string> nicIps = this.DataConnector.getNicInfo(true).StringValues.Where(matchesNic).Select((oneNic) => { return (oneNic[2]); });
                        // With no matching NIC this is null, and the adapter is built with that
                        // value.
                        localIp = nicIps.FirstOrDefault();
                    }
                    else
                    {
                        localIp = Settings.B2ValtabexLocalIp;
                    }

                    // The same adapter becomes the connector's default distributor for values,
                    // events and information, and it is handed the logic object before its Start
                    // is queued.
                    _B2Valtabex = new B2ValtabexAdapter(localIp, Settings.B2ValtabexLocalPort, 500, Settings.UseJsonCompression);
                    _B2Valtabex.Logic = this._Logic;
                    this.DataConnector.DefaultValueDistributor = _B2Valtabex;
                    this.DataConnector.DefaultEventDistributor = _B2Valtabex;
                    this.DataConnector.DefaultInformationDistributor = _B2Valtabex;

                    System.Threading.ThreadPool.QueueUserWorkItem(_B2Valtabex.Start);
                }

                // select storage filepath based on availability of common app data folder (fallback is the assembly directory)
                string commonPath = Tools.GetCommonDataFolder("Modbus2B-CON");
                // Example: with no common data folder the file is Modbus2B-CON.cfg in the assembly
                // directory.
                string pathFilename = string.IsNullOrEmpty(commonPath) ?
                                         Path.Combine(Tools.AssemblyDirectory, "Modbus2B-CON.cfg") :
                                         Path.Combine(commonPath, "Modbus2B-CON.cfg");

                // take preference of storage format from settings
                if (Settings.StorageFormat == "bin")
                {
                    // The binary form keeps the full name and appends to it, giving
                    // Modbus2B-CON.cfg.bin.
                    pathFilename += ".bin";
                }

                // The configuration is loaded after the listeners and adapter are queued, so early
                // requests may reach a connector that is not configured yet.
                DataConnector.loadConfiguration(string.Empty, string.Empty, pathFilename);
            }
            catch (Exception ex)
            {
                // Every failure in Start is logged with the method name in brackets, e.g. "[Start]
                // message", and turned into a false result.
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Stops the HTTP server.
        /// </summary>
        public bool Stop()
        {
            // Raised before anything is torn down, so code that checks Stopping sees it while the
            // resources below are still being released.
            Stopping = true;

            bool success = true;

            try
            {
                // The connector is cleaned up first, before the adapter that distributes its
                // values and the listeners that call into it; all steps share one try, so an
                // exception skips every later step.
                if (this.DataConnector != null)
                {
                    this.DataConnector.CleanUp();
                    this.DataConnector = null;
                }
                if (_B2Valtabex != null)
                {
                    _B2Valtabex.Stop();
                    _B2Valtabex = null;
                }
                if (_WebServerStatic != null)
                {
                    _WebServerStatic.Stop();
                    _WebServerStatic = null;
                }
                if (_WebServerPost != null)
                {
                    _WebServerPost.Stop();
                    _WebServerPost = null;
                }
                if (_WebServerGet != null)
                {
                    _WebServerGet.Stop();
                    _WebServerGet = null;
                }
                if (_WebServerDebug != null)
                {
                    _WebServerDebug.Stop();
                    _WebServerDebug = null;
                }
                if (_MemoryFile != null)
                {
                    // frees the shared memory name, so the extension can be loaded again in this process
                    _MemoryFile.Dispose();
                    // Setting the field to null makes a second Stop skip the dispose.
                    _MemoryFile = null;
                }
            }
            catch (Exception ex)
            {
                // Stop failures only go to debug output, unlike the event-log entries written by
                // Start and the handlers.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Serves static content for the root prefix: the URL path after VirtualPath names a cached
        /// resource, an empty name is redirected to the default file, and a read failure gives 500
        /// with an empty body.
        /// </summary>
        private byte[] OnHandleEmbeddedContentDelivery(HttpListenerContext context)
        {
            byte[] response = null;

            // build the resource name we will read from the embedded resource or local file system replacement file

            // sanitize requests for the VirtualPath itself
            string webUrl = context.Request.RawUrl.Length < VirtualPath.Length ? VirtualPath : context.Request.RawUrl;
            // A RawUrl shorter than VirtualPath, such as "/modbus" for "/modbus/", is replaced by
            // VirtualPath so Substring cannot run past the end. Example: "/modbus/css/app.css?v=2"
            // yields "css/app.css?v=2".
            string rsrcName = HttpUtility.UrlDecode(webUrl, Encoding.UTF8).Substring(VirtualPath.Length);

            // the virtual path itself has no name and no body
            if (string.IsNullOrEmpty(rsrcName))
            {
                // 301 to VirtualPath plus the default file, e.g. "/modbus/index.html", so the bare
                // virtual path never returns content itself.
                context.Response.StatusCode = 301;
                context.Response.Headers[HttpResponseHeader.Location] = VirtualPath + Settings.DefaultFile;
                return new byte[0];
            }

            // The query part is dropped, so "css/app.css?v=2" is looked up as "css/app.css" and
            // the MIME type comes from its extension.
            if (rsrcName.Contains("?"))
            {
                rsrcName = rsrcName.Split(new char[] {'?'})[0];
            }

            // read the resource from file first and from the embedded resource if there is no OS file
            try
            {
                response = _ResourceCache.TryGetResource(rsrcName).ReadAllBytes(true);

                context.Response.StatusCode = 200;
                context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(rsrcName);
                // Static content may be cached by the client for one hour.
                context.Response.SetExpiration(DateTime.UtcNow.AddMinutes(60.0));
            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
                // An empty array with status 500 is returned for a missing resource too, not 404.
                response = new byte[0];
                context.Response.StatusCode = 500;
            }

            return response;
        }

        /// <summary>
        /// Handles JSON calls: the body is deserialized into a RequestCarrier, the named LogicPost
        /// method is invoked with its parameters, and a ResponseCarrier echoing name and parameters
        /// plus the result is serialized back.
        /// </summary>
        private byte[] OnHandlePostRequest(HttpListenerContext context)
        {
            string output = string.Empty;

            try
            {
                string webUrl = context.Request.RawUrl.Length < VirtualPath.Length ? VirtualPath : context.Request.RawUrl;
                string rsrcName = HttpUtility.UrlDecode(webUrl, Encoding.UTF8).Substring(VirtualPath.Length);

                string requestBody = string.Empty;

                // The body is decoded with the encoding the client declared in the request.
                if (context.Request.HasEntityBody)
                {
                    using (Stream body = context.Request.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, context.Request.ContentEncoding))
                        {
                            requestBody = reader.ReadToEnd();
                            reader.Close();
                        }

                        body.Close();
                    }
                }
                
                // A request with no body or an empty body gets 404 and an empty response.
                if (!string.IsNullOrEmpty(requestBody))
                {
                    IBasicSerializer bs = new BasicJsonSerializer();
                    RequestCarrier rc = bs.DeserializeObject(requestBody);

                    ResponseCarrier responseCarrier = new ResponseCarrier();
                    responseCarrier.Method.Name = rc.Method.Name;
                    responseCarrier.Method.Parameters = rc.Method.Parameters;
                    // The parameters go to the call exactly as the deserializer produced them;
                    // unlike the get handler, no conversion step runs here.
                    responseCarrier.Method.Result = _MethodCaller.Invoke<object>(this._Logic, rc.Method.Name, rc.Method.Parameters);

                    output = bs.SerializeObject(responseCarrier);

                    context.Response.StatusCode = 200;
                    context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(rsrcName.Split(new char[] { '?' })[0]).MimeTypeJsonCharsetUtf8();
                }
                else
                {
                    // 404 responses, like 500 responses, carry an empty body.
                    context.Response.StatusCode = 404;
                }

            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
                // Errors during deserialization or the method call leave status 500; output keeps
                // its empty value unless serialization already finished.
                context.Response.StatusCode = 500;
            }


            // Empty output becomes a zero-length body.
            return Encoding.UTF8.GetBytes(output);
        }

        /// <summary>
        /// Handles query-string calls: the file name before the first '.' picks a LogicPost method,
        /// the paramN values become its arguments in numeric order, and the result is returned as a
        /// serialized ResponseCarrier.
        /// </summary>
        private byte[] OnHandleGetRequest(HttpListenerContext context)
        {
            string output = string.Empty;

            try
            {
                string webUrl = context.Request.RawUrl.Length < VirtualPath.Length ? VirtualPath : context.Request.RawUrl;
                // Both VirtualPath and "get/" are cut off, e.g.
                // "/modbus/get/readValue.json?param1=5&param2=abc" yields
                // "readValue.json?param1=5&param2=abc", so callMethod is "readValue".
                string rsrcName = HttpUtility.UrlDecode(webUrl, Encoding.UTF8).Substring(VirtualPath.Length + "get/".Length);

                string callMethod = rsrcName.Split(new char[] { '.' })[0];
                // GetMethod by name finds only public methods; an unknown name gives null and a
                // 404, while an overloaded name throws AmbiguousMatchException and ends in a 500.
                MethodInfo mi = _LogicType.GetMethod(callMethod);
                if (mi != null)
                {
                    // aggregate all values with keys like param(x) that have been included in the query string
                    SortedDictionary<string, string> sortedParams = new SortedDictionary<string, string>(Comparer<string>.Create((a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b))); // sorted by its key, shorter keys first, so param10 follows param9
                    // Without a '?' no parameters are gathered and the method is invoked with an
                    // empty list.
                    if (rsrcName.Contains("?"))
                    {
                        string queryString = rsrcName.Split(new char[] { '?' })[1];
                        foreach (var oneParameter in queryString.Split(new char[] { '&' }))
                        {
                            // Keys that do not start with "param" are ignored, so other query
                            // values such as cache busters do not shift the argument order.
                            if (! oneParameter.StartsWith("param"))
                            {
                                continue;
                            }

                            // Only the text between the first and second '=' is used, so
                            // "param1=a=b" passes "a"; a key without '=' is skipped, and a
                            // repeated key keeps its last value.
                            string[] keyValue = oneParameter.Split(new char[] { '=' });
                            if (keyValue.Length > 1)
                            {
                                 sortedParams[keyValue[0]] = HttpUtility.UrlDecode(keyValue[1], Encoding.UTF8); // decodes %20 etc
                            }
                        }
                    }

                    // switch from storing in dictionary to pass the required object[] array
                    string[] paramValues = new string[sortedParams.Count];
                    // Values are copied in key order but numbering is not checked, so param1 and
                    // param5 become argument positions 0 and 1.
                    sortedParams.Values.CopyTo(paramValues, 0);

                    // all values are string parameters for the invocation, will be converted to target method signature parameter types later
                    InvokeTarget invokeTarget = InvokeTarget.GetFromCache(mi);
                    object[] invokeParameters = invokeTarget.AssembleInvokeParameters(paramValues);
                    ResponseCarrier responseCarrier = new ResponseCarrier();
                    responseCarrier.Method.Name = callMethod;
                    responseCarrier.Method.Parameters = invokeParameters;
                    responseCarrier.Method.Result = _MethodCaller.Invoke<object>(this._Logic, callMethod, invokeParameters);

                    IBasicSerializer bs = new BasicJsonSerializer();
                    output = bs.SerializeObject(responseCarrier);

                    context.Response.StatusCode = 200;
                    context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(rsrcName.Split(new char[] { '?' })[0]).MimeTypeJsonCharsetUtf8();
                }
                else
                {
                    // A GET for an unknown method name yields 404 with an empty body.
                    context.Response.StatusCode = 404;
                }

            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
                // Parameter conversion errors and exceptions from the invoked method end here with
                // status 500 and an empty body.
                context.Response.StatusCode = 500;
            }


            return Encoding.UTF8.GetBytes(output);
        }

        /// <summary>
        /// Serves debug pages: the named resource is read from the cache, and for an html resource
        /// whose query has a param value, that value names a LogicPost method whose string result
        /// replaces the [ModbusConnect.Debug.Output] marker.
        /// </summary>
        private byte[] OnHandleDebugRequest(HttpListenerContext context)
        {
            byte[] debugHtml = new byte[0];

            string webUrl = context.Request.RawUrl.Length < VirtualPath.Length ? VirtualPath : context.Request.RawUrl;
            // Both VirtualPath and "debug/" are cut off, e.g.
            // "/modbus/debug/debug-dynamic.html?param1=getStatus" yields
            // "debug-dynamic.html?param1=getStatus"; this step runs before the try below.
            string rsrcName = HttpUtility.UrlDecode(webUrl, Encoding.UTF8).Substring(VirtualPath.Length + "debug/".Length);
            string queryString = string.Empty;

            // customized MIME type of resource (start out with that file type)
            try
            {
                // The redirect goes to the default file under VirtualPath, not under debug/, and
                // the finally block still runs and sets a content type.
                if (string.IsNullOrEmpty(rsrcName))
                {
                    context.Response.StatusCode = 301;
                    context.Response.Headers[HttpResponseHeader.Location] = VirtualPath + Settings.DefaultFile;
                    return new byte[0];
                }

                // Only the text between the first and second '?' is kept as the query string.
                if (rsrcName.Contains("?"))
                {
                    queryString = rsrcName.Split(new char[] { '?' })[1];
                    rsrcName = rsrcName.Split(new char[] { '?' })[0];
                }

                // read the resource from file first and from the embedded resource if there is no OS file
                debugHtml = _ResourceCache.TryGetResource(rsrcName).ReadAllBytes(true);

                // Only names ending in "html" get parameter handling and immediate expiry; every
                // other resource is returned unchanged and cached for an hour.
                if (rsrcName.EndsWith("html")) // except the fixed debug* scripts, all other exchangeable content is also html, but only debug-dynamic.html is meant for it here
                {
                    // aggregate all values with keys like param(x) that have been included in the query string
                    SortedDictionary<string, string> sortedParams = new SortedDictionary<string, string>(); // should be sorted by its key, allowed by using a sorted dictionary
                    // Unlike the get handler this dictionary uses the default string order, in
                    // which "param10" comes before "param2"; only the first value is used anyway.
                    foreach (var oneParameter in queryString.Split(new char[] { '&' }))
                    {
                        if (!oneParameter.StartsWith("param"))
                        {
                            continue;
                        }

                        string[] keyValue = oneParameter.Split(new char[] { '=' });
                        if (keyValue.Length > 1)
                        {
                            sortedParams[keyValue[0]] = HttpUtility.UrlDecode(keyValue[1], Encoding.UTF8); // decodes %20 etc
                        }
                    }

                    // A page with no param value is returned as read, with the marker left in
                    // place.
                    if (sortedParams.Count > 0) // if there is no param serve the standard fixfile
                    {
                        // switch from storing in dictionary to pass the required object[] array
                        string[] paramValues = new string[sortedParams.Count];
                        sortedParams.Values.CopyTo(paramValues, 0);

                        string embeddedHtml = Encoding.UTF8.GetString(debugHtml);
                        // The first parameter value is a method name, called with no arguments;
                        // "param1=getStatus" calls getStatus and inserts its returned string into
                        // the page.
                        string debugContent = this._MethodCaller.Invoke<string>(this._Logic, paramValues[0], new object[0]);
                        embeddedHtml = embeddedHtml.Replace("[ModbusConnect.Debug.Output]", debugContent);

                        debugHtml = Encoding.UTF8.GetBytes(embeddedHtml);
                    }

                    // An expiry of now keeps the generated output from being cached.
                    context.Response.SetExpiration(DateTime.UtcNow); // do not cache
                }
                else
                {
                    context.Response.SetExpiration(DateTime.UtcNow.AddMinutes(60.0));
                }

                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
                // If the invocation fails after the page was read, the unchanged page bytes are
                // still returned, with status 500.
                context.Response.StatusCode = 500;
            }
            finally
            {
                // Runs on every path, including the redirect and error cases, so the content type
                // always comes from the resource name without its query.
                context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(rsrcName);
            }


            return debugHtml;
        }
        #endregion
    }
}
