/*
 * Exposes a COM object that forwards IAppServer and IRemoteAppServer calls to a session-based
 * service channel held in com. It turns object-typed COM arguments into the arrays the contract
 * expects, and turns most failures into a COMException. Set_Appserver must run first, because com
 * stays null until it creates the channel. ProgramLogin then records its input so that
 * InicializaServer can later rebuild the channel and replay the login. Some methods catch a
 * communication or timeout failure, call InicializaServer and retry the call once, while the
 * others only convert the failure; Dispose closes or aborts the current channel.
 */
namespace KactusGateway
{
  using Midas;
  using KactusDiscovery;
  using ServiceReference;
  using System;
  using System.Runtime.InteropServices;
  using System.ServiceModel;

  /// <summary>
  /// AutoDual exposes the class's own public members to COM under this ProgId, in addition to the
  /// interfaces it implements.
  /// </summary>
  [ComVisible(true), Guid("DA4F9ECE-4A81-4B3C-BB1F-3C8C1B92FBD8"), ProgId("KNmFaSopBD.KNmFaSop"), ClassInterface(ClassInterfaceType.AutoDual)]
  public class RemoteAppServer : IRemoteAppServer, IAppServer, IDisposable
  {
    /// <summary>
    /// Inactivity notice placed after the exception type name, in place of the exception's own
    /// text, for most timeouts and for communication failures in the methods that do not retry.
    /// </summary>
    private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

    /// <summary>
    /// Proxy for the current session; Set_Appserver replaces it, so every call goes through
    /// whichever channel was created last.
    /// </summary>
    private IAppServiceContract com;
    /// <summary>
    /// Last ProgramLogin input, which InicializaServer replays; g_data_out and g_Txterror only
    /// receive the outputs of that replay.
    /// </summary>
    private object g_data_in;
    private object g_data_out;
    private string g_Txterror;
    /// <summary>
    /// Connection values kept from Set_Appserver so that InicializaServer can build the same
    /// channel again.
    /// </summary>
    private string g_valueA;
    private string g_valueB;

