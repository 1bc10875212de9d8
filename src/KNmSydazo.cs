/*
 * Exposes a COM object that relays data-provider and application calls from COM clients to a
 * session-based WCF service, and turns every WCF error into a COMException. Set_Appserver must run
 * first: it builds the channel that all other calls use. ProgramLogin keeps its input so that
 * InicializaServer can open a fresh channel and log in again after a transport failure. Each
 * method converts COM variants (DBNull, single values) to the object arrays the service contract
 * takes, and handles a dropped connection or timeout in one of three ways: it retries once, it
 * rebuilds the channel and reports the error, or it only reports the error.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KNmSydazoBD.ServiceReference;
using KactusDiscovery;

namespace KNmSydazoBD
{
    /// <summary>
    /// The fixed Guid keeps the interface identity stable for COM clients, and object parameters
    /// let COM variants pass through unchanged.
    /// </summary>
    [Guid("EB5EF15A-B960-4BCD-9EFB-726ADD8824DF")]
    [ComVisible(true)]
    public interface IKNmSydazo
    {
        /// <summary>
        /// Must be called before any other member, because the channel field stays null until it
        /// runs.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
      
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out
string pStError);
    }

    /// <summary>
    /// AutoDual with a fixed Guid and ProgId lets COM clients create the class by name and bind
    /// early to its members, including the IAppServer ones.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("64E30EFF-8C03-4245-91B3-9A93C2FA17F4")]
    [ProgId("KNmSydazoBD.KNmSydazo")]
    [ComVisible(true)]

    public class KNmSydazo: IKNmSydazo, IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel for the service session, or null until Set_Appserver runs; it is replaced on
        /// each reconnect.
        /// </summary>
        private IKNmSydazoWCF com;
        /// <summary>
        /// Last login input passed to ProgramLogin, replayed by InicializaServer on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing else reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from a replayed login; a non-empty value makes InicializaServer throw.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// The two values from the last Set_Appserver call, kept so the channel can be rebuilt with
        /// the same settings.
        /// </summary>
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// Spanish message telling the user that the inactivity time was exceeded and that they
        /// must log in again; it is appended after an exception type name.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members

        /// <summary>
        /// A null result becomes DBNull.Value, so the COM caller receives a Null variant rather
        /// than Empty.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object RespuestaOBJ = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RespuestaOBJ == null)
                {
                    return DBNull.Value;
                }
                return RespuestaOBJ;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException is an error raised by the service itself, so only its message is
                // passed on, without the type name.
                throw new COMException( ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The update may already have been applied before the connection dropped, so it is
                // not sent again: the channel is rebuilt for the next call and the failure goes
                // back to the caller.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
            catch (System.TimeoutException ex)
            {
                // If the login replayed by InicializaServer fails, its COMException leaves here in
                // place of the one below.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (Exception ex)
            {                
                // This also catches the NullReferenceException raised when Set_Appserver was never
                // called; the type name and the message are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes a non-null CommandText and an object[] for Params, so the COM
        /// variants are normalised first: a null CommandText becomes "", a DBNull Params becomes
        /// {""}, and a scalar such as 5 becomes {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] arrParams; 

            // An array passed by the COM caller is sent as it is, without being wrapped a second
            // time.
            if (Params is object[])
            {
                arrParams = (object[]) Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                // After the call Params is set to "", so the COM caller gets an empty string back,
                // not the parameters the service returns.
                object RespuestaOBJ = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return RespuestaOBJ;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The request is sent once more on a new, logged-in channel. An exception from
                // this second attempt is not caught by the sibling clauses below, so it leaves as
                // the raw WCF exception.
                InicializaServer();              
                object RespuestaOBJ = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return RespuestaOBJ;
            }

            catch (System.TimeoutException)
            {
                // Here a timeout is retried the same way as a dropped connection, which
                // AS_DataRequest and the methods after it do not do.
                InicializaServer();
                object RespuestaOBJ = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return RespuestaOBJ;
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// raises an InvalidCastException that is not turned into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] arrParams;
            
            if (!(Data is DBNull) )
                arrParams = (object[])Data;
            else 
            {
                arrParams = new object[1];
                // A DBNull argument becomes a one-element array holding "", because the contract
                // takes an array.
                arrParams[0] ="";
            }
            
            
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                // AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect
                // and retry only on CommunicationException. A timeout goes back as an error
                // carrying MensajeInactividad instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
                
            }
            catch (System.TimeoutException ex)
            {
                // The message is the exception type name followed directly by MensajeInactividad,
                // for example "System.TimeoutException" plus the inactivity text.
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

         
        }

       

        /// <summary>
        /// Provider names are read-only data, so after a connection failure they are fetched again
        /// once on the new channel.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                
                return com.AS_GetProviderNames();                
            }
            catch (System.TimeoutException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Follows the same error pattern as AS_DataRequest: one retry after reconnecting, and the
        /// inactivity message on timeout.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }            
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Same pattern again; Row and OwnerData are forwarded with no conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Neither a transport failure nor a timeout rebuilds the channel here. The next call from
        /// a method that does reconnect will rebuild it when it fails on the faulted channel.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {                
                throw new COMException( ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {               
                // A transport failure returns only its message, without the type name that the
                // other methods add.
                throw new COMException(ex.Message);
            }

            catch (System.TimeoutException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Because the contract uses SessionMode.Required, a new channel is a new session, so the
        /// login has to be sent again after the channel is rebuilt. Set_Appserver and ProgramLogin
        /// must both have run earlier, so that the stored values are in place.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin reports a dropped connection or timeout as 0 with the transport's
            // message as the error text, so the text is checked as well. A login the service
            // answers with 1, or one that could not reach it, stops here, with its error text as
            // the COM message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !string.IsNullOrEmpty(g_Txterror))
            {
                throw new COMException(g_Txterror);
            }
        
        }

        /// <summary>
        /// Does no work; no channel exists until Set_Appserver is called.
        /// </summary>
        public KNmSydazo()
        {
        }

               
        #region IKNmSydazo Members

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call replaces the channel and aborts the old one, which a transport failure
            // may have left unable to close. The two values are stored so InicializaServer can
            // rebuild the channel with the same settings.
            if (com != null)
                ((System.ServiceModel.ICommunicationObject)com).Abort();
            // ServiceWrapper builds the channel from the two values; the wrapper itself is not
            // kept, only its Channel.
            com = new ServiceWrapper<IKNmSydazoWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {  
           
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
        /// The field is left pointing at the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((System.ServiceModel.ICommunicationObject)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.ICommunicationObject)com).Abort();
                else
                    ((System.ServiceModel.ICommunicationObject)com).Close();
                
        }

        #endregion

  
        /// <summary>
        /// Returns the service's result code. Transport failures and timeouts do not throw here:
        /// they return 0, with the message in p_txtError and a boxed 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            
            try
            {
                // The input is stored before the cast, so a later reconnect replays exactly what
                // the caller passed, even if this call fails.
                g_data_in = p_data_in;

                // A non-array input fails this cast, and the general catch reports it as a
                // COMException carrying only the message.
                object[] arrData_in = (object[])p_data_in;
                object[] arrData_out;

                int Respuesta = com.ProgramLogin(arrData_in, out arrData_out, out p_txtError);
                
                p_data_out = arrData_out;
              
                return Respuesta;
            }            
            catch (System.ServiceModel.FaultException ex)
            {                
                throw new COMException( ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {                                
                // p_data_out is a boxed 0 here, not an array, so callers have to check the return
                // value and the error text before using it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.Message);
            }

        }



        /// <summary>
        /// DBNull input becomes {""}, as in AS_DataRequest. The cast of any other non-array type
        /// runs outside the try and is not converted to a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrdataIN;
            if (pDataIN is DBNull)
            {
                arrdataIN = new object[1];

                arrdataIN[0] = "";
            }
            else

               arrdataIN = (object[])pDataIN;

            try
            {
                object[] arrDataOUT;

                int Respuesta = com.Generic(arrdataIN, out arrDataOUT);

                pDataOUT = arrDataOUT;


                return Respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {               
                // Generic and the methods after it do not reconnect. Transport failures and
                // timeouts go back as the type name plus MensajeInactividad.
                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad );
                
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(((Exception)ex).GetType().FullName + MensajeInactividad );
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message );
            }

        }

        /// <summary>
        /// From here on, the type name and the message are separated by two spaces, for example
        /// "System.ServiceModel.CommunicationException  " followed by the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            
            try
            {
               return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {                
                throw new COMException( ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {                
                throw  new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                
                throw new COMException(((Exception)ex).GetType().FullName  + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName  + "  " + ex.Message);
            }

        }


        /// <summary>
        /// Sends a single string; it has no output and no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {                
                throw new COMException( ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {               
               
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {               
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma comes back as a COMException
        /// starting "System.InvalidCastException  ".
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrDataOUT;

                 // pDataOUT is assigned only on success, because every failure path throws.
                 com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataOUT);
                 pDataOUT = arrDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {                
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {                
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result directly; a bad input type is reported through the
        /// general catch.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrdataIN = (object[])pDataIN;

                return com.GenerarRMT(arrdataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
               
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {               
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Forwards the array; on any failure it throws, with no reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrdataIN = (object[])pDataIN;

                com.AsignaEmpresa(arrdataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException( ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                
                throw new COMException(((Exception)ex).GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {               
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        
        /// <summary>
        /// Returns the service's result code, with the output rows in pDataOUT and the service's
        /// error text in pStError.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out
       string pStError)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException with its
                // type name.
                object[] arrdataIN = (object[])pDataIN;
                object[] arrDataOUT;

                int Respuesta = com.EjecutarSQL(arrdataIN, out arrDataOUT,
               out pStError);
                pDataOUT = arrDataOUT;

                return Respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // EjecutarSQL reconnects after both a connection failure and a timeout, like
                // AS_ApplyUpdates. The statement may still have run on the server, so it is not
                // sent again: the failure goes back to the caller.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout rebuilds the channel and logs in again, the same as a dropped
                // connection, before the error is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        


    }
}
