/*
 * Installs one AppDomain AssemblyResolve handler that looks for a missing assembly by its simple
 * name near this plugin's DLL. The _done flag makes repeated Init calls return without adding a
 * second handler.
 */
using System;
using System.IO;
using System.Reflection;

namespace RotationMaker.Pdn
{
    internal static class Resolver
    {
        private static bool _done;

        public static void Init()
        {
            if (_done) return;
            _done = true;

            AppDomain.CurrentDomain.AssemblyResolve += (s, a) =>
            {
                try
                {
                    string name = new AssemblyName(a.Name).Name;
                    string plugin = Path.GetDirectoryName(typeof(Resolver).Assembly.Location);
                    // The RotationMaker subfolder is searched before the plugin folder, and .dll
                    // before .exe, so for Foo the order is RotationMaker/Foo.dll,
                    // RotationMaker/Foo.exe, Foo.dll, Foo.exe.
                    string[] dirs = { Path.Combine(plugin, "RotationMaker"), plugin };
                    foreach (string dir in dirs)
                    {
                        foreach (string ext in new[] { ".dll", ".exe" })
                        {
                            string p = Path.Combine(dir, name + ext);
                            if (File.Exists(p)) return Assembly.LoadFrom(p);
                        }
                    }
                }
                catch { }
                // Null, also returned after any exception, leaves the assembly unresolved.
                return null;
            };
        }
    }
}
