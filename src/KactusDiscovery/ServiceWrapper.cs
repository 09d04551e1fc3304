using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server. The contract requires a session, so the
    /// binding is net.tcp; the address is net.tcp://{host}:{port}/{service}, where the service is
    /// the contract's type name without its leading "I".
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string servidor, string puerto)
        {
            string servicio = typeof(T).Name.Substring(1);
            EndpointAddress direccion = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, servicio));
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion);
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
