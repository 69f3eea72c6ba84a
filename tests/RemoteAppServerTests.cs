namespace KactusGateway.Tests
{
  using AppServer;
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.ServiceModel;
  using Xunit;

  /// <summary>
  /// Drives RemoteAppServer as a COM host would, against the stand-in app server hosted on
  /// 127.0.0.1. One class, so the tests run one at a time.
  /// </summary>
  public class RemoteAppServerTests
  {
    private static string FreeAddress()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return "net.tcp://127.0.0.1:" + port + "/AppServer";
    }

    [Fact]
    public void Connect_FallsToSecondAddress_AndLogsIn()
    {
      string live = FreeAddress();
      ServiceHost host = AppService.Host(live, "kactus", "secreto");
      RemoteAppServer server = new RemoteAppServer();
      server.Set_Appserver(FreeAddress(), live);
      object dataOut;
      string error;

      Assert.Equal(1, server.ProgramLogin(new object[] { "kactus", "mala" }, out dataOut, out error));
      Assert.Contains("incorrectos", error);
      Assert.Equal(0, server.ProgramLogin(new object[] { "kactus", "secreto" }, out dataOut, out error));
      Assert.Equal(new object[] { "kactus" }, (object[])dataOut);

      server.Dispose();
      host.Abort();
    }
  }
}
