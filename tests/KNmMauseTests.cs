using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServer;
using KNmMauseBD;
using Xunit;

public class KNmMauseTests : IDisposable
{
    private readonly int port;
    private readonly AppServerHost host;
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter serviceLog = new StringWriter();

    public KNmMauseTests()
    {
        // Binding to port 0 lets the system choose a free port, and the listener is stopped right
        // away so that AppServerHost can bind the same port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = new AppServerHost(port);
        // The service runs in this process, so from here on its per-call Console.WriteLine lines
        // go into serviceLog.
        Console.SetOut(serviceLog);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        host.Dispose();
    }

    /// <summary>
    /// Returns the client even when the login is refused, so tests can use a client whose session
    /// has no user; the caller must dispose it.
    /// </summary>
    private KNmMause Connect(string user, out int login, out object dataOut, out string error)
    {
        KNmMause server = new KNmMause();
        server.Set_Appserver("localhost", port.ToString());
        login = server.ProgramLogin(new object[] { user }, out dataOut, out error);
        return server;
    }

    private KNmMause Connect()
    {
        int login;
        object dataOut;
        string error;
        return Connect("ana", out login, out dataOut, out error);
    }

    private static void Apply(KNmMause server, string provider, params object[] records)
    {
        int errorCount;
        object ownerData = null;
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, records, 0, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
    }

