using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at the given host and
    /// port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(ServiceEndpoints.Binding(), ServiceEndpoints.Address(host, port));
            ServiceEndpoints.ApplyKnownTypes(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }

    /// <summary>
    /// Binding and address shared by the client channel and the server's endpoint.
    /// </summary>
    public static class ServiceEndpoints
    {
        public static Binding Binding()
        {
            // The contract requires a session; there is no Windows security to ask for.
            return new NetTcpBinding(SecurityMode.None);
        }

        public static string Address(string host, string port)
        {
            return "net.tcp://" + host + ":" + port + "/AppServer";
        }

        /// <summary>
        /// Hands each operation's own known types ([ServiceKnownType]) to its serializer. Mono
        /// passes them to the serializer of asynchronous operations only, so an object[] inside
        /// an object parameter or result would fail to (de)serialize.
        /// </summary>
        public static void ApplyKnownTypes(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        private class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operation;

            public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, operation.KnownTypes);
            }
        }
    }
}
