/*
 * Runs the client class end to end against a real server process over net.tcp. ServidorKactus
 * starts the server under mono on a free loopback port, with a new temporary SQLite file. xUnit
 * shares one instance of it across every test in the class, so all tests use the same server and
 * the same database. Each test connects, logs in as "ana" through Conectar, calls client methods
 * and checks what they return. Data packets go both ways as DataTable XML that includes its
 * schema.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmPlgocBD;
using Xunit;

namespace KNmPlgocBD.Tests
{
    #region Servidor
    /// <summary>
    /// Arranca el servidor sustituto (KactusServer.exe) en un puerto libre con una base temporal
    /// </summary>
    public class ServidorKactus : IDisposable
    {
        /// <summary>
        /// The port is picked once and kept, so a server started again by Iniciar listens where
        /// existing clients already point.
        /// </summary>
        public readonly string Puerto;
        /// <summary>
        /// The file survives Detener and Iniciar, so data written before a restart is still there
        /// afterwards; it is deleted only in Dispose.
        /// </summary>
        private readonly string g_BaseDatos = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private Process g_Proceso;

        public ServidorKactus()
        {
            // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so
            // the server can bind that number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // Starts from the test output directory and passes the port and the database path as
            // the server's two arguments.
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "KactusServer.exe " + Puerto + " " + g_BaseDatos);
            inicio.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            inicio.UseShellExecute = false;
            inicio.RedirectStandardOutput = true;
            g_Proceso = Process.Start(inicio);
            // Blocks until the server prints its first line, which it does only after its host has
            // opened; null means output closed first because the process ended.
            if (g_Proceso.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("KactusServer no arranco");
        }

        public void Detener()
        {
            // Waiting for exit means the old process is gone before a following Iniciar starts a
            // new one on the same port.
            g_Proceso.Kill();
            g_Proceso.WaitForExit();
        }

        public void Dispose()
        {
            // Stops the server before deleting the database file it writes to.
            Detener();
            File.Delete(g_BaseDatos);
        }
    }
    #endregion


    #region Pruebas
    /// <summary>
    /// Because the fixture is shared, each test creates tables under its own name so the tests do
    /// not collide.
    /// </summary>
    public class KNmPlgocTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus g_Servidor;

        public KNmPlgocTests(ServidorKactus servidor)
        {
            g_Servidor = servidor;
        }

        /// <summary>
        /// Fails the test unless login returns 0 and its first output value is the user name; the
        /// caller disposes the returned client.
        /// </summary>
        private KNmPlgoc Conectar()
        {
            KNmPlgoc plgoc = new KNmPlgoc();
            plgoc.Set_Appserver("localhost", g_Servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, plgoc.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            return plgoc;
        }

        /// <summary>
        /// Asserts success and returns the rows, each an object array; also used for DDL and
        /// inserts, where the result is ignored.
        /// </summary>
        private static object[] Filas(IKNmPlgoc plgoc, string sql)
        {
            object filas;
            string error;
            Assert.Equal(0, plgoc.EjecutarSQL(new object[] { sql }, out filas, out error));
            return (object[])filas;
        }

        /// <summary>
        /// Rebuilds a DataTable from a packet string.
        /// </summary>
        private static DataTable Tabla(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla;
        }

        /// <summary>
        /// Builds a packet with columns id (long) and nombre (string), one row per array; for
        /// example { 2L, null } gives one row with id 2 and no name. WriteSchema keeps the column
        /// types for the reader.
        /// </summary>
        private static string Paquete(params object[][] filas)
        {
            DataTable tabla = new DataTable("datos");
            tabla.Columns.Add("id", typeof(long));
            tabla.Columns.Add("nombre", typeof(string));
            foreach (object[] fila in filas)
                tabla.Rows.Add(fila);
            StringWriter escritor = new StringWriter();
            tabla.WriteXml(escritor, XmlWriteMode.WriteSchema);
            return escritor.ToString();
        }

        [Fact]
        public void Conecta_e_inicia_sesion()
        {
            // Conectar's own asserts are the whole check here.
            Conectar().Dispose();
        }

        [Fact]
        public void Login_rechazado_devuelve_1_y_el_error()
        {
            using (KNmPlgoc plgoc = new KNmPlgoc())
            {
                plgoc.Set_Appserver("localhost", g_Servidor.Puerto);
                object datos;
                string error;
                // An empty user name is refused with 1 and this exact message.
                Assert.Equal(1, plgoc.ProgramLogin(new object[] { "" }, out datos, out error));
                Assert.Equal("Usuario no valido", error);

                // sin servidor el login tampoco es valido
                g_Servidor.Detener();
                try
                {
                    Assert.Equal(1, plgoc.ProgramLogin(new object[] { "ana" }, out datos, out error));
                    Assert.NotEmpty(error);
                }
                finally
                {
                    g_Servidor.Iniciar();
                }
            }
        }

        [Fact]
        public void AsignaEmpresa_y_ActualizarSalidas_guardan_la_salida_de_la_sesion()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                plgoc.AsignaEmpresa(new object[] { "EMP1" });
                plgoc.ActualizarSalidas("KNM001");
                // The saved row carries the user from login and the company from AsignaEmpresa,
                // even though ActualizarSalidas is given neither.
                Assert.Equal(new object[] { "ana", "EMP1" }, (object[])Filas(plgoc, "select usuario, empresa from salidas where codigo = 'KNM001'")[0]);
            }
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            using (KNmPlgoc plgoc = Conectar())
                Assert.InRange(plgoc.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_o_el_error()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "create table numeros (a integer, b text); insert into numeros values (1, 'uno'), (2, null)");
                object[] filas = Filas(plgoc, "select a, b from numeros order by a");
                // SQLite integers come back as long, and SQL NULL comes back as null rather than
                // DBNull.
                Assert.Equal(new object[] { 1L, "uno" }, (object[])filas[0]);
                Assert.Equal(new object[] { 2L, null }, (object[])filas[1]);

                object datos;
                string error;
                // Bad SQL gives 1 and the database's own message instead of an exception.
                Assert.Equal(1, plgoc.EjecutarSQL(new object[] { "selec nada" }, out datos, out error));
                Assert.Contains("syntax error", error);
            }
        }

        [Fact]
        public void Generic_asigna_los_valores_a_la_consulta()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "create table generico (a integer, b text)");
                object datos;
                // Elements after the SQL bind as @p1, @p2 and so on; an insert returns the rows
                // affected (1) and a select returns the rows read (1).
                Assert.Equal(1, plgoc.Generic(new object[] { "insert into generico values (@p1, @p2)", 7, "siete" }, out datos));
                Assert.Equal(1, plgoc.Generic(new object[] { "select b from generico where a = @p1", 7 }, out datos));
                // datos is an array of rows, and each row is an array of column values.
                Assert.Equal("siete", ((object[])((object[])datos)[0])[0]);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_la_ruta_de_cada_programa()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "insert into programas values ('KNM008', '/kactus/knm008')");
                object rutas;
                // A code with no row leaves its slot null; a found path gets the parameters added
                // after a space.
                plgoc.BuscarPathProgramaArreglo(new object[] { "KNM008", "NOEXISTE" }, "-e", "U", "ana", out rutas);
                Assert.Equal(new object[] { "/kactus/knm008 -e", null }, (object[])rutas);
            }
        }

        [Fact]
        public void GenerarRMT_guarda_el_rmt_y_devuelve_su_id()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                plgoc.AsignaEmpresa(new object[] { "EMP9" });
                int id = plgoc.GenerarRMT(new object[] { "RMT", 9 });
                // The ids are consecutive because no other insert reaches rmt between these two
                // calls.
                Assert.Equal(id + 1, plgoc.GenerarRMT(new object[] { "RMT", 10 }));
                // The datos column holds the inputs joined with ';', so "RMT" and 9 become
                // "RMT;9".
                Assert.Equal(new object[] { "RMT;9", "ana", "EMP9" }, (object[])Filas(plgoc, "select datos, usuario, empresa from rmt where id = " + id)[0]);
            }
        }

        [Fact]
        public void Proveedor_lee_nombres_registros_parametros_fila_y_datos()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "create table clientes (id integer primary key, nombre text); insert into clientes values (1, 'Ana'), (2, 'Luis')");
                // Provider names come back as one newline-separated string.
                Assert.Contains("clientes", ((string)plgoc.AS_GetProviderNames()).Split('\n'));

                int registros;
                object parametros = DBNull.Value, dueno = null;
                // With no command text and no parameters, the whole provider table is read; a
                // Count of -1 puts no limit on the rows.
                Assert.Equal(2, Tabla(plgoc.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref dueno)).Rows.Count);
                Assert.Equal(2, registros);
                // An array of values binds as @p1 and onward in the given command text.
                parametros = new object[] { 2L };
                Assert.Equal("Luis", Tabla(plgoc.AS_GetRecords("clientes", -1, out registros, 0, "select nombre from clientes where id = @p1", ref parametros, ref dueno)).Rows[0][0]);

                // Column names come back newline-separated, in table order.
                Assert.Equal("id\nnombre", plgoc.AS_GetParams("clientes", ref dueno));
                // The row packet's first column (id = 2) is the key used to look up the full row.
                Assert.Equal("Luis", Tabla(plgoc.AS_RowRequest("clientes", Paquete(new object[] { 2L, null }), 0, ref dueno)).Rows[0]["nombre"]);
                // The first element is the SQL and the rest are its bind values; the single value
                // it selects is returned.
                Assert.Equal("Ana", plgoc.AS_DataRequest("clientes", new object[] { "select nombre from clientes where id = @p1", 1L }));
            }
        }

        [Fact]
        public void Proveedor_aplica_cambios_y_ejecuta_comandos()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "create table personas (id integer primary key, nombre text); insert into personas values (1, 'Ana')");
                int errores;
                object dueno = null;
                // Rows are inserted or replaced by key: id 1 becomes Eva and id 2 is added.
                // Success comes back here as DBNull.Value with an error count of zero.
                Assert.Equal(DBNull.Value, plgoc.AS_ApplyUpdates("personas", Paquete(new object[] { 1L, "Eva" }, new object[] { 2L, "Luis" }), -1, out errores, ref dueno));
                Assert.Equal(0, errores);

                // A single value binds as @p1; after the call, Params holds the number of rows
                // affected.
                object parametros = 2L;
                plgoc.AS_Execute("personas", "update personas set nombre = 'Pedro' where id = @p1", ref parametros, ref dueno);
                Assert.Equal(1, parametros);
                object[] filas = Filas(plgoc, "select nombre from personas order by id");
                Assert.Equal(new object[] { "Eva" }, (object[])filas[0]);
                Assert.Equal(new object[] { "Pedro" }, (object[])filas[1]);
            }
        }

        [Fact]
        public void Error_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            object dueno = null;
            using (KNmPlgoc plgoc = Conectar())
                Assert.Equal("El proveedor noexiste no existe", Assert.Throws<COMException>(() => plgoc.AS_GetParams("noexiste", ref dueno)).Message);
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_reconecta_y_reintenta()
        {
            using (KNmPlgoc plgoc = Conectar())
            {
                Filas(plgoc, "create table reconexion (id integer); insert into reconexion values (13)");
                // The restart ends the client's session; the database file survives it, so the row
                // read below is still there.
                g_Servidor.Detener();
                g_Servidor.Iniciar();

                int registros;
                object parametros = DBNull.Value, dueno = null;
                plgoc.AS_GetRecords("reconexion", -1, out registros, 0, "", ref parametros, ref dueno);
                // The call succeeding shows the client reconnected on its own after the failure.
                Assert.Equal(1, registros);
                // la nueva sesion tiene el usuario del primer login
                Assert.Equal(new object[] { "ana" }, (object[])Filas(plgoc, "select usuario from rmt where id = " + plgoc.GenerarRMT(new object[] { "R" }))[0]);
            }
        }

        [Fact]
        public void Dispose_libera_la_conexion()
        {
            KNmPlgoc plgoc = Conectar();
            plgoc.Dispose();
            // After Dispose, calls fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => plgoc.BuscarFechaServidor()).Message);
        }
    }
    #endregion
}
