/*
 * Exposes a COM-visible data object that relays every call to a WCF service channel. Set_Appserver
 * builds the channel from a host and port, and each IAppServer (Midas) and IKNmPlgoc member
 * converts COM-style object arguments into the object[] shapes the service contract expects before
 * forwarding them. Failures are turned into COMException so COM clients get an error with text.
 * Depending on the member, a communication failure or timeout instead triggers a reconnect and one
 * repeat of the call, becomes a returned error code, or becomes a fixed inactivity message. The
 * reconnect reuses the host, port and login input saved by earlier Set_Appserver and ProgramLogin
 * calls, so those two must run first, in that order. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;

using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery; //Para el WCF

//Namespace que se encarga de la capa de datos
namespace KNmPlgocBD
{
#region IClase
    /// <summary>
    /// Aqui podemos las firmas de los procedimientos de la clase y los
    /// protege el GUID coreespondiente
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("7D9A9F46-5BCE-4403-9DBB-E89F5A78EF34")] // Interfaz del GUID de la Interfaz
    public interface IKNmPlgoc
    {
        /// <summary>
        /// Must run before any other member: com stays null until this is called, and an earlier
        /// call fails with a NullReferenceException that the members wrap in a COMException.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns 1 for a failed login, with the reason in p_txtError; InicializaServer depends on
        /// that value to detect a failed replay.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);//    ProgramLogin
        /// <summary>
        /// Members take plain object where the service contract takes object[], since a COM array
        /// argument arrives as object; each implementation casts it back before forwarding.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
#endregion


    // implementamos el método de la interfaz
    //Clase que implenta la Interface
    #region ClaseHP
    [ClassInterface(ClassInterfaceType.AutoDual)]//Control del Class
    [ProgId("KNmPlgocBD.KNmPlgoc")]//Nombre del Assembly que se usa para uso externo
    [Guid("775B2C31-DA0F-435D-89BA-0FF7A8A0A7D7")]//nombre del GUID de la clase protegida
    [ComVisible(true)]
    public class KNmPlgoc : IKNmPlgoc, Midas.IAppServer, IDisposable
    {
        //Arranca el Puente al App de WCF
        private global::KNmPlgocBD.ServiceReference.IKNmPlgocWCF com;

        // validacion inactividad
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        // datos de inicializacion en caso de timeout
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the results of the login replayed by InicializaServer;
        /// only g_Txterror is read afterwards, to build its exception text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection target saved by Set_Appserver so that InicializaServer can rebuild the
        /// channel with the same host and port.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// metodo para inicializar el server en caso de timeout, desconexion.
        /// solo aplica para funciones de appserver, no afecta el resto de operaciones.
        /// </summary>
        private void InicializaServer()
        {
            // Replaces com with a fresh channel; the stored host and port exist only once
            // Set_Appserver has run.
            this.Set_Appserver(g_host, g_port);
            // Replays the login with the input saved by the last ProgramLogin call, so the new
            // channel carries a login before the failed call is repeated; ProgramLogin stores the
            // same g_data_in again.
            int ReturnValue = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // ProgramLogin returns 1 when a communication error or timeout stops the replay; the
            // error text then becomes the COMException message and the caller's repeat never runs.
            if (ReturnValue == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Conectar con APPServer
        /// </summary>
        /// <param name="host">host del servidor de aplicaciones</param>
        /// <param name="port">puerto TCP</param>
        public void Set_Appserver(string host, string port)
        {
            //Asiganar valor para reconexion.

            g_host = host;
            g_port = port;

            // Dispose later casts this Channel to IClientChannel, so the object it returns is
            // expected to implement that interface.
            com = new ServiceWrapper<global::KNmPlgocBD.ServiceReference.IKNmPlgocWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        // Implementación de la interfaz IAppServer (DataBroker)

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
                                    out int ErrorCount, ref object OwnerData)
        {
            // On a communication failure or timeout this method reconnects through
            // InicializaServer and repeats the call once; a failure of that repeat is outside the
            // try, so it leaves as the raw WCF or timeout exception rather than a COMException.
            object RetVal;

            try
            {
                RetVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value so the COM caller receives a null variant
                // rather than an empty one.
                return RetVal != null ? RetVal : System.DBNull.Value;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one; otherwise a fault reported by the service would trigger a
                // reconnect and apply the updates a second time.
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                InicializaServer();
                RetVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return RetVal != null ? RetVal : System.DBNull.Value;
            }
            catch (TimeoutException timeoutEx)
            {
                InicializaServer();
                RetVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return RetVal != null ? RetVal : System.DBNull.Value;
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, e.g.
                // System.InvalidCastExceptionSpecified cast is not valid.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Normalizes COM inputs before calling: a null CommandText becomes an empty string, and
        /// Params is always sent as an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                    string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull becomes an empty string, which the next check wraps as a one-element array:
            // Params = DBNull gives [""], Params = 5 gives [5], and an object[] passes through
            // unchanged.
            if (Params is System.DBNull) Params = "";

            object[] Parameters;
            if (Params is object[] && !(Params is System.DBNull))
            {
                Parameters = (object[])Params;
            }
            else
            {
                Parameters = new object[1];
                Parameters[0] = Params;
            }

            object returnVal;
            try
            {
                returnVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                // The caller's Params is reset to an empty string after each successful call, so
                // values the service writes back into Parameters never reach the caller.
                Params = "";
                return returnVal;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                // Same reconnect-and-repeat-once policy as AS_ApplyUpdates, reusing the normalized
                // Parameters.
                InicializaServer();
                returnVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return returnVal;
            }
            catch (TimeoutException timeoutEx)
            {
                InicializaServer();
                returnVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return returnVal;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Repeats once after a communication failure but not after a timeout, which is reported
        /// with the inactivity message instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parameters;
            // Anything other than DBNull is cast to object[] before the try, so a non-array value
            // throws InvalidCastException directly rather than as a COMException; null passes the
            // cast and is sent as null.
            if (!(Data is System.DBNull))
            {
                Parameters = (object[])Data;
            }
            else
            {
                // DBNull becomes a one-element array holding an empty string, as in AS_GetRecords.
                Parameters = new object[1];
                Parameters[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Parameters);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parameters);
            }
            catch (TimeoutException timeoutEx)
            {
                // The message is the exception type name followed directly by MensajeInactividad,
                // with no separator.
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }


        /// <summary>
        /// Same policy as AS_DataRequest: reconnect and repeat once on a communication failure,
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Same policy as AS_DataRequest; OwnerData is passed by reference in both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Same policy as AS_DataRequest; Row is forwarded as given, without conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Unlike the other IAppServer members, nothing is repeated here: a communication failure
        /// becomes a COMException with its own message, and a timeout gets the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion //IAppServer Members


        #region IKNmPlgoc Members

        /// <summary>
        /// Reports communication failures and timeouts through the return value instead of
        /// throwing. It never reconnects itself, so a replay started by InicializaServer cannot
        /// loop back into another reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast so InicializaServer can replay this exact input later; it
                // is kept even when this login then fails.
                g_data_in = p_data_in;

                // A non-array input throws InvalidCastException here, and the last catch turns it
                // into a COMException carrying only the message.
                object[] pDataIn = (object[])p_data_in;

                object[] pDataOut;
                int ReturnValue = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);

                p_data_out = pDataOut;
                return ReturnValue;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                // On a communication failure the out value is the boxed integer 0 and the return
                // value 1 signals failure, e.g. a dropped connection yields 1 with the WCF message
                // in p_txtError.
                p_data_out = 0;
                p_txtError = cmmEx.Message;
                return 1;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// No reconnect here: communication failures and timeouts both surface as the inactivity
        /// message, prefixed by the exception type name.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Parameters;
            // DBNull input becomes [""]; any other value is cast to object[] outside the try, so a
            // non-array value throws InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                Parameters = new object[1];
                Parameters[0] = "";
            }
            else
            {
                Parameters = (object[])pDataIN;
            }
            
            try
            {
                object[] pDataOut;
                int ReturnValue = com.Generic(Parameters, out pDataOut);
                pDataOUT = pDataOut;
                return ReturnValue;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT, AsignaEmpresa and
        /// BuscarFechaServidor share one policy: no repeat, and every message separates the type
        /// name from its text with two spaces.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast sits inside the try, so a non-array value here does reach the
                // COMException wrapper.
                object[] pDataIn = (object[])pArrPrograma;

                object[] pDataOut;

                com.BuscarPathProgramaArreglo(pDataIn, pStParams, pStTipUsua, pStCodUsua,  out pDataOut);

                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Repeats once after a communication failure or a timeout, like AS_ApplyUpdates; the
        /// repeated statement runs on the fresh channel after the login replay.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;

                object[] pDataOut;

                int ReturnValue = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return ReturnValue;
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                // The input is cast again because pDataIn from the try block is out of scope here;
                // a failure during the repeat is not caught and leaves as the raw exception.
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;

                object[] pDataOut;

                int ReturnValue = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return ReturnValue;
            }
            catch (TimeoutException timeoutEx)
            {
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;

                object[] pDataOut;

                int ReturnValue = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }



        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException wcfFaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(wcfFaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cmmEx)
            {
                throw new System.Runtime.InteropServices.COMException(cmmEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion // IKNmPlgoc Members

        #region Miembros de IDisposable

        /// <summary>
        /// Calling Close on a faulted channel throws, so a faulted channel is released with Abort
        /// instead; a healthy channel is closed normally.
        /// </summary>
        public void Dispose()
        {
            // com is null when Set_Appserver was never called, and then nothing is released.
            if (this.com != null)
            {
                // Relies on the channel from ServiceWrapper implementing IClientChannel; otherwise
                // this cast throws.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            } 
        }    

        #endregion

    }
    #endregion
}



/*

    El puente esta implementado generico.
    La idea es pasar un arreglo como parametros y asignarle en el proveedor
    los valores correspondientes a la consulta requerida.
  
*/
