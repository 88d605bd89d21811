using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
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
            // Logins is a HashSet, so adding the same pair again for each test changes nothing.
            AppServerService.Logins.Add("ana=secreto");
            // Port 0 lets the operating system choose a free loopback port; the number is read and
            // the listener stopped so the service host can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServerService.Open(port);
        }

        public void Dispose()
        {
            proxy.Dispose();
            // Abort drops the host and its sessions at once instead of closing them gracefully.
            host.Abort();
        }

        private object Login()
        {
            proxy.Set_Appserver("127.0.0.1", port);
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return dataOut;
        }

        [Fact]
        public void ProgramLogin_AcceptsKnownPairAndRefusesWrongPassword()
        {
            Assert.Equal("ana", ((object[])Login())[0]);

            object dataOut;
            string error;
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

        [Fact]
        public void AS_ApplyUpdates_StoresRecordsThatAS_GetRecordsReturns()
        {
            Login();
            int errorCount;
            object ownerData = null;
            object[] delta = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };

            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("Records", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            object parameters = new object[] { "a", "b" };
            object records = proxy.AS_GetRecords("Records", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(delta, (object[])records);
        }

        [Fact]
        public void AS_Execute_KeepsParamsThatAS_GetParamsReturns()
        {
            Login();
            object parameters = new object[] { "id", 7 };
            object ownerData = null;

            proxy.AS_Execute("Params", "update", ref parameters, ref ownerData);

            Assert.Equal(new object[] { "id", 7 }, proxy.AS_GetParams("Params", ref ownerData));
        }

        [Fact]
        public void AS_RowRequestAndAS_DataRequest_ReturnTheServersAnswer()
        {
            Login();
            object ownerData = null;

            Assert.Equal(new object[] { 1, "Ana" }, proxy.AS_RowRequest("Rows", new object[] { 1, "Ana" }, 0, ref ownerData));
            Assert.Equal(new object[] { "x", 2 }, proxy.AS_DataRequest("Rows", new object[] { "x", 2 }));
        }

        [Fact]
        public void Generic_ReturnsOutputAndCount()
        {
            Login();
            object dataOut;

            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            Login();
            DateTime before = DateTime.Now;

            // Server and test run on one clock, so the server time must fall between the two local
            // readings.
            Assert.InRange(proxy.BuscarFechaServidor(), before, DateTime.Now);
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramsExit()
        {
            Login();

            proxy.ActualizarSalidas("PRG01");

            // The entry is the session's user, a space and the program code.
            Assert.Contains("ana PRG01", AppServerService.Exits);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesAPathPerProgramUnderTheCompany()
        {
            Login();
            object paths;

            // AsignaEmpresa keeps only the first element as the company, on this session, so it
            // must follow the login and precede the path lookup.
            proxy.AsignaEmpresa(new object[] { "EMP1", "x" });
            proxy.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "U", "ana", out paths);

            Assert.Equal(new object[] { "EMP1/PRG01", "EMP1/PRG02" }, paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheCount()
        {
            Login();

            Assert.Equal(3, proxy.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsStatementAndValuesOrTheError()
        {
            Login();
            object dataOut;
            string error;

            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select @p", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "select @p", 5 }, dataOut);

            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "", 5 }, out dataOut, out error));
            Assert.Equal("Empty SQL statement", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();

            // The fixture's Dispose later disposes this proxy a second time.
            proxy.Dispose();

            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }

        [Fact]
        public void DbNullAndSingleValues_AreSentAsArrays()
        {
            Login();
            int recsOut;
            object ownerData = null;
            object dataOut;

            object parameters = DBNull.Value;
            proxy.AS_GetRecords("Normalize", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, proxy.AS_GetParams("Normalize", ref ownerData));

            parameters = 9;
            proxy.AS_GetRecords("Normalize", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { 9 }, proxy.AS_GetParams("Normalize", ref ownerData));

            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("Normalize", DBNull.Value));
            // Generic answers with the input length, so 1 shows DBNull arrived as one element.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        private void Restart()
        {
            host.Abort();
            host = AppServerService.Open(port);
        }

        /// <summary>Shortens the timeout of the proxy's current channel.</summary>
        private void TimeOutAfterOneSecond()
        {
            // The private field com is read by reflection, so renaming it breaks this helper, and
            // its value must be castable to IContextChannel.
            object channel = typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void LostConnection_ReconnectsAndReplaysTheLogin()
        {
            Login();
            int recsOut;
            int errorCount;
            object parameters = DBNull.Value;
            object ownerData = null;
            object dataOut;
            string error;

            Restart();
            // This only succeeds if the proxy logs in again by itself; the new, empty provider
            // gives recsOut 0.
            proxy.AS_GetRecords("Reconnect", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(0, recsOut);

            // The server may have applied a write whose reply came after the timeout, so it is not
            // sent again; the next call goes over the rebuilt channel.
            AppServerService.Delay = TimeSpan.FromSeconds(2);
            try
            {
                TimeOutAfterOneSecond();
                Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("Timeout", new object[] { new object[] { 1 } }, -1, out errorCount, ref ownerData));
                // After the failed call the proxy works over a new channel, whose timeout has to
                // be shortened again.
                TimeOutAfterOneSecond();
                Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "update t", 1 }, out dataOut, out error));
            }
            finally
            {
                // Delay is static, so it is reset even when an assertion fails; otherwise later
                // tests would wait two seconds on every write.
                AppServerService.Delay = TimeSpan.Zero;
            }
            proxy.AS_GetRecords("Timeout", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            // One record shows the timed-out write reached the server once and was not repeated.
            Assert.Equal(1, recsOut);
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1", 1 }, out dataOut, out error));

            // Without the pair, the login replayed after the next restart is refused, and its
            // error text is expected as the exception's message.
            AppServerService.Logins.Remove("ana=secreto");
            try
            {
                Restart();
                COMException refused = Assert.Throws<COMException>(() => proxy.AS_GetRecords("Reconnect", -1, out recsOut, 0, "", ref parameters, ref ownerData));
                Assert.Equal("Wrong user or password", refused.Message);
            }
            finally
            {
                AppServerService.Logins.Add("ana=secreto");
            }
        }

        [Fact]
        public void Faults_BecomeCOMExceptions()
        {
            // No server address has been set yet, so even this call must fail as a COMException.
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());

            proxy.Set_Appserver("127.0.0.1", port);
            COMException noLogin = Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal("No user has logged in on this session", noLogin.Message);
        }
    }
}
