using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KGdPepemBD.Tests
{
    /// <summary>Hosts the stand-in application server on a free loopback port and keeps what it logs.</summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Kept as a string because Set_Appserver takes the port as text.
        /// </summary>
        public readonly string Port;
        public readonly StringWriter Log = new StringWriter();
        readonly ServiceHost host;

        public Server()
        {
            Port = FreePort();
            Console.SetOut(TextWriter.Synchronized(Log));
            host = AppServer.Service.Start(typeof(AppServer.Service), int.Parse(Port), "Empleados", "Nomina");
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port, which is read back and then released
        /// so the host can bind it.
        /// </summary>
        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>Answers a login only after the client's send timeout has passed.</summary>
    public class StalledLogin : AppServer.Service, ServiceReference.IAppServerWcf
    {
        /// <summary>
        /// Re-implementing the interface member explicitly makes WCF dispatch ProgramLogin here,
        /// because the base method is not virtual. After the sleep it hands off to the base login,
        /// so the session still ends up logged in.
        /// </summary>
        int ServiceReference.IAppServerWcf.ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            // Sleeps for the default NetTcpBinding SendTimeout, which is one minute, plus 5
            // seconds. A client built on that binding's defaults therefore gives up before the
            // answer arrives.
            System.Threading.Thread.Sleep(new NetTcpBinding().SendTimeout + TimeSpan.FromSeconds(5));
            return ProgramLogin(pDataIN, out pDataOUT, out pStError);
        }
    }

    public class KGdPepemTests : IClassFixture<Server>
    {
        /// <summary>
        /// The expected ending of the COMException message when a call lands on a session that has
        /// not logged in and is not retried.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly Server server;

        public KGdPepemTests(Server server)
        {
            this.server = server;
        }

        KGdPepem Connect()
        {
            var pepem = new KGdPepem();
            pepem.Set_Appserver("localhost", server.Port);
            return pepem;
        }

        KGdPepem LoggedIn()
        {
            var pepem = Connect();
            object user;
            string error;
            // Asserting here makes a failed login fail the calling test at setup, not at some
            // later call.
            Assert.Equal(0, pepem.ProgramLogin(new object[] { "ana", "secreto" }, out user, out error));
            return pepem;
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheRefusal()
        {
            var pepem = Connect();
            object output;
            string error;
            Assert.Equal(0, pepem.ProgramLogin(new object[] { "ana", "secreto" }, out output, out error));
            Assert.Equal(new object[] { "ana" }, output);

            Assert.Equal(1, Connect().ProgramLogin(new object[] { "", "secreto" }, out output, out error));
            Assert.Equal("User is missing", error);
            Assert.Empty((object[])output);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServerClock()
        {
            // The ±30 second window allows for the round trip and any small drift between the two
            // clock readings.
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddSeconds(-30), DateTime.Now.AddSeconds(30));
        }

        [Fact]
        public void EjecutarSQLReturnsTheServerOutputResultAndError()
        {
            object output;
            string error;
            Assert.Equal(0, LoggedIn().EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = :COD", "7" }, out output, out error));
            Assert.Equal(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = :COD", "7" }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProcesarAndProgresoRoundTrip()
        {
            var pepem = LoggedIn();
            object output;
            string error;
            Assert.Equal(0, pepem.Procesar(new object[] { "LIQUIDAR", "01" }, out output, out error));
            Assert.Equal(new object[] { "LIQUIDAR", "01" }, output);
            Assert.Equal("", error);
            Assert.Equal(0, pepem.Progreso(new object[] { "LIQUIDAR" }, out output, out error));
            Assert.Equal(new object[] { "LIQUIDAR" }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void GenericSendsDBNullAsAnEmptyString()
        {
            object output;
            Assert.Equal(0, LoggedIn().Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
        }

        [Fact]
        public void CompanyAndProgramCallsReachTheServer()
        {
            var pepem = LoggedIn();
            pepem.AsignaEmpresa(new object[] { "EMP-41" });
            pepem.ActualizarSalidas("NOM041");
            object paths;
            pepem.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "P", "A", "ana", out paths);
            Assert.Equal(new object[] { "NOM001", "NOM002" }, paths);
            Assert.Equal(3, pepem.GenerarRMT(new object[] { "01", "2026", "12" }));
            // Each log line is the operation name followed by its arguments, separated by spaces,
            // with arrays in braces.
            Assert.Contains("AsignaEmpresa {EMP-41}", server.Log.ToString());
            Assert.Contains("ActualizarSalidas NOM041", server.Log.ToString());
        }

        [Fact]
        public void ProviderCallsReachTheProviderAndReturnItsAnswer()
        {
            Midas.IAppServer provider = LoggedIn();
            Assert.Equal(new object[] { "Empleados", "Nomina" }, provider.AS_GetProviderNames());
            object ownerData = "owner", parameters = new object[] { "7", "8" };
            Assert.Equal("owner", provider.AS_GetParams("Nomina", ref ownerData));
            int count;
            Assert.Equal(new object[] { "SELECT", "7", "8" }, provider.AS_GetRecords("Nomina", -1, out count, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(2, count);
            Assert.Equal(new object[] { "next" }, provider.AS_DataRequest("Nomina", new object[] { "next" }));
            Assert.Equal(new object[] { "7" }, provider.AS_RowRequest("Nomina", new object[] { "7" }, 1, ref ownerData));
            Assert.Equal(new object[] { "7", "NUEVO" }, provider.AS_ApplyUpdates("Nomina", new object[] { "7", "NUEVO" }, 0, out count, ref ownerData));
            Assert.Equal(0, count);
            parameters = new object[] { "42" };
            provider.AS_Execute("Nomina", "UPDATE EMPLEADOS", ref parameters, ref ownerData);
            Assert.Contains("AS_Execute Nomina UPDATE EMPLEADOS {42} owner", server.Log.ToString());
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var pepem = LoggedIn();
            pepem.Dispose();
            Assert.Throws<COMException>(() => pepem.BuscarFechaServidor());
        }

        [Fact]
        public void AS_GetRecordsWrapsParamsAndClearsThem()
        {
            var pepem = LoggedIn();
            object parameters = DBNull.Value, ownerData = "owner";
            int count;
            // With DBNull parameters and a null command text, the echoed {CommandText} plus Params
            // is {"", ""}. Both values arrive as empty strings, and the DBNull is wrapped into a
            // one-element array. Afterwards the ref parameter holds "" rather than what was sent.
            Assert.Equal(new object[] { "", "" }, pepem.AS_GetRecords("Nomina", -1, out count, 0, null, ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            parameters = 5;
            // A scalar 5 is wrapped into {5}, which gives {"Q", 5}, and parameters is reset to ""
            // again.
            Assert.Equal(new object[] { "Q", 5 }, pepem.AS_GetRecords("Nomina", -1, out count, 0, "Q", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void DataRequestSendsDBNullAndApplyUpdatesReturnsDBNullForNull()
        {
            var pepem = LoggedIn();
            Assert.Equal(new object[] { "" }, pepem.AS_DataRequest("Nomina", DBNull.Value));
            object ownerData = "owner";
            int errors;
            Assert.Equal(DBNull.Value, pepem.AS_ApplyUpdates("Nomina", null, 0, out errors, ref ownerData));
        }

        [Fact]
        public void ServerFaultBecomesCOMExceptionWithItsText()
        {
            object ownerData = "owner";
            var error = Assert.Throws<COMException>(() => LoggedIn().AS_GetParams("Contabilidad", ref ownerData));
            Assert.Contains("Provider Contabilidad not found", error.Message);
        }

        [Fact]
        public void ProviderCallReconnectsByReplayingTheLogin()
        {
            var pepem = LoggedIn();
            // Moves the client to a new session that has not logged in. The provider query below
            // still succeeds, so the client replayed its earlier login.
            pepem.Set_Appserver("localhost", server.Port);
            Assert.Equal(new object[] { "Empleados", "Nomina" }, pepem.AS_GetProviderNames());

            object output;
            string error;
            pepem.Set_Appserver("localhost", server.Port);
            // After a refused login, the replay repeats that refused login, and its error text
            // becomes the COMException message.
            Assert.Equal(1, pepem.ProgramLogin(new object[] { "" }, out output, out error));
            Assert.Equal("User is missing", Assert.Throws<COMException>(() => pepem.AS_GetProviderNames()).Message);

            // A replayed login that times out fails the call instead of retrying on a session that has none.
            string stalledPort = Server.FreePort();
            var stalled = AppServer.Service.Start(typeof(StalledLogin), int.Parse(stalledPort), "Empleados", "Nomina");
            pepem = LoggedIn();
            pepem.Set_Appserver("localhost", stalledPort);
            Assert.Throws<COMException>(() => pepem.AS_GetProviderNames());
            stalled.Abort();
        }

        [Fact]
        public void LostSessionIsNotRetriedOutsideProviderQueries()
        {
            var pepem = LoggedIn();
            pepem.Set_Appserver("localhost", server.Port);
            object parameters = new object[] { "1" }, ownerData = "owner";
            // AS_Execute is not a provider query, so the session that has not logged in raises
            // COMException without a replayed login.
            Assert.Throws<COMException>(() => pepem.AS_Execute("Nomina", "UPDATE EMPLEADOS", ref parameters, ref ownerData));
            object output;
            // Generic is not retried either, and its message ends with the inactivity text.
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => pepem.Generic(DBNull.Value, out output)).Message);
        }
    }
}
