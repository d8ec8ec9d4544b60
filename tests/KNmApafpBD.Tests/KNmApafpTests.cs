using System;
using System.Runtime.InteropServices;
using KNmApafpBD;
using Xunit;

namespace KNmApafpBD.Tests
{
    /// <summary>Each call that KNmApafp offers its clients, against the stand-in app server.</summary>
    public class KNmApafpTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for each test, so each test starts and later
        /// ends its own server process.
        /// </summary>
        readonly Servidor servidor = new Servidor();

        public void Dispose() { servidor.Dispose(); }

        static void Escribir(KNmApafp cliente, string proveedor, string delta)
        {
            int errores;
            object ownerData = null;
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates(proveedor, delta, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
        }

        static object Leer(KNmApafp cliente, string proveedor, int cantidad, out int registros)
        {
            object parametros = "x", ownerData = null;
            object datos = cliente.AS_GetRecords(proveedor, cantidad, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal("", parametros);
            return datos;
        }

        [Fact]
        public void Conectar_e_iniciar_sesion()
        {
            KNmApafp cliente = new KNmApafp();
            cliente.Set_Appserver("localhost:" + servidor.Puerto, Servidor.Servicio);
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
            cliente.Dispose();
        }

        [Fact]
        public void Generic_devuelve_los_registros_de_la_tabla()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                Escribir(cliente, "GEN", "a\nb");
                object salida;
                // Element 2 of the input names the table that Generic reads; two records were
                // written, so the count returned is 2.
                Assert.Equal(2, cliente.Generic(new object[] { "Q", "", "GEN" }, out salida));
                Assert.Equal(new object[] { "a", "b" }, salida);
            }
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_hora_del_servidor()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                // Client and server run on the same machine, so the server's clock must fall
                // within a minute either way of the local one.
                Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_registra_programa_y_usuario()
        {
            using (KNmApafp cliente = servidor.Conectar("luis"))
            {
                cliente.ActualizarSalidas("PRG01");
                object salida;
                cliente.Generic(new object[] { "", "", "SALIDAS" }, out salida);
                // ActualizarSalidas appends "program;user" to the SALIDAS table, and Generic then
                // reads that table back.
                Assert.Contains("PRG01;luis", (object[])salida);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_ruta_y_parametros()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                object salida;
                cliente.BuscarPathProgramaArreglo(new object[] { "cmdf21" }, ".EN= '123", "A", "ana", out salida);
                Assert.Equal(new object[] { "cmdf21.exe", ".EN= '123" }, salida);
            }
        }

        [Fact]
        public void GenerarRMT_agrega_una_RMT()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                // GenerarRMT returns the RMT table's record count after the append, so a second
                // call must return exactly one more.
                int antes = cliente.GenerarRMT(new object[] { "1", "RMT7" });
                Assert.Equal(antes + 1, cliente.GenerarRMT(new object[] { "1", "RMT8" }));
                object salida;
                cliente.Generic(new object[] { "", "", "RMT" }, out salida);
                Assert.Contains("1;RMT8", (object[])salida);
            }
        }

        [Fact]
        public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                // The company is kept per session, so EjecutarSQL on the same client returns it as
                // the first output element.
                cliente.AsignaEmpresa(new object[] { "EMP1", "BD1" });
                object salida;
                string error;
                cliente.EjecutarSQL(new object[] { "3", "Metodo" }, out salida, out error);
                Assert.Equal("EMP1", ((object[])salida)[0]);
            }
        }

        [Fact]
        public void EjecutarSQL_ejecuta_el_metodo()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                object salida;
                string error;
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "3", "Metodo" }, out salida, out error));
                Assert.Equal("", error);
                Assert.Equal(new object[] { "", "Metodo", "3" }, salida);
            }
        }

        [Fact]
        public void Lectura_por_proveedor_MIDAS()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                Escribir(cliente, "LEER", "1;Ana\n2;Luis");
                int registros;
                // A Count of 1 takes only the first of the two records; the next checks expect 2
                // from AS_GetParams (the table size), "2;Luis" from AS_RowRequest (the first
                // record starting with "2") and "a,b" from AS_DataRequest (the inputs joined with
                // commas).
                Assert.Equal("1;Ana", Leer(cliente, "LEER", 1, out registros));
                Assert.Equal(1, registros);
                object ownerData = null;
                Assert.Equal(2, cliente.AS_GetParams("LEER", ref ownerData));
                Assert.Contains("LEER", ((string)cliente.AS_GetProviderNames()).Split(','));
                Assert.Equal("2;Luis", cliente.AS_RowRequest("LEER", "2", 0, ref ownerData));
                Assert.Equal("a,b", cliente.AS_DataRequest("LEER", new object[] { "a", "b" }));
            }
        }

        [Fact]
        public void Escritura_por_proveedor_MIDAS()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                Escribir(cliente, "BORRAR", "1;Ana");
                object parametros = null, ownerData = null;
                cliente.AS_Execute("BORRAR", "DELETE", ref parametros, ref ownerData);
                // DELETE empties the table, so the record count that AS_GetParams reports drops to
                // 0.
                Assert.Equal(0, cliente.AS_GetParams("BORRAR", ref ownerData));
            }
        }

        [Fact]
        public void Errores_de_inicio_de_sesion()
        {
            KNmApafp cliente = new KNmApafp();
            cliente.Set_Appserver("localhost:" + servidor.Puerto, Servidor.Servicio);
            object salida;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            KNmApafp sinServidor = new KNmApafp();
            sinServidor.Set_Appserver("localhost:" + Servidor.PuertoLibre(), Servidor.Servicio);
            // Nothing listens on the free port, yet the expected result is still 0: the failure
            // shows only as a 0 in salida and a non-empty error text.
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.False(string.IsNullOrEmpty(error));
            cliente.Dispose();
            sinServidor.Dispose();
        }

        [Fact]
        public void Fallas_del_servidor_llegan_como_COMException()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                int registros;
                // Faults raised by the server reach the caller as COMException, with the fault's
                // text unchanged as the message.
                Assert.Equal("Proveedor desconocido: NO_EXISTE", Assert.Throws<COMException>(() => Leer(cliente, "NO_EXISTE", -1, out registros)).Message);
                object parametros = null, ownerData = null;
                Assert.Equal("Comando no soportado: DROP", Assert.Throws<COMException>(() => cliente.AS_Execute("BORRAR", "DROP", ref parametros, ref ownerData)).Message);
            }
        }

        [Fact]
        public void Entradas_que_no_son_arreglo()
        {
            using (KNmApafp cliente = servidor.Conectar())
            {
                Assert.Equal("", cliente.AS_DataRequest("LEER", DBNull.Value));
                object salida;
                Assert.Equal(0, cliente.Generic(DBNull.Value, out salida));
                Assert.Empty((object[])salida);
                Assert.Throws<COMException>(() => cliente.GenerarRMT("no es arreglo"));
            }
        }

        [Fact]
        public void Tras_una_conexion_caida_reconecta_o_informa()
        {
            KNmApafp lector = servidor.Conectar(), generico = servidor.Conectar(), ejecutor = servidor.Conectar();
            // Killing the process drops all three sessions; the restarted server has empty tables
            // and no logged-in sessions.
            servidor.Detener();
            servidor.Iniciar();
            // The writer stays open to the end, so that no session closes as the reader reconnects.
            KNmApafp escritor = servidor.Conectar();
            Escribir(escritor, "CAIDA", "1;Ana");

            int registros;
            // This read succeeds only if the reader reconnects and logs in again, since the
            // restarted server faults any call from a session that has not logged in. Generic and
            // AS_Execute, by contrast, must report the dropped connection as a COMException.
            Assert.Equal("1;Ana", Leer(lector, "CAIDA", -1, out registros));
            object salida, parametros = null, ownerData = null;
            Assert.Contains(
                "El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => generico.Generic(new object[] { "", "", "CAIDA" }, out salida)).Message);
            Assert.Throws<COMException>(() => ejecutor.AS_Execute("CAIDA", "DELETE", ref parametros, ref ownerData));
            lector.Dispose();
            generico.Dispose();
            ejecutor.Dispose();
            escritor.Dispose();
        }

        [Fact]
        public void Dispose_sin_Set_Appserver_no_hace_nada()
        {
            // Disposing a client that was never pointed at a server must not throw.
            new KNmApafp().Dispose();
        }
    }
}
