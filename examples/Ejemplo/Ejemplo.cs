/*
 * Connects to the server at HOST and PORT and logs in as USUARIO; a failed login prints the error
 * and exits with 1. It then prints the server date and the provider names. Given SQL, it prints
 * each result row with its fields joined by bars, or prints the error, and exits with 0 either
 * way.
 */
using System;
using KAcOrganBD;

namespace Ejemplo
{
	/// Hace la parte del programa Delphi que carga KAcOrgan: Ejemplo HOST PUERTO USUARIO [SQL]
	class Ejemplo
	{
		static int Main(string[] args)
		{
			KAcOrgan organ = new KAcOrgan();
			organ.Set_Appserver(args[0], args[1]);
			object datos;
			string error;
			if (organ.ProgramLogin(new object[] { args[2] }, out datos, out error) == 1)
			{
				Console.WriteLine(error);
				return 1;
			}
			Console.WriteLine("Fecha del servidor: " + organ.BuscarFechaServidor());
			Console.WriteLine("Proveedores: " + organ.AS_GetProviderNames());
			if (args.Length > 3)
			{
				if (organ.EjecutarSQL(new object[] { args[3] }, out datos, out error) == 1)
					Console.WriteLine(error);
				else
					foreach (object[] fila in (object[])datos)
						Console.WriteLine(string.Join(" | ", fila));
			}
			organ.Dispose();
			return 0;
		}
	}
}
