using System;

namespace Qualevex.RemoteInterfaceFactory
{
    public class RemoteInterfaceFactory
    {
        public T get_interface<T>(string ipaddr, int port, string name)
        {
            return (T)Activator.GetObject(typeof(T), "tcp://" + ipaddr + ":" + port + "/" + name);
        }
    }
}
