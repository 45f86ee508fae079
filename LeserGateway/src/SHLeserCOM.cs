/*
 * Drives a serial-attached reader for one client session. OpenAndDetect opens the port and starts
 * InitTask, which identifies the reader from its reply, reads or assigns its serial number and
 * sets its clock. InitTask then starts RunTask7 or RunTaskJ, which poll the reader every 250 ms.
 * Every exchange goes through WriteLine, which frames a command with STX/EOT, and the receive
 * handler, which stores each STX-prefixed reply in _LastLine and sets _MRE_DataReceived, so each
 * command expects one reply within _TimeoutMS. The public configuration, download and terminal
 * calls run on pool tasks and hold _SkipPolling for their whole exchange, so they never interleave
 * with the poll cycle; results, progress and errors go back through the callback channel, and
 * StopAndClose cancels the single _CTS, waits for the tasks and closes the port.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Data;
using CodaBib;
using System.Collections;


namespace LeserGateway
{
  /// <summary>
  /// One instance per client session, so each session owns its own port, cancellation source and
  /// callback channel; Single lets only one service call run on the instance at a time, though the
  /// work those calls start still runs on pool tasks.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single )]
  // ServiceBehaviorAttribute.ConcurrencyMode used to be "Multiple".
  // This has lead to "Unhandled exception occurred during the execution of the current custom action ... Der Vorgang wurde wegen Überschreitung des Wartezeitlimits für den Abschluss der Operation abgebrochen."
  // during installation on remote computer. Changed to "Single" (Sequential access to our object) for now. May be better not ?
  public class SHLeserCOM : ISCLeserCOM
  {
    /// <summary>
    /// Frame and reply markers: STX starts every frame and EOT ends it, also serving as the port's
    /// NewLine. A reply containing ACK counts as accepted, and NAC in a status reply turns status
    /// polling off.
    /// </summary>
    private const char STX = '\u0002';
    private const char EOT = '\u0004';
    private const char ACK = '\u0006';
    private const char NAC = '\u0015';

    /// <summary>
    /// Static, so all sessions share one generator for the random 20-digit serial numbers.
    /// </summary>
    static private Random _Rnd = new Random();               // used in SetSerieNr7() & SetSerieNrJ()
    /// <summary>
    /// Applies to every reply wait; a reply later than this makes the calling operation throw its
    /// error code.
    /// </summary>
    private int           _TimeoutMS = 3000  ;
    /// <summary>
    /// Never replaced after cancellation, so once StopAndClose has run this instance cannot talk to
    /// a reader again; every loop and wait checks this token.
    /// </summary>
    private CancellationTokenSource _CTS = new CancellationTokenSource();  // will only be used ONCE ! 

    /// <summary>
    /// Latest STX frame with the STX removed but any trailing CRC digits kept. Written by the
    /// receive handler and read right after each successful wait, which works because the
    /// _SkipPolling lock allows only one exchange at a time.
    /// </summary>
    private string _LastLine = string.Empty;
    /// <summary>
    /// Whether outgoing frames get the two-digit CRC; InitTask sets it to false for the reader
    /// types identified by name.
    /// </summary>
    private bool _MitCRC   = true;                 // Für F/A Leser auf true setzen. Für MA4 (8J) auf false setzen.
    /// <summary>
    /// Prefix put before the shared LE, ST, SZ, LT, LZ and CR commands; empty for the reader types
    /// identified by name.
    /// </summary>
    private string _FF     = "FF";                 // Für MA4Jahr wird der Wert auf "" gesetzt.
    /// <summary>
    /// Set by the receive handler when a matching reply arrives and waited on by every command.
    /// </summary>
    private ManualResetEventSlim _MRE_DataReceived = new ManualResetEventSlim();  // kommt von Leser ?

    /// <summary>
    /// Lock object that serializes every port exchange: the poll loops take it once per cycle and
    /// each one-shot task holds it for its whole command sequence.
    /// </summary>
    private object _SkipPolling          = new object();

    /// <summary>
    /// Time of the last StillAlive callback or completed operation; the poll loops send StillAlive
    /// once more than 570 seconds have passed.
    /// </summary>
    private DateTime _LastStillAlive         = DateTime.Now;

    private Task        _RunTask = null;
    private Task        _InitTask = null;
    private ISCLeserCOMEvents _CBChannel = null;
    /// <summary>
    /// Set at the very end of StopAndClose so repeated calls return immediately.
    /// </summary>
    private bool _StopAndCloseExecuted = false;

    private SerialPort _SP = null;
    private eLeserTyp  _LeserTyp;
    /// <summary>
    /// Ring size and key limit. They are fixed in InitTask for the hex-version readers, read from
    /// the reader for the others, and overwritten by LoadCfgJ_Task and SaveCfgJ_Task; event indexes
    /// wrap after _MaxEvents - 1.
    /// </summary>
    private ushort     _MaxEvents;
    private ushort     _MaxTP;
    private bool       _SupportStatus = false;
    /// <summary>
    /// Protocol version read with LCV, only for the name-identified reader types; it stays 0
    /// otherwise, which skips the STM/STZS and LTM/LTZS steps.
    /// </summary>
    private byte       _CommVersion;
    /// <summary>
    /// While true, the poll loops skip their work and every incoming frame goes to TerminalReceived
    /// instead of signalling a waiter.
    /// </summary>
    private bool       _TerminalMode = false;

    /// <summary>
    /// Must run before OpenAndDetect, because every progress, result and error report from the
    /// tasks goes through the channel stored here.
    /// </summary>
    public void Subscribe()
    {
      _CBChannel = OperationContext.Current.GetCallbackChannel<ISCLeserCOMEvents>();

      OperationContext.Current.Channel.Faulted += new EventHandler(Channel_Faulted);      // strangely enough this never happens during our tests
      OperationContext.Current.Channel.Closed  += new EventHandler(Channel_Close  );      // vice versa this doesn't get called during Logout() (from SCApp.cs) but on shutdown instead.   Was ist mit Crash des Client ? Timeout ?
    }
    /////////////////////////////////////

    public void OpenAndDetect(string pCOM, bool pNurTest, byte pLastLiveEvents)
    {
      // The port is only configured here at 57600 baud; InitTask opens it on a pool task, so this
      // call returns without waiting for the reader.
      _SP = new SerialPort(pCOM, 57600);
      _SP.WriteTimeout = 3000;
      // With EOT as NewLine, ReadLine in the receive handler returns one frame without its EOT.
      _SP.NewLine = EOT.ToString();
      _SP.DataReceived += new SerialDataReceivedEventHandler(_SP_DataReceived);

      _InitTask = Task.Factory.StartNew(() => InitTask(pNurTest, pLastLiveEvents), _CTS.Token);
    }
    //////////////////////////////////////
    
    private void _SP_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // Cancellation is checked around each blocking read, so a handler firing during shutdown
      // stops touching the port and the callback channel.
      if (_CTS.IsCancellationRequested) return;

      try
      {
        do
        {
          if (_CTS.IsCancellationRequested) return;
          // ReadLine returns one frame. The loop keeps reading while bytes remain, so several
          // frames arriving in one event are all handled, each overwriting _LastLine.
          string line = _SP.ReadLine();
          if (_CTS.IsCancellationRequested) return;

          // Text not starting with STX is dropped without signalling, so a command waiting for it
          // runs into the timeout.
          if ((line.Length >= 1) && (line[0] == STX))
          {
            if (_CTS.IsCancellationRequested) return;
            _LastLine = line.Substring(1);   // STX wegschneiden
            // In terminal mode the raw frame goes to the client and no waiter is signalled.
            if (_TerminalMode)
            {
              try { _CBChannel.TerminalReceived(_LastLine); } catch {}
            }
            else
            {
              // For reader types from LeserA to Leser8JA in enum order, frames of at least four
              // characters with 'E' and 'M' at index 2 and 3 are dropped; every other frame wakes
              // the waiting command. Example: "FFEM..." from a LeserA is ignored, while the same
              // frame from a type outside that range wakes the waiter.
              if ((_LastLine.Length < 4) || ((_LeserTyp < eLeserTyp.LeserA) || (_LeserTyp > eLeserTyp.Leser8JA)) || (_LastLine[2] != 'E') || (_LastLine[3] != 'M'))
                _MRE_DataReceived.Set();
            }
          }
        } while (_SP.BytesToRead > 0);
      }
      catch {}
    }
    ////////////////////////////////////////////

    private void PollDataReceived(SerialPort pSP)
    {
      try
      {
        while (!_CTS.IsCancellationRequested && pSP.IsOpen)
        {
          // Calls the event handler directly, with null event args, whenever bytes are waiting;
          // otherwise it sleeps 1 ms, until cancellation or until the port closes.
          if (pSP.BytesToRead > 0) _SP_DataReceived(pSP, null);
          else Thread.Sleep(1);
        }
      }
      catch {}   // port closed
    }
    ////////////////////////////////////////////

    protected void WriteLine(string pData, bool pAppendCRC)
    {
      byte[] sendData;
      if (pAppendCRC)
      {
        // With CRC, n data characters become n + 4 bytes: STX, the data at 1..n, the two CRC
        // characters at n+1 and n+2, and EOT at n+3. Example: "AB" becomes STX A B 8 3 EOT.
        sendData = new byte[2 + 2 + pData.Length];
        Array.Copy(System.Text.ASCIIEncoding.ASCII.GetBytes(CRC(pData)), 0, sendData, sendData.Length - 2 - 1, 2);     // CRC ist immer 2 Zeichen lang, deshalb Länge nicht in length sondern fix "2" angeben
      }
      else
      {
        sendData = new byte[2 + pData.Length];
      }

      sendData[0] = (byte)STX;
      // ASCII encoding turns any non-ASCII character into '?', keeping one byte per character so
      // the fixed offsets hold.
      Array.Copy(System.Text.ASCIIEncoding.ASCII.GetBytes(pData), 0, sendData, 1, pData.Length);
      sendData[sendData.Length - 1] = (byte)EOT;

      if (_CTS.IsCancellationRequested) return;
      // The reset comes before the write, so a reply can only set the event after it, and a stale
      // reply from an earlier command cannot satisfy this wait.
      _MRE_DataReceived.Reset();
      _SP.Write(sendData, 0, sendData.Length);
    }
    ////////////////////////////////////

    public static string CRC(string pData)   // sollte eigentlich private sein, ist aber public um sie in dll-Test verwenden zu können
    {
      // The checksum is the sum of the character codes modulo 256, written as two uppercase hex
      // digits. Example: "AB" gives 65 + 66 = 131 = 0x83, so "83"; an empty string gives "00".
      int iCRC = 0;
      for (int i = 0; i < pData.Length; i++)
      {
        iCRC += Convert.ToInt32(pData[i]);
      }
      iCRC = iCRC & 0xFF;
      return iCRC.ToString("X2");
    }
    ////////////////////////

    private void Channel_Faulted(object sender, EventArgs e)
    {
      StopAndClose();
    }
    ////////////////////////////

    private void Channel_Close(object sender, EventArgs e)
    {
      StopAndClose();
    }
    ////////////////////////
    
    public void StopAndClose()     // called by timer in HostMain   or    by SHCOM.Close()     or   by Channel_Faulted() or Channel_Close()   -> might be more than once called at the end of teststation --> we need to worry ! 
    {
      // Reached from the client, the watchdog and both channel events, possibly more than once;
      // the flag is only set after the port is closed.
      if (_StopAndCloseExecuted) return;     // avoid that dispose is called twice (by own Close() and again by SHService.ChannelClosed() )

      ////////////////////////////
      // Stop RunTaks():

      if (_CTS.IsCancellationRequested == false)  // only once
      {
        // Cancelling first makes every token-aware wait in the running tasks throw, so the Wait
        // calls below return instead of blocking on a reply.
        _CTS.Cancel();
      }

      // RunTask darf nicht mehr sein wenn ManualResetEvent disposed wird:
      if (_InitTask != null)            // InitTask gestartet  und diese wird gerade nicht gelöscht
      {
        // Both tasks must finish before the port is closed and dropped, because they use _SP and
        // _MRE_DataReceived; their exceptions are swallowed.
        try { _InitTask.Wait(); }
        catch {}
        _InitTask = null;
      }

      if (_RunTask != null)            // RunTask gestartet  und diese wird gerade nicht gelöscht
      {
        try { _RunTask.Wait(); }
        catch { }
        _RunTask = null;
      }

      // Closing also ends PollDataReceived, whose loop stops once the port reports closed.
      if (_SP != null)
      {
        if (_SP.IsOpen)
        {
          try { _SP.Close(); }
          catch {}
        }
        _SP = null;      // avoid that SP_Close is called twice (by HostMain.timerWatchDog_Elapsed() and SHCOM.Close() )
      }
      ///////////////////////////////////
      _StopAndCloseExecuted = true;            // avoid that SP_Close is called twice (by HostMain.timerWatchDog_Elapsed() and SHCOM.Close() )
    }
    /////////////////////////////
    /// InitTask:
    /// 
    private void InitTask(bool pNurTest, byte pLastLiveEvents)
    {
      try
      {
        string sn = string.Empty;       // LeserS/n
        _SupportStatus = false;
        // Advanced once after each detection stage and finished with SendMax after the clock is
        // set.
        cSendProgress sendProg = new cSendProgress(_CBChannel, 7, 0.1);

        if (_CTS.IsCancellationRequested) return;
        // Opening here, after the first cancellation check, keeps OpenAndDetect from blocking on
        // the port.
        _SP.Open();
        // Mono is detected by the presence of the Mono.Runtime type. The poller then runs on its
        // own long-running thread until cancellation or port close.
        if (Type.GetType("Mono.Runtime") != null)   // Mono's SerialPort never raises DataReceived: poll for it
          Task.Factory.StartNew(() => PollDataReceived(_SP), TaskCreationOptions.LongRunning);
        if (_CTS.IsCancellationRequested) return;

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////1
        // Leser Prüfen:
        WriteLine("FFHD4", false);
        // Every step follows this pattern: send, wait up to _TimeoutMS, or throw a code that the
        // catch below passes to ErrOccurred. A cancel during the wait throws
        // OperationCanceledException, which lands in the same catch.
        if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
          throw new Exception("LGE1");

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////2
        // The whole identification reply picks the reader type. The first five types get fixed
        // ring and key sizes; the three named types switch to unprefixed commands without CRC and
        // read their sizes from the reader later. Any other reply ends detection with LGE2.
        switch (_LastLine)
        {
          case "XRDV17AC":   _LeserTyp = eLeserTyp.LeserF;    _MaxEvents = (ushort)(   2.5E3);       _MaxTP = (ushort)(  1E2);        break;
          case "XRDV18AD":   _LeserTyp = eLeserTyp.LeserA;    _MaxEvents = (ushort)(   5.0E3);       _MaxTP = (ushort)(  5E2);        break;
          case "XRDV27AD":   _LeserTyp = eLeserTyp.Leser7;    _MaxEvents = (ushort)(   4.0E3);       _MaxTP = (ushort)(  1E3);        break;
          case "XRDV47AF":   _LeserTyp = eLeserTyp.Leser8J;   _MaxEvents = (ushort)(   4.0E3);       _MaxTP = (ushort)(  1E3);        break;
          case "XRDV37AE":   _LeserTyp = eLeserTyp.Leser8JA;  _MaxEvents = (ushort)(   4.0E3);       _MaxTP = (ushort)(  1E3);        break;
          case "LESER_8J_ZF":_LeserTyp = eLeserTyp.Leser8J_ZF;_SupportStatus = true; _MitCRC = false; _FF   = string.Empty;           break;  // _MaxEvents und _MaxTP werden von Leser geholt 
          case "LESER_8J_DT":_LeserTyp = eLeserTyp.Leser8J_DT;_SupportStatus = true; _MitCRC = false; _FF   = string.Empty;           break;  // dito
          case "ACUT-BORCHERS": _LeserTyp = eLeserTyp.LeserBorcersAcut; _SupportStatus = true; _MitCRC = false; _FF = string.Empty; break;  // dito
          default          :   throw new Exception("LGE2");
        }

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////3
        if (_CTS.IsCancellationRequested) return;

        if ((_LeserTyp != eLeserTyp.Leser8J_ZF) && (_LeserTyp != eLeserTyp.Leser8J_DT) && (_LeserTyp != eLeserTyp.LeserBorcersAcut))
        {  // für alle anderen Leser:
          WriteLine("FFCH047", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE3");
        }
        else
        { // Für für 8JZF und 8JDT kann man keine "Leser aktiv" senden. Aber die CKV:
          WriteLine("LCV", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE4");
          // The version is the two hex characters at index 3 and 4 of the LCV reply.
          _CommVersion = Convert.ToByte(_LastLine.Substring(3, 2), 16);
        }

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////4
        if (_CTS.IsCancellationRequested) return;

        if ((_LeserTyp != eLeserTyp.Leser8J_ZF) && (_LeserTyp != eLeserTyp.Leser8J_DT) && (_LeserTyp != eLeserTyp.LeserBorcersAcut))
        {  // für alle anderen Leser:
          // Both helpers return the serial number through sn and may first write a new random one
          // to the reader.
          SetSerieNr7(ref sn);
        }
        else
        {  // für 8JZF und 8JDT gibt es kein "setzen" der Seriennummer:
          SetSerieNrJ(ref sn);
        }

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////5
        if (_CTS.IsCancellationRequested) return;

        if ((_LeserTyp != eLeserTyp.Leser8J_ZF) && (_LeserTyp != eLeserTyp.Leser8J_DT) && (_LeserTyp != eLeserTyp.LeserBorcersAcut))
        {  // für alle anderen Leser:

          // StatusRegister abfragen:
          WriteLine("FFCS22", false);
          // Status polling stays on only when this reply has exactly eight characters and contains
          // no NAC.
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE5");
          // einige Versionen (Beispielsweise XRDV20AD vom 25.5.2012 12:13 [12.1.0.0]) antworten mit: 
          //               "FFCS22AK\0x15o" statt "FFCS22AK" (ohne \0x15o)
          // In diesem Fall soll CS erst gar nicht verwendet werden   
          _SupportStatus = !_LastLine.Contains(NAC)  && (_LastLine.Length == 8);
        }
        else
        {  // für für 8JZF und 8JDT kann man keine "Leser aktiv" senden. Bzw die Eigenschaften holen:

          // Taktzeit lesen
          if (_LeserTyp != eLeserTyp.LeserBorcersAcut)
          {
            // LeserBorcersAcut skips LAT, so its _MaxTP is left as it is.
            WriteLine("LAT", false);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE6");
            _MaxTP = Convert.ToUInt16(_LastLine.Substring(3, 4), 16);
          }
          // Anzahl Events holen
          WriteLine("LAE", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE7");
          // Sizes are four hex digits after the three-character reply prefix; for example "0FA0"
          // gives 4000.
          _MaxEvents = Convert.ToUInt16(_LastLine.Substring(3, 4), 16);
        }

        sendProg.SendNextValue();           ////////////////////////////////////////////////////////6
        if (_CTS.IsCancellationRequested) return;

        // Setting the clock is the last detection step; a missing ACK throws like any other step.
        SendDateTimeNow();
        sendProg.SendMax();                 ////////////////////////////////////////////////////////7

        if (_CTS.IsCancellationRequested) return;

        // Reported before polling starts, so the client knows type, serial number, status support
        // and protocol version first.
        _CBChannel.OpenDetectFinished(_LeserTyp, sn, _SupportStatus, _CommVersion);

        if (_CTS.IsCancellationRequested) return;
        _LastStillAlive = DateTime.Now;

        // In test mode no poll task is started and the finally block closes the port again.
        // Otherwise the poll loop matching the type's command set runs until cancellation.
        if (!pNurTest)
        {
          if ((_LeserTyp != eLeserTyp.Leser8J_ZF) && (_LeserTyp != eLeserTyp.Leser8J_DT) && (_LeserTyp != eLeserTyp.LeserBorcersAcut))
          {
            _RunTask = Task.Factory.StartNew(() => RunTask7(pLastLiveEvents), _CTS.Token);
          }
          else
          {    // für alle ab 8Jahr:
            _RunTask = Task.Factory.StartNew(() => RunTaskJ(pLastLiveEvents), _CTS.Token);
          }
        }
      }
      catch (Exception X)
      {
        // Any failure, such as an unknown reader, a timeout or a parse error, reaches the client
        // only as ErrOccurred with the exception message; the port stays open unless this was a
        // test.
        _InitTask = null;
        try { _CBChannel.ErrOccurred(X.Message); }
        catch { }
      }

      finally
      {
        _InitTask = null;
        // On the test path the port is closed and dropped, and TestFinished is reported, whether
        // detection succeeded or not.
        if (pNurTest)
        {
          try { if (_SP.IsOpen) _SP.Close(); }
          catch { }
          _SP = null;
          _CBChannel.TestFinished();
        }
      }
    }
    //////////////////////////////
    /// RunTask()
    /// For Leser7, 8J, 8JA only:
    /// 
    private void RunTask7(byte pLastLiveEvents)
    {                        //pLastLiveEvents ~ 0...254
      try
      {
        // Only used as a cancellable 250 ms pause; it is never set, so each wait ends by timeout
        // or by cancellation.
        ManualResetEventSlim MRE_Disp_Timeout = new ManualResetEventSlim();

        string lastCT     = string.Empty;
        string lastStatus = string.Empty;
        string lastLEP    = string.Empty; // _LastEventPtr  (die aktuelle 4stellige HEX-Nummer des letzten Leser-Events)
        ushort oldLastEventPtr = 0; // die aktuellste "_LastEventPtr" deren Event abgefragt wiord
        dsProt.tblEventsDataTable dtLiveEvents = new dsProt.tblEventsDataTable();
        bool first = true;   

        // Runs until a break on cancellation or until a wait throws; a cancel during the pause
        // throws and leaves through the outer catch.
        while (true)
        {
          if (_TerminalMode==false)
          {
            bool lockTaken = false;
            try
            {
              // Taken once per cycle and released in finally, also on break and throw, so queued
              // one-shot tasks can run between cycles.
              Monitor.Enter(_SkipPolling, ref lockTaken);

              if (_CTS.IsCancellationRequested) break;

              // CurrCT:
              WriteLine("FFCT23", false);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE8");
              // The client is only told about changes; the same reply as in the last cycle is
              // skipped.
              if (lastCT != _LastLine)
              {
                lastCT = _LastLine;
                if (_CTS.IsCancellationRequested) break;

                if (lastCT.Length != 16)
                { // Vermutlich FFFF angekommen. 
                  _CBChannel.CurrCT(string.Empty);
                }
                else
                {
                  // A 16-character reply holds four prefix characters, ten payload characters and
                  // two CRC digits, and the ten in the middle are passed on. Any other length is
                  // reported as an empty value.
                  _CBChannel.CurrCT(lastCT.Substring(4, lastCT.Length - 6));   //...4=1EAD vom 12.10.12  14:45:08    [16_H]
                }
              }

              // CurrStatus:
              if (_SupportStatus)
              {
                if (_CTS.IsCancellationRequested) break;
                WriteLine("FFCS22", false);
                if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                  throw new Exception("LGE9");
                if (lastStatus != _LastLine)
                {
                  lastStatus = _LastLine;
                  if (_CTS.IsCancellationRequested) break;

                  try
                  {
                    // The status byte is the hex pair at index 4, and bit 0 and bit 1 become the
                    // two flags; for example "03" gives true, true. A malformed reply is ignored,
                    // but lastStatus already holds it, so it is not retried until the reply
                    // changes.
                    byte newStatus = Convert.ToByte(_LastLine.Substring(4, 2), 16);
                    _CBChannel.CurrStatus(Convert.ToBoolean(newStatus & 0x01), Convert.ToBoolean(newStatus & 0x02));
                  }
                  catch // Convert.ToByte  or Substring() may fail 
                  {
                  }
                }
              }

              // Read live event: holt den letzten ("Live") Event: 
              if (_CTS.IsCancellationRequested) break;
              // The reply carries the index of the newest event as four hex digits at index 4; an
              // unchanged reply means there are no new events.
              WriteLine("FFLP0003EB", false);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE10");
              //108F130E20A0B01F2011

              if (lastLEP != _LastLine)     //wenn es keinen neuen Event gab dann nicht weitermachen
              {   //98CE190F20A0B02D2012
                lastLEP = _LastLine;

                // The table only ever holds the events of one cycle.
                dtLiveEvents.Clear();
                dtLiveEvents.AcceptChanges();

                try
                {
                  int counter = 0;            // zaehlt die Schleifendurchgaenge
                  // Works out counter, the last index already delivered, and aktLEP, the newest
                  // index, then fetches the indexes in between, wrapping at _MaxEvents.
                  ushort aktLEP = Convert.ToUInt16(lastLEP.Substring(4, 4), 16);   // holt eine 4stellige HEX-Zahl für den aktuelle Ereignis-Zeiger aus dem Event (ab 0).

                  // 0xFFFF means an empty ring, so nothing is fetched now. The pointer is primed
                  // to _MaxEvents - 1, so the next real pointer makes the following cycle fetch
                  // from index 0.
                  if (aktLEP == 65535)
                  {
                    aktLEP = 0;                 // Somit wird, falls keine Events vorhanden sind, das FFFF ignoriert
                    oldLastEventPtr = (ushort)(_MaxEvents - 1);
                  }
                  else
                  {
                    if (first)
                    {
                      // On the first cycle, the client's pLastLiveEvents sets how many events back
                      // to start. Example: aktLEP 16 and pLastLiveEvents 5 give counter 11, so
                      // events 12 to 16 are fetched. With aktLEP 2 and _MaxEvents 4000, -3 becomes
                      // 3997, so events 3998, 3999, 0, 1 and 2 are fetched.
                      counter = (aktLEP - pLastLiveEvents);      // Der _LastEventPointer minus die von SC sich gemerkte Anzahl, um zu schauen, wieweit der Logger in der Zwischenzeit nachgelegt hat
                      if (counter < 0) counter = _MaxEvents + counter;
                    }
                    else
                    {
                      // Later cycles continue from the newest index of the previous cycle.
                      counter = oldLastEventPtr;  // oldLastEventPtr wurde zuvor mit _LastEventPtr geladen: _LastEventPtr: siehe Leser-Protokoll-Beschreibung
                    }
                    oldLastEventPtr = aktLEP;
                  }
                  while (counter != aktLEP)
                  {   // *=MaxEvents
                    // Incrementing before the fetch means counter itself is never fetched again;
                    // the largest index used is _MaxEvents - 1 before wrapping to 0.
                    if (counter >= _MaxEvents - 1) counter = 0; else counter++;   // *

                    if (_CTS.IsCancellationRequested) break;

                    // The event request carries a CRC, unlike the other polling commands.
                    WriteLine("FFLE" + counter.ToString("X4"), true);

                    // Einen Event empfangen:
                    if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                      throw new Exception("LGE11");
                    // The payload is the reply without its four prefix characters and two CRC
                    // digits; empty or unparsable slots yield no row.
                    GiveEvent7(dtLiveEvents, _LastLine.Substring(4, _LastLine.Length - 6), 0, counter);  //…1=2EED vom 12.10.12 14:45:08   [16_H]
                  }
                  // All new events of one cycle go to the client as one serialized table. If any
                  // step of the fetch throws, the catch skips this delivery and leaves first
                  // unchanged, while oldLastEventPtr has already moved on.
                  if (dtLiveEvents.Count > 0)
                  {
                    _CBChannel.NewLiveEvent(GeneralFunctions.ObjToByteArr(dtLiveEvents));
                  }
                  first = false;
                }
                catch   // Wenn das Einlesen fehlschlägt, soll der restliche Code trotzdem ausgeführt werden
                {
                }
              }

              // regelmäßig see you signal an 'C' senden, um nicht als tot angesehen zu weden:
              if (_CTS.IsCancellationRequested) break;
              // Sent at least every 570 seconds while polling.
              TimeSpan elapsedTime = DateTime.Now - _LastStillAlive;
              if (elapsedTime.TotalSeconds > 570)       // Leser schickt see_you nach 600s. Wir nach 570s
              {
                _CBChannel.StillAlive();
                _LastStillAlive = DateTime.Now;
              }
            }
            finally
            {
              if (lockTaken)
                Monitor.Exit(_SkipPolling);
            }
          }
          ////////////////////
          /* Verwendung von MRE nur wenn durch Exception oder CTS abbrechbar */
          MRE_Disp_Timeout.Wait(250, _CTS.Token);  // ohne MRE Busyloop (ohne Pause)
        }
      }
      catch (Exception X)
      {
        // Clearing _RunTask here and below lets StopAndClose skip its wait once the loop has
        // ended.
        _RunTask = null;       // give chance that no simultanous-access to same serialport occurs as "_InitTask". 
        // A timeout or protocol error ends polling for good and is reported; a cancellation ends
        // it without a report.
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
      _RunTask = null;       // give chance that no simultanous-access to same serialport occurs as "_InitTask". 
    }
    //////////////////////////////
    /// RunTaskJ()
    /// For Leser8JZF, 8JDT only:
    ///
    private void RunTaskJ(byte pLastLiveEvents)
    {                        //pLastLiveEvents ~ 0...254
      try
      {
        // Same cycle as RunTask7, with the short command set of the name-identified readers: no
        // CRC, no FF prefix, status always polled, and different reply offsets.
        ManualResetEventSlim MRE_Disp_Timeout = new ManualResetEventSlim();
        string lastCT     = string.Empty;
        string lastStatus = string.Empty;
        string lastLEP    = string.Empty; // _LastEventPtr  (die aktuelle 4stellige HEX-Nummer des letzten Leser-Events)
        ushort oldLastEventPtr = 0; // die aktuellste "_LastEventPtr" deren Event abgefragt wiord
        dsProt.tblEventsDataTable dtLiveEvents = new dsProt.tblEventsDataTable();
        bool first = true;

        while (true)
        {
          if (_TerminalMode==false)
          {
            bool lockTaken = false;
            try
            {
              Monitor.Enter(_SkipPolling, ref lockTaken);

              if (_CTS.IsCancellationRequested) break;

              // CurrCT:
              WriteLine("CT", false);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE8");
              if (lastCT != _LastLine)
              {
                lastCT = _LastLine;
                if (_CTS.IsCancellationRequested) break;

                // Everything after the two-character prefix is the value; a reply of two
                // characters or fewer is reported as empty.
                if (lastCT.Length <= 2)
                { // Vermutlich FFFF angekommen. 
                  _CBChannel.CurrCT(string.Empty);
                }
                else
                {
                  _CBChannel.CurrCT(lastCT.Substring(2));   //...4=1EADd vom 12.10.12  14:45:08    [16_H]
                }
              }

              // CurrStatus:
              if (_CTS.IsCancellationRequested) break;
              WriteLine("CS", false);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE9");
              if (lastStatus != _LastLine)
              {
                lastStatus = _LastLine;
                if (_CTS.IsCancellationRequested) break;

                try
                {
                  // The status byte is the hex pair right after the two-character prefix.
                  byte newStatus = Convert.ToByte(_LastLine.Substring(2, 2), 16);
                  _CBChannel.CurrStatus(Convert.ToBoolean(newStatus & 0x01), Convert.ToBoolean(newStatus & 0x02));
                }
                catch // Convert.ToByte  or Substring() may fail 
                {
                }
              }

              // Read live event: holt den letzten ("Live") Event: 
              if (_CTS.IsCancellationRequested) break;
              WriteLine("LEP", false);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE12");
              //108F130E20A0B01F2011

              if (lastLEP != _LastLine)     //wenn es keinen neuen Event gab dann nicht weitermachen
              {   //98CE190F20A0B02D2012
                lastLEP = _LastLine;

                dtLiveEvents.Clear();
                dtLiveEvents.AcceptChanges();

                try
                {
                  int counter = 0; // zaehlt die Schleifendurchgaenge
                  // The pointer is four hex digits after the three-character LEP prefix; the wrap
                  // and first-cycle arithmetic is the same as in RunTask7.
                  ushort aktLEP = Convert.ToUInt16(lastLEP.Substring(3, 4), 16);   // holt eine 4stellige HEX-Zahl für den aktuelle Ereignis-Zeiger aus dem Event (ab 0).

                  if (aktLEP == 65535)
                  {
                    aktLEP = 0;                 // Somit wird, falls keine Events vorhanden sind, das FFFF ignoriert
                    oldLastEventPtr = (ushort)(_MaxEvents - 1);
                  }
                  else
                  {
                    if (first)
                    {
                      counter = (aktLEP - pLastLiveEvents); // Der LEP minus die von SC sich gemerkte Anzahl, um zu schauen, wieweit der Logger in der Zwischenzeit nachgelegt hat
                      if (counter < 0) counter = _MaxEvents + counter;
                    }
                    else
                    {
                      counter = oldLastEventPtr; // oldLastEventPtr wurde zuvor mit _LastEventPtr geladen: _LastEventPtr: siehe Leser-Protokoll-Beschreibung
                    }
                    oldLastEventPtr = aktLEP;
                  }
                  while (counter != aktLEP)
                  {   // *=MaxEvents
                    if (counter >= _MaxEvents - 1) counter = 0; else counter++; // *

                    if (_CTS.IsCancellationRequested) break;

                    WriteLine("LE" + counter.ToString("X4"), false);

                    // Einen Event empfangen:
                    if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                      throw new Exception("LGE11");
                    // The payload starts after six characters: LE plus the four hex index digits
                    // echoed back.
                    GiveEventJ(dtLiveEvents, _LastLine.Substring(6), 0, counter);
                  }

                  if (dtLiveEvents.Count > 0)
                  {
                    _CBChannel.NewLiveEvent(GeneralFunctions.ObjToByteArr(dtLiveEvents));
                  }
                  first = false;
                }
                catch   // Wenn das Einlesen fehlschlägt, soll der restliche Code trotzdem ausgeführt werden
                {
                }
              }

              // regelmäßig see you signal an 'C' senden, um nicht als tot angesehen zu weden:
              if (_CTS.IsCancellationRequested) break;
              TimeSpan elapsedTime = DateTime.Now - _LastStillAlive;
              if (elapsedTime.TotalSeconds > 570)       // Leser schickt see_you nach 600s. Wir nach 570s
              {
                _CBChannel.StillAlive();
                _LastStillAlive = DateTime.Now;
              }
            }
            finally
            {
              if (lockTaken)
                Monitor.Exit(_SkipPolling);
            }
          }
          /////////////////////
          // Anzufeuerndes oder durch CTS zu unterbrechendes Timeout
          MRE_Disp_Timeout.Wait(250, _CTS.Token);  // ohne MRE Busyloop (ohne Pause)
        }
      }
      catch (Exception X)
      {
        _RunTask = null;       // give chance that no simultanous-access to same serialport occurs as "_InitTask". 
        if (!_CTS.IsCancellationRequested )
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
      _RunTask = null;       // give chance that no simultanous-access to same serialport occurs as "_InitTask". 
    }
    //////////////////////////////////////////

    private void SetSerieNr7(ref string pSerienNr)
    {    // wenn neu ausgelieferter Leser S/N "FFFFFFFFFFFFFFFFFFFF" hat wird eine Zufallsnummer zugewiesen
      // The serial number is twenty characters starting at index 4 of the reply; one beginning
      // with ten F's counts as unset.
      WriteLine("FFLS0000EB", false);
      if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
        throw new Exception("LGE13");
      if (_LastLine.Substring(4, 20).StartsWith("FFFFFFFFFF"))
      {  // vermutlich FFFF... angekommen
        StringBuilder sb = new StringBuilder(20);   //random SN FF0040DF9A6500BFBB10
        for (int i = 0; i < 10; i++)
        {
          // Ten random values from 0 to 254 are each written as two uppercase hex digits, with a
          // leading zero where needed, giving 20 characters. Example: 15 gives "F", padded to
          // "0F".
          string s = Convert.ToString(_Rnd.Next(255), 16).ToUpper();
          if (s.Length < 2) sb.Append("0");
          sb.Append(s);
        }
        if (_CTS.IsCancellationRequested) return;

        pSerienNr = sb.ToString();
        // The new number is written with CRC and must be ACKed; a failure throws and aborts
        // InitTask before the number reaches the client.
        WriteLine("FFSS0000" + pSerienNr, true);
        
        if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
          throw new Exception("LGE14");
        if (!_LastLine.Contains(ACK))
          throw new Exception("LGE15");
      }
      else
      {
        // A serial number that is already set is taken as it is.
        pSerienNr = _LastLine.Substring(4, 20);    // z.B. FF0040DF9A6500BFBB10
      }
    }
    //////////////////////

    private void SetSerieNrJ(ref string pSerienNr)
    {    // wenn neu ausgelieferter Leser S/N "FFFFFFFFFFFFFFFFFFFF" hat wird eine Zufallsnummer zugewiesen
      // Here only an all-F twenty-character value at index 2 counts as unset; the reply prefix is
      // two characters.
      WriteLine("LS", false);       //"LS0040DF9A6500BFBB10"
      if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
        throw new Exception("LGE13");
      if (_LastLine.Substring(2, 20) == "FFFFFFFFFFFFFFFFFFFF")
      {  // vermutlich FFFF... angekommen
        StringBuilder sb = new StringBuilder(20);   //random SN FF0040DF9A6500BFBB10
        for (int i = 0; i < 10; i++)
        {
          string s = Convert.ToString(_Rnd.Next(255), 16).ToUpper();
          if (s.Length < 2) sb.Append("0");
          sb.Append(s);
        }
        if (_CTS.IsCancellationRequested) return;

        pSerienNr = sb.ToString();
        // Written without CRC, like all commands of these reader types.
        WriteLine("SS" + pSerienNr, false);    //"SSFF0040DF9A6500BFBB10"
        
        if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
          throw new Exception("LGE14");
        if (!_LastLine.Contains(ACK))
          throw new Exception("LGE15");
      }
      else
      {
        pSerienNr = _LastLine.Substring(2, 20);    // z.B. FF0040DF9A6500BFBB10
      }
    }
    //////////////////////

    private void SendDateTimeNow()
    {       /*Rohdaten: "FFSUAAB7Ce";*/    // SB: SetUhrzeitSendKommando. 
      StringBuilder sb = new StringBuilder(30);
      // Named reader types take the short SU prefix; the others take FFSU0000, with the CRC
      // decided by _MitCRC.
      string sRef= ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT) || (_LeserTyp == eLeserTyp.LeserBorcersAcut)) ? "SU" : "FFSU0000";
      sb.Append(sRef);                   // String-Konstante im Leser

      DateTime currDT = DateTime.Now;
      sb.Append(currDT.Second.ToString("00"));           //ss
      sb.Append(currDT.Minute.ToString("00"));           //mm
      sb.Append(currDT.Hour.ToString("00"));             //hh
      // The fields are seconds, minutes, hours, weekday, day, month and two-digit year, each as
      // two decimal digits. The weekday runs from 1 (Monday) to 7, so Sunday's 0 becomes 7.
      // Example: 14:05:09 on a Sunday starts with 09 05 14 07.
      int tmp = (int)currDT.DayOfWeek;                   // 0 = Sunday, 1 = Monday, 2 = Tuesday, etc
      if (tmp == 0) tmp = 7;                             // uns fngt die Woche am Montag an
      sb.Append(tmp.ToString("00"));                     //u
      sb.Append(currDT.Day.ToString("00"));              //dd
      sb.Append(currDT.Month.ToString("00"));            //mm
      // Only years 2000 to 2099 fit the two digits.
      int y = currDT.Year - 2000;
      sb.Append(y.ToString("00"));                       //yy;

      WriteLine(sb.ToString(), _MitCRC);            // bei FF-NEWS CRC
      
      if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
        throw new Exception("LGE16");

      // Any reply containing ACK anywhere counts as accepted.
      if (!_LastLine.Contains(ACK))
        throw new Exception("LGE17");
    }
    ////////////////////////

    private dsProt.tblEventsRow GiveEvent7(dsProt.tblEventsDataTable pDT, string pEvent, int pLeserID, int pDownloadPtr)   // pDownloadPtr(_Offset): Wird als Ticks zu Wann addiert
    {
      try
      {     // z.B. 3332 23 18 1A180107 05 08 08 05 02 A080
            // FFFFFFFFFFFFFFFFFFFFFFFFFFFFFF   bzw bei Leser7: FFFFFFFFFFFFFFFFFFFF
        if (pEvent == "FFFFFFFFFFFFFFFFFFFF")               // Somit wird, falls keine Events vorhanden sind, das FFFF ignoriert
        {
          return null;
        }

        // Payload layout (20 characters): key at 0-9, minute at 10-11, hour at 12-13, day at
        // 14-15, month at 16-17, year at 18-19.
        dsProt.tblEventsRow newRow = pDT.NewtblEventsRow();

        //2C4E1E5410200FA0A00E
        int tag = Convert.ToInt32(pEvent.Substring(14, 2), 16) & 0x3F;
        // Day and month are BCD bytes: masked, printed as hex and read back as decimal. Example:
        // day byte "A5" gives 0xA5 & 0x3F = 0x25, so day 25, and its top bits, 0x80 >> 6 = 2, give
        // Berechtigung.
        string s = tag.ToString("X2");
        tag = Convert.ToInt32(s);
        int monat = Convert.ToInt32(pEvent.Substring(16, 2), 16) & 0x1F;
        s = monat.ToString("X2");
        monat = Convert.ToInt32(s);
        // Year, hour and minute are plain decimal digits; a bad digit or an impossible date
        // throws, and the catch returns null.
        int jahr = Convert.ToInt32(pEvent.Substring(18, 2)) + 2000;
        int stunde = Convert.ToInt32(pEvent.Substring(12, 2));
        int minute = Convert.ToInt32(pEvent.Substring(10, 2));
        DateTime zeit = new DateTime(jahr, monat, tag, stunde, minute, 0);
        // Adding the ring index as ticks keeps rows from the same minute distinct and in ring
        // order.
        newRow.Wann = zeit.AddTicks(pDownloadPtr);
        newRow.TP = pEvent.Substring(0, 10);
        newRow.Berechtigung = Convert.ToByte((Convert.ToInt32(pEvent.Substring(14, 2), 16) & 0xC0) >> 6);
        // Example: month byte "32" gives month 0x12 = 12 and SchaltEreignis (0x32 & 0xE0) >> 5 =
        // 1.
        newRow.SchaltEreignis = Convert.ToByte((Convert.ToInt32(pEvent.Substring(16, 2), 16) & 0xE0) >> 5);
        newRow.LeserID = pLeserID;
        pDT.AddtblEventsRow(newRow);
        // Rows are committed one by one, so the table carries no pending additions.
        newRow.AcceptChanges();    // Wird sonst in HoleAlle.. nicht geschrieben
        
        return newRow;
      }
      catch // Convert.ToByte  or Substring() may fail 
      {
        return null;
      }
    }
    //////////////////////////////

    private dsProt.tblEventsRow GiveEventJ(dsProt.tblEventsDataTable pDT, string pEvent, int pLeserID, int pDownloadPtr)
    {     // 0F06071400BB040000810012AAC8220700FFFFFFFFFFBB5E9D5A29000000810012E00935FA     Leser8
          //          Jahr:           ss44 17 23 07186 139315319 2 4 730 09 06 15 0 2  A2DF
          //                                                                          LeserE.:NEWS8FB    ELF      MA4
      //     5893201104090507060000002F050000800015AAC8000000000000000000000000000000042D   //Borchers Acut ACUTAA00 AA
      if (pEvent == "FFFFFFFFFFFFFFFFFFFFFFFFFF")               // Somit wird, falls keine Events vorhanden sind, das FFFF ignoriert
      {
        // All-F payloads of either length mark an empty slot and give no row.
        return null;
      }
      if (pEvent == "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFF")
      {
        return null;
      }

      try
      {     // z.B. 2932110209050710020000002D000000800014580D
        dsProt.tblEventsRow newRow = pDT.NewtblEventsRow();

        // The payload starts with day, month, year, hour, minute and second as plain decimal
        // pairs; a bad value throws, and the catch returns null.
        int tag = Convert.ToInt32(pEvent.Substring(0, 2));
        int monat = Convert.ToInt32(pEvent.Substring(2, 2));
        int jahr = Convert.ToInt32(pEvent.Substring(4, 2)) + 2000;
        int stunde = Convert.ToInt32(pEvent.Substring(6, 2));
        int minute = Convert.ToInt32(pEvent.Substring(8, 2));
        int sekunde = Convert.ToInt32(pEvent.Substring(10, 2));
        DateTime zeit = new DateTime(jahr, monat, tag, stunde, minute, sekunde);
        newRow.Wann = zeit.AddTicks(pDownloadPtr);
        if (_LeserTyp == eLeserTyp.LeserBorcersAcut)
        {
          // LeserBorcersAcut uses a 14-character key, the other types a 10-character one; the two
          // hex bytes after the key are Berechtigung and SchaltEreignis.
          newRow.TP = pEvent.Substring(12, 14);
          newRow.Berechtigung = Convert.ToByte(pEvent.Substring(26, 2), 16);
          newRow.SchaltEreignis = Convert.ToByte(pEvent.Substring(28, 2), 16);
        }
        else
        {
          newRow.TP = pEvent.Substring(12, 10);
          newRow.Berechtigung = Convert.ToByte(pEvent.Substring(22, 2), 16);
          newRow.SchaltEreignis = Convert.ToByte(pEvent.Substring(24, 2), 16);
        }
        newRow.LeserID = pLeserID;
        pDT.AddtblEventsRow(newRow);
        newRow.AcceptChanges();    // Wird sonst in HoleAlle.. nicht geschrieben
        
        return newRow;
      }
      catch // Convert.ToByte  or Substring() may fail 
      {
        return null;
      }
    }
    /////////////////////////////

    public string[] GetListofAvailableCOMPorts()   // published function vom dem SCApp.exe abgerufen wird
    {
      string[] ports = null;
      try
      {
        // Returns null if the port list cannot be read.
        ports = SerialPort.GetPortNames();
      }
      catch {}
      return ports;
    }
    /////////////////////////////////
    /// SaveCfg7()
    /// Leser 7..
    ///
    public void SaveCfg7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin)
    {
      // Returns immediately; the result arrives later as SaveCfgFinished or ErrOccurred.
      Task.Factory.StartNew(()=>SaveCfg7_Task(pBit0, pBit1, pBit2, pBit3, pBit4, pBit5, pBit6, pBit7, pSchaltzeit, pSekMin));
    }
    /////////////////////////////
    /// SaveCfg7_Task()
    /// Leser 7..
    /// 
    private void SaveCfg7_Task(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin)
    {
      try
      {
        bool lockTaken = false;
        byte bits;

        try
        {
          // Blocks until the current poll cycle or another one-shot task has released the lock.
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;

          // Bitfeld:
          bits = 0;
          // Each flag sets one bit, with pBit0 the lowest. Example: pBit0 and pBit3 give 0x09,
          // sent as "09".
          if (pBit0) bits |= 0x01;
          if (pBit1) bits |= 0x02;
          if (pBit2) bits |= 0x04;
          if (pBit3) bits |= 0x08;
          if (pBit4) bits |= 0x10;
          if (pBit5) bits |= 0x20;
          if (pBit6) bits |= 0x40;
          if (pBit7) bits |= 0x80;
          WriteLine("FFSP000000" + bits.ToString("X2"), true);  // "X2" uppercase ... siehe Buch SS.215, 'CRC in HEX 2 Zeichen_gross)
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE18");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE19");

          // Schaltzeit + Einheit:
          if (_CTS.IsCancellationRequested) return;
          // The second parameter holds the switching time in the low seven bits and pSekMin in bit
          // 7; for example 5 with pSekMin gives 0x85.
          bits = pSchaltzeit;
          if (pSekMin)
            bits |= 0x80;
          WriteLine("FFSP000100" + bits.ToString("X2"), true);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE20");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE19");

          // Completing an exchange also counts as a sign of life, so polling delays its next
          // StillAlive.
          _CBChannel.SaveCfgFinished();
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////////
    /// SaveCfgJ()
    /// 8J
    /// 
    public void SaveCfgJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, ushort pTasterMax, ushort pTPZS, byte[] pOUTFunc)
    {
      Task.Factory.StartNew(()=> SaveCfgJ_Task(pModus, pAnzahlTP, pAnzahlEvents, pSchaltdauer, pTasterMax, pTPZS, pOUTFunc));
    }
    ///////////////////////////////
    /// SaveCfgJ_Task()
    /// 8J
    /// 
    private void SaveCfgJ_Task(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, ushort pTasterMax, ushort pTPZS, byte[] pOUTFunc)
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;

          // Modus:
          WriteLine("SM" + pModus.ToString("X2"), false);
          // Each setting is sent and must be ACKed before the next; the first failure stops the
          // rest, which can leave the reader partly updated.
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE21");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE22");

          // Schaltdauer:
          WriteLine("SSD" + pSchaltdauer.ToString("X4"), false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE23");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE24");

          // Aktive Taster:
          WriteLine("SAT" + pAnzahlTP.ToString("X4"), false);   // "SAT" "AT" -> (A)ktivierte (T)aster: 0004, wenn der Taster SOT von 1 gesendet wird
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE25");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE26");
          // The cached sizes follow the reader only after its ACK, so later downloads use the new
          // ring size.
          _MaxTP = pAnzahlTP;

          // Aktive Events:
          WriteLine("SAE" + pAnzahlEvents.ToString("X4"), false);   // (A)ktivierte (E)vents
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE27");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE28");
          _MaxEvents = pAnzahlEvents;

          // Only protocol version 2 or higher accepts STM, and only version 3 or higher accepts
          // STZS. With version 0, as for the hex-version readers, both are skipped.
          if (_CommVersion >= 2)   // StdMaxWert: 2999	(TA_MaxWert)
          {
            // max. Tasterlänge (nur bei 8JA ab CommVersion 2 einstellbar)
            WriteLine("STM" + pTasterMax.ToString("X4"), false);   // (T)aster-(M)ax-Zeit   
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE55");
            if (!_LastLine.Contains(ACK))
              throw new Exception("LGE56");
          }

          if (_CommVersion >= 3)   // StdMaxWert: 0	Zeitschema-Aktiv (TPZS)
          {
            // Soll ein Zeitschema verwendet werden ?
            WriteLine("STZS" + pTPZS.ToString("X4"), false);   // (T)aster(P)(Z)eit(S)chema    
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE57");
            if (!_LastLine.Contains(ACK))
              throw new Exception("LGE58");
          }

          // Output-Funktionen:
          StringBuilder str = new StringBuilder();
          // Every byte becomes two uppercase hex digits, so n functions give 2n characters after
          // SOF.
          for (int i = 0; i < pOUTFunc.Length; i++)
          {
            str.Append(pOUTFunc[i].ToString("X2"));
          }
          WriteLine("SOF" + str.ToString(), false);  // (Set) (O)utput(F)unktionen  : z.B. 8J wird: SOF000302_01_010000_03_1A
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE29");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE30");

          _CBChannel.SaveCfgFinished();
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////
    /// LoadCfg()
    /// 
    public void LoadCfg()
    {
      // Only Leser8J_ZF and Leser8J_DT use the short-command loader; every other type,
      // LeserBorcersAcut included, goes to LoadCfg7_Task.
      if ((_LeserTyp != eLeserTyp.Leser8J_ZF) && (_LeserTyp != eLeserTyp.Leser8J_DT))
      {
        Task.Factory.StartNew(()=> LoadCfg7_Task());        
      }
      else
      {
        Task.Factory.StartNew(()=> LoadCfgJ_Task());        
      }
    }
    //////////////////////////
    /// LoadCfg7_Task()
    /// Leser 7
    private void LoadCfg7_Task()
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;

          WriteLine("FFLP0000E8", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE31");
          // The parameter byte is the hex pair at index 6 of the reply, the inverse of what
          // SaveCfg7_Task writes.
          byte bits = Convert.ToByte(_LastLine.Substring(6, 2), 16);
          bool bit0=Convert.ToBoolean(bits & 0x01);
          bool bit1=Convert.ToBoolean(bits & 0x02);
          bool bit2=Convert.ToBoolean(bits & 0x04);
          bool bit3=Convert.ToBoolean(bits & 0x08);
          bool bit4=Convert.ToBoolean(bits & 0x10);
          bool bit5=Convert.ToBoolean(bits & 0x20);
          bool bit6=Convert.ToBoolean(bits & 0x40);
          bool bit7=Convert.ToBoolean(bits & 0x80);

          if (_CTS.IsCancellationRequested) return;
          WriteLine("FFLP0001E9", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE32");
          // The low seven bits are the switching time and bit 7 the unit flag; for example 0x85
          // gives 5 and true.
          bits  = Convert.ToByte(_LastLine.Substring(6, 2), 16);
          byte schaltzeit = (byte)(bits & 0x7F);
          bool sekMin     = Convert.ToBoolean(bits & 0x80);
          
          _CBChannel.LoadCfgFinished7(bit0, bit1, bit2, bit3, bit4, bit5, bit6, bit7, schaltzeit, sekMin);
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////
    /// LoadCfgJ_Task()
    /// Kommandos, Leser8J, 8JA, 8JZF, 8JDT (ohne Versionszeile) 
    private void LoadCfgJ_Task()
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;

          // StdMaxWert: 3           Modus
          WriteLine("LM", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE33");
          // Each value follows the command's own echo in the reply: index 2 after LM, index 3
          // after three-letter commands, and index 4 after LTZS.
          byte modus   = Convert.ToByte(_LastLine.Substring(2, 2), 16);

          // StdMaxWert: 100         SchaltDauer
          WriteLine("LSD", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE34");
          ushort schaltDauer = Convert.ToUInt16(_LastLine.Substring(3, 4), 16);

          // StdMaxWert: 1000	   Anzahl Taster  (AT)
          WriteLine("LAT", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE35");
          // Loading also refreshes the cached sizes that the downloads and the poll wraparound
          // use.
          _MaxTP = Convert.ToUInt16(_LastLine.Substring(3, 4), 16);

          // StdMaxWert: 4000	   Anzahl Events  (AE)
          WriteLine("LAE", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE36");
          _MaxEvents = Convert.ToUInt16( _LastLine.Substring(3, 4), 16);

          // StdMaxWert: 2999	   max. Tasterlänge (nur bei 8JA ab CommVersion 2 vorhanden)  (TM)
          int tMax = -1;
          // tMax and tzs stay -1 when the protocol version lacks the setting.
          if (_CommVersion >= 2)  
          {
            WriteLine("LTM", false);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE54");
            tMax = Convert.ToUInt16(_LastLine.Substring(3, 4), 16);
          }

          // StdMaxWert: 0	       Zeitschema-Aktiv (nur ab CommVersion 3 vorhanden)  (TZS) 
          int tzs = -1;
          if (_CommVersion >= 3)
          {
            WriteLine("LTZS", false);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE59");
            tzs = Convert.ToUInt16(_LastLine.Substring(4, 4), 16);
          }

          // StdMaxWert: XX? msSec 	Output-Funktionen  (OF)
          WriteLine("LOF", false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE37");
          // Output functions are the hex pairs after the LOF prefix, and integer division drops an
          // odd trailing character. Example: a 9-character reply gives 3 bytes.
          int anz = (_LastLine.Length - 3) / 2;
          byte[] outFunc = new byte[anz];
          for (int i = 0; i < anz; i++)
          {
            outFunc[i] = Convert.ToByte(_LastLine.Substring(i * 2 + 3, 2), 16);
          }

          _CBChannel.LoadCfgFinishedJ(modus, _MaxTP, _MaxEvents, schaltDauer, tMax, tzs, outFunc);
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    /////////////////////////////////////
    /// HoleLetzteEreignisse()
    /// 
    public void HoleLetzteEreignisse(int pLeserID)
    {
      // Downloads only the events not yet acknowledged to the reader, then moves the reader's
      // download pointer.
      Task.Factory.StartNew(()=> HoleLetzteEreignisseTask(pLeserID));
    }
    /////////////////////////////////////
    /// HoleLetzteEreignisseTask()
    /// 
    private void HoleLetzteEreignisseTask(int pLeserID)
    {
      try
      { 
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          // The defaults are the prefixed commands of the hex-version readers, with the value at
          // index 4; the named types use LEP/LDP/SDP, with the value at index 3.
          string leCmd = "FFLP0003EB";   // 7 or 8
          string lPcmd = "FFLP0004EC";   // 7 or 8
          string sPcmd = "FFSP0004";     //           // "FFLP0004EC"  -> "FFLP0004EC0010"
          int ofs = 4;
          if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT) || (_LeserTyp == eLeserTyp.LeserBorcersAcut))
          {          // for 8J_ZF, 8J_DT, BorchersAcut only:
            ofs = 3;
            leCmd = "LEP";
            lPcmd = "LDP";
            sPcmd = "SDP";
          }

          dsProt.tblEventsDataTable dtEvents = new dsProt.tblEventsDataTable();
          if (_CTS.IsCancellationRequested) return;

          // PointerAlt lesen
          WriteLine(leCmd, false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE12");

          // dnPointer is the newest event (the live pointer) and aktPointer the last one already
          // downloaded; 0xFFFF in either counts as 0.
          int dnPointer = Convert.ToInt32(_LastLine.Substring(ofs, 4), 16);
          if (_CTS.IsCancellationRequested) return;

          // pointer lesen:
          WriteLine(lPcmd, false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE38");

          int aktPointer = Convert.ToInt32(_LastLine.Substring(ofs, 4), 16);

          if (dnPointer == 65535) dnPointer = 0;
          if (aktPointer == 65535) aktPointer = 0;

          // hole alle neuen Events
          if (aktPointer != dnPointer)
          {
            // The progress count is dnPointer - aktPointer, which is negative after a wrap;
            // _MaxEvents is passed along too.
            cSendProgress sendProg = new cSendProgress(_CBChannel, dnPointer - aktPointer, 0.5, _MaxEvents);
            while (aktPointer != dnPointer)
            {
              // Fetches from aktPointer + 1 up to dnPointer, wrapping to 0 after _MaxEvents - 1.
              // Example: aktPointer 10 and dnPointer 13 fetch 11, 12 and 13.
              if (aktPointer >= _MaxEvents - 1)  // +1
                aktPointer = 0;
              else
                aktPointer++;

              if (_CTS.IsCancellationRequested) return;

              // Here the CRC and FF prefix depend on the reader type, unlike in the poll loops.
              WriteLine(_FF + "LE" + aktPointer.ToString("X4"), _MitCRC);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE11");

              if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT) || (_LeserTyp == eLeserTyp.LeserBorcersAcut))
                GiveEventJ(dtEvents, _LastLine.Substring(6), pLeserID, aktPointer);
              else           // Leser7 
                GiveEvent7(dtEvents, _LastLine.Substring(4, _LastLine.Length - 6), pLeserID, aktPointer);
              sendProg.SendNextValue();
            }
            sendProg.SendMax();
            // After the loop aktPointer equals dnPointer, and it is sent back so the reader counts
            // everything up to it as downloaded; for example, after reading up to 13 a hex-version
            // reader gets FFSP0004000D.
            dtEvents.AcceptChanges();

            // "FFSP0004XXXX":    "Sende Leser Pointer der zuletzt geladenen Daten" --> diesen merkt sich der Leser und benützt ihn zur Berechnung der FIFO.
            WriteLine(sPcmd + aktPointer.ToString("X4"), _MitCRC);   // "X4" uppercase ... HEX-Zahl mit FüllZeichen "0" auf 4 Stellen
            // The client gets the table only after the reader has ACKed the new pointer; with no
            // new events an empty table is sent and no pointer is written.
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE39");
            if (!_LastLine.Contains(ACK))
              throw new Exception("LGE40");
          }

          _CBChannel.EventsReadFinished(GeneralFunctions.ObjToByteArr(dtEvents));
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    
    /// <summary>
    /// Reads the whole ring and keeps only events between pVon and pBis, both inclusive.
    /// </summary>
    public void HoleEreignisseDT(int pLeserID, DateTime pVon, DateTime pBis)
    {
      Task.Factory.StartNew(()=>HoleEreignisseDTTask(pLeserID, pVon, pBis));
    }
    
    private void HoleEreignisseDTTask(int pLeserID, DateTime pVon, DateTime pBis)
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          dsProt.tblEventsDataTable dtEvents = new dsProt.tblEventsDataTable();
          // Every slot from 0 to _MaxEvents - 1 costs one round trip, whatever the range.
          cSendProgress sendProg = new cSendProgress(_CBChannel, _MaxEvents, 0.95);

          for (int c = 0; c < _MaxEvents; c++)
          {
            if (_CTS.IsCancellationRequested) return;

            WriteLine(_FF + "LE" + c.ToString("X4"), _MitCRC);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE11");

            dsProt.tblEventsRow row;

            // Die GiveEvent-Routinen fügen der dtEvents-Tabelle eine neue Zeile (mit der jeweiligen Nr) hinzu:
            if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT) || (_LeserTyp == eLeserTyp.LeserBorcersAcut))
              row = GiveEventJ(dtEvents, _LastLine.Substring(6), pLeserID, c);
            else                                                     // Leser7:
              row = GiveEvent7(dtEvents, _LastLine.Substring(4, _LastLine.Length - 6), pLeserID, c);

            // Nur Ereignisse im gewünschten Zeitbereich behalten: liegt der soeben eingefügte außerhalb, wird er entfernt
            if ((row != null) && ((row.Wann < pVon) || (row.Wann > pBis)))
            {
              // Deleting a just-added, committed row marks it deleted; AcceptChanges below then
              // removes it before serialization.
              row.Delete();
            }
            sendProg.SendNextValue();
          }
          sendProg.SendMax();
          dtEvents.AcceptChanges();
          _CBChannel.EventsReadFinished(GeneralFunctions.ObjToByteArr(dtEvents));
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }  //try
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////////////////////////
    /// HoleAlleEreignisse()
    /// 
    public void HoleAlleEreignisse(int pLeserID)
    {
      // Same loop as HoleEreignisseDT without the filter; neither call moves the reader's download
      // pointer.
      Task.Factory.StartNew(()=>HoleAlleEreignisseTask(pLeserID));
    }
    //////////////////////////////////////////////
    /// 
    private void HoleAlleEreignisseTask(int pLeserID)
    {
      try
      { 
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);
          
          dsProt.tblEventsDataTable dtEvents = new dsProt.tblEventsDataTable();
          cSendProgress sendProg = new cSendProgress(_CBChannel, _MaxEvents, 0.95);

          // holt alle Events des Lesers in dtEvents
          for (int c = 0; c < _MaxEvents; c++)
          {
            if (_CTS.IsCancellationRequested) return;

            WriteLine(_FF + "LE" + c.ToString("X4"), _MitCRC);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE11");

            // Die GiveEvent-Routinen fügen der dtEvents-Tabelle eine neue Zeile (mit der jeweiligen Nr) hinzu:
            if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT) || (_LeserTyp == eLeserTyp.LeserBorcersAcut))
              GiveEventJ(dtEvents, _LastLine.Substring(6), pLeserID, c);
            else   // Leser7
              GiveEvent7(dtEvents, _LastLine.Substring(4, _LastLine.Length - 6), pLeserID, c);
            sendProg.SendNextValue();
          }
          sendProg.SendMax();
          dtEvents.AcceptChanges();
          _CBChannel.EventsReadFinished(GeneralFunctions.ObjToByteArr(dtEvents));
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////
    /// SaveTP_ZS()
    /// 
    public void SaveTP_ZS(byte[] pDSTP_ZS)
    {
      Task.Factory.StartNew(()=> SaveTP_ZSTask(pDSTP_ZS));
    }
    //////////////////////////
    /// SaveTP_ZSTask()
    ///     
    private void SaveTP_ZSTask(byte[] pDSTP_ZS)
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;

          // The client sends the key table with its schedules as a serialized dsTP_ZS.
          dsTP_ZS dsTP_ZS = GeneralFunctions.ByteArrToObj(pDSTP_ZS) as dsTP_ZS;
          // At most _MaxTP keys are sent and extra rows are left out. Example: 12 rows with _MaxTP
          // 10 send keys 0 to 9.
          int anzTP = (dsTP_ZS.tblTP.Count < _MaxTP) ? dsTP_ZS.tblTP.Count : _MaxTP;
          cSendProgress sendProg = new cSendProgress(_CBChannel, anzTP - 1, 0.5);

          // Status texts go out on separate tasks, so the callback does not hold up the port
          // exchange.
          Task.Factory.StartNew(()=>_CBChannel.SetStatusText("LG1"));

          // an dieser stelle werden nur Tx gesendet
          for (anzTP = 0; (anzTP < dsTP_ZS.tblTP.Count) && (anzTP < _MaxTP); anzTP++)
          {
            if (_CTS.IsCancellationRequested) return;

            // anzTP is reused as the loop index and ends at the same capped count computed above.
            WriteLine(_FF + "ST" + anzTP.ToString("X4") + dsTP_ZS.tblTP[anzTP].TPNr, _MitCRC);
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE41");
            if (!_LastLine.Contains(ACK))
              throw new Exception("LGE42");

            sendProg.SendNextValue();   //Progress
          }

          Task.Factory.StartNew(()=>_CBChannel.SetStatusText("LG2"));

          // anschliessend Zeitschemata senden
          sendProg = new cSendProgress(_CBChannel, anzTP - 1, 0.95);
          // Every key owns four schedule slots starting at index key * 4. Leser8JA and Leser8J_DT
          // fill them with two date ranges followed by two weekday/time records; all other types
          // use four weekday/time records.
          int iSchemata = (_LeserTyp == eLeserTyp.Leser8JA || _LeserTyp == eLeserTyp.Leser8J_DT) ? 2 : 4;  // Leser8JA und Leser8J_DT haben nur 2 Zeitschemata, sonst 4
          for (int c = 0; c < anzTP; c++)
          {
            int cLeserIndex = c * 4;
            dsTP_ZS.tblZeitschema2Row[] zs2 = dsTP_ZS.tblTP[c].GettblZeitschema2Rows();
            dsTP_ZS.tblZeitschema3Row[] zs3 = null;

            // The number of schedule rows must match exactly, otherwise the upload stops with
            // LGE43 or LGE44 after the keys have already been written.
            if ((zs2 == null) || (zs2.Length != iSchemata))
              throw new Exception("LGE43");
            if (_LeserTyp == eLeserTyp.Leser8JA || _LeserTyp == eLeserTyp.Leser8J_DT)
            { // für Leser8JA und Leser8J_DT:                                                             
              zs3 = dsTP_ZS.tblTP[c].GettblZeitschema3Rows();
              if ((zs3 == null) || (zs3.Length != iSchemata))
                throw new Exception("LGE44");
              for (int j = 0; j < iSchemata; j++)
              {
                dsTP_ZS.tblZeitschema3Row r3 = zs3[j];

                if (_CTS.IsCancellationRequested) return;
                // The year goes out as a hex pair and day and month as decimal pairs, matching how
                // LoadTP_ZSTask parses them.
                WriteLine(
                    _FF + "SZ" + cLeserIndex.ToString("X4")                    // -> "SZ" + index (4 hex digits) + Datumsbereich
                    + r3.JahrVon.ToString("X2")
                    + r3.TagVon.ToString("00")
                    + r3.MonatVon.ToString("00")
                    + r3.TagBis.ToString("00")
                    + r3.MonatBis.ToString("00"), _MitCRC);
                if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                  throw new Exception("LGE45");
                if (!_LastLine.Contains(ACK))
                  throw new Exception("LGE46");
                cLeserIndex++;
              }
            }

            for (int i = 0; i < iSchemata; i++)
            {                    // für alle Leser
              byte bit = 0;
              dsTP_ZS.tblZeitschema2Row r2 = zs2[i];

              // Weekdays map Monday to bit 0x02 up to Sunday at 0x80, leaving bit 0x01 clear.
              // Example: Monday and Friday give 0x22.
              if (r2.Sonntag) bit |= 0x80;
              if (r2.Samstag) bit |= 0x40;
              if (r2.Freitag) bit |= 0x20;
              if (r2.Donnerstag) bit |= 0x10;
              if (r2.Mittwoch) bit |= 0x08;
              if (r2.Dienstag) bit |= 0x04;
              if (r2.Montag) bit |= 0x02;

              if (_CTS.IsCancellationRequested) return;
              // The times are sent minute before hour, for both the start and the end.
              WriteLine(
                  _FF + "SZ" + cLeserIndex.ToString("X4")                       // -> "SZ" + index (4 hex digits) + Wochentage + Uhrzeitbereich
                  + bit.ToString("X2")
                  + r2.MinVon.ToString("00")
                  + r2.StdVon.ToString("00")
                  + r2.MinBis.ToString("00")
                  + r2.StdBis.ToString("00"), _MitCRC);
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE45");
              if (!_LastLine.Contains(ACK))
                throw new Exception("LGE46");

              cLeserIndex++;
            }
            sendProg.SendNextValue();  //Progress
          }
          sendProg.SendMax();

          // Anzahl an Tx aktualisieren
          if (_CTS.IsCancellationRequested) return;
          // Finally the number of stored keys is written; only Leser8J_ZF and Leser8J_DT use SAST.
          string sRef = ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT)) ? "SAST" : "FFSP0002";
          WriteLine(sRef + anzTP.ToString("X4"), _MitCRC);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE47");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE48");

          _CBChannel.SaveTP_ZS_Finished();
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    ////////////////////////////
    /// LoadTP_ZS()
    ///     
    public void LoadTP_ZS()
    {
      Task.Factory.StartNew(()=> LoadTP_ZSTask());
    }
    ////////////////////////////
    /// LoadTP_ZSTask()
    ///   
    private void LoadTP_ZSTask()
    {
      try
      {
        bool lockTaken = false;
        dsTP_ZS dsTP_ZS = new dsTP_ZS();

        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;
          // The key count is four hex digits at index 4 in both reply forms.
          string sRef = ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT)) ? "LAST" : "FFLP0002";
          WriteLine(sRef, _MitCRC);       // Anfrage der Anzahl Taster-Records (TP: Taster-Parameter (siehe Leser-Doku) 
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE49");

          int iTPAnz = Convert.ToInt32(_LastLine.Substring(4, 4), 16);

          Task.Factory.StartNew(()=>_CBChannel.SetStatusText("LG3"));

          ArrayList arrZSPointer = new ArrayList();
          cSendProgress sendProg = new cSendProgress(_CBChannel, iTPAnz - 1, 0.5);
          int a;
          // The first pass reads the ten-character key of every record; ZsIndex starts at 0 and is
          // replaced by the schema ID in the second pass.
          for (a = 0; a < iTPAnz; a++)
          {
            if (_CTS.IsCancellationRequested) return;
            WriteLine(_FF + "LT" + a.ToString("X4"), _MitCRC);        // Anfrage der Taster-Records (TP: Taster-Parameter (siehe Leser-Doku).  LT003F
            if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
              throw new Exception("LGE50");
            if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT))
            {
              dsTP_ZS.tblTP.AddtblTPRow(
                                        _LastLine.Substring(6, 10),      // TP, 
                                        0                             // ZsIndex für dieses TP
                                        );
            }
            else
            {   //LastLine: FFLT 0000 37E149371D
              dsTP_ZS.tblTP.AddtblTPRow(
                                        _LastLine.Substring(4, 10),      // TP, 
                                        0                             // ZsIndex für dieses TP
                                        );
            }
            sendProg.SendNextValue();
          }

          Task.Factory.StartNew(()=>_CBChannel.SetStatusText("LG4"));
          sendProg = new cSendProgress(_CBChannel, iTPAnz - 1, 0.95);
          for (a = 0; a < iTPAnz; a++)
          {
            // The second pass reads the four schedule slots at index a * 4 for each key, four
            // slots for every type.
            int anzZS = a * 4;
            ArrayList arrZS = new ArrayList();
            for (int i = 0; i < 4; i++)
            {
              if (_CTS.IsCancellationRequested) return;
              WriteLine(_FF + "LZ" + anzZS.ToString("X4"), _MitCRC);     // Anfrage der Zeitschema-Records (ZS).  LZ003E
              if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
                throw new Exception("LGE51");

              if ((_LeserTyp == eLeserTyp.Leser8J_ZF) || (_LeserTyp == eLeserTyp.Leser8J_DT))
              {
                arrZS.Add(_LastLine.Substring(6, 10));
              }
              else
              {
                arrZS.Add(_LastLine.Substring(4, 10));
              }
              anzZS++;
            }
            // Identical sets of four slot strings share one schedule ID, numbered from 1 in order
            // of first appearance. Example: keys 0, 1 and 2 with sets X, Y and X get IDs 1, 2 and
            // 1.
            bool bSame = false;
            int indexZS = 0;
            for (int b = 0; b < arrZSPointer.Count; b++)
            {
              ArrayList arrZSFull = (ArrayList)arrZSPointer[b];
              bSame = true;
              for (int c = 0; c < 4; c++)     // mit den 4 zeitschema vergleichen
              {
                if ((string)arrZSFull[c] != (string)arrZS[c])
                {
                  bSame = false;
                  break;
                }
              }
              if (bSame)
              {
                indexZS = b;
                break;
              }
            }
            if (bSame)
              dsTP_ZS.tblTP[a].ZeitschemaID = indexZS + 1;
            else
            {
              arrZSPointer.Add(arrZS);
              dsTP_ZS.tblTP[a].ZeitschemaID = arrZSPointer.Count;
            }
            sendProg.SendNextValue();
          }
          sendProg.SendMax();

          // Hole die zugewiesenen Zeitschemata:
          for (a = 0; a < arrZSPointer.Count; a++)
          {
            // Each distinct set becomes rows with ID a + 1, matching the IDs assigned above.
            ArrayList arrZSrec = (ArrayList)arrZSPointer[a];
            int b = 0;
            // For Leser8JA and Leser8J_DT the first two slots are parsed as date ranges into
            // tblZeitschema3 and b continues at 2; otherwise all four slots go to tblZeitschema2.
            if ((_LeserTyp == eLeserTyp.Leser8JA) || (_LeserTyp == eLeserTyp.Leser8J_DT))
            {  // die ersten beiden Einträge sind Datumsbereiche
              for (; b < 2; b++)
              {
                string sZS = (string)arrZSrec[b];
                dsTP_ZS.tblZeitschema3Row r3 = dsTP_ZS.tblZeitschema3.NewtblZeitschema3Row();
                r3.ID = a + 1;
                r3.JahrVon = Convert.ToByte(sZS.Substring(0, 2), 16);
                r3.TagVon = Convert.ToByte(sZS.Substring(2, 2));
                r3.MonatVon = Convert.ToByte(sZS.Substring(4, 2));
                r3.TagBis = Convert.ToByte(sZS.Substring(6, 2));
                r3.MonatBis = Convert.ToByte(sZS.Substring(8, 2));
                dsTP_ZS.tblZeitschema3.AddtblZeitschema3Row(r3);
              }
            }

            for (; b < 4; b++)
            {
              string sZS = (string)arrZSrec[b];
              dsTP_ZS.tblZeitschema2Row r2 = dsTP_ZS.tblZeitschema2.NewtblZeitschema2Row();
              r2.ID = a + 1;
              r2.MinVon = Convert.ToByte(sZS.Substring(2, 2));
              r2.StdVon = Convert.ToByte(sZS.Substring(4, 2));
              r2.MinBis = Convert.ToByte(sZS.Substring(6, 2));
              r2.StdBis = Convert.ToByte(sZS.Substring(8, 2));
              // The weekday byte is the first hex pair, decoded with the same bit map that
              // SaveTP_ZSTask uses.
              byte bit = Convert.ToByte(sZS.Substring(0, 2), 16);
              r2.Montag = Convert.ToBoolean(bit & 0x02);
              r2.Dienstag = Convert.ToBoolean(bit & 0x04);
              r2.Mittwoch = Convert.ToBoolean(bit & 0x08);
              r2.Donnerstag = Convert.ToBoolean(bit & 0x10);
              r2.Freitag = Convert.ToBoolean(bit & 0x20);
              r2.Samstag = Convert.ToBoolean(bit & 0x40);
              r2.Sonntag = Convert.ToBoolean(bit & 0x80);
              dsTP_ZS.tblZeitschema2.AddtblZeitschema2Row(r2);
            }
          }
          // Committed so the serialized dataset carries no pending changes.
          dsTP_ZS.AcceptChanges();

          _CBChannel.SetStatusText("LG5");

          _CBChannel.LoadTP_ZS_Finished(GeneralFunctions.ObjToByteArr(dsTP_ZS));
          _LastStillAlive = DateTime.Now;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    //////////////////////////////
    /// SetRelais()
    /// 
    public void SetRelais(bool pState)
    {
      Task.Factory.StartNew(()=> SetRelaisTask(pState));
    }
    ////////////////////////
    /// SetRelaisTask()
    /// 
    private void SetRelaisTask(bool pState)
    {
      try
      {
        string arg = pState ? "1" : "0";

        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);

          if (_CTS.IsCancellationRequested) return;
          // Sends CR1 or CR0, with the FF prefix and CRC the reader type needs. Only an ACK counts
          // as success, and success sends no callback.
          WriteLine(_FF + "CR" + arg, _MitCRC);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("LGE52");
          if (!_LastLine.Contains(ACK))
            throw new Exception("LGE53");
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X)
      {
        if (!_CTS.IsCancellationRequested)
        {
          try { _CBChannel.ErrOccurred(X.Message); }
          catch { }
        }
      }
    }
    /////////////////////////
    /// TerminalOnOff()
    /// 
    public void TerminalOnOff(bool pOn)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(_SkipPolling, ref lockTaken);
        // Changing the flag under the lock means it can only flip between poll cycles, never
        // inside an exchange.
        _TerminalMode = pOn;
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_SkipPolling);
      }
    }
    /////////////////////////////
    /// TerminalSend()
    ///
    public void TerminalSend(string pToSend)
    {
      // Outside terminal mode the text is dropped without notice. Inside it, the text is framed
      // without CRC, and both the reply and any error message arrive through TerminalReceived.
      if (_TerminalMode)
      {
        try
        {
          bool lockTaken = false;
          try
          {
            Monitor.Enter(_SkipPolling, ref lockTaken);
            WriteLine(pToSend, false);
          }
          finally
          {
            if (lockTaken)
              Monitor.Exit(_SkipPolling);
          }
        }
        catch (Exception X)
        {
          if (!_CTS.IsCancellationRequested)
          {
            try { _CBChannel.TerminalReceived(X.Message); }
            catch { }
          }
        }
      }
    }
    /////////////////////////////////
    /// Send_NoWait()
    /// 
    public void Send_NoWait(string pSend)
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);
          // A reply still sets the event and overwrites _LastLine, but nothing waits for it; all
          // exceptions are swallowed.
          WriteLine(pSend, false);
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch {}
    }
    /////////////////////////////////
    /// Send_Wait()
    /// 
    public string Send_Wait(string pSend)
    {
      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_SkipPolling, ref lockTaken);
          WriteLine(pSend, false);
          if (!_MRE_DataReceived.Wait(_TimeoutMS, _CTS.Token))
            throw new Exception("Send_Wait() Timeout");     // damit sollte eine "Endlosschleife" nicht mehr auftreten
          // Returns the reply without STX, or the exception message on timeout or failure, so
          // callers can only tell the two apart by content.
          return _LastLine;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(_SkipPolling);
        }
      }
      catch (Exception X) { return X.Message; }
    }
    //******************************************************
    //******************************************************
    //******************************************************
  }
}
