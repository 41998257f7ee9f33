/*
 * Stand-in for the Windows registry, for the tests only: .NET on Linux has no registry
 * (Registry.CurrentUser is null there), and WindowsRegistry keeps every setting of MOM2 Win in it.
 * Microsoft.Win32.Registry and RegistryKey with just the members WindowsRegistry calls,
 * kept in memory for the life of the test run. The program itself keeps the real registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER");
        public static readonly RegistryKey ClassesRoot = new RegistryKey("HKEY_CLASSES_ROOT");
    }

    public class RegistryKey
    {
        private readonly string name;
        private readonly Dictionary<string, RegistryKey> subKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal RegistryKey(string name)
        {
            this.name = name;
        }

        public RegistryKey OpenSubKey(string path)
        {
            return OpenSubKey(path, false);
        }

        /// <summary>
        /// writable is ignored here, so every key takes SetValue; Windows throws
        /// UnauthorizedAccessException on a key opened read-only.
        /// </summary>
        public RegistryKey OpenSubKey(string path, bool writable)
        {
            RegistryKey key = this;
            foreach (string part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                lock (key.subKeys)
                {
                    if (!key.subKeys.TryGetValue(part, out key))
                        return null;
                }
            }
            return key;
        }

        public RegistryKey CreateSubKey(string path)
        {
            RegistryKey key = this;
            foreach (string part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                lock (key.subKeys)
                {
                    RegistryKey sub;
                    if (!key.subKeys.TryGetValue(part, out sub))
                    {
                        sub = new RegistryKey(key.name + "\\" + part);
                        key.subKeys.Add(part, sub);
                    }
                    key = sub;
                }
            }
            return key;
        }

        /// <summary>
        /// A null value is stored here; Windows throws ArgumentNullException.
        /// </summary>
        public void SetValue(string valueName, object value)
        {
            lock (values)
                values[valueName] = value;
        }

        public object GetValue(string valueName)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(valueName, out value) ? value : null;
            }
        }

        // kept in memory: no handle to release
        public void Close()
        {
        }

        public string[] GetSubKeyNames()
        {
            lock (subKeys)
                return subKeys.Keys.ToArray();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
