// Plays the part of a COM client of KNmApafpBD.KNmApafp: creates the class, connects it to an
// app server, logs in, writes and reads two records through a MIDAS provider.
using System;
using KNmApafpBD;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("Uso: Example.exe <host:puerto> <servicio> <usuario> <clave>");
            return 2;
        }
        // There is no COM here: new KNmApafp() stands for CreateObject("KNmApafpBD.KNmApafp").
        KNmApafp servidor = new KNmApafp();
        servidor.Set_Appserver(args[0], args[1]);
        object datosSalida;
        string error;
        int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error);
        Console.WriteLine("ProgramLogin: " + resultado + " " + error);
        if (resultado == 0 && datosSalida is object[])
        {
            int errores, registros;
            object ownerData = null, parametros = DBNull.Value;
            servidor.AS_ApplyUpdates("CLIENTES", "1;Ana\n2;Luis", 0, out errores, ref ownerData);
            object datos = servidor.AS_GetRecords("CLIENTES", -1, out registros, 0, "", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords (" + registros + "):\n" + datos);
            Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
        }
        servidor.Dispose();
        return resultado;
    }
}
