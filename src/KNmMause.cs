/*
 * Exposes a COM-visible class that forwards data-provider and application calls from COM callers
 * to a WCF service channel. On the way in and out it reshapes variant arguments into object
 * arrays. Set_Appserver must run first to build the channel, and ProgramLogin next, because it
 * caches the login data that a reconnect replays. Each forwarding method turns service faults,
 * timeouts and other errors into COMException. On a communication failure, AS_ApplyUpdates,
 * AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL
 * instead rebuild the channel through InicializaServer, log in again and repeat the call once.
 */
using System;
using System.ServiceModel;       
using System.Runtime.InteropServices;	
using KactusDiscovery;

namespace KNmMauseBD
{
    /// <summary>
    /// AutoDual exposes the class's own members as a dual COM interface, so COM clients can bind
    /// early or late, alongside IKNmMause and the Midas.IAppServer provider interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F1834C3-5998-46EA-8ADA-D3878E79B7A0")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmMauseBD.KNmMause")]
    public class KNmMause : IKNmMause, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy created by Set_Appserver. It stays null until then, so a forwarded call
        /// made earlier hits a NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmMauseWCF com;
        /// <summary>
        /// Login data remembered by ProgramLogin so that InicializaServer can replay the same login
        /// after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port remembered by Set_Appserver for the same reconnect.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Text appended to the exception type name when a call times out or loses its connection,
        /// for example "System.TimeoutException" followed by this text. It tells the user that the
        /// idle time was exceeded and that they must log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmMause()
        {
                
        }

        /// <summary>
        /// Reconnects: it rebuilds the channel from the cached host and port, then logs in again
        /// with the cached data. A non-zero login result is raised with the server's error text, so
        /// the caller's retry never runs on an unauthenticated session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }



        #region Members of Midas.IAppServer

        /// <summary>
        /// Forwards the update. A communication failure causes one reconnect, a new login and a
        /// single retry; a timeout is raised, as the service may have applied the delta already.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object val;
            // FaultException derives from CommunicationException, so it must be caught first.
            // Otherwise a service-side fault would be treated as a lost connection and retried.
            try
            {
                val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed back as DBNull, so the COM caller receives a null
                // variant rather than an empty one.
                if (val == null)
                    return DBNull.Value;

                return val;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // The retry sits inside the catch block, so if the repeated call fails, its
                // exception reaches the COM caller unwrapped. The sibling catch clauses do not
                // cover code inside a catch block.
                InicializaServer();
                val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (val == null)
                    return DBNull.Value;

                return val;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {            
            // Normalises COM nulls before the call: a null command becomes an empty string, and a
            // DBNull parameter becomes "", which the next step wraps as the one-element array
            // {""}.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] Params_local;
            // The service contract takes an object array. A single non-array value, for example 5,
            // is wrapped as {5}.
            if (Params is object[])
            {
                Params_local = (object[])Params;
            }
            else
            {
                Params_local = new object[1] ;
                Params_local[0] = Params;
            }

            object val;
            
            try
            {
                val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_local, ref OwnerData);
                // The caller's Params is replaced with an empty string after the call, so any
                // values the service returns in Params_local are not passed back.
                Params = "";
                return val;
                
            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_local, ref OwnerData);
                Params = "";
                return val;                
            }
            catch (TimeoutException te)
            {
                // Unlike the other provider calls, a timeout here is also treated as a lost
                // session: the proxy reconnects, logs in and repeats the fetch once.
                InicializaServer();
                val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_local, ref OwnerData);
                Params="";
                return val;
            }            
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_local;
            
            // The cast sits before the try, so a value that is neither DBNull nor an object array
            // raises InvalidCastException straight to the caller. DBNull becomes {""}.
            if (!(Data is DBNull))
            {
                Data_local = (object[])Data;
            }
            else
            {
                Data_local = new object[1];
                Data_local[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Data_local);
            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_local);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }
                    
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // No arguments to normalise. A communication failure reconnects and asks once
                // more.
                return com.AS_GetProviderNames();
            }
            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by reference, so on the retry path the value sent is whatever
                // the failed call left in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect here: a communication failure is only reported, with the channel's
                // own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }                        
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region "Members of IKNmMause"
        /// <summary>
        /// g_data_in is stored before the call, so even a login that fails leaves its data cached
        /// for InicializaServer to replay. The cast sits inside the try, so a non-array input
        /// surfaces as a COMException carrying only the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] localOut;

                int val = com.ProgramLogin((object[])p_data_in, out localOut, out p_txtError);
                p_data_out = localOut;

                return val;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] localIn;
            // A DBNull input is sent as {""}; anything else must already be an object array.
            if (pDataIN is DBNull)
            {
                localIn = new object[1];
                localIn[0] = "";
            }
            else
                localIn = (object[])pDataIN;


            try
            {
                object[] localOut;

                int val = com.Generic(localIn, out localOut);
                pDataOUT = localOut;
                return val;
            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }            
            catch (CommunicationException cFault)
            {
                // A lost connection is not retried here. It is reported with the inactivity text,
                // like a timeout.
                throw new COMException(cFault.GetType().FullName + Message);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Here and in the remaining methods, two spaces separate the type name from the
                // text.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] localOut;

                // The array cast happens inside the try, so a wrong argument type is reported as a
                // COMException with the InvalidCastException type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out localOut);
                pDataOUT = localOut;


            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }            
            catch (CommunicationException cFault)
            {
                throw new COMException(cFault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + "  " + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            
            try
            {
                // The integer result comes from the service unchanged. Connection loss and
                // timeouts are not retried.
                return com.GenerarRMT((object[])pDataIN);
            }            
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }            
            catch (CommunicationException cFault)
            {
                throw new COMException(cFault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException teFault)
            {
                throw new COMException(teFault.GetType().FullName + "  " + Message);
            }            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Connection loss and timeouts are reported, not retried.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] localOut;
                int val = com.EjecutarSQL((object[])pDataIN, out localOut, out pStError);
                pDataOUT = localOut;
                return val;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Reconnects and repeats the statement once on connection loss. A timeout is only
                // reported, so the statement is not sent a second time.
                InicializaServer();
                object[] localOut;
                int val = com.EjecutarSQL((object[])pDataIN, out localOut, out pStError);
                pDataOUT = localOut;
                return val;                
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        #endregion

        #region IKNmMauseSecurity Members


        /// <summary>
        /// The host and port are cached for InicializaServer. Any existing channel is aborted
        /// immediately, without a graceful close, before the new proxy is taken from
        /// ServiceWrapper's Channel.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmMauseWCF>(host, port).Channel;

        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted WCF channel throws, so a faulted channel is aborted and a
                // healthy one is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else                
                    ((IClientChannel)com).Close();
            }
        }

        #endregion

        #region Miembros

        private void OnChannelFaulted(object sender, EventArgs e)
        {
           
        }

        #endregion
    }
}
