/*
 * Unit tests for Dalrania's helpers: value conversion with Coerce and Coercible, the Node tree
 * over the registry (RegistryNode) and over XML (XNode), the order of NotifyingList's events, and
 * reaching a RemoteService over an IPC remoting channel. The registry test writes under a
 * GUID-named key in HKEY_CURRENT_USER, and the XML test writes into a folder from
 * Sandbox.NewFolder, so runs do not read each other's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Dalrania.Collections;
using Dalrania.Remoting;
using Microsoft.Win32;
using Xunit;

namespace Dalrania.Tests
{
    public class CoerceTests
    {
        private enum Shade { Red, Green }

        [Fact]
        public void ConvertsThroughConvertersEnumsAndDefaults()
        {
            Assert.Equal(42, Coerce.To<int>("42"));
            Assert.Equal("42", Coerce.To<string>(42));
            // Enum names match regardless of case: "green" gives Shade.Green.
            Assert.Equal(Shade.Green, Coerce.To<Shade>("green"));
            Assert.Equal(7, Coerce.To<int?>("7"));
            // DBNull and Coercible.Undefined both fall back to the default argument, here 5.
            Assert.Equal(5, Coerce.To<int>(DBNull.Value, 5));
            Assert.Equal(5, Coerce.To<int>(Coercible.Undefined, 5));
            Assert.True((bool)new Coercible("True"));
            // A Coercible over null reads as 0 for int, null for string, and "" from ToString.
            Assert.Equal(0, (int)new Coercible(null));
            Assert.Null((string)new Coercible(null));
            Assert.Equal("", new Coercible(null).ToString());
            Assert.Equal(5m, (decimal)new Coercible(5));
        }

        [Fact]
        public void UnconvertibleValueThrows()
        {
            // xUnit's Assert.Throws<Exception> passes only when exactly System.Exception is
            // thrown, not a subclass of it.
            Assert.Throws<Exception>(() => Coerce.To<Guid>(new object()));
        }
    }

    public class NodeTests
    {
        [Fact]
        public void RegistryNodeWritesReadsChildrenAndMissingKeys()
        {
            Sandbox.Ensure();
            string path = @"SOFTWARE\DalraniaTests\" + Guid.NewGuid().ToString("N");
            // Create without the third argument, on a key that is not there, gives a node whose
            // Exists is false.
            using (Node missing = RegistryNode.Create(Registry.CurrentUser, path))
            {
                Assert.False(missing.Exists);
            }
            // Passing true opens the key for writing and creates it; the read-only open below
            // passes false.
            using (Node root = RegistryNode.Create(Registry.CurrentUser, path, true))
            {
                Assert.True(root.Exists);
                root.Attributes["Count"] = 5;
                root.SetAttribute("Flag", true);
                root.Attributes["Text"] = "hello";
                Node child = root.AddChild("Child");
                child.Attributes["Value"] = 7L;
                root.Attributes["Mask"] = 1u;
                // Rewrites Mask with uint.MaxValue. The read below gets it back as an int.
                root.Attributes["Mask"] = uint.MaxValue;
                Guid code = Guid.NewGuid();
                // Indexing by child names that do not exist yet still lets the write land. The
                // read below finds the GUID key as the only child of Products.
                root["Products"][code.ToString("B")].Attributes["AutomaticCheck"] = false;
            }
            using (Node root = RegistryNode.Create(Registry.CurrentUser, path, false))
            {
                Assert.True(root.IsReadOnly);
                Assert.Equal(5, (int)root.Attributes["Count"]);
                Assert.True((bool)root.GetAttribute("Flag"));
                Assert.Equal("hello", (string)root.GetAttribute("Text", "default"));
                Assert.Equal("default", (string)root.GetAttribute("Missing", "default"));
                Assert.False(root.HasAttribute("Missing"));
                Assert.True(root.HasChild("Child"));
                Assert.Equal(7L, (long)root["Child"].Attributes["Value"]);
                // The stored bits come back as the int -1, and reinterpreting -1 unchecked as uint
                // gives 4294967295, uint.MaxValue.
                Assert.Equal(uint.MaxValue, unchecked((uint)(int)root.Attributes["Mask"]));
                Node product = root["Products"].Single();
                Assert.False((bool)product.GetAttribute("AutomaticCheck", true));
                // Enumerating the root yields only its two children, not its attributes. Names are
                // lowercased so the check does not depend on the case the node reports.
                Assert.Equal(new[] { "child", "products" }, root.Select(node => node.Name.ToLowerInvariant()).OrderBy(name => name).ToArray());
            }
            using (Node root = RegistryNode.Create(Registry.CurrentUser, path, true))
            {
                root.RemoveChild("Child");
                Assert.False(root.HasChild("Child"));
            }
        }

        [Fact]
        public void XNodeSavesAndLoadsAttributesAndChildren()
        {
            string file = Path.Combine(Sandbox.NewFolder(), "Settings.xml");
            using (XNode root = XNode.Create("Settings"))
            {
                root.Attributes["Language"] = "German";
                root.Attributes["Limit"] = 3;
                root.Attributes["Enabled"] = true;
                root.AddChild("Entry").Attributes["ID"] = "a";
                root.AddChild("Entry").Attributes["ID"] = "b";
                root.Save(file);
            }
            using (XNode root = XNode.Load(file))
            {
                Assert.Equal("Settings", root.Name);
                Assert.Equal("German", (string)root.Attributes["Language"]);
                Assert.Equal(3, (int)root.Attributes["Limit"]);
                Assert.True((bool)root.GetAttribute("Enabled", false));
                Assert.Null((string)root.Attributes["Missing"]);
                Assert.Equal(new[] { "a", "b" }, root.Select(node => (string)node.Attributes["ID"]).ToArray());
                // Two children are named "Entry", and RemoveChild drops only the first: "b" is
                // left.
                root.RemoveChild("Entry");
                Assert.Equal(new[] { "b" }, root.Select(node => (string)node.Attributes["ID"]).ToArray());
            }
        }
    }

    public class NotifyingListTests
    {
        [Fact]
        public void RaisesTypedAndUntypedEventsInOrder()
        {
            var list = new NotifyingList<string>();
            var events = new List<string>();
            list.Inserting += (l, i, item) => events.Add("inserting " + item);
            list.Inserted += (l, i, item) => events.Add("inserted " + item + "@" + i);
            ((INotifyingList)list).Inserted += (l, i, item) => events.Add("untyped " + item);
            list.Resized += (l, count) => events.Add("resized " + count);
            list.Removed += (l, i, item) => events.Add("removed " + item);
            list.Setting += (l, i, oldValue, newValue) => events.Add("setting " + oldValue + ">" + newValue);
            list.Cleared += l => events.Add("cleared " + l.Count);
            IList<string> typed = list;
            typed.Add("a");
            typed.Add("b");
            typed[0] = "c";
            Assert.False(typed.Remove("x"));
            typed.Remove("b");
            typed.Clear();
            // Traced: each Add raises inserting, inserted with its index, the untyped event, then
            // resized. Setting an index raises only setting. Remove("x") returns false and raises
            // nothing. Clear raises cleared while Count is still 1, then resized 0.
            Assert.Equal(new[] {
                "inserting a", "inserted a@0", "untyped a", "resized 1",
                "inserting b", "inserted b@1", "untyped b", "resized 2",
                "setting a>c", "removed b", "resized 1", "cleared 1", "resized 0" }, events);
            // Adding an int through the non-generic IList of a string list must throw exactly
            // Exception.
            Assert.Throws<Exception>(() => ((System.Collections.IList)list).Add(5));
        }
    }

    public interface IEcho
    {
        string Echo(string text);
    }

    /// <summary>
    /// Deriving from MarshalByRefObject makes remoting hand out a proxy to this one server object
    /// rather than a copy of it.
    /// </summary>
    public class EchoServer : MarshalByRefObject, IEcho
    {
        public string Echo(string text) { return "echo " + text; }
    }

    /// <summary>
    /// Puts RemoteService&lt;IEcho&gt;'s static members behind plain calls the test can make:
    /// registering a URL, probing availability and calling through the service.
    /// </summary>
    public class Echo : RemoteService<IEcho>
    {
        public static void Register(string url) { RegisterServiceUrl(typeof(IEcho), url); }
        public static bool IsServiceAvailable { get { return InnerIsServiceAvailable; } }
        public static string Call(string text) { return GetService().Echo(text); }
    }

    public class RemoteServiceTests
    {
        [Fact]
        public void ReachesAServiceOnAnIpcChannel()
        {
            string portName = "DalraniaTests" + Guid.NewGuid().ToString("N");
            Echo.Register("ipc://" + portName + "/Echo");
            // Nothing serves the URL yet, so the service must report itself unavailable.
            Assert.False(Echo.IsServiceAvailable);
            // A port name unique to this run keeps the channel from clashing with another IPC port
            // of the same name.
            var properties = new System.Collections.Hashtable { { "portName", portName }, { "name", portName } };
            var channel = new IpcServerChannel(properties, null);
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                // Singleton mode lets one EchoServer answer every call made at the "Echo" URI.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(EchoServer), "Echo", WellKnownObjectMode.Singleton);
                Assert.True(Echo.IsServiceAvailable);
                Assert.Equal("echo hi", Echo.Call("hi"));
            }
            finally
            {
                // Unregistering in finally frees the port even when an assertion fails.
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
