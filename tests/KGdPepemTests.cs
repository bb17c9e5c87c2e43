using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGdPepemBD;
using Xunit;

namespace KGdPepemBD.Tests
{
    /// <summary>Hosts the stand-in application server on a free loopback port and keeps what it logs.</summary>
    public class Server : IDisposable
    {
        public readonly string Port;
        public readonly StringWriter Log = new StringWriter();
        readonly ServiceHost host;

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Console.SetOut(TextWriter.Synchronized(Log));
            host = AppServer.Service.Start(int.Parse(Port), "Empleados", "Nomina");
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public class KGdPepemTests : IClassFixture<Server>
    {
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
    }
}
