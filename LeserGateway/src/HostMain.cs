using System;
using System.ServiceModel;
using System.Threading;
using CodaBib;

namespace LeserGateway
{
  /// <summary>
  /// Host of the reader gateway: SHLeserCOM at net.tcp://&lt;this machine&gt;:&lt;port&gt;/LeserCOM_2211
  /// (port 5001 unless the command line gives another), until Enter, end of input or Ctrl+C.
  /// </summary>
  public static class HostMain
  {
    public static int Main(string[] args)
    {
      int lvPort = (args.Length > 0) ? Convert.ToInt32(args[0]) : 5001;

      // the binding the clients build: no security, 10 MB quotas
      NetTcpBinding lvBinding = new NetTcpBinding();
      lvBinding.MaxBufferPoolSize = 10 * 1000 * 1000L;
      lvBinding.MaxBufferSize = 10 * 1000 * 1000;
      lvBinding.MaxReceivedMessageSize = 10 * 1000 * 1000;
      lvBinding.ReaderQuotas.MaxArrayLength = 10 * 1000 * 1000;
      lvBinding.ReaderQuotas.MaxBytesPerRead = 10 * 1000 * 1000;
      lvBinding.ReaderQuotas.MaxNameTableCharCount = 10 * 1000 * 1000;
      lvBinding.ReaderQuotas.MaxStringContentLength = 10 * 1000 * 1000;
      lvBinding.Security.Mode = SecurityMode.None;

      ServiceHost lvHost = new ServiceHost(typeof(SHLeserCOM));
      // .NET listens on every address of this machine for this URL (HostNameComparisonMode.StrongWildcard);
      // Mono binds the address the host name resolves to, here the loopback.
      string lvURL = "net.tcp://localhost:" + lvPort + "/LeserCOM_2211";
      lvHost.AddServiceEndpoint(typeof(ISCLeserCOM), lvBinding, lvURL);
      lvHost.Open();
      Console.WriteLine("LeserGateway: " + lvURL);

      ManualResetEvent lvStop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; lvStop.Set(); };
      new Thread(() => { Console.ReadLine(); lvStop.Set(); }) { IsBackground = true }.Start();
      lvStop.WaitOne();

      try { lvHost.Close(); }
      catch { lvHost.Abort(); }
      return 0;
    }
  }
}
