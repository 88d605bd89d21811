/*
 * Exposes a COM-visible client that forwards each call from a COM caller to a WCF application
 * server and turns service errors into COMException. Set_Appserver must run first: it stores host
 * and port and builds the channel held in com, and until then every forwarding call finds com null
 * and fails. ProgramLogin records its input so that InicializaServer can rebuild the channel and
 * log in again with the same data. Several methods catch a dropped connection, reconnect through
 * InicializaServer and resend the call once, while the others only report the error. Dispose
 * closes or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;
using AppServerClient.ServiceReference;

namespace AppServerClient
{
    /// <summary>
    /// COM interface for the server-specific operations. COM clients bind to it through this fixed
    /// Guid, and early-bound clients depend on the member order, so changing either breaks clients
    /// built against it.
    /// </summary>
    [Guid("46E20E9E-95AB-46C1-ABB7-B775B9B233C6")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called before any other member. Calling it again replaces the channel.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the server's code, and InicializaServer treats 1 as a failed login. On a lost
        /// connection or a timeout it returns 0 instead of throwing.
        /// </summary>
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// pDataIN may be DBNull, which is sent as a one-element array holding an empty string. Any
        /// other value must be an object[].
        /// </summary>
        Int32 Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// pDataIN here and in AsignaEmpresa and EjecutarSQL must hold an object[]. The cast runs
        /// inside the try, so another value reaches the caller as a COMException.
        /// </summary>
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// COM class registered under this Guid and ProgId. AutoDual exposes its public members through
    /// a generated class interface for both early and late binding. It also implements
    /// Midas.IAppServer, whose AS_ members forward to the WCF operations of the same name.
    /// </summary>
    [Guid("F2893F4D-3DCA-46BD-B8BF-3C529FA9D258")]
    [ProgId("KNmGSRoFBD.KNmGSRoF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current WCF channel proxy. It is null until Set_Appserver runs and is replaced on each
        /// reconnect. The casts to IClientChannel elsewhere depend on it being a WCF channel.
        /// </summary>
        private IAppServerWcf com = null;
        /// <summary>
        /// Fixed notice appended after the exception type name when a connection error or timeout
        /// is reported to the caller.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login. g_Txterror becomes the message
        /// of the exception thrown when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused for every reconnect.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// The public parameterless constructor lets COM create the class by ProgId. The channel is
        /// created later, by Set_Appserver.
        /// </summary>
        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and logs in again with the stored input.
        /// Only a result of 1 throws. ProgramLogin returns 0 on a connection error or a timeout, so
        /// in that case this method returns without an error and the caller's retry runs on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// A dropped connection is retried once after a reconnect. The retry sits outside any try,
        /// so a second failure reaches the caller as a raw .NET exception. After a timeout the
        /// server may already have applied the updates, so they are not sent again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // before the next one. Otherwise server faults would trigger a reconnect and a
                // resend.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (TimeoutException ex)
            {
                // Reconnects so that the next call gets a fresh channel, then reports the timeout.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other failures, including a call made before Set_Appserver, are reported with
                // the exception type name placed directly before its message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments to the shapes the WCF contract expects, then reads records.
        /// It retries once after a reconnect, both on a dropped connection and on a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is turned into an empty string, which the next step wraps. For example,
            // DBNull becomes { "" } and 5 becomes { 5 }, while an object[] is sent unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] g_Params;
            if (Params is object[])
            {
                g_Params = (object[])Params;
            }
            else
            {
                g_Params = new object[1];
                g_Params[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_Params, ref  OwnerData);
                // The caller's Params is set to an empty string, so any parameter values the
                // server sends back in g_Params are not passed on.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The retry reuses the normalized g_Params. A failure during the retry leaves the
                // method as an unconverted exception.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_Params, ref  OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a read that timed out is sent again after reconnecting.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_Params, ref  OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends Data as an object[], and DBNull becomes a one-element array holding an empty
        /// string. The cast runs before the try, so a Data that is neither DBNull nor an object[]
        /// fails with an InvalidCastException that is not turned into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] g_Data;
            if (!(Data is System.DBNull))
            {
                g_Data = (object[])Data;
            }
            else
            {
                g_Data = new object[1];
                g_Data[0] = "";
            }

            try
            {

                return com.AS_DataRequest(ProviderName, g_Data);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and resends once. A timeout, handled below, is reported without a
                // retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, g_Data);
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

        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Same pattern as AS_DataRequest: one resend after a reconnect on a dropped
                // connection, and no reconnect on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The retry passes the caller's OwnerData again by reference, so the caller sees
                // what the second call returns.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // One resend after a reconnect. A second failure is not converted into a
                // COMException.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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

        /// <summary>
        /// Never retried. A dropped connection is reported as a COMException carrying only the
        /// underlying message, and the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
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
        #region IAppServerProxy Members

        /// <summary>
        /// Logs in on the current channel and remembers p_data_in for InicializaServer. Connection
        /// errors and timeouts are returned rather than thrown: the result is 0, p_data_out holds a
        /// boxed 0, and p_txtError holds the exception text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] p_dataOut;
            try
            {
                // Stored before the call, so a later reconnect replays this input even when this
                // login fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Another type fails the cast and reaches the last
                // handler, which reports only the plain message.
                int resultado = com.ProgramLogin((object[])p_data_in, out p_dataOut, out p_txtError);
                p_data_out = p_dataOut;
                return resultado;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other members, this handler omits the exception type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request and never retries. The cast of non-DBNull input runs outside
        /// the try, so a value that is not an array does not become a COMException. Connection
        /// errors and timeouts both report the type name followed by Message.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] g_dataIn;
            if ((pDataIN is System.DBNull))
            {
                g_dataIn = new object[1];
                g_dataIn[0] = "";
            }
            else
            {
                g_dataIn = (object[])pDataIN;
            }

            try
            {
                object[] g_dataout;
                int resultado = com.Generic(g_dataIn, out g_dataout);
                pDataOUT = g_dataout;
                return resultado;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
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

        /// <summary>
        /// This member and the ones after it up to AsignaEmpresa never retry. For errors other than
        /// faults, the reported text is the exception type name, two spaces, and then either
        /// Message or the exception's own text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast inside the try, so a value that is not an array reaches the caller
        /// as a COMException. On success, pDataOUT receives the server's array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDatap;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out  pDatap);

                pDataOUT = pDatap;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the server's result code unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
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
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// SQL runs are retried once after a reconnect on a dropped connection. The input is cast
        /// again in the handler because the locals in the try are out of scope there. A failure
        /// during the retry is not converted into a COMException. After a timeout the server may
        /// already have run the statement, so it is not run again.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] g_pDataIN = (object[])pDataIN;
                object[] g_pDataOut;
                int resultado = com.EjecutarSQL(g_pDataIN, out g_pDataOut, out pStError);
                pDataOUT = g_pDataOut;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] g_pDataIN = (object[])pDataIN;
                object[] g_pDataOut;
                int resultado = com.EjecutarSQL(g_pDataIN, out g_pDataOut, out pStError);
                pDataOUT = g_pDataOut;
                return resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                // Also catches an invalid pDataIN cast in the first attempt, because that cast
                // runs inside the try.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        #region Channel Members
        /// <summary>
        /// The endpoint values are kept for reconnects. Each call builds a new channel and aborts
        /// the previous one, which may be faulted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored first so that InicializaServer can rebuild the same endpoint later.
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new channel replaces com for every later call, including the retries made inside
            // the catch handlers.
            com = new ServiceWrapper<IAppServerWcf>(host, port).Channel; 
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Calling Close on a faulted channel would throw, so a faulted channel is aborted instead.
        /// Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
