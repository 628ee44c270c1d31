/*
 * Loads XSLT stylesheets from embedded resources and runs them, returning the output as
 * tab-indented text. Every Transform overload wraps its input in an XmlReader and passes it to the
 * XmlReader overload. That overload writes to a StringWriter and returns its text.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Reflection;

namespace Dalrania.Xml.Xsl
{
    public static class XslUtil
    {
        public static XslCompiledTransform LoadTransform(String name)
        {
            // The resource is looked up in the assembly whose code called this overload.
            return LoadTransform(Assembly.GetCallingAssembly(), name);
        }
        public static XslCompiledTransform LoadTransform(Assembly assembly, String name)
        {
            // The resource name is the assembly's simple name, a dot, then name, so assembly Foo
            // with name "Views.Page.xslt" looks up "Foo.Views.Page.xslt".
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + name))
            {
                var transform = new XslCompiledTransform();
                using (var reader = new XmlTextReader(stream))
                    transform.Load(reader);
                return transform;
            }
        }
        public static String Transform(XslCompiledTransform transform, String input)
        {
            using (var reader = new StringReader(input))
            {
                return Transform(transform, reader);
            }
        }
        public static String Transform(XslCompiledTransform transform, TextReader input)
        {
            using (var reader = XmlReader.Create(input))
            {
                return Transform(transform, reader);
            }
        }
        public static String Transform(XslCompiledTransform transform, Stream input)
        {
            using (var reader = XmlReader.Create(input))
            {
                return Transform(transform, reader);
            }
        }
        public static String Transform(XslCompiledTransform transform, XmlReader input)
        {
            using (StringWriter output = new StringWriter())
            {
                // Auto conformance accepts either a whole document or a fragment from the
                // stylesheet.
                using (var writer = XmlWriter.Create(output, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Auto, Indent = true, IndentChars = "\t", NewLineChars = "\r\n" }))
                {
                    Transform(transform, input, writer);
                }
                // This is read only after the writer's using block has closed the writer, so its
                // buffered output has reached the StringWriter.
                return output.ToString();
            }
        }
        public static void Transform(XslCompiledTransform transform, XmlReader input, XmlWriter output)
        {
            transform.Transform(input, output);
        }
    }
}