    // Gives the channel a 300 ms timeout and holds the service's console for a second, so the call times out.
    private static COMException TimesOut(KNmMause server, Action call)
    {
        ((IContextChannel)typeof(KNmMause).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(300);
        // The event makes sure the stall task holds the Console.Out lock before the call starts,
        // so the service blocks on its first log line and the 300 ms timeout expires.
        ManualResetEvent held = new ManualResetEvent(false);
        Task stall = Task.Run(() => { lock (Console.Out) { held.Set(); Thread.Sleep(1000); } });
        held.WaitOne();
        COMException e = Assert.Throws<COMException>(call);
        // Waits until the lock is released, so later log writes and later tests are not blocked.
        stall.Wait();
        return e;
    }

    [Fact]
    public void ConnectAndLogin()
    {
        int login;
        object dataOut;
        string error;
        using (Connect("ana", out login, out dataOut, out error))
        {
            Assert.Equal(0, login);
            Assert.Equal(new object[] { "ana" }, dataOut);
        }
        // An empty user name is refused with a nonzero code and an error text.
        using (Connect("", out login, out dataOut, out error))
        {
            Assert.NotEqual(0, login);
            Assert.Contains("Login refused", error);
        }
        using (KNmMause server = new KNmMause())
        {
            server.Set_Appserver("localhost", port.ToString());
            // The call times out during ProgramLogin itself, before any session has a user.
            TimesOut(server, () => server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }
    }

    [Fact]
    public void ReadProviderData()
    {
        using (KNmMause server = Connect())
        {
            Apply(server, "Read", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // Records come back in insertion order, and Count -1 returns all of them, so RecsOut
            // is 2.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } },
                server.AS_GetRecords("Read", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // AS_GetProviderNames returns a single comma-joined string, so the test only checks
            // that the name is contained in it.
            Assert.Contains("Read", (string)server.AS_GetProviderNames());
            Assert.Equal(new object[] { "q" }, server.AS_DataRequest("Read", new object[] { "q" }));
            Assert.Equal(new object[] { 3 }, server.AS_RowRequest("Read", new object[] { 3 }, 1, ref ownerData));
            ownerData = new object[] { "owner" };
            // AS_GetParams returns the OwnerData it was given.
            Assert.Equal(new object[] { "owner" }, server.AS_GetParams("Read", ref ownerData));
        }
    }

    [Fact]
    public void WriteProviderData()
    {
        using (KNmMause server = Connect())
        {
            Apply(server, "Write", new object[] { 1 });
            object parameters = 7, ownerData = null;
            server.AS_Execute("Write", "DELETE", ref parameters, ref ownerData);
            // The only visible effect of AS_Execute is the service log line; Params shows as 7
            // without quotes because it is not a string.
            Assert.Contains("AS_Execute(\"Write\", \"DELETE\", 7", serviceLog.ToString());
            int errorCount;
            Assert.Contains("El tiempo de inactividad", TimesOut(server, () => server.AS_ApplyUpdates("Write", new object[] { 2 }, 0, out errorCount, ref ownerData)).Message);
        }
    }

    [Fact]
    public void UtilityCalls()
    {
        using (KNmMause server = Connect())
        {
            object dataOut;
            string error;
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            // Client and service run on the same machine, so the server time must fall within a
            // minute of the local time.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            server.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "/opt", "A", "ana", out dataOut);
            // Each path is pStParams + "/" + program, giving /opt/nomina and /opt/personal.
            Assert.Equal(new object[] { "/opt/nomina", "/opt/personal" }, dataOut);
            // GenerarRMT sums the string lengths of the items: 2 + 1 = 3.
            Assert.Equal(3, server.GenerarRMT(new object[] { "ab", "c" }));
            server.ActualizarSalidas("NM001");
            server.AsignaEmpresa(new object[] { "01" });
            Assert.Contains("ActualizarSalidas(\"NM001\")", serviceLog.ToString());
            Assert.Contains("AsignaEmpresa([\"01\"])", serviceLog.ToString());
            TimesOut(server, () => server.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out dataOut, out error));
        }
    }

    [Fact]
    public void ServiceFaultBecomesComException()
    {
        using (KNmMause server = new KNmMause())
        {
            server.Set_Appserver("localhost", port.ToString());
            Assert.Equal("A login is needed before BuscarFechaServidor", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
    }

    [Fact]
    public void RecoveryAfterDroppedConnection()
    {
        using (KNmMause server = Connect())
        {
            Apply(server, "Recover", "r1");
            host.Close();
            // Abort drops every session, but the static record store keeps r1, so the call below
            // must open a new session and log in again before it can read the record.
            host.Open();
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            Assert.Equal(new object[] { "r1" },
                server.AS_GetRecords("Recover", -1, out recsOut, 0, null, ref parameters, ref ownerData));

            host.Close();
            host.Open();
            object dataOut;
            // After a second drop on the same client, the call fails with a COMException carrying
            // the timeout text instead of recovering a second time.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut)).Message);
        }

        int login;
        object data;
        string error;
        using (KNmMause refused = Connect("", out login, out data, out error))
        {
            host.Close();
            host.Open();
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // For a client whose login was refused, the login repeated after the drop is refused
            // again, and its error text appears in the COMException.
            Assert.Contains("Login refused", Assert.Throws<COMException>(() =>
                refused.AS_GetRecords("Recover", -1, out recsOut, 0, null, ref parameters, ref ownerData)).Message);
        }
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        KNmMause server = Connect();
        server.Dispose();
        // Once the client is disposed, further calls throw COMException.
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
    }

    [Fact]
    public void GetRecordsWrapsParams()
    {
        using (KNmMause server = Connect())
        {
            int recsOut;
            object ownerData = null;
            // Each case pairs the Params value sent with how the service logs it: DBNull becomes
            // [""], the scalar 5 becomes [5], and an array is sent unchanged; in every case
            // parameters comes back as an empty string.
            foreach (object[] sent in new[] { new object[] { DBNull.Value, "[\"\"]" }, new object[] { 5, "[5]" }, new object[] { new object[] { 1, "x" }, "[1, \"x\"]" } })
            {
                object parameters = sent[0];
                server.AS_GetRecords("Wrap", -1, out recsOut, 0, "sql", ref parameters, ref ownerData);
                Assert.Contains("AS_GetRecords(\"Wrap\", -1, 0, \"sql\", " + sent[1], serviceLog.ToString());
                Assert.Equal("", parameters);
            }
        }
    }

    [Fact]
    public void DBNullIsSentAsOneEmptyString()
    {
        using (KNmMause server = Connect())
        {
            object dataOut;
            // DBNull passed where the contract expects an object array arrives as a one-element
            // array holding an empty string, so Generic below returns length 1.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("Null", DBNull.Value));
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }
    }
}
