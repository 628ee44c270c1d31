/*
 * Wraps an XmlElement as a Node, so the shared Node logic reads and writes an XML document.
 * Children are the element's child elements, and attributes are its XML attributes, stored as
 * text. Create starts an in-memory document with one root element, and Load reads a file and wraps
 * its document element. Save writes the whole owning document, whichever node it is called on.
 * Each child read wraps the element in a new XNode, so two reads of one child give different
 * objects over the same element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Dalrania.Collections
{
    /// <summary>
    /// A Node over an XML document: child elements are its children and XML attributes its
    /// attributes, stored as text.
    /// </summary>
    public class XNode : Node
    {
        private readonly XmlElement Element;
        private XNode(XmlElement element)
        { this.Element = element; }
        public static XNode Create(string rootName)
        {
            XmlDocument document = new XmlDocument();
            return new XNode((XmlElement)document.AppendChild(document.CreateElement(rootName)));
        }
        public static XNode Load(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return new XNode(document.DocumentElement);
        }
        public void Save(string path)
        { Element.OwnerDocument.Save(path); }
        public override bool Exists
        { get { return true; } }
        public override bool IsReadOnly
        { get { return false; } }
        public override string Name
        { get { return Element.Name; } }
        /// <summary>
        /// Only element nodes count, so text, comments and whitespace between elements do not shift
        /// the indexes that GetChildNames and InnerGetChild share.
        /// </summary>
        private IEnumerable<XmlElement> ChildElements
        { get { return Element.ChildNodes.OfType<XmlElement>(); } }
        /// <summary>
        /// For XML, adding and setting are the same, because XmlElement.SetAttribute creates an
        /// attribute that is missing.
        /// </summary>
        protected override void InnerAddAttribute(string name, object value)
        { InnerSetAttribute(name, value); }
        protected override Node InnerAddChild(string name)
        { return new XNode((XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement(name))); }
        protected override object InnerGetAttribute(string name)
        { return Element.HasAttribute(name) ? Element.GetAttribute(name) : null; }
        protected override IList<string> GetAttributeNames()
        { return Element.Attributes.Cast<XmlAttribute>().Select(attribute => attribute.Name).ToList(); }
        /// <summary>
        /// ElementAt walks the children from the start on each call.
        /// </summary>
        protected override Node InnerGetChild(int index)
        { return new XNode(ChildElements.ElementAt(index)); }
        protected override IList<string> GetChildNames()
        { return ChildElements.Select(element => element.Name).ToList(); }
        protected override void InnerRemoveAttribute(string name)
        { Element.RemoveAttribute(name); }
        protected override void InnerRemoveChild(string name)
        { Element.RemoveChild(ChildElements.First(element => element.Name == name)); }
        /// <summary>
        /// A null from Coerce.To is written as an empty string, so the attribute stays present.
        /// </summary>
        protected override void InnerSetAttribute(string name, object value)
        { Element.SetAttribute(name, Coerce.To<string>(value) ?? ""); }
    }
}
