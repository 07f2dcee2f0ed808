using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALTABEX.Services.ModbusConnect.Configurator;
using Xunit;

namespace Configurator.Tests
{
  /// <summary>
  /// FormMain as Program starts it, on one UI thread shared by all tests (two threads with message loops in one
  /// process hang Mono's Windows Forms). Actions run on that thread; the modal dialogs they open are answered in
  /// order by the given answers.
  /// </summary>
  public sealed class MainWindow : IDisposable
  {
    private static Control _Invoker;

    public readonly FormMain Form;

    public MainWindow(params Action<Form>[] answers) : this(new[] { "lang=en" }, answers)
    {
    }

    public MainWindow(string[] args, params Action<Form>[] answers)
    {
      StartThread();
      FormMain form = null;
      Messages = Run(() => { form = new FormMain(args); form.Show(); }, answers);
      Form = form;
      // Saving needs the activate item, which the status strip enables once it saw the server
      WaitFor(() => Get<ToolStripMenuItem>("menuExtrasActivateConfig").Enabled, 3000);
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

    /// <summary>
    /// Polls the condition on the UI thread until it holds; false after the timeout.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int timeout = 10000)
    {
      var watch = Stopwatch.StartNew();
      while (!Ui(condition))
      {
        if (watch.ElapsedMilliseconds > timeout) return false;
        Thread.Sleep(50);
      }
      return true;
    }

    /// <summary>
    /// Runs the action on the UI thread and answers each modal dialog it opens with the next answer; returns the
    /// texts of the dialogs (a message box's message, else the dialog's type name).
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

    /// <summary>
    /// A private field of a form: a control, menu item or component.
    /// </summary>
    public static T Field<T>(object owner, string name)
    {
      return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public T Get<T>(string field)
    {
      return Field<T>(Form, field);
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
      Assert.True(WaitFor(() => Get<PropertyGrid>("mainPropertyGrid").SelectedObject == node.Tag), "grid not bound");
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
    /// Fills controls of a dialog by name (text boxes, numbers, combo indexes) and presses OK.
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
