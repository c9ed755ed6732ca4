/*
 * Runs KNmTraru against ServidorKactus hosted in the test process on a free loopback port, with a
 * new host and a new KNmTraru for each test. The stub echoes its input, so tests compare outputs
 * with what was sent and count exact lines in its static call log. That log is never cleared, so
 * each counted line uses a name no other test uses. PerderSesion restarts the host to drop the
 * session, and Demorar makes calls outlast a shortened client timeout.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KactusServer;
using KNmTraruBD;
using Xunit;

namespace KNmTraruBD.Tests
{
    public class KNmTraruTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmTraru traru = new KNmTraru();

        public KNmTraruTests()
        {
            // Port 0 makes the OS pick an unused port; the listener is stopped at once so the host
            // can bind that number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKactus.Abrir(puerto);
            traru.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Demora is static, so left at 800 ms it would slow every call in later tests.
            ServidorKactus.Demora = TimeSpan.Zero;
            traru.Dispose();
            host.Abort();
        }

        private int Login(string usuario, out object datOut, out string error)
        {
            // The stub echoes the array: "ana" yields 0 and {"ana", "clave"}, while an empty user
            // yields 1 and "Usuario requerido".
            return traru.ProgramLogin(new object[] { usuario, "clave" }, out datOut, out error);
        }

        private void PerderSesion()
        {
            // Closing ends the server's session and the client's channel; reopening on the same
            // port lets KNmTraru reconnect.
            host.Close();
            host = ServidorKactus.Abrir(puerto);
        }

        private void Demorar()
        {
            // The server sleeps 800 ms after logging each call while the client waits only 200 ms,
            // so the call is logged yet still times out.
            ServidorKactus.Demora = TimeSpan.FromMilliseconds(800);
            // Reflection reads KNmTraru's private field com, which must hold a WCF channel;
            // renaming that field breaks these tests.
            object com = typeof(KNmTraru).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(traru);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        private static int Llamadas(string linea)
        {
            lock (ServidorKactus.Llamadas)
            {
                return ServidorKactus.Llamadas.Count(l => l == linea);
            }
        }

        [Fact]
        public void ProgramLogin_DevuelveLaEntradaOElErrorDelUsuario()
        {
            object datOut;
            string error;
            Assert.Equal(0, Login("ana", out datOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, (object[])datOut);
            Assert.Equal(1, Login("", out datOut, out error));
            Assert.Equal("Usuario requerido", error);

            // The stub would answer 0 for "ana", so this 1 and its non-empty error come from
            // KNmTraru reporting the dropped session through the return value.
            PerderSesion();
            Assert.Equal(1, Login("ana", out datOut, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Generic_DevuelveLosDatosYMandaDBNullComoCadenaVacia()
        {
            object datOut;
            Assert.Equal(2, traru.Generic(new object[] { "a", 7 }, out datOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])datOut);
            // The stub echoes the array and returns its length, so 1 and {""} show DBNull.Value
            // was sent as one empty string.
            Assert.Equal(1, traru.Generic(DBNull.Value, out datOut));
            Assert.Equal(new object[] { "" }, (object[])datOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(traru.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            traru.ActualizarSalidas("NOM-SALIDAS");
            traru.AsignaEmpresa(new object[] { 420, "Empresa asignada" });
            Assert.Equal(1, Llamadas("ActualizarSalidas(NOM-SALIDAS)"));
            Assert.Equal(1, Llamadas("AsignaEmpresa([420, Empresa asignada])"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLosProgramas()
        {
            object datOut;
            traru.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "p", "A", "ana", out datOut);
            Assert.Equal(new object[] { "NOM001", "NOM002" }, (object[])datOut);
        }

        [Fact]
        public void GenerarRMT_DevuelveCuantosDatosSeMandaron()
        {
            Assert.Equal(3, traru.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaSentenciaOElErrorDeSentenciaVacia()
        {
            object datOut;
            string error;
            Assert.Equal(0, traru.EjecutarSQL(new object[] { "SELECT 1" }, out datOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])datOut);
            // Responder counts an empty first element as an empty statement.
            Assert.Equal(1, traru.EjecutarSQL(new object[] { "" }, out datOut, out error));
            Assert.Equal("Sentencia vacía", error);

            Login("ana", out datOut, out error);
            Demorar();
            COMException e = Assert.Throws<COMException>(() => traru.EjecutarSQL(new object[] { "UPDATE T SET A = A + 1" }, out datOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            // One logged line shows the timed-out statement reached the server once and was not
            // resent.
            Assert.Equal(1, Llamadas("EjecutarSQL([UPDATE T SET A = A + 1])"));
        }

        [Fact]
        public void Proveedores_GuardanYLeenPaquetes()
        {
            byte[] delta = { 1, 2, 3 };
            object owner = null;
            object parametros = DBNull.Value;
            int errores, registros;
            // The stub returns null, so DBNull.Value shows KNmTraru turns a null result into
            // DBNull.
            Assert.Equal(DBNull.Value, traru.AS_ApplyUpdates("prvEscritura", delta, -1, out errores, ref owner));
            // AS_GetRecords returns the delta that AS_ApplyUpdates stored under that provider,
            // with RecsOut set to 1.
            Assert.Equal(delta, traru.AS_GetRecords("prvEscritura", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Contains("prvEscritura", ((string)traru.AS_GetProviderNames()).Split(','));

            object comando = "x";
            traru.AS_Execute("prvComando", "DELETE FROM T", ref comando, ref owner);
            // AS_Execute stored the UTF-8 bytes of its command text under prvComando.
            Assert.Equal(Encoding.UTF8.GetBytes("DELETE FROM T"), traru.AS_GetRecords("prvComando", -1, out registros, 0, "", ref parametros, ref owner));

            object datosOwner = "owner";
            Assert.Equal("fila", traru.AS_RowRequest("prvEscritura", "fila", 1, ref owner));
            Assert.Equal("dato", traru.AS_DataRequest("prvEscritura", new object[] { "dato" }));
            Assert.Equal("owner", traru.AS_GetParams("prvEscritura", ref datosOwner));

            object datOut;
            string error;
            Login("ana", out datOut, out error);
            Demorar();
            COMException e = Assert.Throws<COMException>(() => traru.AS_ApplyUpdates("prvLento", new byte[] { 4 }, -1, out errores, ref owner));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            // The delta is logged in hex as bytes:04; one line again means one send.
            Assert.Equal(1, Llamadas("AS_ApplyUpdates(prvLento, bytes:04, -1, null)"));
        }

        [Fact]
        public void SesionPerdida_ConectaYEntraDeNuevo()
        {
            object datOut, parametros = DBNull.Value, owner = null;
            string error;
            int errores, registros;
            Login("reconexion", out datOut, out error);
            // The packet sits in the static store, so it survives the host restarts below.
            traru.AS_ApplyUpdates("prvReconexion", new byte[] { 9 }, -1, out errores, ref owner);

            PerderSesion();
            Assert.Throws<COMException>(() => traru.EjecutarSQL(new object[] { "SELECT 2" }, out datOut, out error));
            // The first call after the drop fails, yet KNmTraru has already logged in again with
            // the same credentials.
            Assert.Equal(2, Llamadas("ProgramLogin([reconexion, clave])"));
            Assert.Equal(0, traru.EjecutarSQL(new object[] { "SELECT 2" }, out datOut, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])datOut);

            PerderSesion();
            Assert.Equal(new byte[] { 9 }, traru.AS_GetRecords("prvReconexion", -1, out registros, 0, "", ref parametros, ref owner));
            // After a second drop the provider call succeeds without throwing, unlike EjecutarSQL
            // after the first drop, and a third login is logged.
            Assert.Equal(3, Llamadas("ProgramLogin([reconexion, clave])"));
        }

        [Fact]
        public void FalloDelServidor_LlegaComoCOMException()
        {
            object parametros = DBNull.Value, owner = null;
            int registros;
            COMException e = Assert.Throws<COMException>(() => traru.AS_GetRecords("prvNunca", -1, out registros, 0, "", ref parametros, ref owner));
            // The stub's FaultException text arrives unchanged as the COMException message.
            Assert.Equal("Proveedor desconocido: prvNunca", e.Message);
        }

        [Fact]
        public void SesionPerdida_ConLoginFallido_LanzaElErrorDelLogin()
        {
            object datOut;
            string error;
            Login("", out datOut, out error);
            PerderSesion();
            COMException e = Assert.Throws<COMException>(() => traru.EjecutarSQL(new object[] { "SELECT 3" }, out datOut, out error));
            // The last login used an empty user, so the re-login fails and its error becomes the
            // exception message.
            Assert.Equal("Usuario requerido", e.Message);
        }

        [Fact]
        public void SesionPerdida_GenericNoConectaDeNuevo()
        {
            object datOut;
            string error;
            Login("ana", out datOut, out error);
            PerderSesion();
            COMException e = Assert.Throws<COMException>(() => traru.Generic(new object[] { "a" }, out datOut));
            // A dropped session surfaces through Generic as the same inactivity-timeout text that
            // a real timeout gives.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }
    }
}
