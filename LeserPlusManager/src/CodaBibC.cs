/*
 * Declares stdcall entry points into the native CodaBibC.dll, each returning a 16-bit value; the
 * DLL is loaded on first call, so a missing DLL throws DllNotFoundException then.
 */
using System.Runtime.InteropServices;

namespace LeserPlusManager
{
  static public class CodaBibC
  {
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 MyInit_MatrixAPI();
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 MyRelease_MatrixAPI();
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 MyDongle_Count();
    /// <summary>
    /// Data goes by reference, so native code can write through the pointer into the caller's
    /// Int32.
    /// </summary>
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 MyDongle_ReadData(ref System.Int32 Data, System.Int16 Count, System.Int16 DngNr);
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 IsThisMyDongle(System.Byte pDoIR, System.Int16 DongleNr);
    /// <summary>
    /// With no CharSet given, both strings are marshalled as ANSI char pointers.
    /// </summary>
    [DllImport("CodaBibC.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern System.Int16 CompareLic(string pLR, string pL, System.Byte pLicVersion);
  }
}
