/*
 * Declares the WCF contracts between the manager and a reader gateway, plus the licence server's
 * contract. A client opens a session on ISCLeserCOM. The gateway then reports back through
 * ISCLeserCOMEvents on that same session, so the void requests return before their results arrive
 * as callbacks. The licence contract stands apart and gives its results as return values.
 */
using System;
using System.ServiceModel;

namespace CodaBib
{
  /// <summary>
  /// Service of the reader gateway (LeserGateway.SHLeserCOM), reached at net.tcp://IP:Port/LeserCOM_2211.
  /// One session drives one reader on one serial port; results come back through ISCLeserCOMEvents.
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ISCLeserCOMEvents))]
  public interface ISCLeserCOM
  {
    [OperationContract] void Subscribe();
    /// <summary>
    /// pCOM selects the serial port this session drives; GetListofAvailableCOMPorts lists the port
    /// names the gateway can offer.
    /// </summary>
    [OperationContract] void OpenAndDetect(string pCOM, bool pNurTest, byte pLastLiveEvents);
    [OperationContract] void StopAndClose();
    [OperationContract] string[] GetListofAvailableCOMPorts();
    /// <summary>
    /// Same parameter list as LoadCfgFinished7, and the values line up with the columns of
    /// dsStammdaten.tblLeserCfg7.
    /// </summary>
    [OperationContract] void SaveCfg7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin);
    /// <summary>
    /// TasterMax and TPZS go out as ushort but come back through LoadCfgFinishedJ as int, where -1
    /// can appear; a -1 has no ushort form.
    /// </summary>
    [OperationContract] void SaveCfgJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, ushort pTasterMax, ushort pTPZS, byte[] pOUTFunc);
    [OperationContract] void LoadCfg();
    [OperationContract] void HoleLetzteEreignisse(int pLeserID);
    [OperationContract] void HoleEreignisseDT(int pLeserID, DateTime pVon, DateTime pBis);
    [OperationContract] void HoleAlleEreignisse(int pLeserID);
    /// <summary>
    /// The byte array carries the content that dsTP_ZS describes; LoadTP_ZS_Finished delivers it in
    /// the same parameter shape.
    /// </summary>
    [OperationContract] void SaveTP_ZS(byte[] pDSTP_ZS);
    [OperationContract] void LoadTP_ZS();
    [OperationContract] void SetRelais(bool pState);
    [OperationContract] void TerminalOnOff(bool pOn);
    [OperationContract] void TerminalSend(string pToSend);
    [OperationContract] void Send_NoWait(string pSend);
    /// <summary>
    /// Unlike Send_NoWait, this returns the gateway's answer, so the caller waits for it.
    /// </summary>
    [OperationContract] string Send_Wait(string pSend);
  }

  /// <summary>Callbacks of the gateway to its client. All but StillAlive are one-way.</summary>
  public interface ISCLeserCOMEvents
  {
    [OperationContract(IsOneWay = true)] void OpenDetectFinished(eLeserTyp pLeserTyp, string pSerienNr, bool pSupportStatus, byte pCommVersion);
    [OperationContract(IsOneWay = true)] void CurrCT(string pCT);
    [OperationContract(IsOneWay = true)] void EventsReadFinished(byte[] pDT);
    [OperationContract(IsOneWay = true)] void LoadTP_ZS_Finished(byte[] pDSTP_ZS);
    [OperationContract(IsOneWay = true)] void SaveTP_ZS_Finished();
    [OperationContract(IsOneWay = true)] void LoadCfgFinished7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin);
    [OperationContract(IsOneWay = true)] void SaveCfgFinished();
    [OperationContract(IsOneWay = true)] void ErrOccurred(string pErr);
    [OperationContract(IsOneWay = true)] void InitProgress(double pMax);
    [OperationContract(IsOneWay = true)] void SetProgress(double pValue);
    [OperationContract(IsOneWay = true)] void SetStatusText(string pStatus);
    /// <summary>
    /// The only two-way callback: the gateway waits for the client's bool, so a client that stops
    /// responding holds this call up, while one-way callbacks return without a reply.
    /// </summary>
    [OperationContract] bool StillAlive();
    [OperationContract(IsOneWay = true)] void TestFinished();
    [OperationContract(IsOneWay = true)] void CurrStatus(bool pTaster, bool pRelais);
    [OperationContract(IsOneWay = true)] void NewLiveEvent(byte[] pRow);
    [OperationContract(IsOneWay = true)] void LoadCfgFinishedJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, int pTasterMax, int pTPZS, byte[] pOUTFunc);
    [OperationContract(IsOneWay = true)] void TerminalReceived(string pLine);
  }

  /// <summary>Licence server (not in this repository), reached at net.tcp://LizenzServerIP:7117/LizenzRequest.</summary>
  [ServiceContract]
  public interface ISCLizenzRequestCOM
  {
    /// <summary>
    /// No callback contract here; both results come back as return values.
    /// </summary>
    [OperationContract] bool Subscribe2(byte[] pLicRequest, string pAppVersion, string pMachineName, string pUserName, string pOSVersion, DateTime pInstallTime);
    [OperationContract] byte[] LicenceGet2(byte[] pCurLicence, DateTime pCurLicenceFileTime);
  }
}
