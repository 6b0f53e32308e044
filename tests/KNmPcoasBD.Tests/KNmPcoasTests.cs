using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmPcoasBD.Tests
{
    /// <summary>The stand-in server, in this process on a free loopback port.</summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The port is found free by the constructor and reused by every Restart, so clients made
        /// before a restart still target the same address.
        /// </summary>
        public readonly int Port;
        ServiceHost host;

        public ServerFixture()
        {
            // Binding to port 0 lets the operating system pick a free loopback port, and the probe
            // is stopped so that DataService.Start can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            host = DataService.Start(Port);
        }

        /// <summary>Drops every session, so that each open channel is lost.</summary>
        public void Restart()
        {
            // Abort ends the host at once without closing its sessions, so every client channel
            // breaks and the new host's sessions have no logged-in user.
            host.Abort();
            host = DataService.Start(Port);
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    public class KNmPcoasTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public KNmPcoasTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each call gives a new client with its own channel, and so a new server session that has
        /// not logged in.
        /// </summary>
        KNmPcoas Connect()
        {
            KNmPcoas client = new KNmPcoas();
            client.Set_Appserver("localhost", server.Port.ToString());
            return client;
        }

        KNmPcoas LoggedIn()
        {
            KNmPcoas client = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            return client;
        }

        /// <summary>
        /// Reads the newest line of the shared call log under the same lock the server takes when
        /// it adds a line.
        /// </summary>
        static string LastCall()
        {
            lock (DataService.Calls) return DataService.Calls.Last();
        }

        [Fact]
        public void ProgramLogin_ReturnsTheDataOut_OrTheErrorForAnEmptyUser()
        {
            KNmPcoas client = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);

            // A fresh client is used so that the refused login does not run on the session that is
            // already logged in.
            Assert.Equal(1, Connect().ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("Login refused: no user given", error);
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyItem_AndAnArrayAsIs()
        {
            KNmPcoas client = LoggedIn();
            object dataOut;
            // DBNull.Value reaches the server as the array {""}, and Generic returns that array's
            // length of 1 and echoes its items.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            DateTime before = DateTime.Now;
            DateTime date = LoggedIn().BuscarFechaServidor();
            // One second of slack on each side allows for the round trip, and both sides read
            // DateTime.Now, so both dates are in local time.
            Assert.InRange(date, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidas_AsignaEmpresa_GenerarRMT_ReachTheServer()
        {
            KNmPcoas client = LoggedIn();
            client.ActualizarSalidas("NOM001");
            // Each log line is the operation name followed by each value as the server prints it,
            // with arrays shown as {a,b}; AsignaEmpresa logs only its first item, 420.
            Assert.Equal("ActualizarSalidas NOM001", LastCall());
            client.AsignaEmpresa(new object[] { "420" });
            Assert.Equal("AsignaEmpresa 420", LastCall());
            // GenerarRMT returns the number of items it was sent, 3 here.
            Assert.Equal(3, client.GenerarRMT(new object[] { "2026", 12, "RMT" }));
            Assert.Equal("GenerarRMT {2026,12,RMT}", LastCall());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesAPathForEachProgram()
        {
            object dataOut;
            LoggedIn().BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "p", "A", "ana", out dataOut);
            string folder = Directory.GetCurrentDirectory();
            // The server combines each name with the folder that was current when it started; the
            // fixture started it in this process, so the test's current folder matches.
            Assert.Equal(new object[] { Path.Combine(folder, "NOM001.exe"), Path.Combine(folder, "CON002.exe") }, (object[])dataOut);
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheDataOut_OrTheErrorForAnEmptyStatement()
        {
            KNmPcoas client = LoggedIn();
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "UPDATE T SET A = 1" }, (object[])dataOut);
            // An empty first item is refused with code 1 and a message.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No SQL statement given", error);
        }

        [Fact]
        public void AS_ApplyUpdates_ThenAS_GetRecords_ReturnTheAppliedData()
        {
            KNmPcoas client = LoggedIn();
            int errorCount, recsOut;
            object ownerData = "owner";
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Employees", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            // A single non-array parameter, 5, reaches the server as a one-item array, which gives
            // recsOut 1; afterwards the ref value comes back as "".
            object parameters = 5;
            object records = client.AS_GetRecords("Employees", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // Records are whatever the last AS_ApplyUpdates stored under the same provider name;
            // that store is static, so the data outlive the session and the test.
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])records);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void OtherAppServerCalls_ReturnWhatTheServerAnswers()
        {
            KNmPcoas client = LoggedIn();
            int errorCount;
            object ownerData = "owner";
            client.AS_ApplyUpdates("Companies", new byte[] { 9 }, 0, out errorCount, ref ownerData);
            // Provider names come back comma-joined from the static store, which other tests also
            // fill, so only membership is checked.
            Assert.Contains("Companies", ((string)client.AS_GetProviderNames()).Split(','));
            Assert.Equal("x,1", client.AS_DataRequest("Companies", new object[] { "x", 1 }));
            // The server joins the items it receives with commas, and for DBNull.Value that gives
            // the empty string.
            Assert.Equal("", client.AS_DataRequest("Companies", DBNull.Value));
            Assert.Equal("owner", client.AS_GetParams("Companies", ref ownerData));
            Assert.Equal("row", client.AS_RowRequest("Companies", "row", 1, ref ownerData));
            object parameters = "before";
            client.AS_Execute("Companies", "DELETE", ref parameters, ref ownerData);
            // The server replaces Params with the command text, and the client copies the ref
            // value back.
            Assert.Equal("DELETE", parameters);
        }

        [Fact]
        public void Faults_AndCallsBeforeSet_Appserver_BecomeCOMExceptions()
        {
            object dataOut;
            // The server faults a call from a session that has not logged in, and the client
            // rethrows it as a COMException that carries the fault message.
            COMException fault = Assert.Throws<COMException>(() => Connect().Generic(DBNull.Value, out dataOut));
            Assert.Equal("The session has not logged in: call ProgramLogin first", fault.Message);
            // Without Set_Appserver there is no channel, and the resulting NullReferenceException
            // surfaces as a COMException whose message starts with the exception type name.
            COMException early = Assert.Throws<COMException>(() => new KNmPcoas().BuscarFechaServidor());
            Assert.StartsWith("System.NullReferenceException", early.Message);
        }

        [Fact]
        public void LostChannel_RetriesAfterTheReplayedLogin_OrFailsAtOnce()
        {
            const string inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
            object dataOut, ownerData = null, parameters = "p";
            string error;
            int recsOut;

            KNmPcoas client = LoggedIn();
            server.Restart();
            // Params "p" is a single value, so recsOut 1 shows that the call was retried and
            // reached the new host.
            client.AS_GetRecords("None", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            // The line before the last is the login that the client replayed with the credentials
            // it stored, and the last line is the retried AS_GetRecords.
            Assert.Equal("ProgramLogin {ana,secret}", DataService.Calls[DataService.Calls.Count - 2]);

            // Under Mono the first call on a lost channel times out: a timed-out update or
            // statement is not sent again after the replayed login.
            int errorCount;
            KNmPcoas updater = LoggedIn(), executor = LoggedIn();
            server.Restart();
            // Counting the log lines now lets the later check see only what the two clients sent
            // after the restart.
            int calls = DataService.Calls.Count;
            Assert.EndsWith(inactivity, Assert.Throws<COMException>(() => updater.AS_ApplyUpdates("T", null, 0, out errorCount, ref ownerData)).Message);
            Assert.EndsWith(inactivity, Assert.Throws<COMException>(() => executor.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            // Only two login lines appear: each client replayed its login but did not send the
            // update or the statement again.
            Assert.Equal(new[] { "ProgramLogin {ana,secret}", "ProgramLogin {ana,secret}" }, DataService.Calls.Skip(calls));

            client = LoggedIn();
            server.Restart();
            // A lost channel on BuscarFechaServidor also fails with the inactivity message instead
            // of a result.
            COMException lost = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.EndsWith(inactivity, lost.Message);

            client = LoggedIn();
            server.Restart();
            // A ProgramLogin on a lost channel still returns 0, but with dataOut 0 and an error
            // that is not empty.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmPcoas client = LoggedIn();
            client.Dispose();
            // Once Dispose has closed the channel, any further call surfaces as a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
