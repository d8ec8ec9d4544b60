using System;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the remote service: net.tcp://{valueA}/{valueB}, where valueA is the
    /// app server's "host:port" and valueB the service's name. The binding carries a session,
    /// because the contract requires one.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = (T)new DeferredChannel(factory).GetTransparentProxy();
        }

        /// <summary>
        /// Mono's net.tcp channel connects while it is created. This proxy creates it at the first
        /// operation instead, as .NET does, so an unreachable server fails that call with an
        /// EndpointNotFoundException. Until then the channel members (State, Close, Abort) go to
        /// the factory.
        /// </summary>
        class DeferredChannel : RealProxy, IRemotingTypeInfo
        {
            readonly ChannelFactory<T> factory;
            object channel;

            public DeferredChannel(ChannelFactory<T> factory) : base(typeof(T))
            {
                this.factory = factory;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type type, object o)
            {
                return type.IsAssignableFrom(typeof(T)) || type.IsAssignableFrom(typeof(IClientChannel));
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                try
                {
                    if (channel == null && call.MethodBase.DeclaringType == typeof(T))
                    {
                        try
                        {
                            channel = factory.CreateChannel();
                        }
                        catch (SocketException exception)
                        {
                            throw new EndpointNotFoundException(exception.Message, exception);
                        }
                    }
                    object result = call.MethodBase.Invoke(channel ?? factory, args);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException exception)
                {
                    return new ReturnMessage(exception.InnerException, call);
                }
                catch (Exception exception)
                {
                    return new ReturnMessage(exception, call);
                }
            }
        }
    }
}
