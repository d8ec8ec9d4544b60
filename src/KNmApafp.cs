/*
 * Exposes a remote application service to COM clients: the data methods forward their arguments
 * over a session-based WCF channel held in com, and most of them turn service errors into
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin then logs in.
 * Both store their inputs so that InicializaServer can rebuild the channel and log in again after
 * a communication failure. Some methods retry once after that rebuild and others only report the
 * failure. COM callers pass arrays as object and DBNull for absent values, so several methods turn
 * these into object[] before the call, and Dispose closes the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmApafpBD.ServiceReference;

namespace KNmApafpBD
{
    /// <summary>
    /// COM clients bind to this interface by its fixed Guid, and the interface is dual by default.
    /// Changing the Guid or the member order breaks clients already built against it.
    /// </summary>
    [Guid("FFF471D2-0E3E-428F-BC45-A6F568B5122B"),
    ComVisible(true)]
     public interface IKNmApafp
     {

        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// call uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's login result unchanged. The reconnect path treats a value of 1 as
        /// a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    } // IKNmApafp


    /// <summary>
    /// AutoDual exposes the public members to both late- and early-bound COM clients under this
    /// ProgId. The class also implements IAppServer by mapping each of its members onto the
    /// operation of the same name in the service contract.
    /// </summary>
    [Guid("491D5BDB-AD09-411A-B9A1-39526B75E451"),
    ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    ProgId("KNmApafpBD.KNmApafp")]
    public class KNmApafp : IKNmApafp, Midas.IAppServer, IDisposable
    {

        #region MIDAS
        #region ATRIBUTOS
        /// <summary>
        /// Channel proxy to the service. It is null until Set_Appserver runs and is replaced on
        /// each Set_Appserver call or reconnect.
        /// </summary>
        IAppServerService com;

        /// <summary>
        /// Appended to the exception type name when a call times out or, in the later methods, when
        /// the channel fails, so the COM caller sees an inactivity message.
        /// </summary>
        private String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input, kept by ProgramLogin so that InicializaServer can replay the same
        /// login after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login. Only g_Txterror is read, and it becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Last values given to Set_Appserver, reused by InicializaServer to build a replacement
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        #endregion

        #region CONSTRUCTORES
        /// <summary>
        /// Opens nothing. A call made before Set_Appserver reaches a null channel and fails with a
        /// NullReferenceException, which most methods wrap in a COMException.
        /// </summary>
        public KNmApafp()
        {
        } // KNmApafp

        #endregion CONSTRUCTORES
        #region MÉTODOS DE CONTROL DE CONEXIÓN
        /// <summary>
        /// Rebuilds the channel and logs in again with the stored values, so Set_Appserver and
        /// ProgramLogin must each have run once before. A login result of 1 aborts with the
        /// service's error text. ProgramLogin returns 0 on a channel failure or timeout, so that
        /// case passes here and the caller's retried call is the one that fails.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The values are stored before the channel is created, so that a later reconnect uses the
        /// same ones.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        #endregion MÉTODOS DE CONTROL DE CONEXIÓN

        #region IMPLEMENTACIÓN INTERFACE IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            object v_retval;
            try
            {
                // Sends the change set. A null result is returned as DBNull.Value, which COM
                // interop marshals as a null VARIANT rather than an empty one.
                v_retval = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v_retval == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return v_retval;
                }
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one. Otherwise a fault reported by the service would trigger a
                // reconnect and a resend.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                // Rebuilds the channel and sends the delta once more. If this second attempt
                // throws, the exception leaves the method unwrapped, because sibling catch blocks
                // do not catch it.
                InicializaServer();
                v_retval = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v_retval == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return v_retval;
                }
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the timeout, so it is not sent
                // again: the channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                // Any other error, including the NullReferenceException raised when no channel
                // exists yet, reaches COM as its full type name followed directly by its message,
                // with no separator.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string rather than null for a missing command text.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull from COM becomes an empty string. The test below then wraps it into a
            // one-element array, so the service gets { "" }.
            if (Params is System.DBNull) { Params = ""; }
            object[] A_Params;
            // An array passes through as it is. Any other single value, for example the number 5,
            // is sent as { 5 }.
            if ((Params is object[]) && (!(Params is System.DBNull)))
            {
                A_Params = (object[])Params;
            }
            else
            {
                A_Params = new object[1];
                A_Params[0] = Params;
            }

            object v_retval;

            try
            {
                v_retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref A_Params, ref OwnerData);
                // Params is reset to an empty string after the call, so the caller never sees what
                // the service returned through ref A_Params.
                Params = "";
                return v_retval;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                v_retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref A_Params, ref OwnerData);
                Params = "";
                return v_retval;
            }
            catch (TimeoutException ex)
            {
                // Unlike ApplyUpdates and EjecutarSQL, a timeout here also rebuilds the channel
                // and repeats the fetch once. A second failure escapes unwrapped.
                InicializaServer();
                v_retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref A_Params, ref OwnerData);
                Params = "";
                return v_retval;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] A_Data;
            // The cast runs outside the try, so a Data that is neither an array nor DBNull throws
            // InvalidCastException to the caller without the COMException wrapping.
            if (!(Data is System.DBNull))
            {
                A_Data = (object[])Data;
            }
            else
            {
                // A DBNull from COM is sent as the one-element array { "" }.
                A_Data = new object[1];
                A_Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, A_Data);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                // One retry after rebuilding the channel. A failure of this retry escapes
                // unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, A_Data);
            }
            catch (TimeoutException exception)
            {
                // Timeouts are not retried, and the channel is left as it is. Only the inactivity
                // message is reported.
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }


        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after a channel failure and no
        /// retry after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Follows the same retry pattern. OwnerData is passed by ref, so the caller sees whatever
        /// the service writes into it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Follows the same retry pattern as the other read calls, with OwnerData round-tripped by
        /// ref.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, a channel failure here is not retried and the channel
        /// is not rebuilt. The caller gets only the failure text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }
        #endregion IMPLEMENTACIÓN INTERFACE IAppServer

        #endregion MIDAS

        #region MÉTODOS
        #region programLogin
        /// <summary>
        /// Keeps p_data_in before calling, so that InicializaServer can replay it. The cast to
        /// object[] runs inside the try, so a non-array input reaches COM as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_data_out2;
                int resultado = com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
                p_data_out = p_data_out2;
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                ///////////////////////////////////////////////////////////////////////
                //POR ERROR NearestEndpoint  http://rdc.uv.es/compweb7.nsf/(all)/58F311D6F7326553C1257BE300343071?OpenDocument
                p_data_out = 0;
                // A channel failure or timeout is not thrown. The caller gets 0, a boxed 0 in
                // p_data_out instead of an array, and the exception text in p_txtError.
                p_txtError = ex.Message;
                return 0;
                ///////////////////////////////////////////////////////////////////////
            }
            catch (TimeoutException exception)
            {
                /////////////////////////////////////////////////////////////////////////////////////
                //POR ERROR NearestEndpoint  http://rdc.uv.es/compweb7.nsf/(all)/58F311D6F7326553C1257BE300343071?OpenDocument
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
                ///////////////////////////////////////////////////////////////////////////////////
            }
            catch (Exception exception)
            {
                // Other errors carry only the message, without the type name that the other
                // methods add.
                throw new COMException(exception.Message);
            }
        }
        #endregion programLogin

        #region Generic
        /// <summary>
        /// Llama metodo Generic
        /// Lista de parametros de entrada:
        /// 0 pStTipoQuery;
        /// 2 pStQueryName;
        /// 3 pArrWhere;
        /// 4 pArrOrderFields;
        /// 5 pStSessionId;
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_data_in;
            // DBNull becomes { "" }. Any other value is cast before the try, so a non-array input
            // throws InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                p_data_in = new object[1];
                p_data_in[0] = "";
            }
            else
            {
                p_data_in = (object[])pDataIN;
            }

            try
            {
                object[] p_data_out2;
                int resultado = com.Generic(p_data_in, out p_data_out2);
                pDataOUT = p_data_out2;
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                // In Generic and in the five methods after it, channel failures are not retried.
                // They are reported with the inactivity message, the same as a timeout.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }
        #endregion


        #region "BuscarFechaServidor"
        /// <summary>
        /// Busca la fecha del sistema en el servidor y retorna un DateTime
        /// </summary>
        /// <returns></returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the type name and the text are separated by two spaces, unlike in
                // the IAppServer methods.
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion

        #region "ActualizarSalidas()"
        /// <summary>
        /// Llama metodo ActualizarSalidas
        /// Lista de parametros de entrada (Todos parametros de tipo string):
        /// pStCodProg
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion

        #region "BuscarPathProgramaArreglo()"
        /// <summary>
        /// Llama metodo BuscarPathProgramaArreglo
        /// Lista de parametros de entrada (Todos parametros de tipo string):
        /// pArrPrograma; //Arreglo que contiene todos los parametros
        /// pStParams; //Parámetros asociados al programa. Por ejemplo : cmdf21 .EN= '123
        /// pStTipUsua;
        /// pStCodUsua;
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pDataOUT"></param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast runs inside the try, so a non-array pArrPrograma reaches COM as a
                // COMException that names InvalidCastException.
                object[] p_data_in = (object[])pArrPrograma;
                object[] p_data_out2;
                com.BuscarPathProgramaArreglo(p_data_in, pStParams, pStTipUsua, pStCodUsua, out p_data_out2);
                // The service's output array is handed back to COM as a plain object.
                pDataOUT = p_data_out2;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        #endregion


        #region "GenerarRMT()"
        /// <summary>
        /// Llama metodo GenerarRMT
        /// 0 pStNumEmp;
        /// 1 pStNumRMT;
        /// 2 pStNumInc;
        /// 3 pStNumMat;
        /// 4 pStCodEmpl;
        /// 5 pStObsRMT;
        /// 6 pStUsuReg;
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_data_in = (object[])pDataIN;
                // The service's int result is returned unchanged, with no local interpretation.
                return com.GenerarRMT(p_data_in);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion


        #region "AsignaEmpresa()"
        /// <summary>
        /// Parametros del metodo :
        /// p_pStCodEmpr = strIDEmp;
        /// p_pStBD = strBDEmp;
        /// p_pStCliSQL = strServEmpr;
        /// p_pStUsrBD = strUsrBDEmp;
        /// p_pStPasBD = strPWBDEmp;
        /// p_pStBDServ = strBDServEmp;
        /// p_pStUsuSrv = strUSerServ;
        ///  p_pStPasSrv = strPWServ;
        /// p_pStCodUsu = gStCodUsua;
        /// p_pStTipUsu = gStTipUsu;
        /// p_pStNomUsu = gStNomUsDB;
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_data_in = (object[])pDataIN;
                // The array is forwarded as it is, and nothing is returned. A failure is visible
                // only as a COMException.
                com.AsignaEmpresa(p_data_in);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion

        #region "EjecutarSQL()"
        /// <summary>
        /// Llama metodo EjecutarSQL, ver metodo EjecutarSQL para mayor documentación
        /// Lista de parametros de entrada:
        /// int pIntParQuery;
        /// str pStNomMeto;
        /// str pStUSugEmail;
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_data_in = (object[])pDataIN;
                object[] p_data_out2;
                // On success, pDataOUT receives the service's array and the int result is passed
                // through.
                int resultado = com.EjecutarSQL(p_data_in, out p_data_out2, out pStError);
                pDataOUT = p_data_out2;
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException ex)
            {
                // A channel failure rebuilds the channel and resends the statement once. A second
                // failure escapes unwrapped.
                InicializaServer();
                object[] p_data_out2;
                // pDataIN is cast again because p_data_in is scoped to the try block and is not
                // visible here.
                int resultado = com.EjecutarSQL((object[])pDataIN, out p_data_out2, out pStError);
                pDataOUT = p_data_out2;
                return resultado;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement before the timeout, so it is not sent
                // again: the channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        #endregion

        public void Dispose()
        {
            // Does nothing when Set_Appserver never ran and no channel exists.
            if (this.com != null)
            {
                // The WCF channel proxy implements IClientChannel. Closing a faulted channel
                // throws, so a faulted one is aborted and a healthy one is closed gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }

        }

        #endregion
    }
}
