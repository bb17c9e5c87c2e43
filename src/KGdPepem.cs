/*
 * Exposes a COM-creatable object that forwards each IKGdPepem and Midas.IAppServer call over a WCF
 * channel to the IAppServerWcf service, and turns service errors into COMException for COM
 * callers. Set_Appserver must run first, because it builds the channel held in com. ProgramLogin
 * then records its input so that InicializaServer can rebuild the channel and replay the login.
 * The six AS_ methods other than AS_Execute answer a CommunicationException by reconnecting this
 * way and retrying the call once, while the remaining methods only wrap the error. Dispose ends
 * the channel, closing it or, when faulted, aborting it.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KGdPepemBD.ServiceReference;
using KactusDiscovery;

namespace KGdPepemBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("71C5CFC1-5200-4225-B941-858F4AE5C118")]
    [ProgId("KGdPepemBD.KGdPepem")]
    public class KGdPepem : IKGdPepem, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy, null until Set_Appserver runs. A call made earlier dereferences null, and
        /// the resulting NullReferenceException reaches the caller as a COMException from the
        /// general catch.
        /// </summary>
        private IAppServerWcf com = null;
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input for InicializaServer to replay; g_data_out
        /// only receives that replay's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login, which InicializaServer throws when that
        /// login fails.
        /// </summary>
        private String g_Txterror = "";
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused to rebuild the channel on
        /// reconnect.
        /// </summary>
        private String g_host, g_port;
        /// <summary>
        /// User-facing text appended after the exception type name when a call times out and, in
        /// several methods that do not reconnect, when the connection fails.
        /// </summary>
        const String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// COM activation needs a public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KGdPepem()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver arguments and repeats the last login.
        /// Any nonzero login result, a timeout included, becomes a COMException carrying its error
        /// text.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt first because ProgramLogin sends through com. The contract
            // requires a session and a new channel starts a new one, so the login is replayed on
            // it.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }


        #region IAppServer Members

        /// <summary>
        /// Sends a delta of changes to the named provider; ErrorCount and OwnerData come back
        /// through the channel's out and ref parameters.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {                
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                return (result == null ? DBNull.Value : result);
            }
            catch (System.ServiceModel.FaultException er)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // before the reconnect handler, or service faults would trigger a reconnect and
                // retry.
                throw new System.Runtime.InteropServices.COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. The retry runs outside the try, so an exception
                // from it, or the COMException InicializaServer throws on a failed login, passes
                // straight to the caller.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null ? DBNull.Value : result);
            }
            catch (TimeoutException er)
            {
                // TimeoutException is not a CommunicationException, so timeouts never reach the
                // reconnect path and surface as the type name plus Message.
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                // Any other failure becomes a COMException whose text is the exception type name
                // directly followed by the original message.
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName +
                    er.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM-side empty values are normalized before the call: a null command text becomes ""
            // and a DBNull parameter becomes "".
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // The service takes an object[], so a single value is wrapped. Params = 5 gives {5},
            // DBNull gives {""} and null gives {null}, while an array passes as is.
            Object[] parametros;
            if (Params is object[])
                parametros = (object[])Params;            
            else
            {
                parametros = new Object[1];
                parametros[0] = Params;
            }
            
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is handed back as "", so any values the service wrote into parametros
                // through the ref argument are not returned to the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, reusing the already wrapped
                // parametros.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException er)
            {
                // Here the type name and Message are joined without the two spaces that most other
                // methods insert.
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] parametros;
            // Data must be DBNull or an object[], and DBNull becomes a one-element array holding
            // "". The cast runs before the try, so any other value throws InvalidCastException to
            // the caller directly.
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new Object[1];
                parametros[0] = "";
            }

            try       
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }            
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry sends the same parametros array over the rebuilt channel.
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs on a new session whose login InicializaServer has just replayed;
                // if that replay fails, its COMException is thrown and the retry never runs.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref, so the value returned by the service is written back
                // to the caller's variable, on the retry path as well.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // As in the other AS_ methods, the retry repeats the call with unchanged arguments
                // after InicializaServer succeeds.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                // Unlike the other AS_ methods, a lost connection here is not retried; it becomes
                // a COMException with only the original message.
                throw new COMException(er.Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }
        #endregion

        /// <summary>
        /// Stores both arguments for reconnects, aborts the previous channel and opens a new one.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            // The cast relies on the proxy implementing IClientChannel, as WCF channel proxies do.
            // Abort is used because it does not throw when the old channel is already faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            g_host = valueA;
            g_port = valueB;
            // ServiceWrapper receives the same two values stored above, so a later reconnect
            // rebuilds the channel to the same endpoint.
            com = new ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is recorded before the call, so even a rejected or failed login
                // becomes the one InicializaServer later replays.
                g_data_in = p_data_in;
                Object[] pSalida;
                // The cast sits inside the try, so a non-array input ends in the general handler
                // as a COMException carrying only the message. The service's status is returned
                // unchanged.
                Int32 result = com.ProgramLogin((object[])p_data_in, out pSalida, out p_txtError);
                p_data_out = pSalida;
                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new System.Runtime.InteropServices.COMException(er.Message);
                }
                else
                {
                    throw new COMException(er.Message);
                }
            }
            catch (TimeoutException er)
            {
                // A timeout is not thrown. It returns -1, a failed login, with p_data_out set to a
                // boxed 0 and the timeout text in p_txtError.
                p_data_out = 0;
                p_txtError = er.Message;
                return -1;
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] parametro;
            // DBNull input is sent as a one-element array holding "". Any other non-array value
            // fails the cast before the try and is not wrapped.
            if (pDataIN is DBNull)
            {
                parametro = new Object[1];
                parametro[0] = "";
            }
            else
                parametro = (object[])pDataIN;

            try
            {
                Object[] parametro_out;
                Int32 result = com.Generic(parametro, out parametro_out);
                pDataOUT = parametro_out;
                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                // There is no reconnect here: a lost connection reports the type name and Message,
                // the same text as a timeout.
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + er.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the DateTime produced by the service. Failures here and in the methods
                // below put two spaces between the type name and the text.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // There is no return value, so a thrown COMException is the only sign of failure.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams,
            String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] parametro_out;
                // pDataOUT is assigned only on success; every failure path throws, so the caller
                // gets no output then.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out parametro_out);
                pDataOUT = parametro_out;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The array cast happens inside the try, so a non-array argument ends as a
                // COMException naming InvalidCastException.
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same contract as GenerarRMT but without a result; the input must be an object[].
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] parametro_out;
                // pStError is filled directly by the service, but pDataOUT is copied from a local
                // because an object[] variable cannot bind to an out object parameter.
                Int32 result = com.EjecutarSQL((Object[])pDataIN, out parametro_out, out pStError);
                pDataOUT = parametro_out;
                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] paramSalida;
                // Besides ProgramLogin, this is the only method that answers a timeout with a
                // return value instead of an exception.
                Int32 result = com.Procesar((Object[])pDataIn, out paramSalida, out pStError);
                pDataOut = paramSalida;

                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                // A timeout returns 0 with a boxed 0 in pDataOut and the timeout text in
                // pStError, and nothing is thrown.
                pDataOut = 0;
                pStError = er.Message;
                return 0;
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] objSalida;
                Int32 result = com.Progreso((Object[])pDataIn, out objSalida, out pStError);
                pDataOut = objSalida;
                return result;
            }
            catch (System.ServiceModel.FaultException er)
            {
                throw new COMException(er.Message);
            }
            catch (System.ServiceModel.CommunicationException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                // A timeout here throws a COMException, unlike in Procesar, where it returns 0.
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (System.Exception er)
            {
                throw new System.Runtime.InteropServices.COMException(er.GetType().FullName + "  " + er.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted; a healthy
                // one is closed, which ends its session.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
