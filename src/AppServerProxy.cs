/*
 * Makes a remote server's data operations callable from COM. Each call is forwarded over a session
 * channel and its failures come back as COMException. Set_Appserver must run first to create the
 * channel, and ProgramLogin then logs in and keeps its input. When a call hits a communication
 * error, AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams,
 * AS_RowRequest and EjecutarSQL call InicializaServer, which rebuilds the channel from the stored
 * endpoint values and replays the stored login, and then retry once. AS_GetRecords, AS_DataRequest
 * and Generic turn a DBNull argument into a one-element array before sending, and Dispose releases
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using AppServerClient.ServiceReference;
using KactusDiscovery;


namespace AppServerClient
{
    /// <summary>
    /// Registered for COM under a fixed class id and ProgId; AutoDual gives COM callers a dual
    /// class interface over the public members, so they can bind early or late.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), 
    Guid("62CF0A33-9931-4BDE-BBCA-52D65CDDC958"),
    ProgId("KNmPcafpBD.KNmPcafp")]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel that every remote call goes through. It stays null until Set_Appserver
        /// runs, so a call made before that fails with NullReferenceException inside its try and
        /// reaches the caller wrapped in a COMException.
        /// </summary>
        IAppServerService service;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer on reconnect; it is
        /// null until a login has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer replays.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, kept so InicializaServer can build an
        /// equivalent channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception type name when a timeout, and in some operations a
        /// communication failure, is reported to the caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region constructores

        /// <summary>
        /// COM creation needs this public parameterless constructor. It opens nothing, so
        /// Set_Appserver must be called before any operation.
        /// </summary>
        public AppServerProxy()
        {
        }

        #endregion

        #region metodos

        /// <summary>
        /// Rebuilds the channel and logs in again with the last login data, because the contract
        /// requires a session and a new channel has none. A login result of 1 ends the recovery
        /// with the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and stores these same values again, so repeated
            // recoveries keep targeting one endpoint.
            Set_Appserver(g_valueA, g_valueB);
            // A communication error or timeout during this login comes back as 1 and ends up here.
            // Any other login failure already arrives as a COMException thrown by ProgramLogin.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {

            g_valueA = valueA;
            g_valueB = valueB;
            // Aborts the channel it replaces, so a reconnect leaves no open channel behind.
            if (service != null)
            {
                ((System.ServiceModel.IClientChannel)service).Abort();
            }
            // Every later operation uses this channel until the next Set_Appserver or reconnect
            // replaces it.
            service = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;



        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A communication failure leads to one reconnect and one retry of the update. A timeout is
        /// reported with the fixed inactivity message and not retried, since the server may already
        /// have applied the delta. A second failure inside the handler is no longer caught here and
        /// reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj;
                obj = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result goes back as DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must come
                // before that one. Otherwise a server fault would trigger a reconnect and a second
                // send.
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                object obj;
                // The retry resends the original Delta and maps a null result the same way as the
                // first attempt.
                obj = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.TimeoutException ex)
            {
                // The message holds only the exception type name followed by the fixed text; the
                // timeout's own message is dropped.
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                // Any other error is reported as its type name joined directly to its message,
                // with no separator.
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params is normalized before sending. For example, DBNull becomes "" and then the
            // array {""}, an object array is sent as is, and any other value such as 5 is wrapped
            // as {5}.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] ParametrosReales;
            if (Params is Object[] && !(Params is System.DBNull))
            {
                ParametrosReales = ((object[])Params);
            }
            else
            {
                // A null Params also lands here, giving the one-element array {null}.
                ParametrosReales = new object[1];
                ParametrosReales[0] = Params;
            }

            try
            {
                object objRetorno;
                objRetorno = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosReales, ref OwnerData);
                // Whatever the server returned in ParametrosReales is not copied back. On each
                // successful path the caller's Params is set to an empty string.
                Params = "";
                return (objRetorno);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // An exception thrown by the reconnect or by the retry is not caught by the
                // sibling handlers, so it reaches the caller as thrown.
                InicializaServer();

                object objRetorno;
                objRetorno = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosReales, ref OwnerData);

                Params = "";

                return (objRetorno);
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ operations, a timeout here also reconnects and retries the
                // read once, the same way as a communication failure.
                InicializaServer();

                object objRetorno;
                objRetorno = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParametrosReales, ref OwnerData);
                Params = "";
                return (objRetorno);
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }
        
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataReal;
            // This check and the cast run outside the try. A Data that is neither DBNull nor an
            // object array throws InvalidCastException to the caller unwrapped, and a null Data is
            // sent as a null array.
            if (!(Data is System.DBNull))
            {
                DataReal = (object[])Data;
            }
            else
            {
                DataReal = new object[1];
                DataReal[0] = "";
            }
            try
            {
                // A null result is returned as is, not mapped to DBNull as in AS_ApplyUpdates.
                return service.AS_DataRequest(ProviderName, DataReal);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return service.AS_DataRequest(ProviderName, DataReal);
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }
        
        public object AS_GetProviderNames()
        {
            try
            {
                return service.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                // There are no arguments to rebuild, so the retry is just a second call on the new
                // channel.
                return service.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }
        
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                service.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Unlike the other AS_ operations, a communication failure here is not retried. It
                // is reported with its own message and no type name.
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, even if this login then fails, so InicializaServer
                // replays this input on the next reconnect.
                g_data_in = p_data_in;
                object[] arrayParametros;
                // The cast is inside the try, so a non-array input ends in the general catch and
                // is reported with its message only.
                arrayParametros = (object[])p_data_in;
                object[] pData_out;
                int intRetorno;

                intRetorno = service.ProgramLogin(arrayParametros, out pData_out, out p_txtError);
                p_data_out = pData_out;
                return intRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication failure or a timeout returns 1, a failed login, with the error text
                // rather than throwing, so InicializaServer ends a reconnect whose login fails here.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike most handlers, this one leaves the type name out of the message.
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN2;

            // DBNull is sent as the one-element array {""}. The cast below runs outside the try,
            // so any other non-array input throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                DataIN2 = new object[1];
                DataIN2[0] = "";
            }
            else
            {
                DataIN2 = (object[])pDataIN;
            }

            try
            {
                object[] DataOUT_FIN;
                int Retorno = service.Generic(DataIN2, out DataOUT_FIN);

                pDataOUT = DataOUT_FIN;
                return Retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic and the calls after it, except EjecutarSQL, do not reconnect. A
                // communication failure is reported with the same fixed text as a timeout.
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + ex.Message);
                throw ex2;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return service.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on the messages put two spaces between the type name and the text.
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                service.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                object[] ArregloPrograma;
                // The cast is inside the try, so a non-array pArrPrograma is reported as a
                // COMException through the general catch.
                ArregloPrograma = (object[])pArrPrograma;

                object[] pData_out;
                service.BuscarPathProgramaArreglo(ArregloPrograma, pStParams, pStTipUsua, pStCodUsua, out pData_out);
                // pDataOUT is set only once the server has answered; on any failure the method
                // throws instead.
                pDataOUT = pData_out;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrayParametros;
                arrayParametros = (object[])pDataIN;
                int intRetorno;

                intRetorno = service.GenerarRMT(arrayParametros);
                return intRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrayParametros;
                arrayParametros = (object[])pDataIN;
                service.AsignaEmpresa(arrayParametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (System.TimeoutException ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrayParametros;
                arrayParametros = (object[])pDataIN;
                object[] pData_out;

                int intRetorno;
                intRetorno = service.EjecutarSQL(arrayParametros, out pData_out, out pStError);
                pDataOUT = pData_out;


                return intRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException ex2 = new COMException(ex.Message);
                throw ex2;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The locals of the try are out of scope here, so the input is cast again and the
                // same statement is sent on the new channel. A failure in this retry reaches the
                // caller unwrapped.
                InicializaServer();
                object[] arrayParametros;
                arrayParametros = (object[])pDataIN;
                object[] pData_out;

                int intRetorno;
                intRetorno = service.EjecutarSQL(arrayParametros, out pData_out, out pStError);
                pDataOUT = pData_out;

                return intRetorno;
            }
            catch (System.TimeoutException ex)
            {
                // The statement may already have run on the server, so a timeout is not retried.
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + Message);
                throw ex2;
            }
            catch (Exception ex)
            {
                COMException ex2 = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw ex2;
            }
        }

        /// <summary>
        /// Close throws on a faulted channel, so in that state the channel is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (service != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)service;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion
    }
}
