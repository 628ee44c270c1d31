/*
 * Wraps an XmlNode, possibly null, so XPath lookups can be chained and read without null checks. A
 * missing node becomes a wrapper around null. Its Value is empty, its lookups return more empty
 * wrappers, and its numeric reads give NaN or int.MinValue. Implicit operators convert to and from
 * XmlNode and read Value as string, DateTime, int, float or double.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using System.IO;
namespace Dalrania.Xml
{
    public class Xmlet
    {
        private XmlNode _node;
        public static Xmlet Empty = new Xmlet(null);
        /// <summary>
        /// When SelectSingleNode returns null, the result is still a wrapper, because the XmlNode
        /// operator runs on null and wraps it.
        /// </summary>
        public Xmlet this[string xpath] { get { return _node == null ? new Xmlet(null) : (Xmlet)_node.SelectSingleNode(xpath); } }
        /// <summary>
        /// An element gives its InnerText, which joins all its descendant text; an attribute or
        /// text node gives its Value.
        /// </summary>
        public string Value { get { return _node == null ? string.Empty : _node.NodeType == XmlNodeType.Element ? _node.InnerText : _node.Value; } }
        public XmlElement Xml { get { return (XmlElement)_node; } }
        private Xmlet(XmlNode source) { _node = source; }
        public static Xmlet Load(string filename)
        {
            var doc = new XmlDocument();
            // With no resolver, external entities and DTDs named in the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filename);
            return doc.DocumentElement;
        }
        public Xmlet[] Match(string xpath)
        {
            if (_node == null) return EmptyArray;
            var children = _node.SelectNodes(xpath);
            var result = new Xmlet[children.Count];
            // Each XmlNode is wrapped through the implicit operator as it is stored.
            for (int i = 0, n = children.Count; i < n; i++)
            {
                result[i] = children[i];
            }
            return result;
        }
        private static Xmlet[] EmptyArray = new Xmlet[0];
        public void Save(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true, IndentChars = "\t" }))
            {
                _node.WriteTo(writer);
            }
        }
        public override string ToString()
        { return _node == null ? "null" : _node.OuterXml; }
        public static implicit operator XmlNode(Xmlet source)
        { return source._node; }
        public static implicit operator Xmlet(XmlNode source)
        { return new Xmlet(source); }
        public static implicit operator string(Xmlet source)
        { return source.Value; }
        public static implicit operator DateTime(Xmlet source)
        {
            // Parsing uses the current culture. Text that does not parse, an empty Value included,
            // gives DateTime.MinValue.
            try
            { return DateTime.Parse(source.Value); }
            catch { return DateTime.MinValue; }
        }
        public static implicit operator int(Xmlet source)
        {
            double result;
            // The text is parsed as a double in the invariant culture and truncated toward zero,
            // so "1,234.9" gives 1234 and "-2.5" gives -2; a failed parse gives int.MinValue.
            if (double.TryParse(source.Value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
            { return (int)result; }
            return int.MinValue;
        }
        public static implicit operator float(Xmlet source)
        {
            float result;
            if (float.TryParse(source.Value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
                return result;
            return float.NaN;
        }
        public static implicit operator double(Xmlet source)
        {
            double result;
            if (double.TryParse(source.Value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
                return result;
            return double.NaN;
        }
    }
}
