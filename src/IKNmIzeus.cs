using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;

namespace KNmIzeusBD
{
    /// <summary>
    /// COM interface for KNmIzeus; its Guid and member order form the binary contract with
    /// registered clients, so new members go at the end.
    /// </summary>
    [Guid("8949B430-065B-4D74-9C7E-E8650106E23D"), ComVisible(true)]
    public interface IKNmIzeus
    {
        #region "Componentes de Kactus"

        /// <summary>
        /// Must be called before any other member, since it creates the channel that every call
        /// uses and that a reconnect rebuilds.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Ejecuta login en el servidor.
        /// </summary>
        /// <param name="p_data_in">Usuario/Password</param>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Ejecuta comandos genéricos en el servidor
        /// </summary>
        /// <param name="pDataIN">Array de comandos</param>
        /// <returns>Array con devoluciones</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns>fecha del servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza salidas de un programa
        /// </summary>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Obtiene los paths de los programas
        /// </summary>
        /// <param name="pArrPrograma">Programas</param>
        /// <param name="pStParams">Parámetros</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Código del usuario</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out object pDataOUT);

        /// <summary>
        /// Ejecuta comandos genéricos en el servidor con el servicio
        /// </summary>
        /// <param name="pDataIN">Array de comandos</param>
        int GenerarRMT(object pDataIN);
        
        /// <summary>
        /// Asigna la empresa
        /// </summary>
        /// <param name="pDataIN">Código de la empresa</param>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Runs SQL on the server; returns the server result code, with the rows in pDataOUT and
        /// error text in pStError.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        
        #endregion
    }
}
