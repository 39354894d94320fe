/*
 * Exposes the Kactus server operations to COM clients by forwarding each call over a WCF channel
 * held in com and rethrowing most failures as COMException. Set_Appserver has to run first to
 * build the channel, and ProgramLogin next; both save their inputs in fields. When a
 * CommunicationException or TimeoutException occurs, several methods call InicializaServer, which
 * uses those saved values to build a new channel and log in again. After that, read-style calls
 * such as AS_GetRecords run once more, while calls that change data only throw. Dispose closes the
 * channel, or aborts it when it is faulted.
 */
using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;
using KNmIzeusBD.ServiceReference;

namespace KNmIzeusBD
{
    /// <summary>
    /// AutoDual gives COM clients a class interface that works both by dispatch and by vtable, and
    /// the ProgId lets them create the object by the name "KNmIzeusBD.KNmIzeus".
    /// </summary>
    [Guid("2B2AA4C6-3E13-430C-B43A-920232B0708C"), ComVisible(true),ClassInterface(ClassInterfaceType.AutoDual),ProgId("KNmIzeusBD.KNmIzeus")]
    public class KNmIzeus : IKNmIzeus, IAppServer, IDisposable
    {

        /// <summary>
        /// The channel every forwarding method calls. It is null until Set_Appserver runs, and it
        /// is replaced each time InicializaServer reconnects.
        /// </summary>
        IKNmIzeusWCF com;
        /// <summary>
        /// The login data from the last ProgramLogin call. InicializaServer sends it again when it
        /// logs in after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Filled by the login that InicializaServer runs. An object[] means the server answered,
        /// and a boxed int means ProgramLogin could not reach it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// The error text from the login that InicializaServer runs, used as the message of the
        /// COMException it throws.
        /// </summary>
        string g_Txterror; 
        /// <summary>
        /// The two values from the last Set_Appserver call, kept so that InicializaServer can build
        /// the same kind of channel again.
        /// </summary>
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// Appended to the exception type name when a call fails from a lost connection or a
        /// timeout, so the COM caller sees a request to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region "Componentes de Kactus"

