using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using AppServerClient;
using Xunit;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Each test hosts the stand-in server on a free loopback port and talks to it through
    /// AppServerProxy, as a desktop caller does.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        private readonly string port;
        private ServiceHost host;
        private readonly AppServerProxy proxy = new AppServerProxy();

        public AppServerProxyTests()
        {
            AppServerService.Logins.Add("ana=secreto");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServerService.Open(port);
        }

        public void Dispose()
        {
            try
            {
                proxy.Dispose();
            }
            catch (Exception)
            {
            }
            host.Abort();
        }

        private void Login()
        {
            proxy.Set_Appserver("127.0.0.1", port);
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_AcceptsKnownPairAndRefusesWrongPassword()
        {
            proxy.Set_Appserver("127.0.0.1", port);
            object dataOut;
            string error;

            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);

            Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "wrong" }, out dataOut, out error));
            Assert.Equal("Wrong user or password", error);
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheProvidersWithRecords()
        {
            Login();
            int errorCount;
            object ownerData = null;
            proxy.AS_ApplyUpdates("Names1", new object[] { new object[] { 1 } }, -1, out errorCount, ref ownerData);
            proxy.AS_ApplyUpdates("Names2", new object[] { new object[] { 2 } }, -1, out errorCount, ref ownerData);

            object[] names = (object[])proxy.AS_GetProviderNames();

            Assert.Contains("Names1", names);
            Assert.Contains("Names2", names);
        }
    }
}
