using System;
using KNmPlgocBD;

// Ejemplo: llama a KNmPlgoc como lo hace un cliente COM
// Uso: mono Example.exe <host> <puerto> <usuario> "<sql>"
namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            KNmPlgoc plgoc = new KNmPlgoc();
            // Arguments are host, port, user and SQL in that order; with fewer than four, indexing
            // throws before any call.
            plgoc.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            if (plgoc.ProgramLogin(new object[] { args[2] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            if (plgoc.EjecutarSQL(new object[] { args[3] }, out datos, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (object[] fila in (object[])datos)
                    Console.WriteLine(string.Join("\t", fila));

            plgoc.Dispose();
            return 0;
        }
    }
}
