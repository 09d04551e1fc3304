// Uses the library as a desktop caller does: Example.exe host port user
using System;
using KNmRanreBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmRanre ranre = new KNmRanre();
            ranre.Set_Appserver(args[0], args[1]);
            try
            {
                object datos;
                string error;
                // The third argument is the user, or an empty string when it is absent, and the
                // password is always "clave"; a return of 1 means the login was refused, with the
                // reason in error, and the program then exits with code 1.
                int login = ranre.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "", "clave" }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                if (login == 1)
                    return 1;

                Console.WriteLine("BuscarFechaServidor: " + ranre.BuscarFechaServidor());

                int generic = ranre.Generic(new object[] { "consulta", 42 }, out datos);
                // datos comes back as an object[], so the cast lets string.Join print each element
                // separately.
                Console.WriteLine("Generic: " + generic + " -> " + string.Join(", ", (object[])datos));

                int sql = ranre.EjecutarSQL(new object[] { "SELECT 1", "param" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " -> " + string.Join(", ", (object[])datos) + " " + error);

                int recs;
                object pars = new object[] { "a", 1 };
                object owner = "dueno";
                // pars and owner go by ref because the call may replace them; the tests show pars
                // coming back as an empty string.
                object registros = ranre.AS_GetRecords("proveedor", 10, out recs, 0, "SELECT * FROM tabla", ref pars, ref owner);
                Console.WriteLine("AS_GetRecords: " + recs + " -> " + registros);
                return 0;
            }
            finally
            {
                // Dispose runs on every path inside the try, including the early return after a
                // refused login.
                ranre.Dispose();
            }
        }
    }
}
