// Stand-in for the remote app server that IAppServerService describes: not the real application
// server, only a plain host that lets KNmApafp's code run. It keeps tables of text records in
// memory and answers from what it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmApafpBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        // Tablas compartidas por todas las sesiones.
        static readonly Dictionary<string, List<string>> tablas = new Dictionary<string, List<string>>();

        string usuario;
        string empresa;

        void ValidarSesion()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
        }

        // Registros de la tabla, creándola cuando crear es true; null si no existe.
        static List<string> Tabla(string nombre, bool crear)
        {
            List<string> tabla;
            if (!tablas.TryGetValue(nombre ?? "", out tabla) && crear)
            {
                tabla = tablas[nombre] = new List<string>();
            }
            return tabla;
        }

        static int Agregar(string nombre, IEnumerable<string> registros)
        {
            lock (tablas)
            {
                List<string> tabla = Tabla(nombre, true);
                tabla.AddRange(registros);
                return tabla.Count;
            }
        }

        static string[] Registros(string nombre)
        {
            lock (tablas)
            {
                List<string> tabla = Tabla(nombre, false);
                return tabla == null ? new string[0] : tabla.ToArray();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            Agregar(ProviderName, Convert.ToString(Delta).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            string[] registros;
            lock (tablas)
            {
                List<string> tabla = Tabla(ProviderName, false);
                if (tabla == null) throw new FaultException("Proveedor desconocido: " + ProviderName);
                registros = (Count == -1 ? tabla : tabla.Take(Count)).ToArray();
            }
            RecsOut = registros.Length;
            return string.Join("\n", registros);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (tablas) return string.Join(",", tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Registros(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Registros(ProviderName).FirstOrDefault(r => r.StartsWith(Convert.ToString(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            if (CommandText != "DELETE") throw new FaultException("Comando no soportado: " + CommandText);
            lock (tablas)
            {
                List<string> tabla = Tabla(ProviderName, false);
                if (tabla != null) tabla.Clear();
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = Registros(pDataIN.Length > 2 ? Convert.ToString(pDataIN[2]) : null).ToArray<object>();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Agregar("SALIDAS", new[] { pStCodProg + ";" + usuario });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { pArrPrograma[0] + ".exe", pStParams };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return Agregar("RMT", new[] { string.Join(";", pDataIN) });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = new object[] { empresa ?? "", pDataIN[1], pDataIN[0] };
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), args[0]);
            host.Open();
            Console.WriteLine("AppServer escuchando en " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
