using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Dalrania.Remoting
{
    /// <summary>
    /// The client side of a service exposed through .NET remoting: subclasses register the URL of
    /// their interface and hand out proxies to it.
    /// </summary>
    public abstract class RemoteService<T> where T : class
    {
        private static readonly Dictionary<Type, string> _serviceUrls = new Dictionary<Type, string>();
        private static readonly object _channelLock = new object();
        private static bool _channelRegistered = false;

        /// <summary>
        /// Replaces the URL of the service for an interface, including one given by
        /// RemoteServiceDefaultUrlAttribute.
        /// </summary>
        protected static void RegisterServiceUrl(Type type, string url)
        {
            lock (_serviceUrls)
                _serviceUrls[type] = url;
        }

        private static string GetServiceUrl()
        {
            lock (_serviceUrls)
            {
                string url;
                if (_serviceUrls.TryGetValue(typeof(T), out url))
                    return url;
            }
            foreach (RemoteServiceDefaultUrlAttribute attribute in typeof(T).GetCustomAttributes(typeof(RemoteServiceDefaultUrlAttribute), false))
                return attribute.Url;
            throw new InvalidOperationException(String.Format("No url is registered for {0}.", typeof(T).FullName));
        }

        /// <summary>
        /// An IPC client channel is registered once, when no registered channel can reach the url.
        /// </summary>
        private static void EnsureChannel(string url)
        {
            lock (_channelLock)
            {
                if (_channelRegistered)
                    return;
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    string objectUri;
                    if (channel is IChannelSender && ((IChannelSender)channel).CreateMessageSink(url, null, out objectUri) != null)
                        return;
                }
                IDictionary properties = new Hashtable();
                properties["name"] = typeof(RemoteService<>).FullName;
                ChannelServices.RegisterChannel(new IpcClientChannel(properties, null), false);
                _channelRegistered = true;
            }
        }

        /// <summary>
        /// A proxy for the registered URL. Nothing is sent until a member is called.
        /// </summary>
        protected static T GetService()
        {
            string url = GetServiceUrl();
            EnsureChannel(url);
            return (T)Activator.GetObject(typeof(T), url);
        }

        /// <summary>
        /// True when the service answers a call through its proxy.
        /// </summary>
        protected static bool InnerIsServiceAvailable
        {
            get
            {
                try
                {
                    GetService().ToString();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
