/*
 * Exposes to COM clients a remote application server that is reached over a WCF channel. Each
 * forwarding method passes its arguments over the channel held in com, converting them to the
 * object[] shapes that ServiceReference.IKactusService expects, and mostly turns failures into
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin next, because
 * the contract requires a session. Both record their inputs in the g_ fields, so InicializaServer
 * can rebuild the channel and replay the login after a CommunicationException, after which several
 * methods retry their call once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmTraruBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("568A22DB-8966-4A5C-8065-B839E0F89418")]
    [ProgId("KNmTraruBD.KNmTraru")]
    public class KNmTraru : IKNmTraru, IDisposable, Midas.IAppServer
    {
        /// <summary>
        /// Text appended to the exception type name when a timeout or communication failure
        /// suggests the session expired. It reads "inactivity time has been exceeded, please log in
        /// again".
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that fails inside its try block
        /// and reaches the COM caller as a COMException naming NullReferenceException.
        /// </summary>
        private ServiceReference.IKactusService com;

        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can replay the same login on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of a replayed login. It is only read back through g_Txterror, which becomes the
        /// COMException message when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint remembered by Set_Appserver so that InicializaServer can rebuild the channel
        /// with the same server and port.
        /// </summary>
        private string g_servidor;
        private string g_puerto;


        /// <summary>
        /// Does no work, so a new instance is unusable until Set_Appserver creates the channel.
        /// </summary>
        public KNmTraru()
        {
        }

        /// <summary>
        /// A null reply becomes DBNull.Value, so the COM caller receives a database null. On a
        /// CommunicationException the channel is rebuilt, the login is replayed and the call is
        /// sent once more; that second call runs outside any try block, so its exceptions are not
        /// converted here. On a timeout the channel is still rebuilt for later calls, but this call
        /// reports failure.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object response;
            try
            {
                response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (response == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return response;
                }
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                this.InicializaServer();
                response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (response == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return response;
                }
            }

            catch (System.TimeoutException E)
            {
                this.InicializaServer();
                throw new COMException(E.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The service contract needs Params as object[], so any other value is wrapped. For
        /// example, Params = 5 is sent as {5}, and DBNull is first replaced by "" and sent as {""}.
        /// CommandText null is sent as "". After a successful call Params is set back to "", so the
        /// array the service returns through dataIn never reaches the COM caller. Both
        /// communication failures and timeouts reconnect and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] dataIn;
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                dataIn = (object[])Params;
            }
            else
            {
                dataIn = new object[1];
                dataIn[0] = Params;
            }
            try
            {
                object response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                Params = "";
                return response;
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                this.InicializaServer();
                object response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                Params = "";
                return response;
            }
            catch (System.TimeoutException E)
            {
                this.InicializaServer();
                object response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIn, ref OwnerData);
                Params = "";
                return response;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be either an object[] or DBNull. DBNull is sent as the one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataIn;
            if (!(Data is DBNull))
            {
                dataIn = (object[])Data;
            }
            else
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, dataIn);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Rebuilds the channel and logs in again before the single retry. A timeout, in
                // contrast, is reported without reconnecting.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, dataIn);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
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
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // The single retry goes over a new channel with the replayed session.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // OwnerData is passed by ref again, so whatever the failed first attempt left in
                // it is what the retry sends.
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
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
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Reconnects and retries once, as AS_GetProviderNames and AS_GetParams do.
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, AS_Execute does not reconnect: a communication failure
        /// is reported with only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A new channel means a new session, because the contract declares SessionMode.Required,
        /// so the saved login has to be replayed before any retry. ProgramLogin itself turns
        /// communication errors and timeouts into a return value of 1, so an unreachable server
        /// surfaces here as a COMException carrying that error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint before building the channel so that later reconnects use the same
        /// server and port. Each call replaces com with a fresh channel, and with it a new session
        /// that still needs ProgramLogin.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<ServiceReference.IKactusService>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted and only a
        /// healthy one is closed gracefully. The cast relies on the channel object also
        /// implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel con = (IClientChannel)com;
                if (con.State == CommunicationState.Faulted)
                {
                    con.Abort();
                }
                else
                {
                    con.Close();
                }
            }
        }


        /// <summary>
        /// Unlike the other methods, ProgramLogin reports communication errors and timeouts through
        /// its return value of 1 and p_txtError, with p_data_out set to the boxed integer 0.
        /// InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so that a later reconnect replays this input even if this
                // login attempt fails. p_data_in must be an object[].
                g_data_in = p_data_in;
                object[] dat_in = (object[])p_data_in;
                object[] datOut;
                int response = com.ProgramLogin(dat_in, out datOut, out p_txtError);
                p_data_out = datOut;
                return response;

            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                p_data_out = 0;
                p_txtError = E.Message;
                return 1;
            }
            catch (System.TimeoutException E)
            {
                p_data_out = 0;
                p_txtError = E.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. Any other input must be an object[]. Generic does not retry:
        /// communication errors and timeouts are both reported with the session-expired text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }
            try
            {
                object[] datOut;
                int response = com.Generic(dataIn, out datOut);
                pDataOUT = datOut;
                return response;
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        /// <summary>
        /// Failures are reported as the exception type name, two spaces, then either the
        /// session-expired text or the exception message. The later service methods use the same
        /// format.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Does no reconnect or retry, in common with BuscarFechaServidor,
        /// BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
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
                // The cast sits inside the try block, so a non-array argument reaches the caller
                // as a COMException naming InvalidCastException.
                object[] dataIn = (object[])pArrPrograma;

                object[] datOut;
                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out datOut);
                pDataOUT = datOut;
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the service's integer result through unchanged. pDataIN must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Gives no result. The only way the caller learns of a failure is through the
        /// COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException E)
            {
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pStError is filled by the service. A communication failure reconnects, replays the login
        /// and sends the SQL request once more, and the retry's exceptions are not converted. A
        /// timeout also reconnects but still reports failure, so the request is not resent.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                object[] datOut;
                int response = com.EjecutarSQL(dataIn, out datOut, out pStError);
                pDataOUT = datOut;
                return response;
            }
            catch (System.ServiceModel.FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (System.ServiceModel.CommunicationException E)
            {
                this.InicializaServer();
                object[] dataIn = (object[])pDataIN;
                object[] datOut;
                int response = com.EjecutarSQL(dataIn, out datOut, out pStError);
                pDataOUT = datOut;
                return response;
            }
            catch (System.TimeoutException E)
            {
                this.InicializaServer();
                throw new COMException(E.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