        #region AS
        /// <summary>
		/// Envia informacion a un componente remoto
		/// </summary>
		/// <param name="ProviderName">Provider</param>
		/// <param name="Delta">Información a enviar</param>
		/// <param name="MaxErrors">Maximo de errores antes de abortar</param>
		/// <param name="ErrorCount">1 o 2</param>
		/// <param name="OwnerData">Propietario de la información</param>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			// On a communication failure or timeout the call reconnects and logs in again, but the
			// delta is not sent again, since the first call may have reached the server.
			try 
			{
                // ErrorCount and OwnerData come back filled by the server through the channel's
                // out and ref parameters.
                object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, so the COM caller gets a database
                // null instead of a null reference.
                if (o == null)
                {
                    return DBNull.Value;
                }
                return o;

			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException ex)
            {
                // If InicializaServer fails to reconnect or log in, its own COMException carrying
                // the login error escapes, and the exception on the next line is never thrown.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
			catch(Exception ex)
			{
				// The type name and the message are joined with no separator, for example
				// "System.InvalidCastException" followed directly by the message text.
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}


		/// <summary>
		/// Obtiene información de un componente remoto
		/// </summary>
		/// <param name="ProviderName">Provider</param>
		/// <param name="Count">Cantidad de filas a obtener</param>
		/// <param name="RecsOut">Cantidad de filas usadas</param>
		/// <param name="Options">Opciones</param>
		/// <param name="CommandText">SQL o vacío</param>
		/// <param name="Params">Parámetros del comando</param>
		/// <param name="OwnerData">Propietario de la información</param>
		public object AS_GetRecords(string ProviderName, int Count,out int RecsOut,int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// The service is always sent a string here, with null turned into "".
			if(CommandText==null) 
				CommandText="";

			// The service expects an array. A single value is wrapped in a one-element array, so 5
			// becomes {5}, DBNull becomes {""} and null becomes {null}, while an object[] is sent
			// as it is.
			if(Params is DBNull)
				Params = "";

			object [] ParamsArray;
			if(Params is object[] && !(Params is DBNull))
				ParamsArray = (object[])Params;
			else
			{
				ParamsArray = new object[1];
				ParamsArray[0] = Params;
			}
			
			try 
			{
				// ParamsArray is passed by ref, so the server can replace it. The caller's Params
				// does not receive that array.
				object aux= com.AS_GetRecords(ProviderName,Count, out RecsOut, Options,CommandText, ref ParamsArray, ref OwnerData);
				// Whatever the caller passed, Params comes back as "".
				Params = "";
				return aux;       
			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then repeats the same read once. The
                // repeat runs outside the try, so if it fails, its exception reaches the caller
                // without being wrapped in a COMException.
                InicializaServer();
                object aux = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
                Params = "";
                return aux; 
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object aux = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
                Params = "";
                return aux; 
            }
			catch(Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}


        /// <summary>
		/// Realiza petición de DATA al servidor asignado
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{			
			// DBNull becomes {""}. Any other value must already be an object[]; otherwise the cast
			// throws InvalidCastException before the try, and that exception is not turned into a
			// COMException.
			object[] g_aDatosPar;
			//Verifica si es un arreglo			
			if(Data is DBNull)
			{
				g_aDatosPar = new object[1];
				g_aDatosPar[0] = "";
			}
			else
				g_aDatosPar = (object[]) Data;

			try 
			{
				return com.AS_DataRequest(ProviderName,g_aDatosPar) ;
			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException)
            {
                // Runs the request once more on the new channel. A failure here is not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, g_aDatosPar);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here does not reconnect. The channel stays as it
                // is, and the caller is told to log in again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
			catch(Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName  + ex.Message);
			}
		}

		/// <summary>
		/// Obtiene los nombre de los componentes remotos
		/// </summary>
		/// <returns>Nombre de los componentes remotos</returns>
		public object AS_GetProviderNames()
		{
			try 
			{     
				return com.AS_GetProviderNames();
			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException)
            {
                // Reconnects and asks for the provider names once more. This read can be repeated
                // without side effects on the server.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
			catch(Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Solicita los parámetros de conexión de un componente
		/// </summary>
		/// <param name="ProviderName">Provider</param>
		/// <param name="OwnerData">Propietario de la información</param>
		/// <returns>parámetros de conexión</returns>
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try 
			{     
				return com.AS_GetParams(ProviderName,ref OwnerData);
			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException)
            {
                InicializaServer();
                // The same OwnerData variable is passed again, so it holds whatever the first call
                // set, if anything, before the repeat.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
			catch(Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
			}
		}


		/// <param name="Row">Registros a utilizar</param>
        /// <param name="RequestType">Operaciones</param>
        /// <param name="OwnerData">Propietario de la información</param>
        public object AS_RowRequest(string ProviderName, object Row,int RequestType, ref object OwnerData)
		{
			try 
			{          
				// Row is sent as it is, with none of the array wrapping that AS_GetRecords and
				// AS_DataRequest apply.
				return com.AS_RowRequest(ProviderName,Row,RequestType, ref OwnerData);
			}
			catch(FaultException Ex)
			{
				throw new System.Runtime.InteropServices.COMException(Ex.Message);
			}
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
			catch(Exception ex)
			{
				throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); 
			}
		}

		/// <summary>
		/// Ejecuta una transacción en el servidor.
		/// </summary>
		/// <param name="ProviderName">Provider</param>
		/// <param name="CommandText">SQL a ejecutar</param>
		/// <param name="Params">Parámetros a ejecutar</param>
		/// <param name="OwnerData">Propietario de la información</param>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
            try
            {
                // No failure here leads to a reconnect or a repeat. Params and OwnerData hold the
                // server's values only when the call succeeds.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Only the message is kept, with no type name and no request to log in again.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
		}

        #endregion

        /// <summary>
        /// Ejecuta login en el servidor.
        /// </summary>
        /// <param name="p_data_in">Usuario/Password</param>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and before the call, so InicializaServer will later replay
                // this input even if this login fails.
                g_data_in = p_data_in;
                // The cast is inside the try, so input that is not an array throws
                // InvalidCastException, which the last catch turns into a COMException.
                object[] g_aDatos = (object[])p_data_in;
                // The same variable receives the server's output array, which is handed back as
                // p_data_out.
                int iret = com.ProgramLogin(g_aDatos, out g_aDatos, out p_txtError);
                p_data_out = g_aDatos;
                return iret;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {                
                // A lost connection is returned as a result rather than thrown: 0, a boxed 0 as
                // data and the exception text. InicializaServer checks for exactly this form.
                p_data_out = 0;
                p_txtError =Ex.Message ;
                return 0;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta comandos genéricos en el servidor
        /// </summary>
        /// <param name="pDataIN">Array de comandos</param>
        /// <returns>Array con devoluciones</returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // Same normalization as AS_DataRequest. DBNull becomes {""}, and a value that is not
            // an array fails on the cast outside the try.
            object[] g_aDatosPar;

            //Verifica si es un arreglo			
            if (pDataIN is DBNull)
            {
                g_aDatosPar = new object[1];
                g_aDatosPar[0] = "";
            }
            else
                g_aDatosPar = (object[])pDataIN;

            try
            {
                // The output array from the server replaces the local array and is returned
                // through pDataOUT.
                int iret = com.Generic(g_aDatosPar, out g_aDatosPar);
                pDataOUT = g_aDatosPar;
                return iret;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Generic does not reconnect. Both connection failures and timeouts only raise the
                // request to log in again.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns>fecha del servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Unlike the AS methods, these messages put two spaces between the type name and
                // the text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualiza salidas de un programa
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Obtiene los paths de los programas
        /// </summary>
        /// <param name="pArrPrograma">Programas</param>
        /// <param name="pStParams">Parámetros</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Código del usuario</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] ArrPrograma;
                // The cast is inside the try, so a pArrPrograma that is not an array becomes a
                // COMException through the last catch.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out ArrPrograma);
                pDataOUT = ArrPrograma;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta comandos genéricos en el servidor
        /// </summary>
        /// <param name="pDataIN">Array de comandos</param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]; otherwise the cast fails and the last catch wraps
                // the error.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asigna la empresa
        /// </summary>
        /// <param name="pDataIN">Código de la empresa</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The same cast rule as GenerarRMT applies to the company data.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Runs SQL on the server; after a communication failure or timeout it reconnects and logs
        /// in, but does not run the SQL again, since the first call may have reached the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] g_aDatosPar;
            try
            {
                // The cast is inside the try here, unlike in Generic, so invalid input becomes a
                // COMException.
                g_aDatosPar = (object[])pDataIN;
                int iret = com.EjecutarSQL(g_aDatosPar, out g_aDatosPar, out pStError);
                pDataOUT = g_aDatosPar;
                return iret;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // The channel is rebuilt and the user logged in again before the error is thrown,
                // so the caller's next call uses the new connection.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Relies on earlier calls to Set_Appserver and ProgramLogin, since it replays exactly the
        /// values those calls saved. It throws a COMException when the login fails, and otherwise
        /// returns with a fresh, logged-in channel.
        /// </summary>
        private void InicializaServer()
        { 
            // This first step aborts the old channel and assigns a new one to com, which the login
            // below and the caller's repeated call both use.
            this.Set_Appserver(g_valueA, g_valueB);
            // A login result of 1 is a failure, and so is a result of 0 with the number 0 as data
            // out, which is how ProgramLogin reports that it cannot reach the server.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Asigna el appserver
        /// </summary>
        /// <param name="valueA">Valor A</param>
        /// <param name="valueB">Valor B</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so a later InicializaServer rebuilds it with the
            // same values.
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel, often faulted when this is a reconnect, is aborted and replaced.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Every forwarding method uses this new channel from now on.
            com = new KactusDiscovery.ServiceWrapper<IKNmIzeusWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Evento al recibir un fallo en el canal
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Evento</param>
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            if (com != null)
            {
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead. A channel in any other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
		#endregion
    }
}
