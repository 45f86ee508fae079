/*
 * Integration tests for the gateway's WCF service, run against the shared gateway process. Each
 * test opens a duplex net.tcp session and points it at a simulated reader on a pseudo-terminal. It
 * then checks the callbacks that Rueckruf records. Verbinde creates and subscribes the channel.
 * Online also opens the reader in polling mode and waits for detection, which every reader test
 * needs before any other call. The simulator is fed transponders, events and silence through
 * SimLeser.Sag, often in a fixed order because event slots and download pointers depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CodaBib;
using Xunit;

namespace LeserPlus.Tests
{
  /// <summary>The gateway's jobs, through the gateway program and stand-in readers on pseudo-terminals.</summary>
  public class GatewayTests : IClassFixture<GatewayFixture>, IDisposable
  {
    private readonly GatewayFixture _GW;
    /// <summary>
    /// Every factory from Verbinde is kept here, so Dispose can end its session even after a failed
    /// assertion.
    /// </summary>
    private readonly List<ChannelFactory> _Factories = new List<ChannelFactory>();
    public GatewayTests(GatewayFixture pGW) { _GW = pGW; }

    /// <summary>Ends the test's sessions, as the manager closes its channels.</summary>
    public void Dispose()
    {
      // Close can throw on a faulted channel. Abort then tears the channel down without waiting.
      foreach (ChannelFactory lvF in _Factories)
        try { lvF.Close(); } catch { lvF.Abort(); }
    }

    private ISCLeserCOM Verbinde(out Rueckruf pCB)
    {
      NetTcpBinding lvB = new NetTcpBinding();
      lvB.Security.Mode = SecurityMode.None;
      // The 10,000,000-byte limits on message size and array length leave room for large
      // serialised tables in calls and callbacks.
      lvB.MaxReceivedMessageSize = 10 * 1000 * 1000;
      lvB.ReaderQuotas.MaxArrayLength = 10 * 1000 * 1000;
      pCB = new Rueckruf();
      DuplexChannelFactory<ISCLeserCOM> lvF = new DuplexChannelFactory<ISCLeserCOM>(new InstanceContext(pCB), lvB, "net.tcp://127.0.0.1:" + _GW.Port + "/LeserCOM_2211");
      _Factories.Add(lvF);
      ISCLeserCOM lvLC = lvF.CreateChannel();
      // Subscribe is the first call on every new channel, before any reader operation.
      lvLC.Subscribe();
      return lvLC;
    }

    /// <summary>Connects to the reader as the manager's tile does (polling on).</summary>
    private ISCLeserCOM Online(SimLeser pSim, out Rueckruf pCB, byte pLastLiveEvents = 0)
    {
      ISCLeserCOM lvLC = Verbinde(out pCB);
      // false selects polling instead of test mode. The test-mode runs below end with TestFinished
      // instead.
      lvLC.OpenAndDetect(pSim.Port, false, pLastLiveEvents);
      pCB.Warte("OpenDetectFinished");
      return lvLC;
    }

    private static string Ev(string pTP, DateTime pWann, int pBer, int pSE)
    {
      // Builds a simulator EV line from the transponder, the local time to the second,
      // Berechtigung and SchaltEreignis, all separated by spaces.
      return "EV " + pTP + " " + pWann.ToString("yyyy-MM-ddTHH:mm:ss") + " " + pBer + " " + pSE;
    }

    [Fact]
    public void ListPorts_Answers()
    {
      Rueckruf lvCB;
      Assert.NotNull(Verbinde(out lvCB).GetListofAvailableCOMPorts());
    }

    [Fact]
    public void Detect_InTestMode_GivesTypeAndStoredSerial_ThenTestFinished()
    {
      using (SimLeser lvSim = new SimLeser("XRDV27AD"))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Verbinde(out lvCB);
        lvLC.OpenAndDetect(lvSim.Port, true, 0);
        object[] lvOD = lvCB.Warte("OpenDetectFinished");
        lvCB.Warte("TestFinished");
        Assert.Equal(eLeserTyp.Leser7, lvOD[0]);
        // The reported serial is 20 characters long and not all 'F'. A second detect on the same
        // simulator must report the same serial.
        Assert.Equal(20, ((string)lvOD[1]).Length);
        Assert.NotEqual(new string('F', 20), lvOD[1]);
        Assert.True((bool)lvOD[2]);

        // the blank reader got its serial number and keeps it
        lvLC.OpenAndDetect(lvSim.Port, true, 0);
        Assert.Equal(lvOD[1], lvCB.Warte("OpenDetectFinished")[1]);
        lvCB.Warte("TestFinished");
      }
    }

    [Fact]
    public void Detect_Errors_NoReaderAndUnknownType()
    {
      Rueckruf lvCB;
      ISCLeserCOM lvLC = Verbinde(out lvCB);
      // A device path that does not exist gives some ErrOccurred text and still ends with
      // TestFinished. An unknown model gives exactly "LGE2".
      lvLC.OpenAndDetect("/dev/keinleser", true, 0);
      lvCB.Warte("ErrOccurred");
      lvCB.Warte("TestFinished");

      using (SimLeser lvSim = new SimLeser("XRDV99ZZ"))
      {
        lvLC.OpenAndDetect(lvSim.Port, true, 0);
        Assert.Equal("LGE2", lvCB.Warte("ErrOccurred")[0]);
        lvCB.Warte("TestFinished");
      }
    }

    [Fact]
    public void Online_Polls_Transponder_Status_LiveEvents_Relais()
    {
      using (SimLeser lvSim = new SimLeser("XRDV27AD"))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // Right after going online, the first polls report no transponder (an empty string) and
        // both status flags false.
        Assert.Equal("", lvCB.Warte("CurrCT")[0]);
        Assert.Equal(new object[] { false, false }, lvCB.Warte("CurrStatus"));

        lvSim.Sag("CT 0123ABCDEF");
        Assert.Equal("0123ABCDEF", lvCB.Warte("CurrCT")[0]);

        DateTime lvWann = new DateTime(2024, 3, 15, 14, 37, 0);
        lvSim.Sag(Ev("0123ABCDEF", lvWann, 2, 3));
        dsProt.tblEventsRow lvE = ((dsProt.tblEventsDataTable)lvCB.Warte("NewLiveEvent")[0]).Single();
        Assert.Equal("0123ABCDEF", lvE.TP);
        // The received time is cut to whole seconds before comparing. For example, 14:37:00.4 less
        // its 0.4 s of ticks is 14:37:00.
        Assert.Equal(lvWann, lvE.Wann.AddTicks(-lvE.Wann.Ticks % TimeSpan.TicksPerSecond));
        Assert.Equal(2, lvE.Berechtigung);
        Assert.Equal(3, lvE.SchaltEreignis);

        lvLC.SetRelais(true);
        // Switching the relay on shows in the second CurrStatus flag, while the first stays false.
        Assert.Equal(new object[] { false, true }, lvCB.Warte("CurrStatus"));
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void Cfg7_SavedThenLoaded()
    {
      using (SimLeser lvSim = new SimLeser("XRDV27AD"))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // The eight bits, switching time 12 and the final flag must come back in LoadCfgFinished7
        // exactly as saved, in the same order.
        lvLC.SaveCfg7(true, false, true, false, false, true, false, true, 12, true);
        lvCB.Warte("SaveCfgFinished");
        lvLC.LoadCfg();
        Assert.Equal(new object[] { true, false, true, false, false, true, false, true, (byte)12, true }, lvCB.Warte("LoadCfgFinished7"));
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void CfgJ_SavedThenLoaded()
    {
      using (SimLeser lvSim = new SimLeser("LESER_8J_ZF"))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        lvLC.SaveCfgJ(2, 50, 20, 300, 2999, 1, new byte[] { 0, 3, 2, 1 });
        lvCB.Warte("SaveCfgFinished");
        lvLC.LoadCfg();
        object[] lvCfg = lvCB.Warte("LoadCfgFinishedJ");
        // The first six values are compared as a sequence. The OUTFunc byte array at index 6 is
        // compared on its own, element by element.
        Assert.Equal(new object[] { (byte)2, (ushort)50, (ushort)20, (ushort)300, 2999, 1 }, lvCfg.Take(6));
        Assert.Equal(new byte[] { 0, 3, 2, 1 }, lvCfg[6]);
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void HoleLetzteEreignisse_OnlyNewOnes_DownloadPointerMoves()
    {
      using (SimLeser lvSim = new SimLeser("XRDV27AD"))
      {
        DateTime lvT = new DateTime(2024, 3, 15, 8, 0, 0);
        lvSim.Sag(Ev("1111111111", lvT, 2, 3));       // slot 0: the gateway never fetches it after FFFF
        lvSim.Sag(Ev("2222222222", lvT.AddMinutes(1), 2, 3));
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // HoleLetzteEreignisse returns only events after the download pointer and tags each with
        // the given LeserID, here 7.
        lvLC.HoleLetzteEreignisse(7);
        dsProt.tblEventsDataTable lvDT = (dsProt.tblEventsDataTable)lvCB.Warte("EventsReadFinished")[0];
        Assert.Equal(new[] { "2222222222" }, lvDT.Select(x => x.TP).ToArray());
        Assert.Equal(7, lvDT[0].LeserID);

        lvSim.Sag(Ev("3333333333", lvT.AddMinutes(2), 0, 2));
        // Waiting for the live event makes sure the reader has stored the third event before the
        // fetch. The next fetch returns only it, and a third fetch an empty table.
        lvCB.Warte("NewLiveEvent");                     // the reader has it
        lvLC.HoleLetzteEreignisse(7);
        Assert.Equal(new[] { "3333333333" }, ((dsProt.tblEventsDataTable)lvCB.Warte("EventsReadFinished")[0]).Select(x => x.TP).ToArray());
        lvLC.HoleLetzteEreignisse(7);
        Assert.Empty((dsProt.tblEventsDataTable)lvCB.Warte("EventsReadFinished")[0]);
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void HoleAlle_And_HoleEreignisseDT_WalkTheWholeRing()
    {
      using (SimLeser lvSim = new SimLeser("LESER_8J_DT", 8))
      {
        DateTime lvT = new DateTime(2024, 3, 15, 8, 0, 0);
        for (int i = 0; i < 10; i++)                    // 10 events in a ring of 8: the first two are overwritten
          lvSim.Sag(Ev("00000000" + i.ToString("00"), lvT.AddDays(i), 2, 3));
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // HoleAlleEreignisse ignores the pointer and returns all 8 slots of the ring.
        lvLC.HoleAlleEreignisse(3);
        Assert.Equal(8, ((dsProt.tblEventsDataTable)lvCB.Warte("EventsReadFinished")[0]).Count);

        // The events are at 08:00 on day i. The range runs from day 4 at 08:00:00 to day 6 at
        // 08:00:59, so it takes events 4, 5 and 6, with both ends inclusive. The result is sorted
        // because its order is not asserted.
        lvLC.HoleEreignisseDT(3, lvT.AddDays(4), lvT.AddDays(6).AddSeconds(59));
        dsProt.tblEventsDataTable lvDT = (dsProt.tblEventsDataTable)lvCB.Warte("EventsReadFinished")[0];
        Assert.Equal(new[] { "0000000004", "0000000005", "0000000006" }, lvDT.Select(x => x.TP).OrderBy(x => x).ToArray());
        lvLC.StopAndClose();
      }
    }

    /// <summary>
    /// Two transponders are mapped to schemas 1 and 2. Without dates, each schema gets four time
    /// windows. With pDatum, it gets two windows plus two date ranges. The windows differ in start
    /// hour (8 or 9), end minute (0, 10, 20, 30), Saturday only in the first window, and Sunday
    /// only for schema 2.
    /// </summary>
    private static dsTP_ZS TP_ZS(bool pDatum)
    {
      dsTP_ZS lvDS = new dsTP_ZS();
      foreach (int lvID in new[] { 1, 2 })
      {
        lvDS.tblTP.AddtblTPRow("A16004A0D" + lvID, lvID);
        for (int i = 0; i < (pDatum ? 2 : 4); i++)
        {
          dsTP_ZS.tblZeitschema2Row r2 = lvDS.tblZeitschema2.NewtblZeitschema2Row();
          r2.ID = lvID; r2.StdVon = (byte)(7 + lvID); r2.MinVon = 0; r2.StdBis = 17; r2.MinBis = (byte)(10 * i);
          r2.Montag = true; r2.Samstag = i == 0; r2.Sonntag = lvID == 2;
          lvDS.tblZeitschema2.AddtblZeitschema2Row(r2);
        }
        for (int i = 0; pDatum && i < 2; i++)
        {
          dsTP_ZS.tblZeitschema3Row r3 = lvDS.tblZeitschema3.NewtblZeitschema3Row();
          r3.ID = lvID; r3.JahrVon = 24; r3.TagVon = 1; r3.MonatVon = (byte)(1 + i); r3.TagBis = 30; r3.MonatBis = 11;
          lvDS.tblZeitschema3.AddtblZeitschema3Row(r3);
        }
      }
      return lvDS;
    }

    [Theory]
    [InlineData("XRDV27AD", false)]
    [InlineData("LESER_8J_DT", true)]
    public void TP_ZS_SavedThenLoaded(string pModell, bool pDatum)
    {
      using (SimLeser lvSim = new SimLeser(pModell))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        dsTP_ZS lvSoll = TP_ZS(pDatum);
        lvLC.SaveTP_ZS(GeneralFunctions.ObjToByteArr(lvSoll));
        lvCB.Warte("SaveTP_ZS_Finished");
        lvLC.LoadTP_ZS();
        dsTP_ZS lvIst = (dsTP_ZS)lvCB.Warte("LoadTP_ZS_Finished")[0];

        // Rows are compared in order through joined strings. Dienstag is never set but still has
        // to come back equal.
        Assert.Equal(lvSoll.tblTP.Select(x => x.TPNr + x.ZeitschemaID), lvIst.tblTP.Select(x => x.TPNr + x.ZeitschemaID));
        Func<dsTP_ZS.tblZeitschema2Row, string> lvZ2 = r => string.Join(",", r.ID, r.StdVon, r.MinVon, r.StdBis, r.MinBis, r.Montag, r.Samstag, r.Sonntag, r.Dienstag);
        Assert.Equal(lvSoll.tblZeitschema2.Select(lvZ2), lvIst.tblZeitschema2.Select(lvZ2));
        Func<dsTP_ZS.tblZeitschema3Row, string> lvZ3 = r => string.Join(",", r.ID, r.JahrVon, r.TagVon, r.MonatVon, r.TagBis, r.MonatBis);
        Assert.Equal(lvSoll.tblZeitschema3.Select(lvZ3), lvIst.tblZeitschema3.Select(lvZ3));
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void Terminal_And_SendWait()
    {
      using (SimLeser lvSim = new SimLeser("LESER_8J_ZF", 16))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // Send_Wait returns the reader's reply line directly. With the terminal on, the reply to
        // TerminalSend arrives as a TerminalReceived callback instead.
        Assert.Equal("LAE0010", lvLC.Send_Wait("LAE"));

        lvLC.TerminalOnOff(true);
        lvLC.TerminalSend("LAT");
        Assert.Equal("LAT0064", lvCB.Warte("TerminalReceived")[0]);
        lvLC.TerminalOnOff(false);
        lvLC.StopAndClose();
      }
    }

    [Fact]
    public void ReaderStopsAnswering_GivesItsLGECode()
    {
      using (SimLeser lvSim = new SimLeser("XRDV27AD"))
      {
        Rueckruf lvCB;
        ISCLeserCOM lvLC = Online(lvSim, out lvCB);
        // STUMM stops the simulator from answering, and the short sleep lets that take effect
        // before LoadCfg. Any of the four LGE codes is accepted.
        lvSim.Sag("STUMM");
        System.Threading.Thread.Sleep(100);
        lvLC.LoadCfg();
        string lvErr = (string)lvCB.Warte("ErrOccurred")[0];
        Assert.True(lvErr == "LGE31" || lvErr == "LGE8" || lvErr == "LGE9" || lvErr == "LGE10", lvErr);
        lvLC.StopAndClose();
      }
    }
  }
}
