// Stand-in for the reporting engine: the Windows API user32.dll LoadString that callers of the engine
// declare with [DllImport("user32.dll")], answered from the stand-in's string table.
//
// There is no user32.dll outside Windows. The engine registers a DllImport resolver for each assembly that
// references it: "user32.dll" resolves to libuser32standin.so (Native/user32.c, built with the stand-in's
// project and copied beside it), whose LoadString calls back into LoadString below, so the call sites stay
// as they are. Where that library is missing the resolver gives no answer and the runtime's own lookup runs.
using System.Reflection;
using System.Runtime.InteropServices;

namespace evrilix.Reporting
{
    internal static class User32StandIn
    {
        private const string LibraryName = "libuser32standin.so";

        private delegate int LoadStringCallback(IntPtr hInstance, uint id, IntPtr buffer, int bufferMax);

        private delegate void SetLoadStringCallback(IntPtr callback);

        private static readonly LoadStringCallback Callback = LoadString;
        private static readonly object Sync = new object();
        private static IntPtr _library;
        private static bool _registered;

        /// <summary>
        /// Registers the resolver for every loaded assembly that references the engine, and for those loaded later.
        /// </summary>
        public static void Register()
        {
            lock (Sync)
            {
                if (_registered)
                    return;
                _registered = true;
            }
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => RegisterFor(e.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                RegisterFor(assembly);
        }

        private static void RegisterFor(Assembly assembly)
        {
            var engineName = typeof(User32StandIn).Assembly.GetName().Name;
            if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == engineName))
                return;
            try
            {
                NativeLibrary.SetDllImportResolver(assembly, Resolve);
            }
            catch (InvalidOperationException)
            {
                // The assembly has its own resolver already.
            }
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (!string.Equals(libraryName, "user32.dll", StringComparison.OrdinalIgnoreCase))
                return IntPtr.Zero;
            lock (Sync)
            {
                var path = Path.Combine(Path.GetDirectoryName(typeof(User32StandIn).Assembly.Location) ?? "", LibraryName);
                if (_library == IntPtr.Zero && NativeLibrary.TryLoad(path, out var library))
                {
                    var setCallback = Marshal.GetDelegateForFunctionPointer<SetLoadStringCallback>(
                        NativeLibrary.GetExport(library, "SetLoadStringCallback"));
                    setCallback(Marshal.GetFunctionPointerForDelegate(Callback));
                    _library = library;
                }
                return _library;
            }
        }

        /// <summary>
        /// LoadString: copies the text of <paramref name="id"/> (at most bufferMax - 1 characters and a closing
        /// zero) into the UTF-16 buffer and returns its length; an unknown id gives 0.
        /// </summary>
        private static int LoadString(IntPtr hInstance, uint id, IntPtr buffer, int bufferMax)
        {
            string text;
            try
            {
                text = StringTable.Get((int)id);
            }
            catch (ArgumentException)
            {
                return 0;
            }
            if (buffer == IntPtr.Zero || bufferMax <= 0)
                return 0;
            var length = Math.Min(text.Length, bufferMax - 1);
            Marshal.Copy(text.ToCharArray(), 0, buffer, length);
            Marshal.WriteInt16(buffer, length * 2, 0);
            return length;
        }
    }
}
