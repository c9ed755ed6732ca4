// Does the Kactus Delphi client's part: it creates KNmTraru, as the client does through COM, and drives it.
// Use: KNmTraruClient.exe HOST PORT USER PASSWORD SQL
using System;
using System.Runtime.InteropServices;
using KNmTraruBD;

namespace KNmTraruClient
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmTraru traru = new KNmTraru();
            try
            {
                traru.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // User and password travel as one object array; only a response of 0 lets the date
                // and SQL calls run, but dataOut and error are printed either way.
                int response = traru.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + response + " [" + Texto(dataOut) + "] " + error);
                if (response == 0)
                {
                    Console.WriteLine("BuscarFechaServidor: " + traru.BuscarFechaServidor());
                    response = traru.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
                    Console.WriteLine("EjecutarSQL: " + response + " [" + Texto(dataOut) + "] " + error);
                }
            }
            catch (COMException e)
            {
                // Timeouts, server faults and failed re-logins reach the caller as COMException,
                // as the tests check, so they are printed instead of ending the run.
                Console.WriteLine("COMException: " + e.Message);
            }
            // Dispose is reached after a normal run and after a caught COMException alike.
            traru.Dispose();
        }

        private static string Texto(object datos)
        {
            // An array such as {"ana", "clave"} prints as "ana, clave"; anything else goes through
            // Convert.ToString, so null prints as an empty string.
            return datos is object[] ? string.Join(", ", (object[])datos) : Convert.ToString(datos);
        }
    }
}
