/*
 * Declares the COM-visible interface, fixed by its GUID, through which COM clients reach KBpSaldo.
 * Set_Appserver builds the connection and ProgramLogin opens the session. KBpSaldo forwards each
 * remaining member to the matching WCF service operation, with VARIANT arguments typed as object.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KBpSaldoBD
{
    /// <summary>
    /// Interfaz del objeto COM "KBpSaldo"
    /// </summary>
    [ComVisible(true)]
    [Guid("7C609D17-0C37-49F5-85C1-9FADF2EB0BA2")]
    public interface IKBpSaldo
    {
        void Set_Appserver(string host, string port);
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
