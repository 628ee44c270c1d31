using System;

namespace Dalrania.Remoting
{
    /// <summary>
    /// Provides a default url for an interface to serve as an exposed remote service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class RemoteServiceDefaultUrlAttribute : Attribute
    {
        /// <summary>
        /// Applies only to interfaces. Url can also be replaced after construction.
        /// </summary>
        public RemoteServiceDefaultUrlAttribute(string url)
        { _url = url; }
        private string _url;
        public string Url { get { return _url; } set { _url = value; } }
    }
}
