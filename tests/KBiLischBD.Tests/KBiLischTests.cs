using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiLischServer;
using Xunit;

namespace KBiLischBD.Tests
{
    /// <summary>
    /// Calls KBiLisch as a COM client would, against the stand-in's service hosted in this process.
    /// </summary>
    public class KBiLischTests : IDisposable
    {
        /// <summary>
        /// This is the message expected when an operation that is not retried meets a broken
        /// session.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int port;
        ServiceHost host;
        readonly KBiLisch kbilisch = new KBiLisch();
        object data;
        string error;

        public KBiLischTests()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // the service host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KBiLischService.Open(port);
        }

        public void Dispose()
        {
            kbilisch.Dispose();
            host.Abort();
        }

        /// <summary>
        /// This returns ProgramLogin's code. Pass an empty password to get a refusal.
        /// </summary>
        int Connect(string password = "clave")
        {
            kbilisch.Set_Appserver("localhost:" + port, "KBiLischWCF");
            return kbilisch.ProgramLogin(new object[] { "ana", password }, out data, out error);
        }

        /// <summary>Breaks every open session: the host is aborted and opened again.</summary>
        void Break()
        {
            // The same port is reused, so the address given to Set_Appserver still reaches the new
            // host, but channels to the old host are dead.
            host.Abort();
            host = KBiLischService.Open(port);
        }

        [Fact]
        public void ProgramLogin_AcceptsOrRefuses()
        {
            Assert.Equal(1, Connect(""));
            Assert.Equal("Falta la clave", error);
            Assert.Equal(0, Connect());
            Assert.Equal("ana", ((object[])data)[0]);
        }

