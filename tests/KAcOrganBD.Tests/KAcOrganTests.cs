/*
 * Runs KAcOrgan against an in-process Servidor on a loopback port that the system picks, checking
 * each client call end to end against Servicio's handling over the server's in-memory SQLite
 * database. Every test except the inactivity one shares one static server and its log, so tables
 * made in one test are visible to the others, and the tests create tables with different names.
 * Calls go through Conectar, which logs in first, because Despachar rejects any call before
 * ProgramLogin.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using KAcOrganWCF;
using Xunit;

namespace KAcOrganBD.Tests
{
	public class KAcOrganTests
	{
		static readonly StringWriter Log = new StringWriter();
		/// <summary>
		/// Port 0 lets the system choose a free port, which is read back through Puerto. The log is
		/// synchronized because each connection is served on its own thread and writes to it.
		/// </summary>
		static readonly Servidor Servidor = new Servidor(0, 600, TextWriter.Synchronized(Log));

		static KAcOrgan Conectar(Servidor servidor)
		{
			KAcOrgan organ = new KAcOrgan();
			organ.Set_Appserver("localhost", servidor.Puerto.ToString());
			object datos;
			string error;
			// Any non-empty user passes Servicio.ProgramLogin; no password is checked.
			Assert.Equal(0, organ.ProgramLogin(new object[] { "admin" }, out datos, out error));
			return organ;
		}

		[Fact]
		public void ProgramLoginEntraConUsuarioYRechazaElVacio()
		{
			KAcOrgan organ = new KAcOrgan();
			organ.Set_Appserver("localhost", Servidor.Puerto.ToString());
			object datos;
			string error;
			// An empty user makes ProgramLogin return 1 with its message. Items after the user,
			// here the password, are ignored, and the user comes back alone in the output.
			Assert.Equal(1, organ.ProgramLogin(new object[] { "" }, out datos, out error));
			Assert.Equal("Debe indicar el usuario", error);
			Assert.Equal(0, organ.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
			Assert.Equal(new object[] { "admin" }, (object[])datos);
			Assert.Equal("", error);
		}

		[Fact]
		public void BuscarFechaServidorDaLaFechaDelServidor()
		{
			Assert.InRange(Conectar(Servidor).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void EjecutarSQLCreaInsertaConsultaYDevuelveElError()
		{
			KAcOrgan organ = Conectar(Servidor);
			object filas;
			string error;
			Assert.Equal(0, organ.EjecutarSQL(new object[] { "create table sql_prueba (id integer, nombre text)" }, out filas, out error));
			// Parameters bind by position as @p0, @p1 and so on. The null is sent as DBNull and
			// read back as null, and SQLite integers read back as long, hence 1L in the expected
			// rows.
			organ.EjecutarSQL(new object[] { "insert into sql_prueba values (@p0, @p1), (@p2, @p3)", 1, "uno", 2, null }, out filas, out error);
			Assert.Equal(0, organ.EjecutarSQL(new object[] { "select * from sql_prueba where id >= @p0 order by id", 1 }, out filas, out error));
			Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, (object[])filas);
			// The missing table raises a SqliteException, which EjecutarSQL turns into a return of
			// 1 with SQLite's message.
			Assert.Equal(1, organ.EjecutarSQL(new object[] { "select * from no_existe" }, out filas, out error));
			Assert.Contains("no such table", error);
		}

		[Fact]
		public void ProveedoresLeenSusTablas()
		{
			KAcOrgan organ = Conectar(Servidor);
			object filas, owner = null, parametros = new object[] { 1 };
			string error;
			int cuantos;
			organ.EjecutarSQL(new object[] { "create table clientes (codigo integer, nombre text); insert into clientes values (1, 'Ana'), (2, 'Luis'), (3, 'Eva')" }, out filas, out error);
			Assert.Contains("clientes", ((string)organ.AS_GetProviderNames()).Split(','));
			// Count 1 stops the reader after one row: codes 2 and 3 both match @p0 = 1, but only
			// Luis is read and RecsOut is 1.
			filas = organ.AS_GetRecords("clientes", 1, out cuantos, 0, "select nombre from clientes where codigo > @p0 order by codigo", ref parametros, ref owner);
			Assert.Equal(new object[] { new object[] { "Luis" } }, (object[])filas);
			Assert.Equal(1, cuantos);
			Assert.Equal("", parametros);
			parametros = DBNull.Value;
			// Count -1 never equals the row count, so every row is read. A null CommandText falls
			// back to selecting all of the provider's table, giving its 3 rows.
			Assert.Equal(3, ((object[])organ.AS_GetRecords("clientes", -1, out cuantos, 0, null, ref parametros, ref owner)).Length);
			Assert.Equal(new object[] { "codigo", "nombre" }, (object[])organ.AS_GetParams("clientes", ref owner));
			// RowRequest matches the row against the table's first column, codigo, so 3 finds Eva.
			Assert.Equal(new object[] { 3L, "Eva" }, (object[])organ.AS_RowRequest("clientes", 3, 0, ref owner));
			// DataRequest takes the SQL first and its parameters after it: a count of 3 minus 1
			// gives 2.
			Assert.Equal(new object[] { new object[] { 2L } }, (object[])organ.AS_DataRequest("clientes", new object[] { "select count(*) - @p0 from clientes", 1 }));
		}

		[Fact]
		public void ProveedoresEscribenEnSusTablas()
		{
			KAcOrgan organ = Conectar(Servidor);
			object filas, owner = null, parametros = new object[] { 5.0 };
			string error;
			int errores;
			organ.EjecutarSQL(new object[] { "create table pedidos (numero integer primary key, total real)" }, out filas, out error);
			// Both rows insert without error, so the server returns null, which the test expects
			// to arrive as DBNull.
			Assert.Equal(DBNull.Value, organ.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1, 10.5 }, new object[] { 2, 20.0 } }, -1, out errores, ref owner));
			Assert.Equal(0, errores);
			// Key 1 already exists, so the primary key makes the insert fail. Its one message
			// comes back as a single-item array with an ErrorCount of 1.
			Assert.Single((object[])organ.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1, 0.0 } }, -1, out errores, ref owner));
			Assert.Equal(1, errores);
			// Params comes back holding ExecuteNonQuery's count of 2 updated rows. The totals
			// become 15.5 and 25.0, which sum to 40.5.
			organ.AS_Execute("pedidos", "update pedidos set total = total + @p0", ref parametros, ref owner);
			Assert.Equal(2, parametros);
			organ.EjecutarSQL(new object[] { "select sum(total) from pedidos" }, out filas, out error);
			Assert.Equal(40.5, ((object[])((object[])filas)[0])[0]);
		}

		[Fact]
		public void GenericLlamaAlServidorYSuFallaLlegaComoCOMException()
		{
			KAcOrgan organ = Conectar(Servidor);
			object salida;
			// Generic looks up the server method by name and passes the remaining items as its
			// arguments. GenerarRMT gets the three-item array and returns 3, wrapped in a one-item
			// output. An unknown name throws on the server, and the test expects that to reach the
			// client as a COMException.
			Assert.Equal(0, organ.Generic(new object[] { "GenerarRMT", new object[] { "a", "b", "c" } }, out salida));
			Assert.Equal(new object[] { 3 }, (object[])salida);
			COMException e = Assert.Throws<COMException>(() => organ.Generic(new object[] { "NoExiste" }, out salida));
			Assert.Contains("NoExiste", e.Message);
		}

		[Fact]
		public void BuscarPathProgramaArregloDaUnaRutaPorPrograma()
		{
			object salida;
			// Each program becomes a path under the server's base directory, with .exe and the
			// parameters appended, so only the endings are fixed.
			Conectar(Servidor).BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/u admin", "A", "admin", out salida);
			object[] rutas = (object[])salida;
			Assert.Equal(2, rutas.Length);
			Assert.EndsWith("NOMINA.exe /u admin", (string)rutas[0]);
			Assert.EndsWith("CONTAB.exe /u admin", (string)rutas[1]);
		}

		[Fact]
		public void GenerarRMTCuentaLoRecibido()
		{
			Assert.Equal(2, Conectar(Servidor).GenerarRMT(new object[] { "x", "y" }));
		}

		[Fact]
		public void ActualizarSalidasYAsignaEmpresaLleganAlServidor()
		{
			KAcOrgan organ = Conectar(Servidor);
			organ.ActualizarSalidas("NOMINA");
			organ.AsignaEmpresa(new object[] { "EMP01" });
			// Despachar logs each operation name with its inputs, with arrays in brackets; this is
			// how these void calls are seen to arrive.
			Assert.Contains("ActualizarSalidas NOMINA", Log.ToString());
			Assert.Contains("AsignaEmpresa [EMP01]", Log.ToString());
		}

		[Fact]
		public void DisposeCierraElCanal()
		{
			KAcOrgan organ = Conectar(Servidor);
			organ.Dispose();
			Assert.Throws<COMException>(() => organ.BuscarFechaServidor());
		}

		[Fact]
		public void SesionCaidaVuelveAEntrarOAvisaLaInactividad()
		{
			// This server drops a session after 1 second without a read, so each 2-second sleep
			// closes the connection. Its own database is new, so sqlite_master is empty. The first
			// two calls are expected to succeed anyway, and the third to fail with a message about
			// inactivity.
			KAcOrgan organ = Conectar(new Servidor(0, 1, TextWriter.Null));
			object filas, owner = null, parametros = "";
			string error;
			int cuantos;
			Thread.Sleep(2000);
			Assert.Empty((object[])organ.AS_GetRecords("sqlite_master", -1, out cuantos, 0, "", ref parametros, ref owner));
			Thread.Sleep(2000);
			Assert.Equal(0, organ.EjecutarSQL(new object[] { "select 1" }, out filas, out error));
			Assert.Equal(new object[] { new object[] { 1L } }, (object[])filas);
			Thread.Sleep(2000);
			COMException e = Assert.Throws<COMException>(() => organ.Generic(new object[] { "GenerarRMT", new object[0] }, out filas));
			Assert.Contains("inactividad", e.Message);
		}
	}
}
