/*
 * Declares the COM-visible contract, under a fixed interface GUID, for the gateway's own
 * operations beyond IAppServer; RemoteAppServer implements it by forwarding each call over a
 * service channel after turning object arguments into arrays.
 */
namespace KactusGateway
{
  using System.Runtime.InteropServices;

  [ComVisible(true), Guid("A7AEDEDB-2EE5-4A5E-9073-4208405C7524")]
  public interface IRemoteAppServer
  {
    void Set_Appserver(string valueA, string valueB);
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int Generic(object pDataIN, out object pDataOUT);
    System.DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
  }

}
