using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRanreBD;
using Xunit;

namespace KNmRanreBD.Tests
{
    /// <summary>
    /// Each test goes through KNmRanre as a caller does (Set_Appserver, ProgramLogin, then the
    /// call) against the stand-in of stubs/KNmRanreWCF hosted in this process on a free port.
    /// The stand-in's printed lines are kept in salida.
    /// </summary>
    public class KNmRanreTests : IDisposable
    {
        /// <summary>
        /// Keeps the printed lines. Once a line starts with Corte, it aborts that call's session
        /// on the server, so the connection drops after the call has run and before its reply.
        /// </summary>
        private class Salida : StringWriter
        {
            /// <summary>
            /// Matched with StartsWith against each whole printed line, for example "EjecutarSQL("
            /// against "EjecutarSQL(INSERT 1)".
            /// </summary>
            public string Corte;

            public override void WriteLine(string linea)
            {
                base.WriteLine(linea);
                if (Corte != null && linea.StartsWith(Corte))
                {
                    // Cleared before the abort, so only the first matching line cuts a session,
                    // and later calls with the same prefix run normally.
                    Corte = null;
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        private readonly Salida salida = new Salida();
        private readonly int puerto = PuertoLibre();
        private ServiceHost host;

        public KNmRanreTests()
        {
            // Synchronized serializes writes from WCF worker threads; SetOut is process-wide, so
            // each test's constructor replaces the writer used by the previous one.
            Console.SetOut(TextWriter.Synchronized(salida));
            host = KNmRanreWCF.Program.Hospedar(puerto);
        }

        public void Dispose()
        {
            // Abort tears sessions down at once instead of waiting for them to close.
            host.Abort();
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so Hospedar can
            // bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private KNmRanre Nuevo()
        {
            KNmRanre ranre = new KNmRanre();
            ranre.Set_Appserver("localhost", puerto.ToString());
            return ranre;
        }

        private KNmRanre Conectar()
        {
            KNmRanre ranre = Nuevo();
            object datos;
            string error;
            Assert.Equal(0, ranre.ProgramLogin(new object[] { "pedro", "clave" }, out datos, out error));
            return ranre;
        }

        private int Lineas(string inicio)
        {
            return salida.ToString().Split('\n').Count(l => l.StartsWith(inicio));
        }

        /// <summary>Stops the stand-in and starts it again on the same port.</summary>
        private void Reiniciar()
        {
            // The new host keeps no state from the old one, so no user is logged in and no
            // provider names are recorded.
            host.Abort();
            host = KNmRanreWCF.Program.Hospedar(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveDatosOErrorConUsuarioVacio()
        {
            KNmRanre ranre = Nuevo();
            object datos;
            string error;
            Assert.Equal(0, ranre.ProgramLogin(new object[] { "pedro", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "pedro", "clave" }, (object[])datos);
            Assert.Equal("", error);

            // A separate instance, so the refused login does not touch the first one's session.
            Assert.Equal(1, Nuevo().ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Contains("Usuario vacio", error);
        }

        [Fact]
        public void Generic_EnviaYDevuelveElementos()
        {
            KNmRanre ranre = Conectar();
            object datos;
            Assert.Equal(3, ranre.Generic(new object[] { "a", 2, "c" }, out datos));
            Assert.Equal(new object[] { "a", 2, "c" }, (object[])datos);

            Assert.Equal(1, ranre.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            DateTime fecha = Conectar().BuscarFechaServidor();
            // Both clocks are on this machine, so one minute of tolerance is enough.
            Assert.True(Math.Abs((fecha - DateTime.Now).TotalMinutes) < 1, fecha.ToString());
        }

        [Fact]
        public void LlamadasQueSoloReenvian_LleganAlServidor()
        {
            KNmRanre ranre = Conectar();
            ranre.ActualizarSalidas("PRG01");
            ranre.AsignaEmpresa(new object[] { "EMP9" });
            Assert.Equal(2, ranre.GenerarRMT(new object[] { "r1", "r2" }));
            object datos;
            ranre.BuscarPathProgramaArreglo(new object[] { "prog", "ruta" }, "par", "T", "U1", out datos);
            Assert.Equal(new object[] { "prog", "ruta" }, (object[])datos);

            // These calls return nothing to compare, so the printed lines show what reached the
            // server; the array sent to AsignaEmpresa prints as EMP9 because it becomes the params
            // array itself.
            Assert.Equal(1, Lineas("ActualizarSalidas(PRG01)"));
            Assert.Equal(1, Lineas("AsignaEmpresa(EMP9)"));
            Assert.Equal(1, Lineas("BuscarPathProgramaArreglo([prog, ruta], par, T, U1)"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoYDatos()
        {
            object datos;
            string error;
            Assert.Equal(0, Conectar().EjecutarSQL(new object[] { "SELECT 1", 5 }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_NormalizaParamsYCommandText()
        {
            KNmRanre ranre = Conectar();
            int recs;
            object owner = "dueno";
            object pars = DBNull.Value;
            Assert.Equal("prov||[]", ranre.AS_GetRecords("prov", 7, out recs, 0, null, ref pars, ref owner));
            Assert.Equal(7, recs);
            Assert.Equal("", pars);

            pars = "x";
            // A scalar Params is wrapped into a one-element array, printed as [x].
            Assert.Equal("prov|SELECT|[x]", ranre.AS_GetRecords("prov", 1, out recs, 0, "SELECT", ref pars, ref owner));
            Assert.Equal("", pars);

            pars = new object[] { "a", 1 };
            Assert.Equal("prov|SELECT|[a, 1]", ranre.AS_GetRecords("prov", 1, out recs, 0, "SELECT", ref pars, ref owner));
            Assert.Equal("", pars);
        }

        [Fact]
        public void AS_ApplyUpdates_ResultadoNuloVuelveComoDBNull()
        {
            int errores;
            object owner = "dueno";
            KNmRanre ranre = Conectar();
            Assert.Same(DBNull.Value, ranre.AS_ApplyUpdates("prov", "delta", 5, out errores, ref owner));
            Assert.Equal(0, errores);

            // Applied updates are not sent again when the reply is lost.
            salida.Corte = "AS_ApplyUpdates(";
            Assert.Throws<COMException>(() => ranre.AS_ApplyUpdates("prov", "delta2", 5, out errores, ref owner));
            // Exactly one line for delta2 shows that the library did not resend the call after the
            // cut.
            Assert.Equal(1, Lineas("AS_ApplyUpdates(prov, delta2"));
        }

        [Fact]
        public void OtrasLlamadasAS_DevuelvenLoDelServidor()
        {
            KNmRanre ranre = Conectar();
            object owner = "dueno";
            Assert.Equal("a,b", ranre.AS_DataRequest("p1", new object[] { "a", "b" }));
            Assert.Equal("", ranre.AS_DataRequest("p1", DBNull.Value));
            Assert.Equal("p2|dueno", ranre.AS_GetParams("p2", ref owner));
            Assert.Equal("fila", ranre.AS_RowRequest("p3", "fila", 1, ref owner));
            object pars = "antes";
            ranre.AS_Execute("p4", "UPDATE t", ref pars, ref owner);
            Assert.Equal("UPDATE t", pars);
            Assert.Equal("p1,p2,p3,p4", ranre.AS_GetProviderNames());
        }

        [Fact]
        public void ConexionPerdida_ReintentaConLoginOAvisaInactividad()
        {
            KNmRanre ranre = Conectar();
            object datos;
            string error;

            // An executed statement is not sent again when the reply is lost; the login is
            // replayed, so the next statement goes through.
            salida.Corte = "EjecutarSQL(";
            Assert.Throws<COMException>(() => ranre.EjecutarSQL(new object[] { "INSERT 1" }, out datos, out error));
            Assert.Equal(1, Lineas("EjecutarSQL(INSERT 1)"));
            Assert.Equal(0, ranre.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])datos);

            Reiniciar();
            int recs;
            object pars = "x";
            object owner = "dueno";
            Assert.Equal("prov|C|[x]", ranre.AS_GetRecords("prov", 1, out recs, 0, "C", ref pars, ref owner));
            // Three logins: the one in Conectar, the one replayed after the cut, and the one
            // replayed after the first restart.
            Assert.Equal(3, Lineas("ProgramLogin("));

            Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => ranre.Generic(new object[] { "a" }, out datos));
            // After a second restart the test expects the inactivity message instead of another
            // replayed login.
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void FallaDelServidor_VuelveComoCOMExceptionSinReintento()
        {
            KNmRanre ranre = Nuevo();
            object datos;
            string error;
            COMException ex = Assert.Throws<COMException>(() => ranre.EjecutarSQL(new object[] { "SELECT 3" }, out datos, out error));
            Assert.Contains("la sesion no ha iniciado", ex.Message);
            Assert.Equal(1, Lineas("EjecutarSQL("));
            Assert.Equal(0, Lineas("ProgramLogin("));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Dispose must not throw on an instance that never connected.
            new KNmRanre().Dispose();

            KNmRanre ranre = Conectar();
            ranre.Dispose();
            object datos;
            Assert.Throws<COMException>(() => ranre.Generic(new object[] { "a" }, out datos));
            // No Generic line shows that the call failed on the client side, after Dispose,
            // without reaching the server.
            Assert.Equal(0, Lineas("Generic("));
        }
    }
}
