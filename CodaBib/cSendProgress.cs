using System;

namespace CodaBib
{
  /// <summary>
  /// Progress of one phase of a gateway job, sent to the client through InitProgress/SetProgress.
  /// The bar's maximum is chosen so that the last of pCount steps fills the fraction pX of it
  /// (0.5 = half of the bar; the rest is left for a later phase or for the client's own work).
  /// A negative count is a ring distance and wraps at pWrap.
  /// </summary>
  public class cSendProgress
  {
    private ISCLeserCOMEvents _CB;
    private int _Count;
    private int _Value = 0;

    public cSendProgress(ISCLeserCOMEvents pCB, int pCount, double pX) : this(pCB, pCount, pX, 0)
    {
    }

    public cSendProgress(ISCLeserCOMEvents pCB, int pCount, double pX, int pWrap)
    {
      _CB = pCB;
      if (pCount < 0) pCount += pWrap;
      _Count = (pCount < 1) ? 1 : pCount;
      try { _CB.InitProgress(_Count / pX); }
      catch { }
    }

    public void SendNextValue()
    {
      if (_Value < _Count) _Value++;
      try { _CB.SetProgress(_Value); }
      catch { }
    }

    public void SendMax()
    {
      _Value = _Count;
      try { _CB.SetProgress(_Value); }
      catch { }
    }
  }
}
