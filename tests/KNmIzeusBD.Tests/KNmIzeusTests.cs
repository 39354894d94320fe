using System.Net;
using System.Net.Sockets;
using KNmIzeusBD;
using Xunit;

namespace KNmIzeusBD.Tests
{
    public class KNmIzeusTests
    {
        [Fact]
        public void LoginWithoutServerReturnsZeroAndTheCommunicationError()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var client = new KNmIzeus();
            client.Set_Appserver("127.0.0.1", port.ToString());
            int result = client.ProgramLogin(new object[] { "u", "p" }, out object dataOut, out string error);

            Assert.Equal(0, result);
            Assert.Equal(0, dataOut);
            Assert.Contains("net.tcp://127.0.0.1:" + port + "/IKNmIzeusWCF", error);
        }
    }
}
