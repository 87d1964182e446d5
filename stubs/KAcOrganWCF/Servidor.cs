// Stand-in for the Kactus application server: the net.tcp host (framing, TLS, binary session encoding), one Servicio a connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using Microsoft.Data.Sqlite;
using KAcOrganBD.ServiceReference;

namespace KAcOrganWCF
{
	public class Servidor
	{
		const string Ns = "http://kactus";
		static readonly Type[] Conocidos = { typeof(object[]) };
		readonly TcpListener escucha;
		readonly int inactivo;
		readonly TextWriter log;
		readonly SqliteConnection bd = new SqliteConnection("Data Source=:memory:");
		readonly X509Certificate2 certificado = Certificado();

		public int Puerto { get { return ((IPEndPoint)escucha.LocalEndpoint).Port; } }

		public Servidor(int pPuerto, int pSegundosInactivo, TextWriter pLog)
		{
			inactivo = pSegundosInactivo;
			log = pLog;
			bd.Open();
			escucha = new TcpListener(IPAddress.Loopback, pPuerto);
			escucha.Start();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient cliente = escucha.AcceptTcpClient();
					new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		static void Main(string[] args)
		{
			Servidor servidor = new Servidor(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600, Console.Out);
			Console.WriteLine("KAcOrganWCF escuchando en 127.0.0.1:" + servidor.Puerto);
			Thread.Sleep(Timeout.Infinite);
		}

		void Atender(TcpClient cliente)
		{
			using (cliente)
			{
				cliente.ReceiveTimeout = inactivo * 1000;
				Stream red = cliente.GetStream();
				MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
				BufferManager memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
				Servicio servicio = new Servicio(bd);
				try
				{
					// preambulo: version 00 01 00, modo 01 02, via 02 tamaño texto, codificacion 03 08, pedido de TLS 09 tamaño texto; luego, ya en TLS, fin 0C
					red.ReadExactly(new byte[6]);
					// The via is read and thrown away, so any endpoint path is served. A WCF
					// net.tcp host instead matches the via against its endpoints and answers an
					// unknown one with a fault record.
					red.ReadExactly(new byte[LeerTamano(red)]);
					byte[] codificacion = new byte[3];
					red.ReadExactly(codificacion);
					// codificacion[2] is the type byte of the record after the encoding record. A
					// session that does not go on to an upgrade request (0x09), such as one
					// without TLS, is dropped by closing the socket with no reply. A WCF net.tcp
					// host sends a fault record first.
					if (codificacion[2] != 0x09)
						return;
					red.ReadExactly(new byte[LeerTamano(red)]);
					red.WriteByte(0x0A);
					SslStream tls = new SslStream(red);
					tls.AuthenticateAsServer(certificado);
					red = tls;
					red.ReadExactly(new byte[1]);
					red.WriteByte(0x0B);
					while (red.ReadByte() == 0x06)
					{
						byte[] entrada = new byte[LeerTamano(red)];
						red.ReadExactly(entrada);
						ArraySegment<byte> salida = codificador.WriteMessage(Despachar(servicio, codificador.ReadMessage(new ArraySegment<byte>(entrada), memoria)), int.MaxValue, memoria);
						MemoryStream sobre = new MemoryStream();
						sobre.WriteByte(0x06);
						for (int n = salida.Count; ; n >>= 7)
						{
							sobre.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
							if (n < 0x80)
								break;
						}
						sobre.Write(salida);
						sobre.WriteTo(red);
					}
					red.WriteByte(0x07);
				}
				catch (IOException)
				{
					// sesion inactiva o cerrada por el cliente
				}
			}
		}

		// Certificado propio para localhost y 127.0.0.1, creado la primera vez y confiado por el usuario de esta maquina, para que el cliente lo valide
		static X509Certificate2 Certificado()
		{
			using (X509Store propios = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			using (X509Store confiables = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			{
				propios.Open(OpenFlags.ReadWrite);
				X509Certificate2 certificado = propios.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=KAcOrganWCF", false).FirstOrDefault(c => c.HasPrivateKey);
				if (certificado != null)
					return certificado;
				CertificateRequest pedido = new CertificateRequest("CN=KAcOrganWCF", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder nombres = new SubjectAlternativeNameBuilder();
				nombres.AddDnsName("localhost");
				nombres.AddDnsName("127.0.0.1");
				pedido.CertificateExtensions.Add(nombres.Build());
				certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
				propios.Add(certificado);
				confiables.Open(OpenFlags.ReadWrite);
				confiables.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
				return certificado;
			}
		}

		static int LeerTamano(Stream red)
		{
			int tamano = 0;
			for (int desplazamiento = 0; ; desplazamiento += 7)
			{
				int b = red.ReadByte();
				if (b < 0)
					throw new EndOfStreamException();
				tamano |= (b & 0x7F) << desplazamiento;
				if (b < 0x80)
					return tamano;
			}
		}

		static DataContractSerializer Serializador(Type tipo, string nombre)
		{
			return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, Conocidos);
		}

		static string Texto(object valor)
		{
			object[] arreglo = valor as object[];
			return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : valor == null ? "null" : valor.ToString();
		}

		Message Despachar(Servicio servicio, Message pedido)
		{
			Message respuesta;
			try
			{
				MethodInfo operacion = typeof(IKAcOrganWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
				ParameterInfo[] parametros = operacion.GetParameters();
				ParameterInfo[] entradas = parametros.Where(p => !p.IsOut).ToArray();
				object[] args = new object[parametros.Length];
				XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
				lector.ReadStartElement(operacion.Name, Ns);
				foreach (ParameterInfo p in entradas)
					args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
				log.WriteLine(operacion.Name + " " + string.Join(", ", entradas.Select(p => Texto(args[p.Position]))));
				if (servicio.Usuario == null && operacion.Name != "ProgramLogin")
					throw new Exception("La sesion no ha ingresado con ProgramLogin");
				object resultado;
				try
				{
					resultado = operacion.Invoke(servicio, args);
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException;
				}
				respuesta = Message.CreateMessage(pedido.Version, operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(w =>
				{
					w.WriteStartElement(operacion.Name + "Response", Ns);
					if (operacion.ReturnType != typeof(void))
						Serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(w, resultado);
					foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
						Serializador(p.ParameterType, p.Name).WriteObject(w, args[p.Position]);
					w.WriteEndElement();
				}));
			}
			catch (Exception e)
			{
				respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
			}
			respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
			return respuesta;
		}

		class Cuerpo : BodyWriter
		{
			readonly Action<XmlDictionaryWriter> escribir;

			public Cuerpo(Action<XmlDictionaryWriter> pEscribir) : base(true) { escribir = pEscribir; }

			protected override void OnWriteBodyContents(XmlDictionaryWriter writer) { escribir(writer); }
		}
	}
}
