using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerStandIn;
using Xunit;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Drives AppServerProxy through its COM interfaces against the stand-in's service, hosted here.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Expected after the exception type name in the message of a call that failed on a broken
        /// channel and was not retried.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int port;
        ServiceHost host;
        readonly AppServerProxy server = new AppServerProxy();
        readonly IAppServerProxy proxy;
        readonly Midas.IAppServer midas;
        object owner, data;
        string error;
        int count;

        public AppServerProxyTests()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped at once so the service
            // host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Set on every construction because ABrokenChannelIsRebuiltWithTheLastLogin changes
            // this static entry.
            StandInService.Users["demo"] = "secret";
            host = StandInService.Listen(port);
            // Both fields refer to the one server object, cast to its two interfaces.
            proxy = server;
            midas = server;
            proxy.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort ends the host at once instead of waiting for open sessions to close.
            host.Abort();
        }

        int LogIn(string password = "secret")
        {
            return proxy.ProgramLogin(new object[] { "demo", password }, out data, out error);
        }

        /// <summary>
        /// A new channel with a new login, as a caller does after a reported failure.
        /// </summary>
        void Reconnect()
        {
            proxy.Set_Appserver("localhost", port.ToString());
            LogIn();
        }

        /// <summary>
        /// A new host on the same port leaves the proxy's channel broken; Mono reports the next call
        /// on it as a TimeoutException.
        /// </summary>
        void RestartHost()
        {
            host.Close();
            host = StandInService.Listen(port);
        }

        object GetRecords(string provider)
        {
            object parameters = DBNull.Value;
            return midas.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref owner);
        }

        [Fact]
        public void ProgramLoginAnswersWithTheUserOrTheServersText()
        {
            Assert.Equal(1, LogIn("wrong"));
            Assert.Equal("Wrong user or password: demo", error);
            Assert.Equal(0, LogIn());
            Assert.Equal(new object[] { "demo" }, data);
        }

        [Fact]
        public void ProviderCallsReachTheProvidersData()
        {
            LogIn();
            byte[] packet = { 1, 2, 3 };
            midas.AS_ApplyUpdates("Customers", packet, 0, out count, ref owner);
            object parameters = new object[] { "p" };
            Assert.Equal(packet, midas.AS_GetRecords("Customers", 5, out count, 0, "select", ref parameters, ref owner));
            Assert.Equal(5, count);
            Assert.Contains("Customers", ((string)midas.AS_GetProviderNames()).Split(','));
            // AS_Execute stores Params on the provider and AS_GetParams returns them, so 42 comes
            // back.
            parameters = "42";
            midas.AS_Execute("Customers", "update", ref parameters, ref owner);
            Assert.Equal("42", midas.AS_GetParams("Customers", ref owner));
            Assert.Equal("row", midas.AS_RowRequest("Customers", "row", 0, ref owner));
            Assert.Equal(2, midas.AS_DataRequest("Customers", new object[] { "a", "b" }));
        }

        [Fact]
        public void ProgramCallsForwardTheirArrays()
        {
            LogIn();
            // Generic echoes the array and returns its length, 2.
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, data);
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("NOM01");
            proxy.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "-u demo", "A", "demo", out data);
            Assert.Equal(new object[] { "NOM01.exe -u demo", "NOM02.exe -u demo" }, data);
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
            proxy.AsignaEmpresa(new object[] { "ACME" });
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Equal(new object[] { "select 1" }, data);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            LogIn();
            server.Dispose();
            // Once disposed, the call fails and the message begins with the name of the exception
            // type.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ComVariantsAreTurnedIntoTheContractsShapes()
        {
            LogIn();
            object parameters = DBNull.Value;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Orders", new byte[] { 9 }, 0, out count, ref owner));
            Assert.Equal(new byte[] { 9 }, midas.AS_GetRecords("Orders", -1, out count, 0, null, ref parameters, ref owner));
            // Params sent as DBNull.Value come back as an empty string.
            Assert.Equal("", parameters);
            Assert.Equal(1, midas.AS_DataRequest("Orders", DBNull.Value));
            Assert.Equal(1, proxy.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void AServerFaultBecomesACOMExceptionWithItsText()
        {
            LogIn();
            Assert.Equal("Unknown provider: Nobody", Assert.Throws<COMException>(() => GetRecords("Nobody")).Message);
        }

        [Fact]
        public void ABrokenChannelIsRebuiltWithTheLastLogin()
        {
            LogIn();
            midas.AS_ApplyUpdates("Stock", new byte[] { 7 }, 0, out count, ref owner);
            RestartHost();
            // This read succeeds, so the proxy has rebuilt its channel and logged in again as demo
            // with the password used before.
            Assert.Equal(new byte[] { 7 }, GetRecords("Stock"));
            StandInService.Users["demo"] = "changed";
            RestartHost();
            // After the password change, the login made for the rebuild fails and its text is what
            // is thrown.
            Assert.Equal("Wrong user or password: demo", Assert.Throws<COMException>(() => GetRecords("Stock")).Message);
        }

        /// <summary>
        /// The update and the SQL statement may already have run on the server when the call times
        /// out, so they are not sent again.
        /// </summary>
        [Fact]
        public void UpdatesGenericAndExecuteReportABrokenChannelWithoutReconnecting()
        {
            LogIn();
            RestartHost();
            // Generic is not retried, so the failure is reported and the channel stays broken
            // until Reconnect.
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out data)).Message);
            Reconnect();
            midas.AS_ApplyUpdates("Stock", new byte[] { 7 }, 0, out count, ref owner);
            RestartHost();
            object parameters = "1";
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => midas.AS_Execute("Stock", "update", ref parameters, ref owner)).Message);
            Reconnect();
            RestartHost();
            // This packet of 8 is not resent, so after reconnecting the stored packet is still 7.
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => midas.AS_ApplyUpdates("Stock", new byte[] { 8 }, 0, out count, ref owner)).Message);
            Reconnect();
            Assert.Equal(new byte[] { 7 }, GetRecords("Stock"));
            RestartHost();
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "update" }, out data, out error)).Message);
        }
    }
}
