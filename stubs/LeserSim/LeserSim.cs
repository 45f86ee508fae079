// Stand-in for an RFID access-control reader (no reader is attached to these machines).
// It speaks the reader's serial protocol as SHLeserCOM reads it on standard
// input/output, which socat joins to a pseudo-terminal that the gateway opens as its serial port:
//   socat pty,raw,echo=0,link=/tmp/ttyLESER0 EXEC:"mono bin/LeserSim.exe XRDV27AD /tmp/leser0.ctl"
// Models: XRDV17AC XRDV18AD XRDV27AD XRDV47AF XRDV37AE (7-family), LESER_8J_ZF LESER_8J_DT (J);
// any other name is answered to the gateway's hello as it is.
// The optional third argument is the J reader's event ring size (default 16).
// Lines appended to the control file while it runs:
//   CT <tp> | CT            transponder in the field / none
//   EV <tp> <yyyy-MM-ddTHH:mm:ss> <Berechtigung> <SchaltEreignis>   a new event
//   TASTER 0|1              button status
//   STUMM | ANTWORT         stop / resume answering
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LeserSim
{
  /// <summary>
  /// Answers reader commands framed between STX and EOT on standard input, writing each reply
  /// framed the same way to standard output. Main sizes the event ring and transponder tables from
  /// the model name, then reads bytes in a loop. Each complete frame is answered under _Lock by
  /// Antwort, which answers the hello and otherwise hands the line to the 7-family or J handler;
  /// any exception there becomes a NAK. Steuerung polls the control file every 20 ms on a
  /// background thread and changes the same static state under the same lock. While _Stumm is set,
  /// replies are computed but not sent.
  /// </summary>
  public static class Program
  {
    const char STX = '\u0002', EOT = '\u0004', ACK = '\u0006', NAK = '\u0015';

    static string _Modell;
    static bool _J;
    static Stream _Out;
    static readonly object _Lock = new object();

    static string _SN = new string('F', 20);
    static string _Uhr = "";
    static string _CT = "";
    static bool _Taster, _Relais, _Stumm;
    static int _P0, _P1 = 1, _AnzTP;
    static int _EvPtr = 0xFFFF, _DnPtr = 0xFFFF;
    static string[] _Events, _TP, _ZS;
    static int _Modus, _Schaltdauer, _TasterMax, _TPZS;
    static string _OF = "000302010100";

    public static int Main(string[] args)
    {
      _Modell = args[0];
      _J = _Modell.StartsWith("LESER_");
      int lvMaxEvents, lvMaxTP;
      switch (_Modell)
      {
        case "XRDV17AC": lvMaxEvents = 2500; lvMaxTP = 100; break;
        case "XRDV18AD": lvMaxEvents = 5000; lvMaxTP = 500; break;
        case "XRDV27AD": case "XRDV47AF": case "XRDV37AE": lvMaxEvents = 4000; lvMaxTP = 1000; break;
        case "LESER_8J_ZF": case "LESER_8J_DT": lvMaxEvents = (args.Length > 2) ? int.Parse(args[2]) : 16; lvMaxTP = 100; break;
        default: lvMaxEvents = 4000; lvMaxTP = 1000; break;     // a model the gateway does not know
      }
      NeuerRing(lvMaxEvents);
      NeueTP(lvMaxTP);
      if (args.Length > 1)
        new Thread(() => Steuerung(args[1])) { IsBackground = true }.Start();

      _Out = Console.OpenStandardOutput();
      Stream lvIn = Console.OpenStandardInput();
      StringBuilder lvLine = null;
      byte[] lvBuf = new byte[256];
      int n;
      while ((n = lvIn.Read(lvBuf, 0, lvBuf.Length)) > 0)
      {
        for (int i = 0; i < n; i++)
        {
          char c = (char)lvBuf[i];
          if (c == STX) lvLine = new StringBuilder();
          else if (c == EOT)
          {
            if (lvLine != null)
              lock (_Lock)
              {
                string lvReply;
                try { lvReply = Antwort(lvLine.ToString()); }
                catch { lvReply = NAK.ToString(); }         // index out of range, bad number
                if (lvReply != null && !_Stumm) Senden(lvReply);
              }
            lvLine = null;
          }
          else if (lvLine != null) lvLine.Append(c);
        }
      }
      return 0;
    }

    static void NeuerRing(int pMax)
    {
      _Events = Enumerable.Repeat(new string('F', _J ? 26 : 20), pMax).ToArray();
      _EvPtr = _DnPtr = 0xFFFF;
    }

    static void NeueTP(int pMax)
    {
      _TP = Enumerable.Repeat("0000000000", pMax).ToArray();
      _ZS = Enumerable.Repeat("0000000000", pMax * 4).ToArray();
      _AnzTP = 0;
    }

    static void Senden(string pText)
    {
      byte[] lvB = Encoding.ASCII.GetBytes(STX + pText + EOT);
      _Out.Write(lvB, 0, lvB.Length);
      _Out.Flush();
    }

    static string CRC(string pData)
    {
      return (pData.Sum(c => (int)c) & 0xFF).ToString("X2");
    }

    static int Hex(string s) { return Convert.ToInt32(s, 16); }

    /// <summary>The reply to one command line, or null for none.</summary>
    static string Antwort(string pLine)
    {
      if (pLine == "FFHD4") return _Modell;
      return _J ? AntwortJ(pLine) : Antwort7(pLine);
    }

    // 7-family: "FF" + command + data + CRC; replies "FF" + command + data + CRC
    static string Antwort7(string pLine)
    {
      if (pLine.Length < 6 || !pLine.StartsWith("FF")) return NAK.ToString();
      string lvCmd = pLine.Substring(2, 2);
      string lvD = pLine.Substring(4, pLine.Length - 6);
      string lvData;
      switch (lvCmd)
      {
        case "CH": lvData = ACK.ToString(); break;
        case "LS": lvData = _SN; break;
        case "SS": _SN = lvD.Substring(4, 20); lvData = ACK.ToString(); break;
        case "SU": _Uhr = lvD.Substring(4); lvData = ACK.ToString(); break;
        case "CS": lvData = Status().ToString("X2"); break;
        case "CT": lvData = (_CT.Length > 0) ? _CT : NAK.ToString(); break;
        case "CR": _Relais = lvD == "1"; lvData = ACK.ToString(); break;
        case "LE": lvData = _Events[Hex(lvD)]; break;
        case "LT": lvData = _TP[Hex(lvD)]; break;
        case "LZ": lvData = _ZS[Hex(lvD)]; break;
        case "ST": _TP[Hex(lvD.Substring(0, 4))] = lvD.Substring(4); lvData = ACK.ToString(); break;
        case "SZ": _ZS[Hex(lvD.Substring(0, 4))] = lvD.Substring(4); lvData = ACK.ToString(); break;
        case "LP":
          switch (Hex(lvD))
          {
            case 0: lvData = _P0.ToString("X4"); break;
            case 1: lvData = _P1.ToString("X4"); break;
            case 2: lvData = _AnzTP.ToString("X4"); break;
            case 3: lvData = _EvPtr.ToString("X4"); break;
            case 4: lvData = _DnPtr.ToString("X4"); break;
            default: return "FFLP" + NAK + CRC("FFLP" + NAK);
          }
          break;
        case "SP":
          int lvWert = Hex(lvD.Substring(4, 4));
          switch (Hex(lvD.Substring(0, 4)))
          {
            case 0: _P0 = lvWert; break;
            case 1: _P1 = lvWert; break;
            case 2: _AnzTP = lvWert; break;
            case 4: _DnPtr = lvWert; break;
          }
          lvData = ACK.ToString();
          break;
        default: lvData = NAK.ToString(); break;
      }
      string lvReply = "FF" + lvCmd + lvData;
      return lvReply + CRC(lvReply);
    }

    // J family: no "FF", no CRC; data replies echo the command
    static string AntwortJ(string pLine)
    {
      string a = ACK.ToString();
      if (pLine == "LCV") return "LCV03";
      if (pLine == "LS") return "LS" + _SN;
      if (pLine.StartsWith("SS") && pLine.Length == 22) { _SN = pLine.Substring(2, 20); return a; }     // not SSD: the SN may start with D
      if (pLine.StartsWith("SSD")) { _Schaltdauer = Hex(pLine.Substring(3)); return a; }
      if (pLine == "LAT") return "LAT" + _TP.Length.ToString("X4");
      if (pLine == "LAE") return "LAE" + _Events.Length.ToString("X4");
      if (pLine == "LAST") return "LAST" + _AnzTP.ToString("X4");
      if (pLine.StartsWith("SU")) { _Uhr = pLine.Substring(2); return a; }
      if (pLine == "CT") return "CT" + _CT;
      if (pLine == "CS") return "CS" + Status().ToString("X2");
      if (pLine.StartsWith("CR")) { _Relais = pLine == "CR1"; return a; }
      if (pLine == "LEP") return "LEP" + _EvPtr.ToString("X4");
      if (pLine == "LDP") return "LDP" + _DnPtr.ToString("X4");
      if (pLine.StartsWith("SDP")) { _DnPtr = Hex(pLine.Substring(3)); return a; }
      if (pLine.StartsWith("LE")) return pLine + _Events[Hex(pLine.Substring(2))];
      if (pLine == "LM") return "LM" + _Modus.ToString("X2");
      if (pLine == "LSD") return "LSD" + _Schaltdauer.ToString("X4");
      if (pLine == "LTM") return "LTM" + _TasterMax.ToString("X4");
      if (pLine == "LTZS") return "LTZS" + _TPZS.ToString("X4");
      if (pLine == "LOF") return "LOF" + _OF;
      if (pLine.StartsWith("LT")) return pLine + _TP[Hex(pLine.Substring(2))];
      if (pLine.StartsWith("LZ")) return pLine + _ZS[Hex(pLine.Substring(2))];
      if (pLine.StartsWith("SM")) { _Modus = Hex(pLine.Substring(2)); return a; }
      if (pLine.StartsWith("SAT")) { NeueTP(Hex(pLine.Substring(3))); return a; }
      if (pLine.StartsWith("SAE")) { NeuerRing(Hex(pLine.Substring(3))); return a; }
      if (pLine.StartsWith("SAST")) { _AnzTP = Hex(pLine.Substring(4)); return a; }
      if (pLine.StartsWith("STM")) { _TasterMax = Hex(pLine.Substring(3)); return a; }
      if (pLine.StartsWith("STZS")) { _TPZS = Hex(pLine.Substring(4)); return a; }
      if (pLine.StartsWith("SOF")) { _OF = pLine.Substring(3); return a; }
      if (pLine.StartsWith("ST")) { _TP[Hex(pLine.Substring(2, 4))] = pLine.Substring(6); return a; }
      if (pLine.StartsWith("SZ")) { _ZS[Hex(pLine.Substring(2, 4))] = pLine.Substring(6); return a; }
      return NAK.ToString();
    }

    static int Status() { return (_Taster ? 0x01 : 0) | (_Relais ? 0x02 : 0); }

    /// <summary>Stores an event in the ring after the event pointer.</summary>
    static void Ereignis(string pTP, DateTime pWann, int pBer, int pSE)
    {
      string lvRec;
      if (_J)
        lvRec = pWann.ToString("ddMMyyHHmmss") + pTP + pBer.ToString("X2") + pSE.ToString("X2");
      else       // BCD fields; day and month share their byte with Berechtigung and SchaltEreignis
        lvRec = pTP + pWann.ToString("mmHH") + ((pBer << 6) | Hex(pWann.ToString("dd"))).ToString("X2")
                + ((pSE << 5) | Hex(pWann.ToString("MM"))).ToString("X2") + pWann.ToString("yy");
      _EvPtr = (_EvPtr == 0xFFFF) ? 0 : (_EvPtr + 1) % _Events.Length;
      _Events[_EvPtr] = lvRec;
    }

    /// <summary>Follows the control file and applies each new line.</summary>
    static void Steuerung(string pPath)
    {
      long lvPos = 0;
      while (true)
      {
        if (File.Exists(pPath))
          using (FileStream lvFS = new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
          {
            lvFS.Position = lvPos;
            StreamReader lvSR = new StreamReader(lvFS, Encoding.ASCII);
            string lvAll = lvSR.ReadToEnd();
            int lvEnd = lvAll.LastIndexOf('\n') + 1;
            lvPos += lvEnd;
            foreach (string l in lvAll.Substring(0, lvEnd).Split('\n').Where(x => x.Trim().Length > 0))
            {
              string[] p = l.Trim().Split(' ');
              lock (_Lock)
                switch (p[0])
                {
                  case "CT": _CT = (p.Length > 1) ? p[1] : ""; break;
                  case "EV": Ereignis(p[1], DateTime.ParseExact(p[2], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), int.Parse(p[3]), int.Parse(p[4])); break;
                  case "TASTER": _Taster = p[1] == "1"; break;
                  case "STUMM": _Stumm = true; break;
                  case "ANTWORT": _Stumm = false; break;
                }
            }
          }
        Thread.Sleep(20);
      }
    }
  }
}
