/*
 * Runs KBpSaldo against the in-memory ServidorKBpSaldo over net.tcp on the loopback address, with
 * a fresh server for each test. The constructor finds a free port and opens the host with user ana
 * and password secreto. Conectar points a KBpSaldo at that host, and Sesion also logs in and
 * asserts success. The tests check that each call reaches the server with its arguments, how null
 * and DBNull.Value inputs arrive, that service faults surface as COMException with the fault text,
 * and which calls recover after the host restarts. Records sit in static dictionaries on the
 * server, so they outlast Reiniciar within one process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpSaldoBD.Tests
{
    public class KBpSaldoTests : IDisposable
    {
        private readonly int puerto;
        /// <summary>
        /// Reiniciar replaces this host, so it is not readonly; Dispose aborts whichever host is
        /// current.
        /// </summary>
        private ServiceHost host;

        /// <summary>
        /// Binding to port 0 lets the system choose a free port. The listener is stopped before
        /// Abrir so that the service host can bind that same port.
        /// </summary>
        public KBpSaldoTests()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKBpSaldo.ServidorKBpSaldo.Abrir(puerto, "ana", "secreto");
        }

        public void Dispose()
        {
            host.Abort();
        }

        [Fact]
        public void Set_Appserver_LlegaAlServidorYSinServidorFalla()
        {
            using (KBpSaldo saldo = Conectar())
            {
                // Without ProgramLogin the server refuses the call, and its fault text reaches the
                // caller inside a COMException.
                COMException ex = Assert.Throws<COMException>(() => saldo.AS_GetProviderNames());
                Assert.Contains("Sesión no iniciada", ex.Message);
            }
            // With the host closed, Conectar itself is expected to throw, not only a later call.
            host.Close();
            Assert.ThrowsAny<Exception>(() => Conectar());
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroUnoOElErrorDeComunicacion()
        {
            using (KBpSaldo saldo = Conectar())
            {
                object dataOut;
                string txtError;
                Assert.Equal(1, Login(saldo, "mala", out dataOut, out txtError));
                Assert.Equal("Usuario o clave no válidos", txtError);

                Assert.Equal(0, Login(saldo, "secreto", out dataOut, out txtError));
                Assert.Equal("", txtError);
                Assert.Equal("ana", ((object[])dataOut)[0]);

                // With the host gone, ProgramLogin does not throw: it returns 0, sets dataOut to 0
                // and puts the communication error in txtError.
                host.Abort();
                Assert.Equal(0, Login(saldo, "secreto", out dataOut, out txtError));
                Assert.Equal(0, dataOut);
                Assert.NotEmpty(txtError);
            }
        }

        [Fact]
        public void LlamadasMidas_LleganAlProveedor()
        {
            using (KBpSaldo saldo = Sesion())
            {
                int recs;
                object ownerData = null, parametros = new object[] { "a", 1 };
                Agregar(saldo, "Cuentas", "1001;Caja\n1002;Bancos");
                // The server reads a byte-array delta as UTF-8 text, so this adds a third record.
                Agregar(saldo, "Cuentas", System.Text.Encoding.UTF8.GetBytes("2001;Proveedores"));

                Assert.Contains("Cuentas", ((string)saldo.AS_GetProviderNames()).Split('\n'));
                // Both 1001 and 1002 contain the filter 100, and Count 1 keeps only the first, so
                // one record comes back and recs is 1.
                Assert.Equal("1001;Caja", saldo.AS_GetRecords("Cuentas", 1, out recs, 0, "100", ref parametros, ref ownerData));
                Assert.Equal(1, recs);
                // The server keeps, per provider, the Params of the last AS_GetRecords (here a and
                // 1) and joins them with a semicolon.
                Assert.Equal("a;1", saldo.AS_GetParams("Cuentas", ref ownerData));
                // RowRequest returns the first record that starts with the row key, so 2 matches
                // 2001;Proveedores.
                Assert.Equal("2001;Proveedores", saldo.AS_RowRequest("Cuentas", "2", 0, ref ownerData));
                Assert.Equal("x;2", saldo.AS_DataRequest("Cuentas", new object[] { "x", 2 }));

                // Execute deletes every record that contains the command text, leaving the other
                // two in insertion order.
                saldo.AS_Execute("Cuentas", "Caja", ref parametros, ref ownerData);
                Assert.Equal("1002;Bancos\n2001;Proveedores", Registros(saldo, "Cuentas", "", out recs));
            }
        }

        [Fact]
        public void EntradasDBNullYNull_SeNormalizan()
        {
            using (KBpSaldo saldo = Sesion())
            {
                int recs;
                object dataOut, ownerData = null, parametros = "p";
                Agregar(saldo, "Bancos", "1;A\n2;B");

                // A null filter matches every record and Count -1 takes them all. The wrapper
                // writes an empty string back into the ref params, yet the server stored the p
                // that was sent, as the next assertion shows.
                Assert.Equal("1;A\n2;B", saldo.AS_GetRecords("Bancos", -1, out recs, 0, null, ref parametros, ref ownerData));
                Assert.Equal("", parametros);
                Assert.Equal("p", saldo.AS_GetParams("Bancos", ref ownerData));

                // Passing DBNull.Value as params replaces the stored parameters with a value that
                // joins to an empty string.
                Assert.Equal("1;A\n2;B", Registros(saldo, "Bancos", "", out recs));
                Assert.Equal("", saldo.AS_GetParams("Bancos", ref ownerData));
                Assert.Equal("", saldo.AS_DataRequest("Bancos", DBNull.Value));

                // DBNull.Value becomes a one-element array holding an empty string, so the server
                // counts 1 and echoes that array back.
                Assert.Equal(1, saldo.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void LlamadasKBpSaldo_LleganAlServidor()
        {
            using (KBpSaldo saldo = Sesion())
            {
                object dataOut;
                string error;
                Assert.Equal(2, saldo.Generic(new object[] { "a", 3 }, out dataOut));
                Assert.Equal(new object[] { "a", 3 }, dataOut);
                Assert.InRange(saldo.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                saldo.ActualizarSalidas("NOM01");
                saldo.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "-p", "A", "ana", out dataOut);
                // The server appends .exe and the parameter string to each program name.
                Assert.Equal(new object[] { "NOM01.exe -p" }, dataOut);
                Assert.Equal(3, saldo.GenerarRMT(new object[] { 1, 2, 3 }));
                saldo.AsignaEmpresa(new object[] { "01" });

                Assert.Equal(0, saldo.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1" }, dataOut);
                // For an empty statement the server returns 1 and puts its message in the out
                // error.
                Assert.Equal(1, saldo.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Sentencia vacía", error);
            }
        }

        [Fact]
        public void FallaDelServicio_LlegaComoCOMExceptionConSuTexto()
        {
            using (KBpSaldo saldo = Sesion())
            {
                object ownerData = null;
                COMException ex = Assert.Throws<COMException>(() => saldo.AS_RowRequest("NoExiste", "1", 0, ref ownerData));
                // The exception message is the fault text alone, with nothing added.
                Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
            }
        }

        [Fact]
        public void TrasPerderLaSesion_SoloLosMetodosQueLoDicenReconectan()
        {
            using (KBpSaldo registros = Sesion())
            using (KBpSaldo updates = Sesion())
            using (KBpSaldo sql = Sesion())
            using (KBpSaldo execute = Sesion())
            using (KBpSaldo generic = Sesion())
            {
                int recs;
                object dataOut, parametros = null, ownerData = null;
                string error;
                Agregar(registros, "Reconexion", "1;A");
                // Restarting ends every open session, but the records are static on the server, so
                // 1;A survives.
                Reiniciar();

                // The new session starts without a login, and the server refuses calls until one
                // happens, so this call succeeding means AS_GetRecords logs in again on its own.
                Assert.Equal("1;A", Registros(registros, "Reconexion", "", out recs));

                // Under Mono the first call on the lost session ends in a TimeoutException: a batch or
                // a statement is then not sent again, and the next call finds the new session.
                Assert.Throws<COMException>(() => Agregar(updates, "Reconexion", "2;B"));
                Agregar(updates, "Reconexion", "2;B");
                Assert.Equal("1;A\n2;B", Registros(registros, "Reconexion", "", out recs));
                // EjecutarSQL behaves like AS_ApplyUpdates here: the first call fails and the
                // retry works on the new session.
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                // AS_Execute and Generic are expected to fail after the lost session instead of
                // reconnecting.
                Assert.Throws<COMException>(() => execute.AS_Execute("Reconexion", "1", ref parametros, ref ownerData));
                Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out dataOut));
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KBpSaldo saldo = Sesion();
            saldo.Dispose();
            // Once the object is disposed, calls fail with COMException.
            Assert.Throws<COMException>(() => saldo.AS_GetProviderNames());
        }

        /// <summary>
        /// Only sets the server address. Calls made before ProgramLogin are refused with Sesión no
        /// iniciada.
        /// </summary>
        private KBpSaldo Conectar()
        {
            KBpSaldo saldo = new KBpSaldo();
            saldo.Set_Appserver("127.0.0.1", puerto.ToString());
            return saldo;
        }

        private static int Login(KBpSaldo saldo, string clave, out object dataOut, out string txtError)
        {
            return saldo.ProgramLogin(new object[] { "ana", clave }, out dataOut, out txtError);
        }

        private KBpSaldo Sesion()
        {
            KBpSaldo saldo = Conectar();
            object dataOut;
            string txtError;
            Assert.Equal(0, Login(saldo, "secreto", out dataOut, out txtError));
            return saldo;
        }

        /// <summary>
        /// Count -1 returns every record that contains filtro, and an empty filter matches all
        /// records.
        /// </summary>
        private static object Registros(KBpSaldo saldo, string proveedor, string filtro, out int recs)
        {
            object parametros = DBNull.Value, ownerData = null;
            return saldo.AS_GetRecords(proveedor, -1, out recs, 0, filtro, ref parametros, ref ownerData);
        }

        private static void Agregar(KBpSaldo saldo, string proveedor, object delta)
        {
            int errores;
            object ownerData = null;
            // The server returns null, which reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, saldo.AS_ApplyUpdates(proveedor, delta, 0, out errores, ref ownerData));
        }

        /// <summary>
        /// The new host uses the same port and credentials, so existing clients still point at a
        /// valid address, but their sessions are gone.
        /// </summary>
        private void Reiniciar()
        {
            host.Close();
            host = ServidorKBpSaldo.ServidorKBpSaldo.Abrir(puerto, "ana", "secreto");
        }
    }
}
