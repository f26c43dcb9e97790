/*
 * Exposes a remote service to COM clients by forwarding each call to a sessioned WCF channel
 * (IKBiLischWCF) and turning service errors into COMException. Set_Appserver must run first,
 * because it builds the channel every other method uses and keeps the two endpoint values.
 * ProgramLogin keeps its input so that InicializaServer can later rebuild the channel from the
 * stored values and replay the login. Some calls react to a CommunicationException, and some also
 * to a TimeoutException, by running InicializaServer and retrying once; the rest only rethrow.
 * Inputs such as DBNull are turned into arrays before sending, and returned arrays are handed back
 * as plain objects.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery; 
using KBiLischBD.ServiceReference;


namespace KBiLischBD
{
    /// <summary>
    /// COM interface for the operations outside the AS_ set; the fixed GUID keeps its identity
    /// stable for COM clients registered against it.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("CA3A3B70-FC0D-4958-AA1D-1DEF98D4F7A5")]
    public interface IKBiLisch
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// Serves COM under the ProgId below, and through the Midas.IAppServer members (the AS_
    /// methods) as well as IKBiLisch; AutoDual also gives COM a class interface with every public
    /// member.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("2DD049FE-4382-4B25-879C-EFD3E8E0689C")]
    [ProgId("KBiLischBD.KBiLisch")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiLisch : IKBiLisch, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current service channel; only Set_Appserver replaces it, and it stays null until
        /// Set_Appserver has run.
        /// </summary>
        private IKBiLischWCF com;
        /// <summary>
        /// Last login input passed to ProgramLogin, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused by InicializaServer to open a
        /// fresh channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text added after the exception type name in the COMException raised for some
        /// communication and timeout failures.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBiLisch()
        {
        }
        /// <summary>
        /// Rebuilds the session: opens a new channel from the stored endpoint values, then logs in
        /// again with the stored input. It throws only when the login returns 1. ProgramLogin
        /// returns 0 on communication and timeout errors, so in those cases the caller goes on to
        /// its retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the endpoint values before the channel is created, so a later reconnect uses the
        /// same ones.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel, often broken already, is aborted before it is replaced.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKBiLischWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends an update batch and retries once after either a communication failure or a
        /// timeout. An exception thrown by the retry inside a catch block is not handled by the
        /// later catch clauses, so it reaches the caller as it is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object pComponente = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned to COM as DBNull.Value, not as a null reference.
                if (pComponente == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pComponente;
                }
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object pComponente = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pComponente == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pComponente;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object pComponente = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pComponente == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pComponente;
                }
            }
            catch (Exception e)
            {
                // Any other exception becomes a COMException whose text is the type's full name
                // followed directly by its message.
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        
        /// <summary>
        /// Fetches records after reshaping the arguments into the types the service contract needs:
        /// a non-null string, and Params as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull has no form the array parameter can take, so it becomes an empty string and
            // is wrapped as a single element just below.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // An incoming array is passed through unchanged; any other value is wrapped. For
            // example, Params = 5 becomes {5}, and DBNull becomes {""}.
            Object[] pParams;
            if (Params is object[] && !(Params is System.DBNull))
            {
                pParams = (object[])Params;
            }
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }

            try
            {
                object pComponente = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // Params is reset to an empty string, so whatever the service wrote back into
                // pParams does not reach the COM caller.
                Params = "";
                return pComponente;
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object pComponente = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return pComponente;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object pComponente = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return pComponente;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Sends a data request and retries only after a communication failure; a timeout is
        /// reported with the type name and Message instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pParamsDR;
            // Any value other than DBNull must already be an object array. The cast runs outside
            // the try, so a wrong type throws InvalidCastException without being turned into a
            // COMException.
            if (!(Data is System.DBNull))
            {
                pParamsDR = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                pParamsDR = new object[1];
                pParamsDR[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pParamsDR);
            }

            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pParamsDR);
                
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Returns the provider names and retries once only after a communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Passes OwnerData by reference, so a value the service writes back reaches the caller,
        /// including after a retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Retries once after a communication failure; a timeout is reported, not retried.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Never reconnects: communication failures are rethrown with only their message, and
        /// timeouts with the type name and Message.
        /// </summary>
        public void AS_Execute(string ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.Message);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }
        /// <summary>
        /// Logs in to the service and returns the service's result code. On success p_data_out
        /// carries the returned array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept for a later InicializaServer even if
                // this login fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the final catch turns into
                // a COMException carrying only the message.
                object[] pDataIN = (object[])p_data_in;
                object[] pC = null;
                int result = com.ProgramLogin(pDataIN, out pC, out p_txtError);
                p_data_out = pC;
                return result;
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException c)
            {
                // A communication failure returns 0, with a boxed 0 as the output data and the
                // exception text as the error. It is not an exception, and it is not the value 1
                // that InicializaServer treats as failure.
                p_data_out = 0;
                p_txtError = c.Message;
                return 0;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.Message));
            }
        }
        /// <summary>
        /// Runs the service's Generic call; DBNull input is sent as {""}, and no failure leads to a
        /// reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pData;
            if (pDataIN is System.DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }

            try
            {
                Object[] pC = null;
                int result = com.Generic(pData, out pC);
                pDataOUT = pC;
                return result;

            }

            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                // Unlike the AS_ methods, a communication failure here is rethrown with the type
                // name and Message, not retried.
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + Message);

            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Returns the date from the service unchanged. Every error path rethrows, with two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tx)
            {

                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Forwards the code to the service with no result; communication failures and timeouts are
        /// rethrown, not retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// The program array must be an object array; the service's output array is returned as an
        /// object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pPrograma = (object[])pArrPrograma;
                Object[] pC = null;
                com.BuscarPathProgramaArreglo(pPrograma, pStParams, pStTipUsua, pStCodUsua, out pC);
                pDataOUT = pC;

            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }
        /// <summary>
        /// Returns the service's integer result; the input must be an object array, or the cast
        /// fails inside the try and becomes a COMException.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] pC = (object[])pDataIN;
                return com.GenerarRMT(pC);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }
        /// <summary>
        /// Forwards the array with no result and never reconnects.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                com.AsignaEmpresa(pData);
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException Cx)
            {
                throw new System.Runtime.InteropServices.COMException(Cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tx)
            {
                throw new System.Runtime.InteropServices.COMException(Tx.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }
        /// <summary>
        /// Runs a SQL request and returns the service's result code, its output array and its error
        /// text. It retries once after either a communication failure or a timeout.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] pData = (object[])pDataIN;
                Object[] paramout;
                int result = com.EjecutarSQL(pData, out paramout, out pStError);
                pDataOUT = paramout;
                return result;
            }
            catch (FaultException FEx)
            {
                throw new System.Runtime.InteropServices.COMException(FEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the pData declared in the try block is out of
                // scope in this catch block.
                object[] pData = (object[])pDataIN;
                Object[] paramout;
                int result = com.EjecutarSQL(pData, out paramout, out pStError);
                pDataOUT = paramout;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pData = (object[])pDataIN;
                Object[] paramout;
                int result = com.EjecutarSQL(pData, out paramout, out pStError);
                pDataOUT = paramout;
                return result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException((e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// A faulted channel is aborted rather than closed, because in WCF calling Close on a
        /// faulted channel throws instead of releasing it.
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

    }
}
