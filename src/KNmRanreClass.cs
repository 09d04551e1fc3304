/*
 * Exposes a COM object that forwards each call to a sessionful WCF service through an IKNmRanreWCF
 * channel. It converts COM values such as DBNull and boxed arrays into the object[] shapes the
 * contract expects, and turns most failures into COMException. Set_Appserver must run first to
 * build the channel. ProgramLogin stores its input so that InicializaServer can rebuild the
 * channel and log in again after a transport failure. Recovery differs by method: some data calls
 * reconnect and retry once, AS_ApplyUpdates and EjecutarSQL reconnect without resending, and the
 * rest only report the error.
 */
using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;
using KNmRanreBD.ServiceReference;
using KactusDiscovery;

namespace KNmRanreBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID that COM clients bind to; the AS_ members of KNmRanre
    /// come from IAppServer, not from this interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("D80FAF71-5F6B-42BE-B25D-BCA434FC6ABF")]
    public interface IKNmRanre
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual exposes the public members as a dual interface for both early and late binding, and
    /// the ProgId lets COM clients create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("395FDD18-6EE8-4C0D-85E9-4C6C09908815"), ProgId("KNmRanreBD.KNmRanre")]
    public class KNmRanre : IKNmRanre, IAppServer, IDisposable
    {
        #region Definiciones

        /// <summary>
        /// Channel proxy to the service; null until Set_Appserver runs, and replaced by each
        /// Set_Appserver call and each reconnect.
        /// </summary>
        private IKNmRanreWCF com;
        /// <summary>
        /// Login input from the most recent ProgramLogin call, replayed by InicializaServer; the
        /// two fields after it receive the results of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept for reconnects; both stay null if Set_Appserver has never been
        /// called.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;
        /// <summary>
        /// Fixed text reported in place of the exception's own message, for timeouts and, in
        /// several methods, for transport failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region Funciones

        /// <summary>
        /// Does not connect. A call made before Set_Appserver finds com null, and the resulting
        /// NullReferenceException is wrapped by the general handlers into a COMException.
        /// </summary>
        public KNmRanre()
        {
        }

        /// <summary>
        /// Reconnects with the values from the last Set_Appserver call, then logs in again with the
        /// data from the last ProgramLogin call. A login result of 1 becomes a COMException
        /// carrying the error text, from the server or the transport. Any other result is taken
        /// as success.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            // ProgramLogin stores g_data_in again, so the login data stays the same across
            // repeated reconnects. A transport failure during this login also returns 1 and so
            // ends here as a COMException.
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The values are kept so that InicializaServer can rebuild the channel after a connection
        /// loss. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;

            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmRanreWCF>(pStServidor, pStPuerto).Channel;           
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                // A null result is returned as DBNull.Value, so a COM caller receives a Null
                // variant rather than an empty reference.
                if (val == null)
                    return DBNull.Value;

                return val;
            }
            catch (FaultException buex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the CommunicationException one. Otherwise server-side faults would trigger
                // a reconnect instead of going straight back to the caller.
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                // A dropped channel is rebuilt from the stored endpoint values, and the last login
                // data is replayed. The updates are not sent again, since the server may have
                // applied them before the connection dropped; the failure goes to the caller.
                // An exception thrown by the reconnect is not caught by the handlers below, so it
                // reaches the caller unwrapped.
                InicializaServer();
                // The full type name is followed directly by the message with no separator, unlike
                // the later methods, which put two spaces between them.
                throw new COMException(cex.GetType().FullName + cex.Message);
            }
            catch (TimeoutException tex)
            {
                // Timeouts follow the same path as transport failures: reconnect, then report
                // without resending the updates.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + tex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent to the service as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params first becomes "". It is not an array, so the step below wraps it,
            // and the service receives the one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            Object[] pars;
            // An object array is passed on as it is. Any other single value, such as the int 5,
            // becomes {5}, because the contract takes object[] by reference.
            if ((Params is Object[]) && !(Params is DBNull))
            {
                pars = (Object[])Params;
            }
            else
            {
                pars = new Object[1];
                pars[0] = Params;
            }
            
            try
            {
                object val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                // The array the service hands back through pars is not copied into Params, so
                // after a successful call the caller always receives "" there.
                Params = "";

                return val;
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException)
            {
                // The call is repeated once after reconnecting. The retry runs inside the handler,
                // so a second failure, or a failure of the reconnect itself, reaches the caller
                // unwrapped.
                InicializaServer();
                object val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";

                return val;

            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also triggers the reconnect and one
                // retry, with the same unwrapped failure on the second attempt.
                InicializaServer();
                object val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";

                return val;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] pars;
            // Any Data that is not DBNull is cast to object[] before the try. A value of another
            // type fails with an unwrapped InvalidCastException, and null passes through as a null
            // array.
            if (!(Data is DBNull))
            {
                pars = (Object[])Data;
            }
            else
            {
                pars = new Object[1];
                pars[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, pars);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException)
            {
                // Transport failures reconnect and retry once, outside the try. The timeout
                // handler below reports without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pars);
            }
            catch (TimeoutException tex)
            {
                // The reported text is the exception type name followed by the fixed inactivity
                // text, not the timeout's own message.
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnect as AS_DataRequest; a failed retry is not
                // wrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnect as AS_DataRequest. OwnerData is passed again
                // as it stands after the failed attempt.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnect as AS_DataRequest.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This call is neither reconnected nor retried. A transport failure is reported
                // with its own message only, without the type name.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer later replays exactly what the
                // caller passed.
                g_data_in = p_data_in;
                // A value that is not an object array makes this cast fail inside the try, so it
                // ends in the general handler as a COMException.
                object[] parIni = (object[])p_data_in;
                object[] parOut;

                // The service's result is returned unchanged; InicializaServer treats 1 as a
                // refused login.
                int respuesta = com.ProgramLogin(parIni, out parOut, out p_txtError);
                p_data_out = parOut;
                return respuesta;

            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                // Transport failures here are not thrown. They return 1, as a refused login does,
                // with the message in p_txtError and the int 0 in p_data_out instead of an array,
                // so InicializaServer stops the retry.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 1;
            }
            catch (TimeoutException tex)
            {
                // Timeouts are reported the same way: a result of 1, the int 0 in p_data_out, and
                // the message in p_txtError.
                p_data_out = 0;
                p_txtError = tex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] par;

            // DBNull becomes the one-element array {""}. Other values are cast before the try, so
            // a non-array input fails with an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                par = new Object[1];
                par[0] = "";
            }
            else
            {
                par = (Object[])pDataIN;
            }

            try
            {
                Object[] parOut;
                int Respuesta = com.Generic(par, out parOut);
                pDataOUT = parOut;
                return Respuesta;
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
               // Generic does not reconnect. The caller sees the type name followed by the fixed
               // inactivity text.
               throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
               throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                // From here on, the type name and the text are separated by two spaces, and
                // neither transport failures nor timeouts cause a reconnect.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast is inside the try, so a non-array input becomes a COMException
                // through the general handler.
                object[] parIn = (object[])pArrPrograma;
                object[] parOut;
                com.BuscarPathProgramaArreglo(parIn, pStParams, pStTipUsua, pStCodUsua, out parOut);
                pDataOUT = parOut;
            }
            catch (FaultException buex)
            { 
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array input fails this cast inside the try and is reported through the
                // general handler.
                Object[] par = (object[])pDataIN;
                return com.GenerarRMT(par);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast works as in GenerarRMT: a non-array input ends as a COMException.
                object[] par = (object[])pDataIN;
                com.AsignaEmpresa(par);
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] par = (object[])pDataIN;
                Object[] parOut;
                // The service's own error text comes back through pStError, and its int result is
                // returned unchanged.
                int retorno = com.EjecutarSQL(par, out parOut, out pStError);
                pDataOUT = parOut;
                return retorno;
            }
            catch (FaultException buex)
            {
                throw new COMException(buex.Message);
            }
            catch (CommunicationException cex)
            {
                // The statement is not sent again, since the server may have executed it before
                // the connection dropped. The channel and the login are rebuilt for the next call.
                InicializaServer();
                throw new COMException(cex.GetType().FullName + "  " + cex.Message);
            }
            catch (TimeoutException tex)
            {
                // A timeout also rebuilds the channel and the login without resending the
                // statement.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + tex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        
        public void Dispose()
        {
           
            // com is null if Set_Appserver never ran, and then there is nothing to release.
            if (com != null)
            {
                // Closing a faulted channel throws, so a faulted channel is aborted instead. The
                // cast works because the proxy returned by ServiceWrapper's Channel also implements
                // IClientChannel.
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
