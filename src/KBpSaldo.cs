/*
 * Bridges COM clients to a WCF service that requires sessions. KBpSaldo exposes the Midas
 * IAppServer provider calls and the IKBpSaldo operations, casts VARIANT arguments to the object
 * arrays the service contract expects, and forwards each call over the one channel held in a
 * field. Set_Appserver must run before any call, and ProgramLogin should run next, because its
 * input is kept and replayed whenever a lost connection is rebuilt. Service and transport
 * exceptions are turned into COMException; some methods reconnect and retry once on a
 * communication error, while others only report it. Dispose closes the channel, or aborts it if it
 * is faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KBpSaldoBD.ServiceReference;

namespace KBpSaldoBD
{
    /// <summary>
    /// AutoDual generates a class interface that supports both early binding through the type
    /// library and late binding through IDispatch, and ProgId is the name COM clients use to create
    /// the object.
    /// </summary>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("E1C2F737-C2D7-44BC-8F2B-D2634A830E18"),
    ProgId("KBpSaldoBD.KBpSaldo")]
    public class KBpSaldo : IKBpSaldo, IAppServer, IDisposable
    {
        /// <summary>
        /// The current WCF channel, built by Set_Appserver and replaced on each reconnect; while it
        /// is null, every forwarding method fails and reports the NullReferenceException as a
        /// COMException.
        /// </summary>
        private IKBpSaldoWCF com;
        /// <summary>
        /// The input of the last ProgramLogin call, replayed by InicializaServer so that a rebuilt
        /// channel is logged in with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the login replayed by InicializaServer; the error text beside it decides
        /// whether that reconnect counts as failed.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The host and port last passed to Set_Appserver, reused to rebuild the channel when it has
        /// to reconnect.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// A Spanish message for the user, appended to the exception type name when a call times
        /// out or, in several methods, loses its connection.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs a public parameterless constructor; the object cannot be used until
        /// Set_Appserver gives it a channel.
        /// </summary>
        public KBpSaldo()
        {
        }

        /// <summary>
        /// Rebuilds the channel and repeats the last login. It must run before retrying any call,
        /// because a new channel to a service that requires sessions starts with no logged-in
        /// state. A login result of 1, or a login that ends in a communication error or timeout (0
        /// with an error text), is raised as a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !string.IsNullOrEmpty(g_Txterror))
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the host and port first, so a later reconnect can rebuild the channel from them.
        /// It then replaces the channel and aborts the previous one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;

            IKBpSaldoWCF anterior = com;
            // The new channel is assigned before the old one is dropped; if building it throws,
            // com keeps the old channel and nothing is aborted.
            com = new KactusDiscovery.ServiceWrapper<IKBpSaldoWCF>(host, port).Channel;
            // Abort rather than Close, because Abort ends the old channel at once without a
            // closing exchange and also works when that channel is faulted.
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards an update batch. On a communication error it reconnects, logs in again and
        /// retries once; a second failure is not caught here. On a timeout the server may already
        /// have applied the batch, so it reconnects but does not send it again. A null result is
        /// turned into DBNull so COM callers get a VARIANT of type NULL rather than EMPTY.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result;

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                if (result != null)
                    return result;
                else
                    return DBNull.Value;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must come
                // before that one; it carries an error the service itself returned and is passed
                // on with its message alone, without a retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result != null)
                    return result;
                else
                    return DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // A DBNull, which is a VARIANT of type NULL from COM, becomes an empty string, and the
            // next step wraps it into a one-element array.
            if (Params is DBNull)
                Params = "";

            object[] Par;

            // The contract takes an object array, so a scalar is wrapped: Params = 5 becomes {5},
            // DBNull becomes {""}, and an array passes through unchanged.
            if (Params is object[])
                Par = (object[])Params;
            else
            {
                Par = new object[1];
                Par[0] = Params;
            }

            try
            {
                object result;

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);


                // Whatever the service sent back in Par is discarded, and after every successful
                // call the caller's Params is reset to an empty string.
                Params = "";

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retried call assigns RecsOut, which C# requires before the method can return
                // from this block; if the retry fails too, that exception leaves here unconverted.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);

                Params = "";

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // Unlike AS_ApplyUpdates, a timed-out read is reconnected, logged in again and
                // sent once more instead of being reported as inactivity.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);

                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dat;

            // This cast runs before the try block, so a Data value that is neither DBNull nor an
            // object array throws InvalidCastException to the caller instead of a COMException.
            if (!(Data is DBNull))
                dat = (object[])Data;
            else
            {
                dat = new object[1];
                dat[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, dat);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The request is repeated once on the rebuilt session, but a timeout below is
                // reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dat);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest follow the same pattern: one
                // retry after rebuilding the session on a communication error, and neither a retry
                // nor a reconnect on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by reference again, so the caller sees the value written by
                // the retried call.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Here a communication error is only reported with its message; the command is not
                // retried and the channel is not rebuilt.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
                // This is stored before the cast and the call, so InicializaServer replays this
                // input even when this login itself fails.
                g_data_in = p_data_in;

                // A non-array input fails this cast with InvalidCastException, which the last
                // handler turns into a COMException carrying only its message.
                object[] data_in = (object[])p_data_in;
                object[] data_out;

                int res = com.ProgramLogin(data_in, out data_out, out p_txtError);

                p_data_out = data_out;

                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures do not throw. They return 0 with the message in p_txtError
                // and a boxed 0 in p_data_out, so callers such as InicializaServer must check the
                // error text as well as the result.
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
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_IN;

            // A DBNull input is sent as a one-element array holding an empty string.
            if (pDataIN is DBNull)
            {
                data_IN = new object[1];
                data_IN[0] = "";
            }
            else
                data_IN = (object[])pDataIN;

            try
            {
                object[] data_OUT;

                int res = com.Generic(data_IN, out data_OUT);

                pDataOUT = data_OUT;

                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection is reported with the inactivity message, and the channel is
                // neither rebuilt nor retried here.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
                // The service's date and time are returned as they are, and no failure leads to a
                // reconnect.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, messages put two spaces between the exception type name and
                // the text, while the AS_ methods join the two directly.
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try block, so a non-array argument ends as a COMException
                // that names InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] data_OUT;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out data_OUT);

                // Every failure path throws, so the out parameter is assigned whenever the method
                // returns normally.
                pDataOUT = data_OUT;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                object[] data_IN = (object[])pDataIN;

                return com.GenerarRMT(data_IN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                object[] data_IN = (object[])pDataIN;

                // The service returns nothing here, so success shows only as the absence of an
                // exception.
                com.AsignaEmpresa(data_IN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after a reconnect and a fresh login on a communication error. On a timeout
        /// the server may already have run the statement, so it reconnects but does not run it
        /// again. The cast is repeated inside the catch because the locals from the try block are
        /// out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] data_IN = (object[])pDataIN;
                object[] data_OUT;

                int res = com.EjecutarSQL(data_IN, out data_OUT, out pStError);

                pDataOUT = data_OUT;

                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] data_IN = (object[])pDataIN;
                object[] data_OUT;

                // The retried call assigns both out values; if it throws, that exception
                // propagates from this block unconverted.
                int res = com.EjecutarSQL(data_IN, out data_OUT, out pStError);

                pDataOUT = data_OUT;

                return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            // com is null when Set_Appserver was never called, and then there is nothing to
            // release.
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted; otherwise
                // Close ends the session in an orderly way.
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
