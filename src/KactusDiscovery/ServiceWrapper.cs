using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the session channel of contract T to the application server over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Channel made by the factory; it is also an IClientChannel, which Dispose closes.
        /// </summary>
        public T Channel { get; }

        /// <summary>
        /// The address is net.tcp://host:port/ followed by the contract's name.
        /// </summary>
        /// <param name="host">Host name or address of the server</param>
        /// <param name="port">Port of the server</param>
        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
