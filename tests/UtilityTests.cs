/*
 * Tests small utility classes one group at a time: parameter guards, text formatting, console
 * logging, reflection over private members, typed enumerators, Xmlet reading and saving, and XSL
 * transforms. Log output is captured by redirecting Console, and Xmlet files are written to a
 * fresh sandbox folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrania.Collections;
using Dalrania.Reflection;
using Dalrania.Xml;
using Dalrania.Xml.Xsl;
using Xunit;

namespace Dalrania.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Every member is private, so the reflection helpers must reach the non-public
        /// constructor, property, field and method.
        /// </summary>
        private class Sample
        {
            private int _count = 2;
            private string Name { get; set; }
            private Sample(string name) { Name = name; }
            private string Greet(string other, int times) { return string.Join(" ", Enumerable.Repeat(Name + ">" + other, times)); }
        }

        [Fact]
        public void CheckParameterGuardsThrowOnlyOutsideTheirRules()
        {
            CheckParameter.NotNull("value", "x");
            CheckParameter.Minimum(1, "value", 1);
            CheckParameter.MinimumLength(2, "value", "ab");
            // A null value passes the type check.
            CheckParameter.IsType("value", null, typeof(string));
            CheckParameter.IsAssignableFrom("value", new List<int>(), typeof(IList));
            Assert.Equal("value", Assert.Throws<ArgumentNullException>(() => CheckParameter.NotNull("value", null)).ParamName);
            // 0.5 is below the minimum of 1.
            Assert.Throws<ArgumentException>(() => CheckParameter.Minimum(1, "value", 0.5));
            Assert.Throws<ArgumentNullException>(() => CheckParameter.MinimumLength(1, "value", null));
            Assert.Throws<ArgumentException>(() => CheckParameter.MinimumLength(3, "value", "ab"));
            // List<int> is assignable to IList yet fails IsType, so IsType is stricter than the
            // assignability check on the next line.
            Assert.Throws<Exception>(() => CheckParameter.IsType("value", new List<int>(), typeof(IList)));
            Assert.Throws<Exception>(() => CheckParameter.IsAssignableFrom("value", "text", typeof(IList)));
        }

        [Fact]
        public void FormatLogAndReflectionHelpers()
        {
            // Whitespace is removed only at the end of the text. The two spaces before the inner
            // newline remain.
            Assert.Equal("a  \nb", Format.RemoveTrailingWhitespace("a  \nb \t\r\n"));
            Assert.Equal("\t\ta\n\t\tb", Format.Indent("a\nb", 2));

            StringWriter console = new StringWriter();
            TextWriter original = Console.Out;
            // Console is restored in finally, so a failing Emit still leaves it as it was for
            // later tests.
            Console.SetOut(console);
            try { Log.Emit("failed {0}", new InvalidOperationException("outer", new Exception("inner"))); Log.Emit("count {0}", 3); }
            finally { Console.SetOut(original); }
            Assert.Contains("outer", console.ToString());
            // The inner exception is expected after a header and a CRLF.
            Assert.Contains("---- Inner Exception ----\r\ninner", console.ToString());
            Assert.Contains("count 3", console.ToString());

            // The type is found by its assembly-qualified name and built with "me" passed to the
            // private constructor.
            ObjectReflection sample = new ObjectReflection(typeof(Sample).AssemblyQualifiedName, "me");
            Assert.Equal("me", sample.GetProperty("Name"));
            Assert.Equal("me>you me>you", sample.Invoke("Greet", "you", 2));
            sample.SetField("_count", 5);
            sample.SetProperty("Name", "it");
            Assert.Equal(5, sample.GetField("_count"));
            Assert.Equal("it", PropertyReflector.GetValue<string>(sample.Instance, "Name"));
            Assert.Throws<TypeLoadException>(() => new ObjectReflection("No.Such.Type, NoAssembly"));

            var items = new TypedEnumerator<string>(new ArrayList { "a", "b" }.GetEnumerator());
            Assert.True(items.MoveNext());
            Assert.Equal("a", items.Current);
            var mixed = new TypedEnumerator<string>(new ArrayList { 1 }.GetEnumerator());
            mixed.MoveNext();
            // The cast happens when Current is read, so MoveNext succeeds and only Current throws.
            Assert.Throws<InvalidCastException>(() => mixed.Current);
        }

        [Fact]
        public void XmletReadsConvertsAndSavesAndXslUtilTransforms()
        {
            string file = Path.Combine(Sandbox.NewFolder(), "feed.xml");
            File.WriteAllText(file, "<feed><count>1,234.9</count><rate>x</rate><item id='a'>first</item><item id='b'>second</item></feed>");
            Xmlet feed = Xmlet.Load(file);
            // "1,234.9" reads as 1234: the group separator is accepted and the fraction is
            // truncated, not rounded to 1235.
            Assert.Equal(1234, (int)feed["count"]);
            // Unparsable text gives int.MinValue as an int and NaN as a float.
            Assert.Equal(int.MinValue, (int)feed["rate"]);
            Assert.True(float.IsNaN(feed["rate"]));
            Assert.Equal(new[] { "first", "second" }, feed.Match("item").Select(item => (string)item).ToArray());
            // XPath positions are 1-based, so item[2] is the second item, whose id is "b".
            Assert.Equal("b", (string)feed["item[2]/@id"]);
            // Missing paths chain without null, ending in an empty Value.
            Assert.Equal("", feed["missing"]["deeper"].Value);
            Assert.Empty(feed["missing"].Match("item"));
            feed.Save(file);
            Assert.Equal("second", (string)Xmlet.Load(file)["item[2]"]);

            // The transform is loaded from a resource in the test assembly by its name.
            var transform = XslUtil.LoadTransform(typeof(UtilityTests).Assembly, "Upper.xslt");
            Assert.Equal("DALRANIA", XslUtil.Transform(transform, "<name>dalrania</name>"));
        }
    }
}
