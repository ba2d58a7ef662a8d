using System;
using System.ServiceModel;

//Namespace que conecta la clase con el servidor de aplicaciones
namespace KactusDiscovery
{
    #region ServiceWrapper
    /// <summary>
    /// Abre el canal WCF (net.tcp, con sesion) al servidor de aplicaciones
    /// en net.tcp://host:puerto/nombre del contrato
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="host">host del servidor de aplicaciones</param>
        /// <param name="port">puerto TCP</param>
        public ServiceWrapper(string host, string port)
        {
            // Security mode None must match the server's binding, or the channel cannot be opened.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // The path is the contract's simple type name, so the server must listen under that
            // name, as KactusServer does for IKNmPlgocWCF.
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);

            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
    #endregion
}
