/*
 * Support classes for the gateway tests. GatewayFixture starts the LeserGateway program once per
 * test class under mono, on a free loopback port. SimLeser runs the LeserSim program behind a
 * socat pseudo-terminal and steers it by appending lines to a control file. Rueckruf records the
 * gateway's duplex callbacks so tests can wait for them by name. The callbacks arrive on WCF
 * threads rather than the test thread, so every access to the recorded list goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using CodaBib;
using Xunit;

namespace LeserPlus.Tests
{
  /// <summary>The gateway program as it is started (mono bin/LeserGateway.exe port), with the pty helper preloaded.</summary>
  public class GatewayFixture : IDisposable
  {
    /// <summary>
    /// Bin is the bin folder beside LeserPlus.sln, found once by walking up from the test's base
    /// directory.
    /// </summary>
    public static readonly string Bin = FindBin();
    public readonly int Port;
    private readonly Process _GW;

    public GatewayFixture()
    {
      // Port 0 lets the system pick a free port. The listener is stopped at once so the gateway
      // process can bind that port.
      TcpListener lvL = new TcpListener(IPAddress.Loopback, 0);
      lvL.Start();
      Port = ((IPEndPoint)lvL.LocalEndpoint).Port;
      lvL.Stop();
      ProcessStartInfo lvPSI = new ProcessStartInfo("mono", "LeserGateway.exe " + Port)
      {
        WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
      };
      // The preload is set only in this process's environment, so it affects the gateway alone.
      lvPSI.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Bin, "ptyserial.so");
      _GW = Process.Start(lvPSI);
      // This read blocks the constructor, with no timeout, until the gateway prints its first
      // line.
      _GW.StandardOutput.ReadLine();       // "LeserGateway: net.tcp://..." once it listens
    }

    public void Dispose()
    {
      // An empty line on standard input ends the gateway. If it has not exited within 10,000 ms,
      // it is killed.
      _GW.StandardInput.WriteLine();
      if (!_GW.WaitForExit(10000)) _GW.Kill();
    }

    private static string FindBin()
    {
      string lvDir = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(lvDir, "LeserPlus.sln"))) lvDir = Path.GetDirectoryName(lvDir);
      return Path.Combine(lvDir, "bin");
    }
  }

  /// <summary>A stand-in reader (stubs/LeserSim) on a pseudo-terminal made by socat.</summary>
  public class SimLeser : IDisposable
  {
    public readonly string Port, Ctl;
    private readonly string _Dir = Path.Combine(Path.GetTempPath(), "lps_" + Guid.NewGuid().ToString("N"));
    private readonly Process _Socat;

    /// <summary>
    /// pModell and pRing are handed to LeserSim.exe on its command line, together with the control
    /// file path. pRing defaults to 16.
    /// </summary>
    public SimLeser(string pModell, int pRing = 16)
    {
      Directory.CreateDirectory(_Dir);
      Port = Path.Combine(_Dir, "tty0");
      Ctl = Path.Combine(_Dir, "ctl");
      // The control file exists and is empty before socat starts the simulator.
      File.WriteAllText(Ctl, "");
      string lvSim = "mono " + Path.Combine(GatewayFixture.Bin, "LeserSim.exe") + " " + pModell + " " + Ctl + " " + pRing;
      // socat makes a raw pseudo-terminal without echo, links it at Port, and connects it to the
      // simulator's standard input and output.
      _Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " \"EXEC:" + lvSim + "\"") { UseShellExecute = false });
      // Waits up to 100 × 50 ms = 5 s for the link to appear. The constructor returns even if the
      // link never appears.
      for (int i = 0; i < 100 && !File.Exists(Port); i++) Thread.Sleep(50);
    }

    /// <summary>Gives the reader a control line (CT, EV, TASTER, STUMM, ANTWORT).</summary>
    public void Sag(string pLine) { File.AppendAllText(Ctl, pLine + "\n"); }

    public void Dispose()
    {
      // Errors from killing socat or deleting the directory are swallowed, so Dispose does not
      // throw.
      try { _Socat.Kill(); } catch { }
      _Socat.WaitForExit(5000);
      try { Directory.Delete(_Dir, true); } catch { }
    }
  }

  /// <summary>Records the gateway's callbacks; Warte takes the next one of a name.</summary>
  [CallbackBehavior(UseSynchronizationContext = false)]
  public class Rueckruf : ISCLeserCOMEvents
  {
    /// <summary>
    /// Each entry is a callback name with its arguments, in the order they arrived.
    /// </summary>
    private readonly List<Tuple<string, object[]>> _Calls = new List<Tuple<string, object[]>>();

    private void Add(string pName, params object[] pArgs)
    {
      // PulseAll wakes every waiting Warte call, and each one checks again for its own name.
      lock (_Calls) { _Calls.Add(Tuple.Create(pName, pArgs)); Monitor.PulseAll(_Calls); }
    }

    /// <summary>
    /// Calls recorded before Warte runs are found too, so a test may trigger an action first and
    /// wait afterwards. The oldest matching call is removed and returned.
    /// </summary>
    public object[] Warte(string pName, int pMs = 15000)
    {
      DateTime lvEnd = DateTime.Now.AddMilliseconds(pMs);
      lock (_Calls)
        while (true)
        {
          Tuple<string, object[]> lvC = _Calls.FirstOrDefault(c => c.Item1 == pName);
          if (lvC != null) { _Calls.Remove(lvC); return lvC.Item2; }
          TimeSpan lvRest = lvEnd - DateTime.Now;
          // Monitor.Wait releases the lock while it waits and returns false on timeout. The
          // remaining time is recomputed on each pass, so the total wait stays within pMs. The
          // exception lists every call that is still unclaimed.
          if (lvRest <= TimeSpan.Zero || !Monitor.Wait(_Calls, lvRest))
            throw new TimeoutException(pName + " kam nicht; bisher: " + string.Join(", ", _Calls.Select(c => c.Item1 + "(" + string.Join(";", c.Item2) + ")")));
        }
    }

    /// <summary>
    /// Drops every recorded call of that name, so a later Warte only sees new ones.
    /// </summary>
    public void Vergiss(string pName) { lock (_Calls) _Calls.RemoveAll(c => c.Item1 == pName); }

    public void OpenDetectFinished(eLeserTyp pLeserTyp, string pSerienNr, bool pSupportStatus, byte pCommVersion) { Add("OpenDetectFinished", pLeserTyp, pSerienNr, pSupportStatus, pCommVersion); }
    public void CurrCT(string pCT) { Add("CurrCT", pCT); }
    /// <summary>
    /// Byte-array callbacks are deserialised on arrival, so Warte hands back the table or data set
    /// itself.
    /// </summary>
    public void EventsReadFinished(byte[] pDT) { Add("EventsReadFinished", GeneralFunctions.ByteArrToObj(pDT)); }
    public void LoadTP_ZS_Finished(byte[] pDSTP_ZS) { Add("LoadTP_ZS_Finished", GeneralFunctions.ByteArrToObj(pDSTP_ZS)); }
    public void SaveTP_ZS_Finished() { Add("SaveTP_ZS_Finished"); }
    public void LoadCfgFinished7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin) { Add("LoadCfgFinished7", pBit0, pBit1, pBit2, pBit3, pBit4, pBit5, pBit6, pBit7, pSchaltzeit, pSekMin); }
    public void SaveCfgFinished() { Add("SaveCfgFinished"); }
    public void ErrOccurred(string pErr) { Add("ErrOccurred", pErr); }
    public void InitProgress(double pMax) { Add("InitProgress", pMax); }
    public void SetProgress(double pValue) { Add("SetProgress", pValue); }
    public void SetStatusText(string pStatus) { Add("SetStatusText", pStatus); }
    /// <summary>
    /// Answered at once with true and not recorded.
    /// </summary>
    public bool StillAlive() { return true; }
    public void TestFinished() { Add("TestFinished"); }
    public void CurrStatus(bool pTaster, bool pRelais) { Add("CurrStatus", pTaster, pRelais); }
    public void NewLiveEvent(byte[] pRow) { Add("NewLiveEvent", GeneralFunctions.ByteArrToObj(pRow)); }
    public void LoadCfgFinishedJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, int pTasterMax, int pTPZS, byte[] pOUTFunc) { Add("LoadCfgFinishedJ", pModus, pAnzahlTP, pAnzahlEvents, pSchaltdauer, pTasterMax, pTPZS, pOUTFunc); }
    public void TerminalReceived(string pLine) { Add("TerminalReceived", pLine); }
  }
}
