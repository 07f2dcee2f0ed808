// Harness of the engine tests: the server host and FormMain, whose dialogs the tests answer.
namespace Configurator.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using VALTABEX.Project.Extensions.Connectivity.DAE;
    using VALTABEX.Services.ModbusConnect.Configurator;
    using Xunit;

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineServer>
    {
    }

    /// <summary>
    /// The server host (stubs/ServiceHost) on free ports, written into this folder's copies of the
    /// .dll.config files; they and the server's configuration file are put back at the end.
    /// </summary>
    public sealed class EngineServer : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string ConfigFile = Path.Combine(Tools.GetCommonDataFolder("Modbus2B-CON"), "Modbus2B-CON.cfg");
        public static readonly string TemplatesFolder = Path.Combine(Path.GetDirectoryName(ConfigFile), "Templates");
        public static readonly string SettingsFile = Path.Combine(Folder, "VALTABEX.Project.Extensions.ModbusConnect.dll.config");
        private static readonly string ClientSettingsFile = Path.Combine(Folder, "VALTABEX.Project.Extensions.ModbusConnectClient.dll.config");

        private readonly byte[] _SavedConfig;
        private readonly string[] _SavedSettings;
        private readonly int _HttpPort = FreePort();
        private Process _Host;

        public EngineServer()
        {
            _SavedConfig = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
            _SavedSettings = new[] { File.ReadAllText(SettingsFile), File.ReadAllText(ClientSettingsFile) };
            int b2ValtabexPort = FreePort();
            SetPorts(SettingsFile, "B2ValtabexLocalPort", b2ValtabexPort);
            SetPorts(ClientSettingsFile, "B2ValtabexPort", b2ValtabexPort);
            Start();
        }

        public string Url
        {
            get { return string.Format("http://127.0.0.1:{0}/modbus2b-con/post/", _HttpPort); }
        }

        private void SetPorts(string file, string b2ValtabexName, int b2ValtabexPort)
        {
            XDocument settings = XDocument.Load(file);
            foreach (XElement setting in settings.Descendants("setting"))
            {
                string name = (string)setting.Attribute("name");
                if (name == "HttpPort") setting.Element("value").Value = _HttpPort.ToString();
                if (name == b2ValtabexName) setting.Element("value").Value = b2ValtabexPort.ToString();
            }
            settings.Save(file);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            if (_Host != null) return;
            var info = new ProcessStartInfo("mono", "ServiceHost.exe VALTABEX.Project.Extensions.ModbusConnect.dll")
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            _Host = Process.Start(info);
            _Host.OutputDataReceived += (s, e) => { };
            _Host.BeginOutputReadLine();
            if (EngineUi.WaitFor(() => Post("ServerIsReady").Contains("\"BoolValues\":[[true]]"), 30000)) return;
            _Host.Kill();
            _Host = null;
            Assert.Fail("server host did not start");
        }

        /// <summary>
        /// Ends the host as Enter on its console does.
        /// </summary>
        public void Stop()
        {
            if (_Host == null) return;
            _Host.StandardInput.WriteLine();
            if (!_Host.WaitForExit(15000)) _Host.Kill();
            _Host = null;
        }

        /// <summary>
        /// Calls a server method as the client does; empty when the server does not answer.
        /// </summary>
        public string Post(string method, params object[] parameters)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var request = new { Method = new { Name = method, Parameters = new object[] { "EngineTests", string.Empty }.Concat(parameters).ToArray() } };
                    return client.UploadString(Url + method + ".json", Newtonsoft.Json.JsonConvert.SerializeObject(request));
                }
            }
            catch (WebException)
            {
                return string.Empty;
            }
        }

        public void WriteConfig(string text)
        {
            File.WriteAllText(ConfigFile, text.Replace("|", "\t"));
        }

        public void Dispose()
        {
            Stop();
            if (_SavedConfig != null) File.WriteAllBytes(ConfigFile, _SavedConfig);
            File.WriteAllText(SettingsFile, _SavedSettings[0]);
            File.WriteAllText(ClientSettingsFile, _SavedSettings[1]);
        }
    }

    /// <summary>
    /// FormMain as Program starts it, on a UI thread shared by all tests. Actions run on that
    /// thread; the dialogs they open are answered in order by the given answers.
    /// </summary>
    public sealed class EngineUi : IDisposable
    {
        private static Control _Invoker;

        public readonly FormMain Form;

        public EngineUi(params Action<Form>[] answers)
        {
            StartThread();
            FormMain form = null;
            Messages = Run(() => { form = new FormMain(new[] { "lang=en" }); form.Show(); }, answers);
            Form = form;
            // Saving needs the activate item, which the status strip enables once it saw the server
            WaitFor(() => Ui(() => Get<ToolStripMenuItem>("menuExtrasActivateConfig").Enabled), 3000);
        }

        public List<string> Messages { get; private set; }

        public TreeView Tree
        {
            get { return Get<TreeView>("mainTreeView"); }
        }

        public ConfigurationEngine Engine
        {
            get { return Get<ConfigurationEngine>("_ConfigurationEngine"); }
        }

        #region UI thread

        public static void StartThread()
        {
            if (_Invoker != null) return;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _Invoker = new Control();
                _Invoker.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
        }

        public static T Ui<T>(Func<T> function)
        {
            return (T)_Invoker.Invoke(function);
        }

        public static void Ui(Action action)
        {
            _Invoker.Invoke(action);
        }

        public static bool WaitFor(Func<bool> condition, int timeout = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeout) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Runs the action on the UI thread and answers each modal dialog it opens with the next
        /// answer; returns the texts of the dialogs (a message box's message).
        /// </summary>
        public static List<string> Run(Action action, params Action<Form>[] answers)
        {
            var done = new TaskCompletionSource<bool>();
            _Invoker.BeginInvoke((Action)(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }));
            var seen = new List<string>();
            var answered = new HashSet<Form>();
            while (!done.Task.IsCompleted)
            {
                Form dialog = Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f)));
                if (dialog != null)
                {
                    answered.Add(dialog);
                    FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(message != null ? (string)message.GetValue(dialog) : dialog.GetType().Name);
                    Assert.True(seen.Count <= answers.Length, "unexpected dialog: " + seen.Last());
                    Ui(() => answers[seen.Count - 1](dialog));
                }
                else Thread.Sleep(50);
            }
            done.Task.Wait();
            Assert.True(seen.Count == answers.Length, "dialogs seen: " + string.Join(" | ", seen));
            return seen;
        }

        #endregion

        #region FormMain

        public T Get<T>(string field)
        {
            return (T)typeof(FormMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// Calls a FormMain method, e.g. an event handler, on the UI thread.
        /// </summary>
        public List<string> Call(string method, object[] arguments, params Action<Form>[] answers)
        {
            MethodInfo info = typeof(FormMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            return Run(() => info.Invoke(Form, arguments), answers);
        }

        /// <summary>
        /// Clicks a menu item, toolbar button or context menu item of FormMain.
        /// </summary>
        public List<string> Click(string item, params Action<Form>[] answers)
        {
            return Run(() => Get<ToolStripItem>(item).PerformClick(), answers);
        }

        public void Select(TreeNode node)
        {
            Ui(() => Tree.SelectedNode = node);
            Assert.True(WaitFor(() => Ui(() => Get<PropertyGrid>("mainPropertyGrid").SelectedObject == node.Tag)), "grid not bound");
        }

        public void Pick(params string[] path)
        {
            Ui(() => Tree.SelectedNode = Node(path));
        }

        public TreeNode Node(params string[] path)
        {
            return Ui(() =>
            {
                TreeNode node = Tree.Nodes[0];
                foreach (string text in path) node = node.Nodes.Cast<TreeNode>().First(n => n.Text == text);
                return node;
            });
        }

        /// <summary>
        /// "Device" and "Device/Object" in tree order.
        /// </summary>
        public string[] Texts()
        {
            return Ui(() => Tree.Nodes[0].Nodes.Cast<TreeNode>()
                .SelectMany(d => new[] { d.Text }.Concat(d.Nodes.Cast<TreeNode>().Select(o => d.Text + "/" + o.Text))).ToArray());
        }

        #endregion

        #region Answers

        public static Action<Form> Answer(DialogResult result)
        {
            return f => f.DialogResult = result;
        }

        /// <summary>
        /// Fills controls of a dialog by name (text boxes, numbers, combo indexes) and
        /// presses OK.
        /// </summary>
        public static Action<Form> Fill(params object[] nameValues)
        {
            return f =>
            {
                for (int pos = 0; pos < nameValues.Length; pos += 2)
                {
                    Control control = f.Controls.Find((string)nameValues[pos], true).Single();
                    object value = nameValues[pos + 1];
                    if (control is NumericUpDown number) number.Value = Convert.ToDecimal(value);
                    else if (control is ComboBox combo) combo.SelectedIndex = (int)value;
                    else control.Text = (string)value;
                }
                ((Button)f.Controls.Find("buttonOK", true).Single()).PerformClick();
            };
        }

        #endregion

        public void Dispose()
        {
            if (Ui(() => Form.IsDisposed)) return;
            bool changed = Ui(() => Engine.IsChanged);
            Run(() => Form.Close(), changed ? new[] { Answer(DialogResult.No) } : new Action<Form>[0]);
        }
    }
}
