using System;
using System.Runtime.InteropServices;

namespace NoecoBridge
{
    /// <summary>
    /// Interface COM do servidor da aplicação contável.
    /// </summary>
    [ComVisible(true), Guid("A72AD053-8363-4F73-AEA5-9832F1A103D0")]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called before any other member, because every call goes through the channel
        /// built here.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// A result of 1 means the login was refused. InicializaServer relies on this value.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    } // fim interface

} // fim namespace
