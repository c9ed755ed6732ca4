using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String servidor, String puerto)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/");
            // Security is off, so the service endpoint must also use SecurityMode.None or the
            // channel can't connect.
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
