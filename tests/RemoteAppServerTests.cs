namespace KactusGateway.Tests
{
  using AppServer;
  using System;
  using System.IO;
  using System.Net;
  using System.Net.Sockets;
  using System.Runtime.InteropServices;
  using System.ServiceModel;
  using Xunit;

  /// <summary>
  /// Drives RemoteAppServer as a COM host would, against the stand-in app server hosted on
  /// 127.0.0.1. One class, so the tests run one at a time.
  /// </summary>
  public class RemoteAppServerTests : IDisposable
  {
    /// <summary>
    /// Fixed for the whole test: the first host and every host DropSession opens listen here, so a
    /// RemoteAppServer pointed at it reaches whichever host is current.
    /// </summary>
    private readonly string address = FreeAddress();
    private ServiceHost host;
    private readonly RemoteAppServer server = new RemoteAppServer();

    public RemoteAppServerTests()
    {
      // The accepted user and password are static in AppService, so this host and any later one
      // share whatever pair was set last.
      host = AppService.Host(address, "kactus", "secreto");
    }

    public void Dispose()
    {
      // Abort ends the host at once instead of waiting on open sessions as Close would.
      host.Abort();
    }

    private static string FreeAddress()
    {
      // Port 0 lets the OS pick an unused loopback port; the listener is stopped right away so the
      // port is free for a ServiceHost, or, when nothing is hosted there, connections to it are
      // refused.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return "net.tcp://127.0.0.1:" + port + "/AppServer";
    }

    private void LogIn()
    {
      // The second address is a fresh port with no listener, so only the first can answer.
      server.Set_Appserver(address, FreeAddress());
      object dataOut;
      string error;
      Assert.Equal(0, server.ProgramLogin(new object[] { "kactus", "secreto" }, out dataOut, out error));
    }

    /// <summary>
    /// The server the session ran on goes away and a new one listens at the same address,
    /// accepting the given password.
    /// </summary>
    private void DropSession(string password)
    {
      // Aborting drops the session RemoteAppServer opened, and the new host starts with no
      // records, parameters or company for it.
      host.Abort();
      host = AppService.Host(address, "kactus", password);
    }

    private object Apply(string provider, string rows)
    {
      int errors;
      object owner = null;
      return server.AS_ApplyUpdates(provider, rows, -1, out errors, ref owner);
    }

    private object GetRecords(string commandText, ref object parameters, out object owner)
    {
      int recsOut;
      owner = null;
      // The provider is always clientes, so data stored by Apply("clientes", ...) and the
      // parameters sent here meet in the same server entries.
      return server.AS_GetRecords("clientes", -1, out recsOut, 0, commandText, ref parameters, ref owner);
    }

    private static string Captured(Action call)
    {
      // The service runs in this process, so its Console.WriteLine lands in the captured writer;
      // restoring in finally keeps a failing call from leaving Console redirected.
      TextWriter console = Console.Out;
      StringWriter captured = new StringWriter();
      Console.SetOut(captured);
      try { call(); }
      finally { Console.SetOut(console); }
      return captured.ToString();
    }

    [Fact]
    public void Connect_FallsToSecondAddress_AndLogsIn()
    {
      // The first address has no listener, so the test expects the connection to move on to the
      // second.
      server.Set_Appserver(FreeAddress(), address);
      object dataOut;
      string error;

      Assert.Equal(1, server.ProgramLogin(new object[] { "kactus", "mala" }, out dataOut, out error));
      Assert.Contains("incorrectos", error);
      Assert.Equal(0, server.ProgramLogin(new object[] { "kactus", "secreto" }, out dataOut, out error));
      Assert.Equal(new object[] { "kactus" }, (object[])dataOut);
    }

    [Fact]
    public void ProgramLogin_OnDroppedServer_ReturnsZeroAndTheMessage()
    {
      LogIn();
      // The host is gone with no replacement.
      host.Abort();
      object dataOut;
      string error;

      // The result code stays 0; only dataOut, set to 0, and a non-empty error text show the
      // failure.
      Assert.Equal(0, server.ProgramLogin(new object[] { "kactus", "secreto" }, out dataOut, out error));
      Assert.Equal(0, dataOut);
      Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void ApplyUpdates_NullResultReachesCallerAsDBNull()
    {
      LogIn();
      int errors;
      object owner = null;

      Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("clientes", "r1,r2", -1, out errors, ref owner));
      Assert.Equal(0, errors);
    }

    [Fact]
    public void GetRecords_SendsNullTextAsEmpty_WrapsParams_AndClearsThem()
    {
      LogIn();
      Apply("clientes", "r1,r2");
      object parameters = DBNull.Value;
      object owner;

      Assert.Equal("r1,r2", GetRecords(null, ref parameters, out owner));
      Assert.Equal("()", owner);
      // After the call the caller's Params reads as an empty string, not what it sent.
      Assert.Equal("", parameters);

      // A single value is expected to be wrapped in a one-element array: 7 joins to select(7).
      parameters = 7;
      GetRecords("select", ref parameters, out owner);
      Assert.Equal("select(7)", owner);
      Assert.Equal("", parameters);
      parameters = new object[] { 1, 2 };
      GetRecords("select", ref parameters, out owner);
      Assert.Equal("select(1,2)", owner);
    }

    [Fact]
    public void DataRequest_SendsDBNullAsOneEmptyString_AndRefusesOtherValues()
    {
      LogIn();

      Assert.Equal("clientes[2]: a,b", server.AS_DataRequest("clientes", new object[] { "a", "b" }));
      // DBNull is expected to arrive as one empty string: length 1 and an empty join give
      // "clientes[1]: ".
      Assert.Equal("clientes[1]: ", server.AS_DataRequest("clientes", DBNull.Value));
      // A plain string is neither an array nor DBNull; the expected COMException names
      // InvalidCastException.
      COMException e = Assert.Throws<COMException>(() => server.AS_DataRequest("clientes", "a"));
      Assert.Contains("System.InvalidCastException", e.Message);
    }

    [Fact]
    public void GetProviderNames_ListsTheProviders()
    {
      LogIn();
      Apply("pedidos", "p1");
      Apply("clientes", "c1");

      Assert.Equal("clientes,pedidos", server.AS_GetProviderNames());
    }

    [Fact]
    public void GetParams_ReturnsTheProvidersParams()
    {
      LogIn();
      object parameters = new object[] { 1, "dos" };
      object owner;
      // GetRecords stores these parameters under clientes for GetParams to join back as "1,dos".
      GetRecords("select", ref parameters, out owner);

      Assert.Equal("1,dos", server.AS_GetParams("clientes", ref owner));
    }

    [Fact]
    public void RowRequest_ReturnsTheRow()
    {
      LogIn();
      Apply("clientes", "r0,r1");
      object owner = null;

      // The row number indexes the comma-split rows: "r0,r1" split, index 1, gives r1.
      Assert.Equal("r1", server.AS_RowRequest("clientes", 1, 0, ref owner));
      Assert.Equal("r0", server.AS_RowRequest("clientes", 0, 0, ref owner));
    }

    [Fact]
    public void Execute_ReachesTheServer()
    {
      LogIn();
      object parameters = "p1";
      object owner = null;

      string console = Captured(() => server.AS_Execute("clientes", "borrar", ref parameters, ref owner));
      // Params "p1" is appended as it arrived.
      Assert.Contains("AS_Execute clientes: borrar p1", console);
    }

    [Fact]
    public void Generic_SendsDBNullAsOneEmptyString_AndRefusesOtherValues()
    {
      LogIn();
      object dataOut;

      Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out dataOut));
      Assert.Equal(new object[] { "b", "a" }, (object[])dataOut);
      Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
      Assert.Equal(new object[] { "" }, (object[])dataOut);
      COMException e = Assert.Throws<COMException>(() => server.Generic("a", out dataOut));
      Assert.Contains("System.InvalidCastException", e.Message);
    }

    [Fact]
    public void BuscarFechaServidor_ReturnsTheServersClock()
    {
      LogIn();

      Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesTheServer()
    {
      LogIn();

      string console = Captured(() => { server.ActualizarSalidas("P1"); server.ActualizarSalidas("P2"); });
      Assert.Contains("ActualizarSalidas P1", console);
      Assert.Contains("ActualizarSalidas P2", console);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_ReturnsAPathAProgram()
    {
      LogIn();
      object dataOut;

      server.BuscarPathProgramaArreglo(new object[] { "NOMINA", "PAGOS" }, "-x", "A", "u1", out dataOut);
      // Each path is tipo/usuario/program.exe plus the parameters: "A" + "/" + "u1" + "/" +
      // "NOMINA" + ".exe " + "-x".
      Assert.Equal(new object[] { "A/u1/NOMINA.exe -x", "A/u1/PAGOS.exe -x" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_ReturnsTheServersAnswer()
    {
      LogIn();

      Assert.Equal(2, server.GenerarRMT(new object[] { "2026", "12" }));
    }

    [Fact]
    public void AsignaEmpresa_LaterAnswersShowTheCompany()
    {
      LogIn();
      object dataOut;
      string error;

      // Only the first element, E01, is kept as the company.
      server.AsignaEmpresa(new object[] { "E01", "Empresa uno" });
      server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
      Assert.Equal(new object[] { "kactus@E01: select 1" }, (object[])dataOut);
    }

    [Fact]
    public void EjecutarSQL_ReturnsTheServersAnswer()
    {
      LogIn();
      object dataOut;
      string error;

      Assert.Equal(0, server.EjecutarSQL(new object[] { "select 2", "p" }, out dataOut, out error));
      // With no AsignaEmpresa the company is null and concatenates as nothing; only the first SQL
      // element is used, so "p" is dropped.
      Assert.Equal(new object[] { "kactus@: select 2" }, (object[])dataOut);
      Assert.Equal("", error);
    }

    [Fact]
    public void ServerFault_ReachesCallerAsCOMExceptionWithItsMessage()
    {
      server.Set_Appserver(address, FreeAddress());
      object dataOut;

      COMException e = Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut));
      Assert.Equal("No ha iniciado sesion", e.Message);
    }

    [Fact]
    public void Reconnect_RetryingCallsLogInAgainAndReturnTheRetrysAnswer()
    {
      LogIn();
      object dataOut;
      string error;

      DropSession("secreto");
      // Each drop is expected to bring a new login with the same credentials and a retry of the
      // call; the retry's answer is what the caller gets.
      Assert.Equal(DBNull.Value, Apply("clientes", "r1,r2"));
      DropSession("secreto");
      object parameters = "p";
      object owner;
      // The new session has no records, so null comes back, while owner still shows the wrapped
      // "p".
      Assert.Null(GetRecords("select", ref parameters, out owner));
      Assert.Equal("select(p)", owner);
      DropSession("secreto");
      Assert.Equal(0, server.EjecutarSQL(new object[] { "select 3" }, out dataOut, out error));
      // The company set in no session so far stays empty.
      Assert.Equal(new object[] { "kactus@: select 3" }, (object[])dataOut);
    }

    [Fact]
    public void Reconnect_WhenReLoginIsRefused_ThrowsItsErrorText()
    {
      LogIn();
      object dataOut;
      string error;

      // The new host accepts only "otra", so the re-login with secreto is refused and its error
      // text should reach the caller.
      DropSession("otra");
      COMException e = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
      Assert.Contains("incorrectos", e.Message);
    }

    [Fact]
    public void DroppedSession_CallsThatDoNotRetryNameTheException()
    {
      object dataOut;
      object parameters = null;
      object owner = null;

      // These three calls are expected not to retry after a drop: each gives a COMException naming
      // TimeoutException with the phrase tiempo de inactividad.
      foreach (Action call in new Action[] {
        () => server.Generic(new object[] { "a" }, out dataOut),
        () => server.BuscarFechaServidor(),
        () => server.AS_Execute("clientes", "borrar", ref parameters, ref owner) })
      {
        // A fresh login each round, since the previous round left the session dropped.
        LogIn();
        DropSession("secreto");
        COMException e = Assert.Throws<COMException>(call);
        Assert.Contains("System.TimeoutException", e.Message);
        Assert.Contains("tiempo de inactividad", e.Message);
      }
    }

    [Fact]
    public void Dispose_ClosesTheChannel_AndDoesNotThrowOnADroppedOne()
    {
      LogIn();
      server.Dispose();
      COMException e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
      // After Dispose, calls are expected to fail with ObjectDisposedException in the message.
      Assert.Contains("System.ObjectDisposedException", e.Message);

      // Logging in again after Dispose is expected to work; disposing once more with the host gone
      // must not throw.
      LogIn();
      host.Abort();
      server.Dispose();
    }
  }
}
