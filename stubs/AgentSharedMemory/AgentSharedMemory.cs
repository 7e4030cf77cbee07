// Stand-in for the monitoring agent's shared memory, which the agent (another program, not part
// of this project) creates. It makes the config map and the content pool that
// MemoryMappedFileAPI opens, then runs that program in this process: Mono's named memory maps
// are seen only inside the process that made them.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;

namespace Stubs
{
    public static class AgentSharedMemory
    {
        /// <summary>
        /// How many records the content pool has room for.
        /// </summary>
        private const short MaxCount = 100;
        private const int RecordSize = 96;

        // Held so that the maps live as long as the process.
        private static MemoryMappedFile ConfigFile;
        private static MemoryMappedFile ContentFile;

        /// <summary>
        /// Usage: AgentSharedMemory config-file program.exe [args...]
        /// </summary>
        public static void Main(string[] args)
        {
            CreateMaps(File.ReadAllText(args[0]));
            AppDomain.CurrentDomain.ExecuteAssembly(args[1], args.Skip(2).ToArray());
        }

        /// <summary>
        /// Creates both maps as the agent does: the config with id 1 and the given text, written
        /// under the config mutex, and an empty content pool.
        /// </summary>
        public static void CreateMaps(string configText)
        {
            byte[] text = Encoding.Default.GetBytes(configText + "\0");
            ConfigFile = MemoryMappedFile.CreateNew("Global\\IEStatusPgFile", 28 + text.Length);
            using (var mutex = new Mutex(false, "Global\\IEStatusPguard"))
            using (var config = ConfigFile.CreateViewAccessor())
            {
                mutex.WaitOne();
                try
                {
                    config.Write(0, 1);
                    config.WriteArray(28, text, 0, text.Length);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }

            // Header (16 bytes), a table of MaxCount 4-byte offsets, then MaxCount records.
            int poolSize = 16 + MaxCount * 4 + MaxCount * RecordSize;
            ContentFile = MemoryMappedFile.CreateNew("Global\\MM_PguardIETagFile", poolSize);
            using (var header = ContentFile.CreateViewAccessor())
            {
                header.Write(0, poolSize);
                header.Write(4, MaxCount);
                header.Write(8, RecordSize);
                header.Write(12, (short)0);
            }
        }
    }
}
