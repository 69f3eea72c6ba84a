// Stand-in for the remote app server: hosts IAppServiceContract over net.tcp, one instance a
// session, and answers from what it receives and what the session keeps. No part of the product.
// Values in object slots travel as strings (a delta or record set is its rows joined by commas):
// Mono serializes no object[] there, ServiceKnownType or not.
namespace AppServer
{
  using KactusGateway.ServiceReference;
  using System;
  using System.Collections.Generic;
  using System.ServiceModel;

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class AppService : IAppServiceContract
  {
    private static string user;
    private static string password;

    private readonly SortedDictionary<string, object> records = new SortedDictionary<string, object>();
    private readonly Dictionary<string, object[]> providerParams = new Dictionary<string, object[]>();
    private string loggedUser;
    private object company;

    /// <summary>
    /// Opens a host at the net.tcp address that accepts the given user and password.
    /// </summary>
    public static ServiceHost Host(string address, string acceptedUser, string acceptedPassword)
    {
      user = acceptedUser;
      password = acceptedPassword;
      ServiceHost host = new ServiceHost(typeof(AppService));
      host.AddServiceEndpoint(typeof(IAppServiceContract), new NetTcpBinding(SecurityMode.None), address);
      host.Open();
      return host;
    }

    public static void Main(string[] args)
    {
      ServiceHost host = Host(args[0], args[1], args[2]);
      Console.WriteLine("AppServer listening at " + args[0]);
      Console.ReadLine();
      host.Close();
    }

    private void RequireLogin()
    {
      if (loggedUser == null) { throw new FaultException("No ha iniciado sesion"); }
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      if (pDataIN.Length > 1 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password))
      {
        loggedUser = user;
        pDataOUT = new object[] { user };
        pStError = "";
        return 0;
      }
      pDataOUT = new object[0];
      pStError = "Usuario o clave incorrectos: " + pDataIN[0];
      return 1;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      RequireLogin();
      records[ProviderName] = Delta;
      ErrorCount = 0;
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      RequireLogin();
      providerParams[ProviderName] = Params;
      object data;
      records.TryGetValue(ProviderName, out data);
      RecsOut = data == null ? 0 : data.ToString().Split(',').Length;
      OwnerData = CommandText.Trim() + "(" + string.Join(",", Params) + ")";
      return data;
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      RequireLogin();
      return ProviderName + "[" + Data.Length + "]: " + string.Join(",", Data);
    }

    public object AS_GetProviderNames()
    {
      RequireLogin();
      return string.Join(",", records.Keys);
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      RequireLogin();
      return string.Join(",", providerParams[ProviderName]);
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      RequireLogin();
      return records[ProviderName].ToString().Split(',')[(int)Row];
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      RequireLogin();
      Console.WriteLine("AS_Execute " + ProviderName + ": " + CommandText + " " + Params);
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      RequireLogin();
      pDataOUT = (object[])pDataIN.Clone();
      Array.Reverse(pDataOUT);
      return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
      RequireLogin();
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      RequireLogin();
      Console.WriteLine("ActualizarSalidas " + pStCodProg);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      RequireLogin();
      pDataOUT = new object[pArrPrograma.Length];
      for (int i = 0; i < pArrPrograma.Length; i++)
      {
        pDataOUT[i] = pStTipUsua + "/" + pStCodUsua + "/" + pArrPrograma[i] + ".exe " + pStParams;
      }
    }

    public int GenerarRMT(object[] pDataIN)
    {
      RequireLogin();
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
      RequireLogin();
      company = pDataIN[0];
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      RequireLogin();
      pDataOUT = new object[] { loggedUser + "@" + company + ": " + pDataIN[0] };
      pStError = "";
      return 0;
    }
  }
}
