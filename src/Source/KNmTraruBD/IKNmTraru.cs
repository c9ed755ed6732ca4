/*
 * Declares the COM-visible contract, under a fixed GUID, through which COM clients reach
 * KNmTraru's login, generic call, server date, program path, company and SQL operations.
 * Set_Appserver has to run before any other member, because it creates the channel that all of
 * them use.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTraruBD
{
    [ComVisible(true)]
    [Guid("0A259F2C-0ADF-4BA9-A77E-187B80B82219")]
    public interface IKNmTraru
    {
        void Set_Appserver(String servidor, String puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
