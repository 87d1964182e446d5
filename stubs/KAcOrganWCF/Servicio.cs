// Stand-in for the Kactus application server: the service of one session, over the SQLite database in memory that all sessions share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using KAcOrganBD.ServiceReference;

namespace KAcOrganWCF
{
	public class Servicio : IKAcOrganWCF
	{
		readonly SqliteConnection bd;
		public string Usuario { get; private set; }
		object empresa;

		public Servicio(SqliteConnection pBd) { bd = pBd; }

		SqliteCommand Comando(string pStSQL, object[] pParametros)
		{
			SqliteCommand comando = bd.CreateCommand();
			comando.CommandText = pStSQL;
			for (int i = 0; pParametros != null && i < pParametros.Length; i++)
				comando.Parameters.AddWithValue("@p" + i, pParametros[i] ?? DBNull.Value);
			return comando;
		}

		object[] Filas(string pStSQL, object[] pParametros, int pMaximo = -1)
		{
			List<object> filas = new List<object>();
			lock (bd)
				using (SqliteDataReader lector = Comando(pStSQL, pParametros).ExecuteReader())
					while (filas.Count != pMaximo && lector.Read())
						filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
			return filas.ToArray();
		}

		object[] Columnas(string pStTabla)
		{
			lock (bd)
				using (SqliteDataReader lector = Comando("select * from " + pStTabla, null).ExecuteReader())
					return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			List<object> errores = new List<object>();
			foreach (object[] fila in (object[])Delta)
			{
				try
				{
					Filas("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select((v, i) => "@p" + i)) + ")", fila);
				}
				catch (SqliteException e)
				{
					errores.Add(e.Message);
				}
			}
			ErrorCount = errores.Count;
			return ErrorCount == 0 ? null : errores.ToArray();
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			object[] filas = Filas(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count);
			RecsOut = filas.Length;
			return filas;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Filas((string)Data[0], Data.Skip(1).ToArray());
		}

		// el contrato no declara object[] para esta operacion: los nombres van en un texto separado por comas
		public object AS_GetProviderNames()
		{
			return string.Join(",", Filas("select name from sqlite_master where type = 'table'", null).Select(f => ((object[])f)[0]));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return Columnas(ProviderName);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return Filas("select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = @p0", new[] { Row }).FirstOrDefault();
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			lock (bd)
				Params = Comando(CommandText, Params as object[] ?? new[] { Params }).ExecuteNonQuery();
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			string u = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
			pDataOUT = null;
			pStError = "";
			if (u == "")
			{
				pStError = "Debe indicar el usuario";
				return 1;
			}
			Usuario = u;
			pDataOUT = new object[] { Usuario };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			MethodInfo funcion = GetType().GetMethod((string)pDataIN[0]);
			if (funcion == null)
				throw new Exception("Funcion desconocida en el servidor: " + pDataIN[0]);
			pDataOUT = new[] { funcion.Invoke(this, pDataIN.Skip(1).ToArray()) };
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(AppContext.BaseDirectory, p + ".exe") + " " + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			empresa = pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pStError = "";
			try
			{
				pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1).ToArray());
				return 0;
			}
			catch (SqliteException e)
			{
				pDataOUT = new object[0];
				pStError = e.Message;
				return 1;
			}
		}
	}
}
