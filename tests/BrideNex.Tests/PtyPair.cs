using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace BrideNex.Tests
{
  /// <summary>
  /// Two linked pseudo-terminals made by socat: the slave's listener opens one end, the test
  /// plays the master on the other. socat must be installed (.ci/run installs it).
  /// </summary>
  internal sealed class PtyPair : IDisposable
  {
    private readonly Process _Socat;
    private readonly string _Dir;

    internal string SlavePath { get; }
    internal string MasterPath { get; }

    internal PtyPair()
    {
      AllowSerialPortOnPty();
      _Dir = Path.Combine(Path.GetTempPath(), "bridenex-pty-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_Dir);
      SlavePath = Path.Combine(_Dir, "slave");
      MasterPath = Path.Combine(_Dir, "master");
      ProcessStartInfo start = new ProcessStartInfo("socat",
        "pty,raw,echo=0,link=" + SlavePath + " pty,raw,echo=0,link=" + MasterPath);
      start.UseShellExecute = false;
      _Socat = Process.Start(start);
      for (int i = 0; i < 100 && !(File.Exists(SlavePath) && File.Exists(MasterPath)); i++)
        Thread.Sleep(50);
      if (!File.Exists(SlavePath) || !File.Exists(MasterPath))
        throw new InvalidOperationException("socat made no pseudo-terminal pair");
    }

    internal SerialPort OpenMaster()
    {
      SerialPort port = new SerialPort(MasterPath, 9600, Parity.None, 8, StopBits.One);
      port.ReadTimeout = 5000;
      port.Open();
      return port;
    }

    public void Dispose()
    {
      try
      {
        if (!_Socat.HasExited)
          _Socat.Kill();
        _Socat.WaitForExit(2000);
      }
      catch (InvalidOperationException)
      {
      }
      _Socat.Dispose();
      try
      {
        Directory.Delete(_Dir, true);
      }
      catch (IOException)
      {
      }
    }

    [DllImport("__Internal")]
    private static extern void mono_dllmap_insert(IntPtr image, string dll, string func, string tdll, string tfunc);

    private static bool _Allowed;

    /// <summary>
    /// Mono 6.8 opens every serial port by setting DTR and RTS through a modem-line ioctl, which
    /// a pseudo-terminal refuses (ENOTTY), so SerialPort.Open fails on it. A pty has no modem
    /// lines; this maps Mono's native set_signal to libc's abs(fd), which only reports success.
    /// Opening, termios settings, reads and writes still go through Mono's real serial code.
    /// </summary>
    private static void AllowSerialPortOnPty()
    {
      if (_Allowed)
        return;
      mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", "set_signal", "MonoPosixHelper", "abs");
      _Allowed = true;
    }
  }
}
