/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KGdPepem implements, so
 * COM clients can open a server channel, log in and run service calls through it.
 */
using System;
using System.Runtime.InteropServices;

namespace KGdPepemBD
{
    [Guid("99A66E15-7340-43E7-8656-37AABEE78571")]
    [ComVisible(true)]
    public interface IKGdPepem
    {
        void Set_Appserver(String valueA, String valueB);
        /// <summary>
        /// Returns an int status; when KGdPepem reconnects and replays this login, any nonzero
        /// value counts as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
