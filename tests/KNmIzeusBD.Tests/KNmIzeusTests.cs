using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppServer;
using KNmIzeusBD;
using Midas;
using Xunit;

namespace KNmIzeusBD.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on a free port and calls it as a client program does:
    /// new KNmIzeus(), Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmIzeusTests : IDisposable
    {
        readonly Listener server = new Listener();
        readonly KNmIzeus client = new KNmIzeus();
        object owner = "owner";

        public KNmIzeusTests()
        {
            server.Start(0);
            // Port is read only after Start(0), so the client gets the port the system chose.
            client.Set_Appserver("127.0.0.1", server.Port.ToString());
        }

        public void Dispose() => server.Stop();

        IAppServer Provider => client;

        void Login() => Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "admin123" }, out _, out _));

        object[] Sql(params object[] sqlAndValues)
        {
            Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out object rows, out string error));
            return (object[])rows;
        }

        /// <summary>
        /// Stop closes the client's connection and drops the database, and Start builds a new
        /// database from the script. The new connection's session is not logged in.
        /// </summary>
        void Restart()
        {
            int port = server.Port;
            server.Stop();
            server.Start(port);
        }

        [Fact]
        public void ProgramLoginReturnsTheUsersData()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "admin123" }, out object user, out string error));
            // The user's data is the usuario and tipo columns of the row that matched the name and
            // password.
            Assert.Equal(new object[] { "admin", "A" }, (object[])user);
        }

        [Fact]
        public void AsignaEmpresaChoosesAKnownCompany()
        {
            Login();
            // There is no assert; the test passes if no COMException is thrown for a company that
            // exists.
            client.AsignaEmpresa(new object[] { "02" });
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            Login();
            // The server and the client read the same clock here, so one minute either side covers
            // the round trip.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQLReturnsRows()
        {
            Login();
            Assert.Equal(new object[] { "Luis Pérez" }, (object[])Sql("select nombre from clientes where codigo = @p1", 2).Single());
        }

        [Fact]
        public void GenericReturnsAResultForEachCommand()
        {
            Login();
            Assert.Equal(0, client.Generic(new object[] { "select count(*) from clientes", "select nombre from empresas where codigo = '01'" }, out object results));
            // count(*) comes back as 3L because SQLite integers are read as Int64.
            Assert.Equal(new object[] { 3L, "Empresa principal" }, (object[])results);
        }

        [Fact]
        public void GenerarRMTRunsTheCommands()
        {
            Login();
            // GenerarRMT returns the number of commands it ran, and it runs all of them in one
            // transaction.
            Assert.Equal(2, client.GenerarRMT(new object[] { "insert into salidas values ('A', 'x')", "insert into salidas values ('B', 'y')" }));
            // A count of 2L shows that both inserts were committed.
            Assert.Equal(2L, ((object[])Sql("select count(*) from salidas").Single())[0]);
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            Login();
            client.ActualizarSalidas("NOM");
            // Single also proves that exactly one exit row was written.
            Assert.Equal("NOM", ((object[])Sql("select programa from salidas").Single())[0]);
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsEachPath()
        {
            Login();
            client.BuscarPathProgramaArreglo(new object[] { "CON", "NOM" }, "", "A", "admin", out object paths);
            // The paths come back in the order of the codes given.
            Assert.Equal(new object[] { "programas/contabilidad.exe", "programas/nomina.exe" }, (object[])paths);
        }

        [Fact]
        public void AS_GetProviderNamesAndAS_GetParamsDescribeTheProviders()
        {
            Login();
            // The provider names come back as one comma-separated string, hence the Split.
            Assert.Contains("clientes", ((string)Provider.AS_GetProviderNames()).Split(','));
            // The columns come in table order. codigo is first, which is the column AS_RowRequest
            // uses as the key.
            Assert.Equal(new object[] { "codigo", "nombre", "ciudad" }, (object[])Provider.AS_GetParams("clientes", ref owner));
            Assert.Equal("owner", owner);
        }

        [Fact]
        public void AS_GetRecordsRunsTheCommandWithItsParams()
        {
            Login();
            object parameters = new object[] { 1 };
            // For example, codigo > 1 ordered by codigo gives 2 first, and Count 1 stops after
            // that row, so RecsOut is 1 and the only row holds "Luis Pérez".
            var rows = (object[])Provider.AS_GetRecords("clientes", 1, out int count, 0, "select nombre from clientes where codigo > @p1 order by codigo", ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { "Luis Pérez" }, (object[])rows.Single());
        }

        [Fact]
        public void AS_ApplyUpdatesInsertsTheDeltaAndReturnsTheFailedRows()
        {
            Login();
            var duplicate = new object[] { 1, "Otra", "Tunja" };
            var failed = Provider.AS_ApplyUpdates("clientes", new object[] { new object[] { 4, "Eva Díaz", "Pasto" }, duplicate }, 0, out int errors, ref owner);
            Assert.Equal(1, errors);
            // Comparing through Convert.ToString makes the numeric type of codigo after the round
            // trip not matter.
            Assert.Equal(new object[] { 1L, "Otra", "Tunja" }.Select(Convert.ToString), ((object[])((object[])failed).Single()).Select(Convert.ToString));
            Assert.Equal("Eva Díaz", ((object[])Sql("select nombre from clientes where codigo = 4").Single())[0]);
        }

        [Fact]
        public void AS_ExecuteRunsTheCommand()
        {
            Login();
            object parameters = new object[] { "Tunja", 1 };
            // "Tunja" binds to @p1 and 1 binds to @p2, in array order.
            Provider.AS_Execute("clientes", "update clientes set ciudad = @p1 where codigo = @p2", ref parameters, ref owner);
            Assert.Equal("Tunja", ((object[])Sql("select ciudad from clientes where codigo = 1").Single())[0]);
        }

        [Fact]
        public void AS_RowRequestReturnsTheRowOfTheKey()
        {
            Login();
            // A Row that is not an array is used itself as the value of the first column, codigo.
            Assert.Equal(new object[] { 3L, "Marta Ruiz", "Cali" }, (object[])Provider.AS_RowRequest("clientes", 3, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequestReturnsTheData()
        {
            Login();
            // AS_DataRequest hands the data back unchanged.
            Assert.Equal(new object[] { "a", 1 }, (object[])Provider.AS_DataRequest("clientes", new object[] { "a", 1 }));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            client.Dispose();
            // Once the channel is closed, the client turns the ObjectDisposedException into a
            // COMException that carries its type name.
            var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("System.ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void LoginRules()
        {
            // A wrong password is not an exception: the status is 1 and error holds the server's
            // message.
            Assert.Equal(1, client.ProgramLogin(new object[] { "admin", "mala" }, out _, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
            // A string in place of object[] for pDataIN fails in the client with a COMException.
            Assert.Throws<COMException>(() => client.ProgramLogin("admin", out _, out _));

            // Binding port 0 and stopping at once yields a port that nothing listens on.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var unreachable = new KNmIzeus();
            unreachable.Set_Appserver("127.0.0.1", port.ToString());
            // Against no server, ProgramLogin still returns 0. The failure shows only in dataOut
            // being 0 and in error, which names the address ServiceWrapper built.
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { "u", "p" }, out object dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("net.tcp://127.0.0.1:" + port + "/IKNmIzeusWCF", error);
        }

        [Fact]
        public void ServerFaultsReachTheCaller()
        {
            // The server's fault text becomes the COMException message unchanged.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            Login();
            object parameters = null;
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => Provider.AS_Execute("clientes", "selec", ref parameters, ref owner)).Message);
            Assert.Equal("Empresa no existe", Assert.Throws<COMException>(() => client.AsignaEmpresa(new object[] { "99" })).Message);
            // EjecutarSQL catches the SQLite error on the server, so it returns 1 with the message
            // instead of faulting.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "selec" }, out object rows, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ArgumentRules()
        {
            Login();
            // DBNull.Value as pDataIN reaches the server as a single empty string, and Generic
            // answers "" for an empty command.
            client.Generic(DBNull.Value, out object results);
            Assert.Equal(new object[] { "" }, (object[])results);
            Assert.Equal(new object[] { "" }, (object[])Provider.AS_DataRequest("clientes", DBNull.Value));

            object parameters = DBNull.Value;
            // With null CommandText the server reads the whole table, 3 rows, and the ref
            // parameters comes back as "" rather than DBNull.Value.
            Assert.Equal(3, ((object[])Provider.AS_GetRecords("clientes", -1, out int count, 0, null, ref parameters, ref owner)).Length);
            Assert.Equal("", parameters);
            // A single value that is not an array is bound as @p1.
            parameters = 2;
            var row = ((object[])Provider.AS_GetRecords("clientes", -1, out count, 0, "select nombre from clientes where codigo = @p1", ref parameters, ref owner)).Single();
            Assert.Equal(new object[] { "Luis Pérez" }, (object[])row);

            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => client.GenerarRMT("insert into salidas values ('A', 'x')")).Message);
            // When no row fails the server returns null, and the client hands that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Provider.AS_ApplyUpdates("clientes", new object[] { new object[] { 5, "Eva", "Pasto" } }, 0, out int errors, ref owner));
        }

        [Fact]
        public void AS_GetRecordsRetriesOnceButEjecutarSQLAndAS_ApplyUpdatesAreNotSentTwice()
        {
            Login();
            // Restart closes the client's connection, yet AS_GetRecords still returns the 3 rows.
            Restart();
            object parameters = DBNull.Value;
            Provider.AS_GetRecords("clientes", -1, out int count, 0, "", ref parameters, ref owner);
            Assert.Equal(3, count);
            // Each write runs on the server, then its reply is too large for the client.
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "insert into salidas values ('A', 'x') returning hex(zeroblob(40000))" }, out _, out _));
            // B is inserted. C has three values for the two columns of salidas, so its insert
            // fails and the server returns the row, with its 70000 characters, as failed.
            Assert.Throws<COMException>(() => Provider.AS_ApplyUpdates("salidas", new object[] { new object[] { "B", "y" }, new object[] { "C", "z", new string('z', 70000) } }, 0, out _, ref owner));
            // A and B appear once each and C not at all.
            Assert.Equal(new object[] { "A", "B" }, Sql("select programa from salidas").Select(row => ((object[])row)[0]));
        }

        [Fact]
        public void GenericBuscarFechaServidorAndAS_ExecuteDoNotRetry()
        {
            Login();
            Restart();
            // After the restart each of these three calls throws instead of succeeding.
            Assert.Throws<COMException>(() => client.Generic(new object[] { "select 1" }, out _));
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            object parameters = DBNull.Value;
            Assert.Throws<COMException>(() => Provider.AS_Execute("clientes", "delete from salidas", ref parameters, ref owner));
            client.Dispose();
        }
    }
}
