// Stand-in for the reporting engine: the Windows API user32.dll LoadString that callers of the engine
// declare with [DllImport("user32.dll")], answered from the stand-in's string table.
//
// There is no user32.dll outside Windows, and no native shim is built with this project (that would need a
// C compiler wherever it is built). Instead the engine registers a DllImport resolver for each assembly that
// references it: "user32.dll" resolves to a tiny ELF shared library that this class writes at run time. The
// library exports LoadString and LoadStringW, whose code is one jump to a managed callback (a function pointer
// of a kept delegate), so the call sites stay as they are. Linux on x64 and arm64 only; elsewhere the resolver
// gives no answer and the runtime's own lookup runs as before.
using System.Reflection;
using System.Runtime.InteropServices;

namespace evrilix.Reporting
{
    internal static class User32StandIn
    {
        private delegate int LoadStringCallback(IntPtr hInstance, uint id, IntPtr buffer, int bufferMax);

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
            if (!string.Equals(libraryName, "user32.dll", StringComparison.OrdinalIgnoreCase) || !OperatingSystem.IsLinux())
                return IntPtr.Zero;
            lock (Sync)
            {
                if (_library == IntPtr.Zero)
                {
                    var code = CodeFor(RuntimeInformation.ProcessArchitecture, Marshal.GetFunctionPointerForDelegate(Callback), out var machine);
                    if (code == null)
                        return IntPtr.Zero;
                    var file = Path.Combine(Path.GetTempPath(), "evrilix-user32-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N") + ".so");
                    File.WriteAllBytes(file, BuildLibrary(machine, code, "LoadString", "LoadStringW"));
                    try
                    {
                        _library = NativeLibrary.Load(file);
                    }
                    finally
                    {
                        File.Delete(file);
                    }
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

        /// <summary>
        /// The machine code of a jump to <paramref name="target"/> and the ELF machine number.
        /// </summary>
        private static byte[] CodeFor(Architecture architecture, IntPtr target, out ushort machine)
        {
            var address = BitConverter.GetBytes((long)target);
            switch (architecture)
            {
                case Architecture.X64:
                    machine = 62;
                    // movabs rax, target; jmp rax
                    return new byte[] { 0x48, 0xB8 }.Concat(address).Concat(new byte[] { 0xFF, 0xE0 }).ToArray();
                case Architecture.Arm64:
                    machine = 183;
                    // ldr x16, #8; br x16; .quad target
                    return BitConverter.GetBytes(0x58000050u).Concat(BitConverter.GetBytes(0xD61F0200u)).Concat(address).ToArray();
                default:
                    machine = 0;
                    return null;
            }
        }

        /// <summary>
        /// A minimal ELF64 shared library: one read/execute segment with the symbol table, string table, hash
        /// table and code, one writable segment with the dynamic section; every symbol points to the code.
        /// </summary>
        private static byte[] BuildLibrary(ushort machine, byte[] code, params string[] symbols)
        {
            const int headerSize = 64, programHeaderSize = 56, programHeaders = 4, symbolSize = 24, dataOffset = 0x1000;
            var symtab = headerSize + programHeaderSize * programHeaders;
            var strtab = symtab + symbolSize * (symbols.Length + 1);
            var names = new List<byte> { 0 };
            var nameOffsets = new List<int>();
            foreach (var symbol in symbols)
            {
                nameOffsets.Add(names.Count);
                names.AddRange(System.Text.Encoding.ASCII.GetBytes(symbol));
                names.Add(0);
            }
            var hash = (strtab + names.Count + 7) / 8 * 8;
            var hashSize = 4 * (2 + 1 + symbols.Length + 1);
            var codeOffset = (hash + hashSize + 15) / 16 * 16;
            var dynamicEntries = new (long Tag, long Value)[] { (4, hash), (5, strtab), (6, symtab), (10, names.Count), (11, symbolSize), (0, 0) };
            var image = new byte[dataOffset + dynamicEntries.Length * 16];
            var writer = new BinaryWriter(new MemoryStream(image));

            writer.Write(new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', 2, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            writer.Write((ushort)3); // ET_DYN
            writer.Write(machine);
            writer.Write(1u);
            writer.Write(0L); // entry
            writer.Write((long)headerSize); // program headers
            writer.Write(0L); // no section headers
            writer.Write(0u);
            writer.Write((ushort)headerSize);
            writer.Write((ushort)programHeaderSize);
            writer.Write((ushort)programHeaders);
            writer.Write((ushort)64);
            writer.Write((ushort)0);
            writer.Write((ushort)0);

            void ProgramHeader(uint type, uint flags, long offset, long size, long align)
            {
                writer.Write(type);
                writer.Write(flags);
                writer.Write(offset);
                writer.Write(offset);
                writer.Write(offset);
                writer.Write(size);
                writer.Write(size);
                writer.Write(align);
            }
            ProgramHeader(1, 5, 0, codeOffset + code.Length, 0x1000); // PT_LOAD r-x
            ProgramHeader(1, 6, dataOffset, dynamicEntries.Length * 16, 0x1000); // PT_LOAD rw- (the loader adjusts the dynamic section)
            ProgramHeader(2, 6, dataOffset, dynamicEntries.Length * 16, 8); // PT_DYNAMIC
            ProgramHeader(0x6474E551, 6, 0, 0, 16); // PT_GNU_STACK: no executable stack

            writer.Seek(symtab + symbolSize, SeekOrigin.Begin);
            for (var i = 0; i < symbols.Length; i++)
            {
                writer.Write((uint)nameOffsets[i]);
                writer.Write((byte)0x12); // global function
                writer.Write((byte)0);
                writer.Write((ushort)1);
                writer.Write((long)codeOffset);
                writer.Write((long)code.Length);
            }
            writer.Seek(strtab, SeekOrigin.Begin);
            writer.Write(names.ToArray());

            // One bucket: the chain runs through all symbols.
            writer.Seek(hash, SeekOrigin.Begin);
            writer.Write(1u);
            writer.Write((uint)(symbols.Length + 1));
            writer.Write(1u);
            writer.Write(0u);
            for (var i = 1; i <= symbols.Length; i++)
                writer.Write(i < symbols.Length ? (uint)(i + 1) : 0u);

            writer.Seek(codeOffset, SeekOrigin.Begin);
            writer.Write(code);

            writer.Seek(dataOffset, SeekOrigin.Begin);
            foreach (var entry in dynamicEntries)
            {
                writer.Write(entry.Tag);
                writer.Write(entry.Value);
            }
            writer.Flush();
            return image;
        }
    }
}
