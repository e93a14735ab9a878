using System;
using NoecoBridge.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace NoecoBridge
{
    /// <summary>
    /// Servidor da aplicação contável.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("56D8A62F-DC18-460E-A3FF-00086AFE32FD")]
    [System.Runtime.InteropServices.ProgId("KNmNoecoBD.KNmNoeco")]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Shown to the COM caller when a call fails by timeout or lost connection and is not
        /// retried. The exception type name is put in front of it.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Replaced by every Set_Appserver call, so after a reconnect the next calls go through the
        /// new channel. Dispose casts it to IClientChannel.
        /// </summary>
        private IAppServiceContract com;
        /// <summary>
        /// Login input from the last ProgramLogin call. InicializaServer sends it again after a
        /// reconnect, so ProgramLogin must have run once before any retry path can log in again.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// g_host and g_port hold the last Set_Appserver arguments, so InicializaServer can
        /// rebuild the channel with the same settings.
        /// </summary>
        private string g_host;
        private string g_port;

        public AppServerProxy() { }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored data. A result of 1 from
        /// ProgramLogin means the login was refused, and that becomes a COM error. A login that
        /// fails by lost connection or timeout returns 0 inside ProgramLogin, so it is not raised
        /// here; the retried call then fails on its own.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the old channel, which may be faulted, and makes a new one. ProgramLogin
            // must follow, because this contract uses SessionMode.Required and the login is bound
            // to the channel.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServiceContract>(host, port).Channel;
        }

        /// <summary>
        /// Aplica as mudanças feitas em um produto para o servidor.
        /// </summary>
        /// <param name="ProviderName">Nome do produto.</param>
        /// <param name="Delta">Dados das mudanças.</param>
        /// <param name="MaxErrors">Número máximo de erros permitido</param>
        /// <param name="ErrorCount">Contador de erros.</param>
        /// <param name="OwnerData">Dados do usuário (não deve ser Nothing).</param>
        /// <returns></returns>
        public Object AS_ApplyUpdates(string ProviderName,
                Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            // A FaultException is a CommunicationException, so its catch must stay ahead of the
            // CommunicationException catch. Otherwise server faults would trigger a reconnect and
            // retry.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName,
                        Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, so the COM caller always gets a value
                // it can test.
                return (result == null) ? System.DBNull.Value : result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The connection was lost. Reconnect, log in again and retry once. If the retry
                // fails, its exception leaves the method as is and is not wrapped as a
                // COMException.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName,
                        Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? System.DBNull.Value : result;
            }
            catch (TimeoutException e)
            {
                // A timeout is reported with the inactivity message and not retried, because the
                // first call may have reached the server and the updates would be applied twice.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Obtém os registros de um produto.
        /// </summary>
        /// <param name="ProviderName">Nome do produto.</param>
        /// <param name="Count">Nº de registros</param>
        /// <param name="RecsOut">Nº contado de registros.</param>
        /// <param name="Options">Opções aceitas pelo produto.</param>
        /// <param name="CommandText">Query SQL.</param>
        /// <param name="Params">Lista de parâmetros da Query.</param>
        /// <param name="OwnerData">Dados do usuário.</param>
        /// <returns></returns>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
            int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            // A null CommandText becomes an empty string, and a DBNull Params becomes an empty
            // string. The contract takes a typed object[], so a single value is wrapped in a
            // one-element array. For example, DBNull gives [""], and 5 gives [5].
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] local_params;
            if (Params is object[])
                local_params = (object[])Params;
            else
            { local_params = new object[1]; local_params[0] = Params; }

            try
            {

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref local_params, ref OwnerData);
                // Params is cleared to an empty string after a successful call. Any values the
                // server returned through local_params are not handed back to the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection or a timeout reconnects and retries once with the same
                // local_params.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref local_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref local_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Envia um comando à aplicação.
        /// </summary>
        /// <param name="ProviderName">Nome da aplicação.</param>
        /// <param name="Data">Comando.</param>
        /// <returns>Resposta do servidor.</returns>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] local_data;
            // Anything other than DBNull must already be an object[]. Any other type throws
            // InvalidCastException here, outside the try, so it reaches COM unwrapped. DBNull is
            // sent as [""].
            if (!(Data is DBNull)) local_data = (object[])Data;
            else { local_data = new object[1]; local_data[0] = ""; }

            try
            {
                return com.AS_DataRequest(ProviderName, local_data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a lost connection is retried. A timeout is reported with the inactivity
                // message and no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, local_data);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Pega a lista de nomes de produtos implementados pelo servidor.
        /// </summary>
        /// <returns>Array com lista de nomes de produtos.</returns>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection triggers one reconnect and retry.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Obtém os parâmetros do produto.
        /// </summary>
        /// <param name="ProviderName">Nome do produto.</param>
        /// <param name="OwnerData">Dados do usuário.</param>
        /// <returns></returns>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection triggers one reconnect and retry.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Atualiza um registro isolado.
        /// </summary>
        /// <param name="ProviderName">Nome do produto.</param>
        /// <param name="Row">Dados do registro a ser atualizado.</param>
        /// <param name="RequestType">Tipo da atualizao.</param>
        /// <param name="OwnerData">Dados do usuário.</param>
        /// <returns></returns>
        public Object AS_RowRequest(string ProviderName, Object Row,
                                    int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection triggers one reconnect and retry.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Runs a command on a provider. No error case here reconnects or retries, so a lost
        /// connection is passed to COM with its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
                               ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
            throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(
                        e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Faz o login do programa no servidor.
        /// </summary>
        /// <param name="p_data_in">Dados do usuário.</param>
        /// <param name="p_data_out">Dados de retorno do login.</param>
        /// <param name="p_txtError">Lista de erros.</param>
        /// <returns></returns>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so a later InicializaServer can repeat this
                // login even if this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other type, including DBNull, ends up in the
                // general catch as a COMException.
                Object[] _data_in = (Object[])p_data_in;
                Object[] _data_out;
                int result = com.ProgramLogin(_data_in, out _data_out, out p_txtError);
                p_data_out = _data_out;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // A lost connection or a timeout is not thrown. It returns 0 with the error text
                // in p_txtError and sets p_data_out to 0, not an array. The caller must check
                // p_txtError, not only the return value.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Chama a função remota de processos genéricos
        /// </summary>
        /// <param name="pDataIN">Dados do parâmetro de entrada</param>
        /// <param name="pDataOUT">Dados do parâmetro de saída</param>
        /// <returns>Código do erro</returns>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] _data_in;
            // DBNull is sent as [""]. Any value that is neither DBNull nor object[] throws
            // InvalidCastException before the try.
            if (pDataIN is DBNull)
            {
                _data_in = new object[1];
                _data_in[0] = "";
            }
            else _data_in = (Object[])pDataIN;
            try
            {
                Object[] _data_out;
                int result = com.Generic(_data_in, out _data_out);
                pDataOUT = _data_out;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No retry here; a lost connection is reported with the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Busca la Fecha del Servidor
        /// </summary>
        /// <returns>Fecha y Hora del Servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Actualizar Salidas de los programas
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Busca el Path de los programas para armar el menu de programas
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a wrong type comes back as a COMException with
                // the type name.
                Object[] _arrPrograma = (Object[])pArrPrograma;
                Object[] _data_out;
                com.BuscarPathProgramaArreglo(_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out _data_out);
                pDataOUT = _data_out;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Generar Mensajeria Control
        /// </summary>
        /// <param name="pDataIN"></param>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Asigna la Empresa
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Función ejecutadora de consultas sql.
        /// </summary>
        /// <param name="pDataIN">Datos de Entrada</param>
        /// <param name="pDataOUT">Datos de Salida</param>
        /// <param name="pStError">Mensaje de Error</param>
        /// <returns>Código de Error</returns>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            Object[] _data_in;
            Object[] _data_out;
            int lBnRes;
            
            try
            {
                // A wrong input type is raised as a COMException and does not cause a reconnect.
                _data_in = (Object[])pDataIN;
                lBnRes = com.EjecutarSQL(_data_in, out _data_out, out pStError);
                pDataOUT = _data_out;
                return lBnRes;
            }
            catch (FaultException e)
            {
               throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection or a timeout reconnects, logs in again and retries once. A
                // failing retry leaves the method unwrapped.
                InicializaServer();
                _data_in = (Object[])pDataIN;
                lBnRes = com.EjecutarSQL(_data_in, out _data_out, out pStError);
                pDataOUT = _data_out;
                return lBnRes;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                _data_in = (Object[])pDataIN;
                lBnRes = com.EjecutarSQL(_data_in, out _data_out, out pStError);
                pDataOUT = _data_out;
                return lBnRes;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " +  e.Message);
            }
        } // fin funcion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A channel in the Faulted state can only be aborted, because calling Close on it would
        /// throw. A channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else ((IClientChannel)com).Close();
        }

    } // fin clase servidor de aplicação
}//fin namespace
