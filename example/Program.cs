/*
 * Runs one command-line session against the app server: the first two arguments set its addresses,
 * the next two log in, and only a login result of 0 goes on to print the server's date and run the
 * fifth argument as SQL.
 */
namespace Example
{
  using KactusGateway;
  using System;

  /// <summary>
  /// Does the COM host's part: example ADDRESS_A ADDRESS_B USER PASSWORD SQL
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      RemoteAppServer server = new RemoteAppServer();
      server.Set_Appserver(args[0], args[1]);
      object dataOut;
      string error;
      int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
      Console.WriteLine("ProgramLogin: " + login + " " + error);
      if (login == 0)
      {
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        object sqlOut;
        int sql = server.EjecutarSQL(new object[] { args[4] }, out sqlOut, out error);
        Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(" ", (object[])sqlOut) + " " + error);
      }
      server.Dispose();
    }
  }
}
