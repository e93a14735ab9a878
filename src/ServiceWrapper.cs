using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: net.tcp with no security, which carries the
    /// session that the contract requires, at net.tcp://{host}:{port}/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        /// <param name="host">Host name or address of the application server.</param>
        /// <param name="port">Its port.</param>
        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
        }

        /// <summary>
        /// A new channel from the factory: the channel itself, so it can be cast to IClientChannel.
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