    /* METODOS DE *IAPPSERVER* */

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      // FaultException is caught first because it derives from CommunicationException. A
      // service-side fault is reported as is, while a broken or timed-out channel is rebuilt and
      // the update is sent once more.
      try
      {
        object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
        {
          // A null result reaches the COM caller as DBNull.Value instead of a null reference.
          return DBNull.Value;
        }
        else
        {
          return result;
        }
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        // The retry runs outside the try, so an exception it throws reaches the caller
        // unconverted. InicializaServer itself throws a COMException if the replayed login returns
        // 1.
        this.InicializaServer();
        object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
        {
          return DBNull.Value;
        }
        else
        {
          return result;
        }
      }
      catch (TimeoutException)
      {
        this.InicializaServer();
        object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
        {
          return DBNull.Value;
        }
        else
        {
          return result;
        }
      }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      // A null CommandText is sent as an empty string.
      if (CommandText == null) { CommandText = ""; }
      if (Params is System.DBNull) { Params = ""; }
      object[] ParamsArray;
      // Any non-array value, DBNull already turned into "" above, is wrapped as a one-element array.
      if (Params is object[])
      {
        ParamsArray = (object[])Params;
      }
      else
      {
        ParamsArray = new object[1];
        ParamsArray[0] = Params;
      }
      try
      {
        object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
        // The array the service may have changed through ref is not copied back, so the caller's
        // Params ends as an empty string in all three paths.
        Params = ""; //Parámetro de entrada.
        return result;
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        this.InicializaServer();
        object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
        Params = ""; //Parámetro de entrada, no de salida.
        return result;
      }
      catch (TimeoutException)
      {
        this.InicializaServer();
        object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
        Params = ""; //Parámetro de entrada.
        return result;
      }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public object AS_DataRequest(string ProviderName, object Data)
    {
      // Declared outside the try so that the CommunicationException handler can resend the same
      // array.
      object[] DataArray = null;
      try
      {
        if (Data is System.DBNull)
        {
          DataArray = new object[1];
          DataArray[0] = "";
        }
        else
        {
          // Any value that is neither DBNull nor an object array fails this cast and surfaces
          // through the last catch as a COMException that begins with the InvalidCastException
          // type name.
          DataArray = (object[])Data;
        }

        return com.AS_DataRequest(ProviderName, DataArray);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        // Only communication failures are retried here, as in the next three methods; a timeout is
        // reported with the inactivity notice.
        this.InicializaServer();
        return com.AS_DataRequest(ProviderName, DataArray);
      }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public object AS_GetProviderNames()
    {
      try
      {
        return com.AS_GetProviderNames();
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        this.InicializaServer();
        return com.AS_GetProviderNames();
      }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      try
      {
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        this.InicializaServer();
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      try
      {
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        this.InicializaServer();
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      try
      {
        // No failure is retried here, not even a communication one. Params and OwnerData pass by
        // ref straight through, so the service's changes reach the caller, unlike in
        // AS_GetRecords.
        com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    /* METODOS DE *IRemoteAppServer* */

    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
      {
        // Stored before the cast so that InicializaServer can replay this same login after a
        // channel failure.
        g_data_in = p_data_in;
        object[] lObjParametros = (object[])p_data_in;
        object[] lObjListDataOut;
        int result = com.ProgramLogin(lObjParametros, out lObjListDataOut, out p_txtError);
        p_data_out = lObjListDataOut;
        return result;
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce)
      {
        // Communication and timeout failures are returned, not thrown: the result is 0, p_data_out
        // is a boxed 0 and p_txtError holds the exception text. Because InicializaServer throws
        // only on 1, a replay that fails this way lets the retry go ahead.
        p_data_out = 0;
        p_txtError = ce.Message;
        return 0;
      }
      catch (TimeoutException te)
      {
        p_data_out = 0;
        p_txtError = te.Message;
        return 0;
      }
      catch (Exception e) { throw new COMException(e.Message); }
    }

    public int Generic(object pDataIN, out object pDataOUT)
    {
      object[] dataIN;
      try
      {
        // DBNull is sent as a one-element array holding an empty string, as in AS_DataRequest; any
        // other non-array fails the cast.
        if (pDataIN is System.DBNull)
        {
          dataIN = new object[1];
          dataIN[0] = "";
        }
        else
        {
          dataIN = (object[])pDataIN;
        }

        object[] lObjDataOUT;
        // Generic does not rebuild the channel; a communication failure and a timeout both become
        // a COMException carrying the inactivity notice.
        int result = com.Generic(dataIN, out lObjDataOUT);

        pDataOUT = lObjDataOUT;
        return result;
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
    }

    public System.DateTime BuscarFechaServidor()
    {
      try
      {
        // Pass-through with no retry. The type name and text are joined with two spaces, a format
        // shared by the remaining IRemoteAppServer methods.
        return com.BuscarFechaServidor();
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      try
      {
        com.ActualizarSalidas(pStCodProg);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }

    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {
      try
      {
        // A pArrPrograma that is not an object array fails this cast and is reported through the
        // last catch.
        object[] lObjPrograma = (object[])pArrPrograma;
        object[] lObjDataOut;
        com.BuscarPathProgramaArreglo(lObjPrograma, pStParams, pStTipUsua, pStCodUsua, out lObjDataOut);
        pDataOUT = lObjDataOut;
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }

    public int GenerarRMT(object pDataIN)
    {
      try
      {
        object[] lObjDataIN = (object[])pDataIN;
        return com.GenerarRMT(lObjDataIN);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }

    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        object[] lObjDataIN = (object[])pDataIN;
        com.AsignaEmpresa(lObjDataIN);
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + Message); }
      catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + Message); }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }

    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      try
      {
        object[] lObjDataIN = (object[])pDataIN;
        object[] lObjDataOut;
        int result = com.EjecutarSQL(lObjDataIN, out lObjDataOut, out pStError);
        pDataOUT = lObjDataOut;
        return result;
      }
      catch (FaultException fe) { throw new COMException(fe.Message); }
      catch (CommunicationException)
      {
        // Retries after both a communication failure and a timeout, like AS_ApplyUpdates; pStError
        // and pDataOUT come from the retried call.
        this.InicializaServer();
        // The input is cast again because lObjDataIN is scoped to the try block.
        object[] lObjDataIN = (object[])pDataIN;
        object[] lObjDataOut;
        int result = com.EjecutarSQL(lObjDataIN, out lObjDataOut, out pStError);
        pDataOUT = lObjDataOut;
        return result;
      }
      catch (TimeoutException)
      {
        this.InicializaServer();
        object[] lObjDataIN = (object[])pDataIN;
        object[] lObjDataOut;
        int result = com.EjecutarSQL(lObjDataIN, out lObjDataOut, out pStError);
        pDataOUT = lObjDataOut;
        return result;
      }
      catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
    }


    /// <summary>
    /// Rebuilds the channel from the stored connection values and replays the last login. Only a
    /// login result of 1 counts as failure, and its error text becomes the COMException message.
    /// </summary>
    private void InicializaServer()
    {
      Set_Appserver(this.g_valueA, this.g_valueB);
      // If ProgramLogin was never called, g_data_in is null and the replay sends a null array.
      if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
      {
        throw new COMException(this.g_Txterror);
      }
    }

    /* Métodos auxiliares para llamadas de servicios redundantes */

    public void Set_Appserver(string valueA, string valueB)
    {
      this.g_valueA = valueA;
      this.g_valueB = valueB;
      // Both values go to ServiceWrapper unchanged; the channel it replaces is aborted so its
      // connection does not stay open.
      IAppServiceContract previous = com;
      com = new ServiceWrapper<IAppServiceContract>(valueA, valueB).Channel;
      // The old channel is aborted only after the new one exists, so a throwing ServiceWrapper
      // constructor leaves com unchanged. The cast relies on the channel implementing
      // IClientChannel.
      if (previous != null) { ((IClientChannel)previous).Abort(); }
    }

    /* Cierre programático del programa */

    public void Dispose()
    {
      if (com != null)
      {
        IClientChannel channel = (IClientChannel)com;
        // Close on a faulted channel throws, so a faulted channel is aborted instead; com is left
        // set after either path.
        if (channel.State == CommunicationState.Faulted)
        {
          channel.Abort();
        }
        else
        {
          channel.Close();
        }
      }
    }
  }

}
