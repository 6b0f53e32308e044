/*
 * Exposes a COM-visible object that forwards calls from COM clients to a sessionful WCF data
 * service through the channel held in com. Callers first call Set_Appserver to build the channel
 * and then ProgramLogin, whose input is kept so that a lost session can be rebuilt. On a
 * CommunicationException several methods call InicializaServer, which makes a fresh channel from
 * the stored endpoint values, replays the stored login and then repeats the request once. The
 * other methods, and most timeouts, surface as COMException. Every method rethrows a service
 * FaultException as a COMException carrying only the fault message.
 */
using System;
using System.Runtime.InteropServices;
using KNmPcoasBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPcoasBD
{
    //********************************************************************
    // KNmPcoas
    //********************************************************************
    [ComVisible(true), Guid("2DB84038-F971-4F84-A4FD-83FA79D19893")]
    public interface IKNmPcoas
    {
        /// <summary>
        /// Member order here sets the COM vtable order seen by clients bound to this interface's
        /// Guid, so reordering or inserting members changes the layout those clients expect.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// InicializaServer reads a return of 1 as a rejected login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual generates a class interface over the public members, and the ProgId lets late-bound
    /// clients create the object by name. Each instance owns one channel, and so one server
    /// session.
    /// </summary>
    [ComVisible(true), Guid("B810737F-6410-4CB7-BB85-566FA66D87C4"), ProgId("KNmPcoasBD.KNmPcoas"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPcoas : IKNmPcoas, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. Every call on it sits inside a try, so an early call
        /// raises NullReferenceException, which the generic catch turns into a COMException.
        /// </summary>
        IDataService com;
        /// <summary>
        /// g_data_in keeps the input of the last ProgramLogin call so InicializaServer can replay
        /// it. g_data_out receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused unchanged whenever a session is
        /// rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Spanish text telling the user that the idle time was exceeded and to log in again. It is
        /// appended to the exception type name for timeouts and, in several methods, for
        /// communication failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any service method.
        /// </summary>
        public KNmPcoas()
        {

        }

        /// <summary>
        /// Rebuilds the session with a new channel, then a replay of the stored login. Only a
        /// return of 1 counts as failure. ProgramLogin returns 0 when its own call hits a
        /// communication error or timeout, so that case passes here and shows up at the caller's
        /// next call on the channel.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #region "IAPPSERVER"

        /// <summary>
        /// Retries once after reconnecting on a communication failure. The retry runs inside the
        /// catch block, so a second failure escapes as the raw WCF exception rather than a
        /// COMException. A timeout reconnects too, but is reported without a retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out System.Int32 ErrorCount, ref object OwnerData)
        {
            object oReturn;
            try
            {
             
                oReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // instead of a null reference.
                if (oReturn == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return oReturn;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch has to come
                // first. In the other order, a server-side fault would trigger a reconnect and a
                // resend.
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                // If the replayed login returns 1, InicializaServer throws a COMException and the
                // delta is not resent.
                this.InicializaServer();
                
                oReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (oReturn == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return oReturn;
                }
            }
            catch (TimeoutException te)
            {
                // The server may already have applied the delta, so it is not sent again on the
                // new session.
                this.InicializaServer();

                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                // Other exceptions keep their type name in the message, followed directly by the
                // text with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// The service takes Params as object[], so the inputs are normalised first. A null
        /// CommandText becomes an empty string, and a DBNull Params becomes an empty string before
        /// wrapping. Unlike most methods, this one retries once on a timeout as well as on a
        /// communication failure.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out System.Int32 RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] objParams;

            // Example: an object[] of two values passes through as is, a single value 7 is wrapped
            // as [7], and DBNull (already replaced by an empty string) becomes [""].
            if (Params is object[] && !(Params is System.DBNull))
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            object oReturn;
            try
            {
             
                // The service can change objParams through ref. Params is reset to an empty string
                // afterwards, so the caller gets an empty string back, not the server's parameter
                // values.
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);

                Params = "";

                return oReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                this.InicializaServer();
                
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);

                Params = "";

                return oReturn;
            }
            catch (TimeoutException te)
            {

                // A timeout rebuilds the session and repeats the read. The repeat runs inside the
                // handler, so a second failure escapes as the raw exception.
                this.InicializaServer();

                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);

                Params = "";

                return oReturn;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// raises InvalidCastException directly instead of a COMException. DBNull is sent as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {


            object[] objData;

            if (!(Data is System.DBNull))
                objData = (object[])Data;
            else
            {
                objData = new object[1];
                objData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                // One retry after the session is rebuilt. A timeout below is reported without
                // reconnecting.
                this.InicializaServer();
                
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same pattern as AS_DataRequest: one retry after a reconnect on a communication failure,
        /// none on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                this.InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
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
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                this.InicializaServer();
                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row is forwarded as given, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
             
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {

                this.InicializaServer();
                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects. A communication failure becomes
        /// a COMException with the channel's own message, and the command is not resent.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
             
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region "OTHER CALLS"

        /// <summary>
        /// The input is stored before the call, so InicializaServer replays the last attempt
        /// whether it succeeded or not. The input must be an object[]; any other type fails the
        /// cast inside the try and becomes a COMException. Communication errors and timeouts do not
        /// throw. They return 0, set p_data_out to a boxed integer 0 and pass the exception message
        /// in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] objDataIn = (object[])p_data_in;
                object[] objData_out;
                int iError = com.ProgramLogin(objDataIn, out objData_out, out p_txtError);
                p_data_out = objData_out;

                return iError;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Here the message omits the exception type name, unlike most other methods.
                throw new COMException(e.Message);
            }
        }
        /// <summary>
        /// DBNull input is sent as [""]. Any other value must be an object[], and that cast sits
        /// outside the try. There is no reconnect: communication errors and timeouts both become
        /// COMException with the type name followed directly by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] objDataIn;
            if (pDataIN is System.DBNull) {
                objDataIn = new object[1] { "" };
            }
            else {
                objDataIn = (object[])pDataIN;
            };
            try
            {
                
                object[] objData_out;
                int iError = com.Generic(objDataIn, out objData_out);
                pDataOUT = objData_out;
                return iError;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method and the next four never reconnect, and they join the type name and the text
        /// with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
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
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so a wrong type reaches
        /// the caller as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objProgram = (object[])pArrPrograma;
                object[] objData_out; 
                com.BuscarPathProgramaArreglo(objProgram, pStParams, pStTipUsua, pStCodUsua, out objData_out);
                pDataOUT = objData_out;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer result unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objDataIn = (object[])pDataIN;
                return com.GenerarRMT(objDataIn);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Input must be an object[]; a wrong type follows the same two-space COMException format.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
                try
            {
                object[] objDataIn = (object[])pDataIN;
                com.AsignaEmpresa(objDataIn);                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Retries once after reconnect on communication failure, so the statement is executed
        /// again after the new login. A timeout reconnects too, but is reported without a retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objDataIn = (object[])pDataIN;
                object[] objData_out; 
                int iResult = com.EjecutarSQL(objDataIn, out objData_out, out pStError);
                pDataOUT = objData_out;
                return iResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // This catch declares no variable because only the exception type matters for the
                // retry decision.
                this.InicializaServer();

                // pDataIN is cast again because the first cast's variable is scoped to the try
                // block.
                object[] objDataIn = (object[])pDataIN;
                object[] objData_out;
                int iResult = com.EjecutarSQL(objDataIn, out objData_out, out pStError);
                pDataOUT = objData_out;
                return iResult;
            }
            catch (TimeoutException te)
            {
                // The statement may already have run on the server, so it is not executed again on
                // the new session.
                this.InicializaServer();

                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }



        #endregion

        #region "NET TCP"
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// The values are stored before the channel is built, so InicializaServer can rebuild it
        /// from the same pair. A new channel is a new server session under the contract's required
        /// session mode, so ProgramLogin has to follow.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB; 

            // Every call creates a new channel. The previous one is aborted so that its resources
            // are released.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // Abort, Close and State are reached by casting the channel to IClientChannel, which
            // WCF client channels implement.
            this.com = new ServiceWrapper<IDataService>(valueA, valueB).Channel;

        }
        #endregion

        /// <summary>
        /// Only the current channel is released here. Set_Appserver aborts each channel it replaces.
        /// </summary>
        public void Dispose()
        {

            if (com != null)
            {
                // A faulted WCF channel throws on Close, so it is aborted. In any other state,
                // Close shuts it down in order.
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

    }
}
