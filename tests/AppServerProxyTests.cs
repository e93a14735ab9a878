using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace NoecoBridge.Tests
{
    public class AppServerProxyTests : IClassFixture<StandIn>
    {
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly StandIn server;

        public AppServerProxyTests(StandIn server)
        {
            this.server = server;
        }

        static AppServerProxy Connect(string port)
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", port);
            // The login result is not checked here. Tests that depend on a refused or failed login
            // call ProgramLogin themselves.
            proxy.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out _, out _);
            return proxy;
        }

        static object[] Sql(AppServerProxy proxy, params object[] sqlAndValues)
        {
            Assert.Equal(0, proxy.EjecutarSQL(sqlAndValues, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            using var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, proxy.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out object dataOut, out _));
            Assert.Equal(new object[] { StandIn.User }, dataOut);
        }

        [Fact]
        public void ReadsAProvider()
        {
            using var proxy = Connect(server.Port);
            Sql(proxy, "CREATE TABLE leer (id INTEGER PRIMARY KEY, nombre TEXT)");
            Sql(proxy, "INSERT INTO leer VALUES (1, 'Ana'), (2, 'Luis'), (3, 'Eva')");
            Assert.Contains("leer", ((string)proxy.AS_GetProviderNames()).Split(','));
            object owner = "";
            Assert.Equal(new object[] { "id", "nombre" }, proxy.AS_GetParams("leer", ref owner));

            object parameters = DBNull.Value;
            // A Count of 2 limits the reply to the first two of the three rows. SQLite integers
            // come back as long, so 1L.
            var all = (object[])proxy.AS_GetRecords("leer", 2, out int count, 0, null, ref parameters, ref owner);
            Assert.Equal(2, count);
            Assert.Equal(new object[] { 1L, "Ana" }, all[0]);
            // A single value is sent as a one-element array, and Params is cleared afterwards.
            parameters = 2;
            // A Count of -1 sets no limit.
            var after = (object[])proxy.AS_GetRecords("leer", -1, out count, 0, "SELECT nombre FROM leer WHERE id > ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "Eva" } }, after);
            Assert.Equal("", parameters);

            // The row is matched on the table's first column, here id.
            Assert.Equal(new object[] { 2L, "Luis" }, proxy.AS_RowRequest("leer", 2, 0, ref owner));
        }

        [Fact]
        public void WritesAProvider()
        {
            using var proxy = Connect(server.Port);
            Sql(proxy, "CREATE TABLE escribir (id INTEGER PRIMARY KEY, nombre TEXT)");
            object owner = "";
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("escribir", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            // Id 1 already exists, so the primary key refuses that row only. Row 3 is inserted.
            var refused = proxy.AS_ApplyUpdates("escribir", new object[] { new object[] { 1, "again" }, new object[] { 3, "c" } }, 0, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Equal(new object[] { new object[] { 1, "again" } }, refused);

            object parameters = new object[] { "z" };
            proxy.AS_Execute("escribir", "UPDATE escribir SET nombre = ?", ref parameters, ref owner);
            // The UPDATE has no WHERE, so it changes rows 1, 2 and 3. The affected count, 3, comes
            // back in Params.
            Assert.Equal(3, parameters);

            // A timeout is reported and not retried, so updates that reached the server are applied once.
            using var other = Connect(server.Port);
            Sql(proxy, "CREATE TABLE lento (n)");
            // This fills lento with 8000 rows. The trigger's self-join then compares about 8000 ×
            // 7999 / 2 ≈ 32 million pairs on each insert into escribir, which takes longer than
            // the 1-second timeout set below.
            Sql(proxy, "INSERT INTO lento WITH RECURSIVE c(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM c WHERE n < 8000) SELECT n FROM c");
            Sql(proxy, "CREATE TRIGGER despacio AFTER INSERT ON escribir BEGIN SELECT count(*) FROM lento a, lento b WHERE a.n < b.n; END");
            // Reads the proxy's private channel field "com" by reflection, so that its timeout can
            // be shortened for this call only.
            var channel = (IContextChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            var e = Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("escribir", new object[] { new object[] { 4, "d" } }, 0, out errors, ref owner));
            // The message is the exception's full type name followed directly by the inactivity
            // text.
            Assert.Equal(typeof(TimeoutException).FullName + Inactivity, e.Message);
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(other, "SELECT count(*) FROM escribir WHERE id = 4"));
        }

        [Fact]
        public void RequestsData()
        {
            using var proxy = Connect(server.Port);
            // SQLite adds the two parameters as integers, giving a long.
            Assert.Equal(5L, proxy.AS_DataRequest("x", new object[] { "SELECT ? + ?", 2, 3 }));
        }

        [Fact]
        public void RunsAGenericProcess()
        {
            using var proxy = Connect(server.Port);
            Sql(proxy, "CREATE TABLE generico (n)");
            Assert.Equal(0, proxy.Generic(new object[] { "INSERT INTO generico VALUES (?), (?)", 1, 2 }, out object dataOut));
            // Generic returns the number of rows the statement changed, as an int.
            Assert.Equal(new object[] { 2 }, dataOut);
        }

        [Fact]
        public void RunsSql()
        {
            using var proxy = Connect(server.Port);
            Assert.Equal(new object[] { new object[] { 7L, null } }, Sql(proxy, "SELECT ?, NULL", 7));
            // A SQLite error gives 1, with the SQLite message in the error text.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out _, out string error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void ReadsTheServerDate()
        {
            using var proxy = Connect(server.Port);
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SendsControlMessagesForTheCompany()
        {
            using var proxy = Connect(server.Port);
            proxy.AsignaEmpresa(new object[] { "E01" });
            // The inputs are joined with commas, "nomina,12". The returned number is the new row's
            // numero.
            int number = proxy.GenerarRMT(new object[] { "nomina", 12 });
            Assert.Equal(new object[] { new object[] { "E01", "nomina,12" } },
                Sql(proxy, "SELECT empresa, texto FROM mensajes WHERE numero = ?", number));
        }

        [Fact]
        public void FindsProgramPathsAndRecordsExits()
        {
            using var proxy = Connect(server.Port);
            Sql(proxy, "INSERT INTO programas VALUES ('P1', '/prog/p1')");
            proxy.BuscarPathProgramaArreglo(new object[] { "P1", "P9" }, "", "A", StandIn.User, out object paths);
            // A code with no row, P9, gives null in its place.
            Assert.Equal(new object[] { "/prog/p1", null }, paths);
            proxy.ActualizarSalidas("P1");
            // The exit is recorded under the user who logged in.
            Assert.Equal(new object[] { new object[] { "P1", StandIn.User } },
                Sql(proxy, "SELECT programa, usuario FROM salidas WHERE programa = 'P1'"));
        }

        [Fact]
        public void DisposeReleasesTheConnection()
        {
            var proxy = Connect(server.Port);
            proxy.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void RefusedLoginReturnsOneWithTheServerText()
        {
            using var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", server.Port);
            Assert.Equal(1, proxy.ProgramLogin(new object[] { StandIn.User, "mala" }, out _, out string error));
            Assert.Contains("login was refused", error);
        }

        [Fact]
        public void ServerFaultBecomesComExceptionWithItsMessage()
        {
            using var proxy = Connect(server.Port);
            object parameters = "", owner = "";
            var e = Assert.Throws<COMException>(() =>
                proxy.AS_GetRecords("nada", -1, out _, 0, "", ref parameters, ref owner));
            Assert.Contains("no such table: nada", e.Message);
        }

        [Fact]
        public void WrongInputTypes()
        {
            using var proxy = Connect(server.Port);
            // AS_DataRequest casts outside its try, so the cast error reaches the caller unwrapped.
            Assert.Throws<InvalidCastException>(() => proxy.AS_DataRequest("x", "SELECT 1"));
            // The message starts with the exception type, then two spaces.
            Assert.StartsWith("System.InvalidCastException  ",
                Assert.Throws<COMException>(() => proxy.BuscarPathProgramaArreglo("P1", "", "", "", out _)).Message);
            Assert.Throws<COMException>(() => proxy.ProgramLogin(DBNull.Value, out _, out _));
        }

        [Fact]
        public void AfterTheServerRestartsEjecutarSqlReconnectsAndGenericDoesNot()
        {
            using var own = new StandIn();
            using var proxy = Connect(own.Port);
            // Restarting on the same Port ends the old session. The new process holds no login for
            // it.
            own.Dispose();
            own.Start();
            var e = Assert.Throws<COMException>(() => proxy.Generic(new object[] { "SELECT 1" }, out _));
            Assert.StartsWith("System.ServiceModel.", e.Message);
            Assert.EndsWith(Inactivity, e.Message);
            // The query succeeds only if the proxy reconnects and logs in again on the new
            // process.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(proxy, "SELECT 1"));
        }

        [Fact]
        public void LoginWithNoServerReturnsZeroWithTheError()
        {
            using var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", StandIn.FreePort());
            // With nothing listening on the port, login still returns 0. It puts 0 in dataOut and
            // a non-empty error text.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out object dataOut, out string error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }
    }
}
