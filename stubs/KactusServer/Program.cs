// Sustituto (stand-in) del servidor de aplicaciones Kactus: sirve el contrato IKNmPlgocWCF
// por net.tcp (una instancia por sesion) y guarda sus datos en una base SQLite.
// Uso: mono KactusServer.exe <puerto> <archivo de base de datos>
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmPlgocBD.ServiceReference;

namespace KactusServer
{
    #region Programa
    class Program
    {
        static void Main(string[] args)
        {
            Servicio.g_Conexion = "Data Source=" + args[1];
            using (SqliteConnection con = Servicio.Abrir())
            {
                new SqliteCommand("create table if not exists salidas (codigo text, usuario text, empresa text, fecha datetime);" +
                                  "create table if not exists programas (codigo text primary key, ruta text);" +
                                  "create table if not exists rmt (id integer primary key autoincrement, datos text, usuario text, empresa text)", con).ExecuteNonQuery();
            }

            string direccion = "net.tcp://localhost:" + args[0] + "/IKNmPlgocWCF";
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmPlgocWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("KactusServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
    #endregion


    #region Servicio
    /// <summary>
    /// Operaciones del servidor; el usuario y la empresa son los de la sesion.
    /// Mono solo lleva al cliente el mensaje de un error (FaultException o de la base) con IncludeExceptionDetailInFaults
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmPlgocWCF
    {
        public static string g_Conexion;
        private string g_usuario;
        private string g_empresa;

        #region Base de datos

        public static SqliteConnection Abrir()
        {
            SqliteConnection con = new SqliteConnection(g_Conexion);
            con.Open();
            return con;
        }

        // Enlaza los valores desde la posicion desde como @p1, @p2, ...
        static SqliteCommand Comando(SqliteConnection con, string sql, object[] valores, int desde)
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            for (int i = desde; valores != null && i < valores.Length; i++)
                cmd.Parameters.AddWithValue("@p" + (i - desde + 1), valores[i]);
            return cmd;
        }

        // Filas leidas, cada una un arreglo de sus valores
        static object[] Filas(SqliteDataReader lector)
        {
            List<object> filas = new List<object>();
            while (lector.Read())
            {
                object[] fila = new object[lector.FieldCount];
                lector.GetValues(fila);
                for (int i = 0; i < fila.Length; i++)
                    if (fila[i] is DBNull) fila[i] = null;
                filas.Add(fila);
            }
            return filas.ToArray();
        }

        // Un proveedor es una tabla de la base
        static string Proveedor(SqliteConnection con, string ProviderName)
        {
            if (Convert.ToInt64(Comando(con, "select count(*) from sqlite_master where type = 'table' and name = @p1", new object[] { ProviderName }, 0).ExecuteScalar()) == 0)
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            return "\"" + ProviderName + "\"";
        }

        static DataTable Leer(SqliteConnection con, string sql, object[] valores, int maximo)
        {
            DataTable tabla = new DataTable("datos");
            using (SqliteDataReader lector = Comando(con, sql, valores, 0).ExecuteReader())
                tabla.Load(lector);
            while (maximo >= 0 && tabla.Rows.Count > maximo)
                tabla.Rows.RemoveAt(maximo);
            return tabla;
        }

        // Paquete de datos: el XML de la tabla con su esquema
        static string Paquete(DataTable tabla)
        {
            StringWriter escritor = new StringWriter();
            tabla.WriteXml(escritor, XmlWriteMode.WriteSchema);
            return escritor.ToString();
        }

        static DataTable Tabla(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla;
        }

        #endregion


        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = Tabla(Delta);
            List<string> errores = new List<string>();
            string columnas = "", marcas = "";
            for (int i = 0; i < delta.Columns.Count; i++)
            {
                columnas += (i > 0 ? ", \"" : "\"") + delta.Columns[i].ColumnName + "\"";
                marcas += (i > 0 ? ", @p" : "@p") + (i + 1);
            }
            using (SqliteConnection con = Abrir())
            {
                string sql = "insert or replace into " + Proveedor(con, ProviderName) + " (" + columnas + ") values (" + marcas + ")";
                foreach (DataRow fila in delta.Rows)
                {
                    try
                    {
                        Comando(con, sql, fila.ItemArray, 0).ExecuteNonQuery();
                    }
                    catch (SqliteException ex)
                    {
                        errores.Add(ex.Message);
                    }
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            using (SqliteConnection con = Abrir())
            {
                DataTable tabla = Leer(con, CommandText == "" ? "select * from " + Proveedor(con, ProviderName) : CommandText, Params, Count);
                RecsOut = tabla.Rows.Count;
                return Paquete(tabla);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            using (SqliteConnection con = Abrir())
            {
                Proveedor(con, ProviderName);
                object valor = Comando(con, (string)Data[0], Data, 1).ExecuteScalar();
                return valor is DBNull ? null : valor;
            }
        }

        public object AS_GetProviderNames()
        {
            List<string> nombres = new List<string>();
            using (SqliteConnection con = Abrir())
                foreach (DataRow fila in Leer(con, "select name from sqlite_master where type = 'table' order by name", null, -1).Rows)
                    nombres.Add((string)fila[0]);
            return string.Join("\n", nombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            List<string> columnas = new List<string>();
            using (SqliteConnection con = Abrir())
                foreach (DataColumn columna in Leer(con, "select * from " + Proveedor(con, ProviderName), null, 0).Columns)
                    columnas.Add(columna.ColumnName);
            return string.Join("\n", columnas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            DataTable fila = Tabla(Row);
            using (SqliteConnection con = Abrir())
                return Paquete(Leer(con, "select * from " + Proveedor(con, ProviderName) + " where \"" + fila.Columns[0].ColumnName + "\" = @p1",
                                    new object[] { fila.Rows[0][0] }, -1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            using (SqliteConnection con = Abrir())
            {
                Proveedor(con, ProviderName);
                Params = Comando(con, CommandText, Params == null ? null : new object[] { Params }, 0).ExecuteNonQuery();
            }
        }

        #endregion


        #region IKNmPlgocWCF Members

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            pStError = "";
            if (usuario == "")
            {
                pStError = "Usuario no valido";
                return 1;
            }
            g_usuario = usuario;
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            using (SqliteConnection con = Abrir())
            using (SqliteDataReader lector = Comando(con, (string)pDataIN[0], pDataIN, 1).ExecuteReader())
            {
                pDataOUT = Filas(lector);
                return lector.FieldCount > 0 ? pDataOUT.Length : lector.RecordsAffected;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            using (SqliteConnection con = Abrir())
                Comando(con, "insert into salidas (codigo, usuario, empresa, fecha) values (@p1, @p2, @p3, @p4)",
                        new object[] { pStCodProg, g_usuario, g_empresa, DateTime.Now }, 0).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            using (SqliteConnection con = Abrir())
                for (int i = 0; i < pDataOUT.Length; i++)
                {
                    object ruta = Comando(con, "select ruta from programas where codigo = @p1", pArrPrograma, i).ExecuteScalar();
                    if (ruta != null && !(ruta is DBNull))
                        pDataOUT[i] = string.IsNullOrEmpty(pStParams) ? ruta : ruta + " " + pStParams;
                }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            using (SqliteConnection con = Abrir())
                return Convert.ToInt32(Comando(con, "insert into rmt (datos, usuario, empresa) values (@p1, @p2, @p3); select last_insert_rowid()",
                                               new object[] { string.Join(";", pDataIN), g_usuario, g_empresa }, 0).ExecuteScalar());
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                using (SqliteConnection con = Abrir())
                using (SqliteDataReader lector = Comando(con, (string)pDataIN[0], null, 0).ExecuteReader())
                    pDataOUT = Filas(lector);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion
    }
    #endregion
}
