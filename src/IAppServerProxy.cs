/*
 * Declares the COM-visible interface AppServerProxy implements alongside Midas.IAppServer. It
 * covers setting the endpoint, logging in and the program-specific server calls, and Set_Appserver
 * must come first, since it creates the channel.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerClient
{
    [ComVisible(true), Guid("089EE4FA-D857-46C9-8FC5-6A4A994B46C2")]
    public interface IAppServerProxy
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