        [Fact]
        public void Generic_AfterAsignaEmpresa()
        {
            Connect();
            kbilisch.AsignaEmpresa(new object[] { "ACME" });
            Assert.Equal(2, kbilisch.Generic(new object[] { "a", 7 }, out data));
            Assert.Equal(new object[] { "ana", "ACME", "a", 7 }, data);
            // DBNull.Value is expected to reach the server as a one-item array, so the length is
            // 1.
            Assert.Equal(1, kbilisch.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "ana", "ACME", "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Connect();
            Assert.InRange(kbilisch.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Connect();
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                kbilisch.ActualizarSalidas("NOM001");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("ActualizarSalidas [ana] NOM001", log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Connect();
            kbilisch.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "-e 1", "A", "7", out data);
            var paths = (object[])data;
            Assert.Equal(2, paths.Length);
            // Each program name becomes the Programas folder path plus "<name>.exe <params>".
            Assert.EndsWith("NOM002.exe -e 1", (string)paths[1]);
        }

        [Fact]
        public void GenerarRMT()
        {
            Connect();
            Assert.Equal(3, kbilisch.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Connect();
            Assert.Equal(0, kbilisch.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            // The company is null because this test never calls AsignaEmpresa.
            Assert.Equal(new object[] { "select 1", "ana", null }, data);
        }

        [Fact]
        public void DataProvider()
        {
            Connect();
            var packet = new byte[] { 1, 2, 3 };
            int count;
            object owner = null, parameters = DBNull.Value;
            Assert.Equal(DBNull.Value, kbilisch.AS_ApplyUpdates("Empleados", packet, 0, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal(packet, kbilisch.AS_GetRecords("Empleados", -1, out count, 0, null, ref parameters, ref owner));
            Assert.Equal(1, count);
            Assert.Equal(",", owner);
            parameters = 5;
            // A scalar 5 is expected to travel as a one-item array, which gives "select,5". The
            // ref parameter is then expected to come back replaced.
            kbilisch.AS_GetRecords("Empleados", -1, out count, 0, "select", ref parameters, ref owner);
            Assert.Equal("select,5", owner);
            Assert.Equal("", parameters);
            Assert.Contains("Empleados", (string)kbilisch.AS_GetProviderNames());
            // AS_Execute stores the command for the provider, and AS_GetParams reads it back.
            kbilisch.AS_Execute("Empleados", "update", ref parameters, ref owner);
            Assert.Equal("update", kbilisch.AS_GetParams("Empleados", ref owner));
            Assert.Equal(packet, kbilisch.AS_RowRequest("Empleados", "fila", 0, ref owner));
            Assert.Equal("a,b", kbilisch.AS_DataRequest("Empleados", new object[] { "a", "b" }));
        }

        [Fact]
        public void Dispose_ClosesTheChannelAndNeedsNone()
        {
            // Disposing an object that never connected must not throw.
            new KBiLisch().Dispose();
            Connect();
            kbilisch.Dispose();
            // After Dispose, a call is expected to fail with a COMException rather than reconnect.
            Assert.Throws<COMException>(() => kbilisch.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFault_BecomesCOMExceptionWithItsText()
        {
            kbilisch.Set_Appserver("localhost:" + port, "KBiLischWCF");
            Assert.Contains("No hay sesión", Assert.Throws<COMException>(() => kbilisch.EjecutarSQL(new object[] { "select 1" }, out data, out error)).Message);
            Connect();
            Assert.Equal("No hay datos para el RMT", Assert.Throws<COMException>(() => kbilisch.GenerarRMT(new object[0])).Message);
            object owner = null;
            Assert.Contains("Proveedor desconocido", Assert.Throws<COMException>(() => kbilisch.AS_RowRequest("Nadie", null, 0, ref owner)).Message);
        }

        [Fact]
        public void BrokenSession_RetriedOperationsReconnectAndLogInAgain()
        {
            Connect();
            kbilisch.AsignaEmpresa(new object[] { "ACME" });
            // The private field com is read by reflection to keep the channel that Break is about
            // to kill. Renaming that field breaks this test.
            var broken = (IClientChannel)typeof(KBiLisch).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbilisch);
            Break();
            // EjecutarSQL succeeds after the break and still reports "ana", so it reconnected and
            // logged in again. The company is null, which shows that AsignaEmpresa is not
            // replayed.
            Assert.Equal(0, kbilisch.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Equal(new object[] { "select 1", "ana", null }, data);
            // The retry is expected to close the dead channel.
            Assert.Equal(CommunicationState.Closed, broken.State);
            int count;
            object owner = null, parameters = DBNull.Value;
            Break();
            Assert.Equal(DBNull.Value, kbilisch.AS_ApplyUpdates("Cargos", new byte[] { 9 }, 0, out count, ref owner));
            Break();
            Assert.Equal(new byte[] { 9 }, kbilisch.AS_GetRecords("Cargos", -1, out count, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void BrokenSession_OtherOperationsAnswerInactivity()
        {
            object owner = null, parameters = null;
            Action[] calls =
            {
                () => kbilisch.Generic(new object[] { "a" }, out data),
                () => kbilisch.BuscarFechaServidor(),
                () => kbilisch.ActualizarSalidas("NOM001"),
                () => kbilisch.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "A", "7", out data),
                () => kbilisch.GenerarRMT(new object[] { "a" }),
                () => kbilisch.AsignaEmpresa(new object[] { "ACME" }),
                () => kbilisch.AS_Execute("Empleados", "update", ref parameters, ref owner),
                () => kbilisch.AS_DataRequest("Empleados", new object[] { "a" }),
                () => kbilisch.AS_GetProviderNames(),
                () => kbilisch.AS_GetParams("Empleados", ref owner),
                () => kbilisch.AS_RowRequest("Empleados", null, 0, ref owner),
            };
            // A fresh Connect and Break before each call ensure that every call meets a broken
            // session.
            foreach (var call in calls)
            {
                Connect();
                Break();
                Assert.Contains(Inactivity, Assert.Throws<COMException>(call).Message);
            }
            Connect();
            Break();
            // ProgramLogin on a broken session is expected to return 0 but still set an error
            // text.
            Assert.Equal(0, kbilisch.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BrokenSession_RefusedReplayedLoginIsThrown()
        {
            Connect();
            // The last login attempt is a refused one. After the break, the replayed login repeats
            // that attempt, so EjecutarSQL throws with its text instead of logging in with the
            // earlier password.
            Assert.Equal(1, kbilisch.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Break();
            Assert.Equal("Falta la clave", Assert.Throws<COMException>(() => kbilisch.EjecutarSQL(new object[] { "select 1" }, out data, out error)).Message);
        }

        [Fact]
        public void InputNotAnArray_BecomesCOMException()
        {
            Connect();
            // Each of these passes a string where an array is expected.
            Assert.Throws<COMException>(() => kbilisch.GenerarRMT("a"));
            Assert.Throws<COMException>(() => kbilisch.AsignaEmpresa("a"));
            Assert.Throws<COMException>(() => kbilisch.EjecutarSQL("a", out data, out error));
        }
    }
}
