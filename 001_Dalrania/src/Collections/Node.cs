using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalrania.Collections
{
    /// <summary>
    /// A tree of settings: each node has a name, named attributes and named children. Subclasses
    /// store it (RegistryNode in the registry, XNode in an XML file); this class gives callers one
    /// way to read and write it. Names compare without regard to case, as the registry's do.
    /// </summary>
    public abstract class Node : IEnumerable<Node>, IDisposable
    {
        private readonly NodeAttributes _attributes;
        protected Node()
        { _attributes = new NodeAttributes(this); }
        public abstract bool Exists { get; }
        public abstract bool IsReadOnly { get; }
        public abstract string Name { get; }
        protected bool Disposed { get; private set; }
        public virtual void Dispose()
        { Disposed = true; }

        protected abstract void InnerAddAttribute(string name, object value);
        protected abstract Node InnerAddChild(string name);
        protected abstract object InnerGetAttribute(string name);
        protected abstract IList<string> GetAttributeNames();
        protected abstract Node InnerGetChild(int index);
        protected abstract IList<string> GetChildNames();
        protected abstract void InnerRemoveAttribute(string name);
        protected abstract void InnerRemoveChild(string name);
        protected abstract void InnerSetAttribute(string name, object value);

        /// <summary>
        /// Reads give a Coercible (wrapping null when the attribute is missing); writes take any
        /// value.
        /// </summary>
        public NodeAttributes Attributes
        { get { return _attributes; } }
        /// <summary>
        /// A node that does not exist has no attributes and no children.
        /// </summary>
        public bool HasAttribute(string name)
        { return Exists && IndexOf(GetAttributeNames(), name) >= 0; }
        public Coercible GetAttribute(string name)
        { return new Coercible(InnerGetAttribute(name)); }
        /// <summary>
        /// A missing attribute gives the default, which may itself be a Coercible.
        /// </summary>
        public Coercible GetAttribute(string name, object defaultValue)
        {
            if (HasAttribute(name))
                return GetAttribute(name);
            return defaultValue as Coercible ?? new Coercible(defaultValue);
        }
        /// <summary>
        /// A Coercible is unwrapped first. A new attribute is added, an existing one set.
        /// </summary>
        public void SetAttribute(string name, object value)
        {
            if (value is Coercible)
                value = ((Coercible)value).Value;
            if (HasAttribute(name))
                InnerSetAttribute(name, value);
            else
                InnerAddAttribute(name, value);
        }

        public bool HasChild(string name)
        { return Exists && IndexOf(GetChildNames(), name) >= 0; }
        /// <summary>
        /// The named child; one that does not exist yet is added.
        /// </summary>
        public Node this[string name]
        {
            get
            {
                int index = IndexOf(GetChildNames(), name);
                return index < 0 ? InnerAddChild(name) : InnerGetChild(index);
            }
        }
        private static int IndexOf(IList<string> names, string name)
        {
            for (int i = 0; i < names.Count; i++)
                if (String.Equals(names[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }
        public Node AddChild(string name)
        { return InnerAddChild(name); }
        public void RemoveChild(string name)
        { InnerRemoveChild(name); }

        public IEnumerator<Node> GetEnumerator()
        {
            int count = GetChildNames().Count;
            for (int i = 0; i < count; i++)
                yield return InnerGetChild(i);
        }
        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }

        public class NodeAttributes
        {
            private readonly Node _node;
            internal NodeAttributes(Node node)
            { _node = node; }
            public Coercible this[string name]
            {
                get { return _node.GetAttribute(name); }
                set { _node.SetAttribute(name, value); }
            }
        }
    }
}
