// Stand-in for the application server that AppServerProxy reaches over net.tcp. The real server is
// another program that can't be had here. This one answers from its inputs, the session and an
// in-memory SQLite database, and does nothing more. A provider is a table.
// Start: mono AppServer.exe PORT USER PASSWORD; it ends at the end of its standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Mono.Data.Sqlite;
using NoecoBridge.ServiceReference;

namespace AppServerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class AppServer : IAppServiceContract
    {
        static string user, password;
        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        string loggedUser;
        object company;

        static void Main(string[] args)
        {
            user = args[1];
            password = args[2];
            db.Open();
            Run("CREATE TABLE mensajes (numero INTEGER PRIMARY KEY, empresa, texto);"
                + " CREATE TABLE salidas (programa, usuario, fecha); CREATE TABLE programas (codigo, path)", null);
            string address = "net.tcp://localhost:" + args[0] + "/IAppServiceContract";
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServiceContract), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new Faults());
            Console.WriteLine("AppServer stand-in listening at " + address);
            Console.In.ReadToEnd();
            Environment.Exit(0);
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static SqliteCommand Command(string sql, IEnumerable<object> values)
        {
            var command = new SqliteCommand(sql, db);
            foreach (var value in values ?? new object[0])
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        /// <summary>The rows, each an object[] with null for NULL; at most max rows when max >= 0.</summary>
        static object[] Query(string sql, IEnumerable<object> values, int max = -1)
        {
            lock (db)
                using (var command = Command(sql, values))
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object>();
                    while ((max < 0 || rows.Count < max) && reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return rows.ToArray();
                }
        }

        static object Scalar(string sql, IEnumerable<object> values)
        {
            var rows = Query(sql, values, 1);
            return rows.Length > 0 ? ((object[])rows[0])[0] : null;
        }

        static int Run(string sql, IEnumerable<object> values)
        {
            lock (db)
                using (var command = Command(sql, values))
                    return command.ExecuteNonQuery();
        }

        static object[] Columns(string provider)
        {
            lock (db)
                using (var command = Command("SELECT * FROM " + Quote(provider) + " LIMIT 0", null))
                using (var reader = command.ExecuteReader())
                    return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
        }

        void Check()
        {
            if (loggedUser == null) throw new FaultException("This session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN != null && pDataIN.Length >= 2 && user.Equals(pDataIN[0]) && password.Equals(pDataIN[1]))
            {
                loggedUser = user;
                pDataOUT = new object[] { user };
                return 0;
            }
            pStError = "The login was refused: wrong user or password";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1));
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = new object[] { Run((string)pDataIN[0], pDataIN.Skip(1)) };
            return 0;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return Scalar((string)Data[0], Data.Skip(1));
        }

        public object AS_GetProviderNames()
        {
            Check();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table'", null)
                .Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return Columns(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            var rows = CommandText == "" ? Query("SELECT * FROM " + Quote(ProviderName), null, Count)
                                         : Query(CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            var rows = Query("SELECT * FROM " + Quote(ProviderName) + " WHERE "
                + Quote((string)Columns(ProviderName)[0]) + " = ?", new[] { Row }, 1);
            return rows.Length > 0 ? rows[0] : null;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            var refused = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    refused.Add(row);
                }
            }
            ErrorCount = refused.Count;
            return refused.Count == 0 ? null : refused.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            Params = Run(CommandText, Params as object[]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            company = pDataIN[0];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            lock (db)
            {
                Run("INSERT INTO mensajes (empresa, texto) VALUES (?, ?)", new[] { company, string.Join(",", pDataIN) });
                return (int)(long)Scalar("SELECT last_insert_rowid()", null);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Run("INSERT INTO salidas VALUES (?, ?, ?)", new object[] { pStCodProg, loggedUser, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma.Select(code => Scalar("SELECT path FROM programas WHERE codigo = ?", new[] { code })).ToArray();
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }
    }

    /// <summary>Mono ignores [ServiceKnownType] on operations, so each serializer is told of object[].</summary>
    class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo and lose the reason, so the fault is built here from
    /// the exception's message, with the addressing fault action, in reply to the request.
    /// </summary>
    class Faults : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, new FaultCode("Sender"), error.Message,
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
