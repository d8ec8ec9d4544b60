using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmApafpBD;

namespace KNmApafpBD.Tests
{
    /// <summary>
    /// Starts the stand-in app server (stubs/AppServer) under mono on a free localhost port and
    /// ends its process when done; ending the process is what drops the clients' connections.
    /// Each test has its own: Mono's listener loses a connection that it accepts while another
    /// session is closing.
    /// </summary>
    public class Servidor : IDisposable
    {
        public const string Servicio = "KNmApafpWCF";
        public readonly int Puerto = PuertoLibre();
        Process proceso;

        public Servidor() { Iniciar(); }

        public static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        public void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" net.tcp://localhost:" + Puerto + "/" + Servicio)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.Contains("escuchando")) throw new InvalidOperationException("AppServer no inició: " + linea);
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>A client connected and logged in, as a COM client does.</summary>
        public KNmApafp Conectar(string usuario = "ana")
        {
            KNmApafp cliente = new KNmApafp();
            cliente.Set_Appserver("localhost:" + Puerto, Servicio);
            object salida;
            string error;
            if (cliente.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error) != 0) throw new InvalidOperationException(error);
            return cliente;
        }

        public void Dispose() { Detener(); }
    }
}
