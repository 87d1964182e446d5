/*
 * Exposes a COM object, registered under a fixed GUID and ProgId, that forwards each call from COM
 * clients to a WCF session channel and turns the channel's exceptions into COMException. A caller
 * first runs Set_Appserver, which builds the channel and keeps host and port, then ProgramLogin,
 * which keeps the login input. InicializaServer later replays both to open a fresh session. Every
 * AS_ member except AS_Execute, and also EjecutarSQL, rebuilds the session and retries once on a
 * communication error; AS_ApplyUpdates, AS_GetRecords and EjecutarSQL do so on a timeout as well.
 * The other methods report the error, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;// para el atributo COM
namespace KAcOrganBD
{
	/// <summary>
	/// AutoDual exposes the class's public members as a dual COM interface, so both late-bound
	/// clients using the ProgId and early-bound clients can call them.
	/// </summary>
	[ComVisible(true)]
	[Guid("13731427-889F-4AAB-BF27-13ECF082CA1D")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("KAcOrganBD.KAcOrgan")]
	public class KAcOrgan : IKAcOrgan, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Channel to the WCF service. It is null until Set_Appserver runs and is replaced each
		/// time Set_Appserver or InicializaServer runs.
		/// </summary>
		ServiceReference.IKAcOrganWCF com;

		/// <summary>
		/// Last login input, stored by ProgramLogin so InicializaServer can log in again with the
		/// same data; g_data_out and g_Txterror receive that replay's outputs.
		/// </summary>
		Object g_data_in;
		Object g_data_out;
		string g_Txterror;
		/// <summary>
		/// Host and port from the last Set_Appserver call, reused to rebuild the channel after a
		/// connection error.
		/// </summary>
		string g_StHost;
		string g_StPuerto;
		/// <summary>
		/// Fixed inactivity text, used instead of the exception's own message when a communication
		/// error or timeout is reported to the COM caller.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		public KAcOrgan() { }

		/// <summary>
		/// Reopens the session by building a new channel from the stored host and port and then
		/// replaying the stored login, so Set_Appserver and ProgramLogin must have run first;
		/// otherwise host, port and login input are still null. A login result of 1 becomes a
		/// COMException carrying the server's error text. A login that itself hits a communication
		/// error or timeout returns 0, so nothing is thrown here and the caller's retry goes ahead.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_StHost, g_StPuerto);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw (new System.Runtime.InteropServices.COMException(g_Txterror.ToString()));
			}
		}
		
		public void Set_Appserver(string pStHost, string pStPuerto)
		{
			g_StHost = pStHost;
			g_StPuerto = pStPuerto;
			// The contract declares SessionMode.Required, so a new channel starts a new session;
			// that is why InicializaServer logs in again after rebuilding it.
			com = (new KactusDiscovery.ServiceWrapper<ServiceReference.IKAcOrganWCF>(pStHost, pStPuerto)).Channel;
		}
		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}


		
		/// <summary>
		/// Forwards a Midas update packet; a null reply is returned to the COM caller as
		/// DBNull.Value.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{

			// FaultException derives from CommunicationException, so its catch must stay first in
			// every method here; moved lower, server-side faults would trigger a reconnect instead
			// of being reported.
			try
			{
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				if (resultado == null)
					return DBNull.Value;

				return resultado;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// Reconnects and retries once. This second call runs outside the try, so anything
				// it throws reaches the COM caller unwrapped, and ErrorCount and OwnerData come
				// from this call.
				InicializaServer();
				object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				if (resultado == null)
					return DBNull.Value;

				return resultado;
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				if (resultado == null)
					return DBNull.Value;

				return resultado;

			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}


		}



		/// <summary>
		/// Normalizes COM input first. A null CommandText becomes an empty string, and Params,
		/// which the service takes as object[], is passed on as is when it is already an array and
		/// otherwise wrapped in a one-element array. Example: Params = 5 gives [5]; Params = DBNull
		/// gives [""].
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{

            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
				Params = "";

            object[] Parametros;

            if (Params is object[] && !(Params is System.DBNull))
            {
                Parametros = (object[])Params;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

			try
			{

                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so values the
                // service returns through Parametros are not handed back.
                Params = "";
				return resultado;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
				Params = "";
                return resultado;
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
				Params = "";
				return resultado;

			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}

		}



		/// <summary>
		/// Data other than DBNull must already be an object[]. The cast runs before the try, so any
		/// other type throws InvalidCastException straight to the caller. DBNull is sent as [""].
		/// </summary>
		public Object AS_DataRequest(string ProviderName, object Data)
        {

            object[] Parametro;

            if (!(Data is System.DBNull))
            {
                Parametro = (object[])Data;
            }
            else
            {
                Parametro = new object[1];
                Parametro[0] = "";
            }

			try
			{
                return com.AS_DataRequest(ProviderName, Parametro);
				
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, Parametro);

			}
			catch (System.TimeoutException e)
			{
				// Timeouts are not retried here, unlike AS_ApplyUpdates and AS_GetRecords; the
				// caller gets the exception type name followed by the fixed inactivity text.
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}


		}


		/// <summary>
		/// Returns the provider names the service reports, with the same single reconnect-and-retry
		/// on a communication error.
		/// </summary>
		public Object AS_GetProviderNames()
		{			
			
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}
			

		}



		/// <summary>
		/// OwnerData travels by reference, so after a retry it holds what the second call returned.
		/// </summary>
		public Object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			
		
			try {
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}
			
		}



		/// <summary>
		/// Row and OwnerData are passed through untouched; OwnerData comes back by reference from
		/// whichever call succeeds.
		/// </summary>
		public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}


		}




		public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
		{
			
		
			try {
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// Unlike the other AS_ members, a communication error here is not retried after a
				// new login; it is rethrown with the original message.
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}
			

		}

		//********************************   METODOS PROGRAMA  *****************************************	
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{

			try
			{
                // Stores the input before calling, so a later InicializaServer replays exactly
                // this login even if this attempt fails.
                g_data_in = p_data_in;
                // The input must be an object[]; any other type throws inside the try and is
                // reported through the general catch as a COMException.
                object[] pDataIN =(object[])p_data_in;
				object[] pDataOUT;
				int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

				return result;

			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// Connection problems do not throw here. The method returns 0, sets p_data_out to
				// the boxed integer 0 and puts the message in p_txtError; InicializaServer checks
				// only for 1, so it carries on after this outcome.
				p_data_out = 0;
				p_txtError = e.Message.ToString();

				return 0;
			}
			catch (System.TimeoutException e)
			{
				p_data_out = 0;
				p_txtError = e.Message.ToString();

				return 0;
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}

		}

		///Ejecuta un metodo o funcion generico que tenga los siguiente parametros
		///Parametros de entrada :
		///1 StringFunciones(string) : especificar la funcion hecha en c# a ejecutar
		///2 Parametros de entrada : parametros que recibe la funcion en C#, cada parametro se pasa sin tipar
		public int Generic(object pDataIN, out object pDataOUT)
		{
            // DBNull input is sent as [""]; any other value must be an object[], and because this
            // cast runs before the try, a wrong type throws InvalidCastException directly.
            object[] pInParams;
			if (pDataIN is System.DBNull)
            {
                pInParams = new object[1];
                pInParams[0] = "";
            }
            else
            {
                pInParams = (object[])pDataIN;
            }
			
			
			try
			{
				object[] pOutParams;
                int result = com.Generic(pInParams, out pOutParams);
                pDataOUT = pOutParams;
				return result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// No reconnect here: communication errors and timeouts both report the type name
				// with the fixed inactivity text.
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + e.Message.ToString()));
			}
			

		}
		/// <summary>
		/// Para utilizar este metodo en VB 
		/// Dim d_Fecha As Variant
		/// d_Fecha = BuscarFechaServidor()
		/// MsgBox d_Fecha
		/// </summary>
		public DateTime BuscarFechaServidor()
		{
			// Returns the date and time reported by the service. Every error becomes a
			// COMException, with two spaces between the type name and the text.
			try
			{

				return com.BuscarFechaServidor();
				
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}
        }

		public void ActualizarSalidas(String pStCodProg)
		{
			try
			{
				// The program code is passed straight to the service; no error leads to a
				// reconnect.
				com.ActualizarSalidas(pStCodProg);

			}
			catch (System.ServiceModel.FaultException e)
			{	
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}
		}

		public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
		{
			
			
			try 
			{
                // The program array must be an object[]; a wrong type is caught by the general
                // catch. The service's output array is returned boxed in pDataOUT for COM.
                object[] Arr = (object[])pArrPrograma;
                object[] pDataout;
                com.BuscarPathProgramaArreglo(Arr, pStParams, pStTipUsua, pStCodUsua, out pDataout);
                pDataOUT = pDataout;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}

		}

		public Int32 GenerarRMT(Object pDataIN)
		{
			
			
			try 
			{
                // The cast sits inside the try, so a non-array input is reported as a
                // COMException; the service's integer result is returned unchanged.
                object[] pInParams = (object[])pDataIN;
                int result = com.GenerarRMT(pInParams);
                return result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));
			}
			catch (Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}
		}

		public void AsignaEmpresa(Object pDataIN)
		{
			try 
			{
                // Same input rule as GenerarRMT; the call returns nothing, so success means only
                // that no exception came back.
                object[] pInParams = (object[])pDataIN;
                com.AsignaEmpresa(pInParams);
				
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));

			}
			catch (System.TimeoutException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + Message.ToString()));
			}
			catch(Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}
		}
        
        /// <summary>
        /// Sends a SQL request and returns the service's result code, output array and error text.
        /// A communication error or timeout triggers InicializaServer and one repeat of the whole
        /// call.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
		{
			try 
			{
				object[] pInParams = (object[])pDataIN;
				object[] pOutParams;
				int result = com.EjecutarSQL(pInParams, out pOutParams,out pStError );
				pDataOUT = pOutParams;
				return result;
				
				
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.Message.ToString()));
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				
				// Re-casts pDataIN because the locals declared in the try block are not in scope
				// inside a catch.
				object[] pInParams = (object[])pDataIN;
				object[] pOutParams;
				int result = com.EjecutarSQL(pInParams, out pOutParams,out pStError );
				pDataOUT = pOutParams;
				return result;
				
				}  
			catch (System.TimeoutException)
			{
				InicializaServer();
				
				object[] pInParams = (object[])pDataIN;
				object[] pOutParams;
				int result = com.EjecutarSQL(pInParams, out pOutParams,out pStError );
				pDataOUT = pOutParams;
				return result;
				
				
				
			}       
			catch(Exception e)
			{
				throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName.ToString() + "  " + e.Message.ToString()));
			}


		}




		/// <summary>
		/// Closes the channel normally when it can. A channel in the Faulted state is aborted
		/// instead, because Close on a faulted WCF channel throws.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
			{
				if (((IClientChannel)com).State == CommunicationState.Faulted)
					((IClientChannel)com).Abort();
				else
					((IClientChannel)com).Close();
			}

		}

	}
}
