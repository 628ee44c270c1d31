/*
 * Presents a registry key and its subkeys as a tree of nodes whose attributes are the key's
 * values. Only the root node made by Create opens its key at once. Every other node keeps just its
 * name and parent, and opens its key on first use after asking its ancestors to open theirs. Reads
 * open a key read-only and writes reopen it with write access, so a node holds at most one open
 * key, which Dispose closes. Write access for the whole tree follows the flag passed to Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
namespace Dalrania.Collections
{
    public class RegistryNode : Node
    {
        private RegistryKey RegistryKey;
        private readonly String KeyName;
        private readonly RegistryNode Parent;
        /// <summary>
        /// True only while RegistryKey was opened with write access; OpenWritable checks it to
        /// decide whether the open key must be reopened.
        /// </summary>
        private bool CanWrite = false;
        private RegistryNode(RegistryNode parent, String keyName)
        { this.KeyName = keyName; this.Parent = parent; }
        /// <summary>
        /// A node that is not yet open exists when its parent exists and reports a child of this
        /// name.
        /// </summary>
        public override bool Exists
        { get { return RegistryKey != null || (Parent != null && Parent.Exists && Parent.HasChild(KeyName)); } }
        /// <summary>
        /// Nodes that are not the root defer to their parent, so the answer always comes from the
        /// root's write flag.
        /// </summary>
        public override bool IsReadOnly
        { get { return Parent.IsReadOnly; } }
        public override string Name
        { get { return KeyName; } }
        protected override void InnerAddAttribute(string name, object value)
        {
            this.OpenWritable();
            this.RegistryKey.SetValue(name, value);
        }

        protected override Node InnerAddChild(string name)
        {
            this.OpenWritable();
            RegistryKey key = this.RegistryKey.CreateSubKey(name);
            // The new node is given the subkey just created with write access, so it needs no lazy
            // open.
            return new RegistryNode(this, name) { RegistryKey = key, CanWrite = true };
        }
        public static RegistryNode Create(RegistryKey root, string path, bool writable)
        { return new RootRegistryNode(root, path, writable); }
        public static RegistryNode Create(RegistryKey root, string path)
        { return Create(root, path, false); }
        public override void Dispose()
        {
            if (this.RegistryKey != null)
            {
                this.RegistryKey.Close();
                RegistryKey = null;
            }
            base.Dispose();
        }

        protected override object InnerGetAttribute(string name)
        {
            this.OpenReadable();
            return this.RegistryKey.GetValue(name);
        }
        protected override IList<string> GetAttributeNames()
        {
            this.OpenReadable();
            return RegistryKey.GetValueNames();
        }

        protected override Node InnerGetChild(int index)
        {
            this.OpenReadable();
            // The index selects from the subkey names as GetSubKeyNames returns them at this
            // moment. The node gets only the name and opens its key when first used.
            return new RegistryNode(this, GetChildNames()[index]);
        }
        protected override IList<string> GetChildNames()
        {
            this.OpenReadable();
            return this.RegistryKey.GetSubKeyNames();
        }
        /// <summary>
        /// Opens this key and, recursively, every ancestor that is not yet open. A missing subkey
        /// is created on the parent's key.
        /// </summary>
        private void OpenReadable()
        {
            if (this.Disposed)
                throw new ObjectDisposedException(this.GetType().Name);
            if (RegistryKey == null)
            {
                Parent.OpenReadable();
                if (Parent.GetChildNames().Contains(KeyName))
                {
                    RegistryKey = Parent.RegistryKey.OpenSubKey(KeyName);
                }
                else
                {
                    RegistryKey = Parent.RegistryKey.CreateSubKey(KeyName);
                }
                // A key opened here counts as read-only even when CreateSubKey returned it, so the
                // next write goes through OpenWritable's reopen.
                CanWrite = false;
            }
        }

        private void OpenWritable()
        {
            if (this.Disposed)
                throw new ObjectDisposedException(this.GetType().Name);
            if (RegistryKey == null)
            {
                Parent.OpenReadable();
                this.RegistryKey = Parent.RegistryKey.OpenSubKey(KeyName, true);
                this.CanWrite = true;
            }
            else if (!CanWrite)
            {
                RegistryKey.Close();
                RegistryKey = null;
                this.OpenWritable();
            }
        }
        protected override void InnerRemoveAttribute(String name)
        {
            this.OpenWritable();
            this.RegistryKey.DeleteValue(name);
        }
        protected override void InnerRemoveChild(String name)
        {
            OpenWritable();
            // Deletes the named subkey with all of its subkeys and values.
            RegistryKey.DeleteSubKeyTree(name);
        }
        /// <summary>
        /// Null is stored as an empty string, and a Coercible is unwrapped first. Integer types of
        /// 32 bits or fewer become DWord and 64-bit types become QWord, unsigned ones as the signed
        /// type of the same bits. Everything else is stored
        /// as String: (short)5 becomes DWord 5, 5L becomes QWord 5, and 2.5 becomes the string
        /// "2.5".
        /// </summary>
        protected override void InnerSetAttribute(string name, object value)
        {
            this.OpenWritable();
            RegistryValueKind type = RegistryValueKind.String;
            if (value == null)
            {
                // Null is written as an empty String value; the value is not removed.
                RegistryKey.SetValue(name, "", type);
                return;
            }
            if (value is Coercible)
                value = ((Coercible)value).Value;
            if (value is IConvertible)
            {
                switch (Convert.GetTypeCode(value))
                {
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                        type = RegistryValueKind.DWord;
                        break;
                    case TypeCode.UInt32:
                        // The registry API takes a DWord as Int32: the same 32 bits, read back signed.
                        value = unchecked((int)(uint)value);
                        type = RegistryValueKind.DWord;
                        break;
                    case TypeCode.Int64:
                        type = RegistryValueKind.QWord;
                        break;
                    case TypeCode.UInt64:
                        // As with UInt32, the bits are kept: UInt64.MaxValue is stored as QWord
                        // -1.
                        value = unchecked((long)(ulong)value);
                        type = RegistryValueKind.QWord;
                        break;
                }
            }
            // Every other type, Boolean and DateTime among them, is stored as its ToString text,
            // so true becomes "True".
            if (type == RegistryValueKind.String)
                value = value.ToString();
            RegistryKey.SetValue(name, value, type);
        }
        private class RootRegistryNode : RegistryNode
        {
            public RootRegistryNode(RegistryKey root, string path, bool writable)
                : base(null, Path.GetFileName(root.Name + "\\" + path))
            {
                CheckParameter.NotNull("root", root);
                CheckParameter.MinimumLength(1, "path", path);
                RegistryKey = root.OpenSubKey(path, writable);
                // A missing key is created only when write access was asked for. Otherwise
                // RegistryKey stays null and Exists reports false.
                if (RegistryKey == null && writable)
                {
                    RegistryKey = root.CreateSubKey(path);
                }
                this.CanWrite = writable;
            }
            public override bool Exists
            { get { return RegistryKey != null; } }
            public override bool IsReadOnly
            { get { return !CanWrite; } }
        }
    }
}
