using System.ServiceModel;

namespace KactusDiscovery
{
	/// Abre el canal net.tcp, cifrado con TLS y con el certificado del servidor validado, al servidor de aplicaciones Kactus (host, puerto) para el contrato T
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string pStHost, string pStPuerto)
		{
			string direccion = "net.tcp://" + pStHost + ":" + pStPuerto + "/" + typeof(T).Name.Substring(1);
			Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport) { Security = { Transport = { ClientCredentialType = TcpClientCredentialType.None } } }, new EndpointAddress(direccion)).CreateChannel();
		}
	}
}
