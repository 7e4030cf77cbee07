using MemoryMappedFileAPI.Readers;
using MemoryMappedFileAPI.Writers;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace MemoryMappedFileAPI
{
    // <summary>
    // This class gives access to read and write content in MMF. Excellent resource to understand MMF concepts: https://docs.microsoft.com/en-us/dotnet/standard/io/memory-mapped-files
    // </summary>
    public class MemoryMappedBinaryReaderWriter
    {
        private static readonly MemoryMappedFile ContentFile = MemoryMappedFile.OpenExisting("Global\\MM_PguardIETagFile");
        private static readonly MemoryMappedFile ConfigFile = MemoryMappedFile.OpenExisting("Global\\IEStatusPgFile");
        //Creates a view of the whole file
        private static readonly MemoryMappedViewAccessor ContentFileView = ContentFile.CreateViewAccessor(0, 0);
        private static readonly MemoryMappedViewAccessor ConfigFileView = ConfigFile.CreateViewAccessor(0, 0);

        private ConfigReader ConfigReader = new ConfigReader(ConfigFileView);
        private ContentReader ContentReader = new ContentReader(ContentFileView);
        private ReportWriter ReportWriter = new ReportWriter(ContentFileView);
        private HeaderReader HeaderReader = new HeaderReader(ContentFileView);

        // <summary>
        // Reads the content of the Config File and returns an object.
        // </summary>
        public ExtensionConfig ReadConfig(int previousConfigId)
        {
            // The named mutex serializes config reads with other processes that write the config
            // region. WaitOne can throw AbandonedMutexException if a holder exits without
            // releasing.
            using (var mutex = new Mutex(false, "Global\\IEStatusPguard"))
            {
                try
                {
                    mutex.WaitOne();
                    return ConfigReader.ReadConfig(previousConfigId);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        // <summary>
        // Reads the content of the Content File and returns a list of objects.
        // </summary>
        public List<ReportContent> ReadReport()
        {
            // Holds the content mutex, so a concurrent append is never seen half written.
            using (var mutex = new Mutex(false, "Global\\MM_PguardIEMutex"))
            {
                try
                {
                    mutex.WaitOne();
                    return ContentReader.ReadContent();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
        
        public ContentHeader ReadHeader()
        {
            return HeaderReader.ReadHeader();
        }

        /// <summary>
        /// Appends a single record while holding the content mutex, so concurrent writers cannot
        /// claim the same item slot.
        /// </summary>
        public void WriteReportData(string filter, string tag, ulong responseTime)
        {
            using (var mutex = new Mutex(false, "Global\\MM_PguardIEMutex"))
            {
                try
                {
                    mutex.WaitOne();
                    ReportWriter.WriteToMMF(filter, tag, responseTime);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            
        }
    }

    class Tester
    {
        static void Main(string[] args)
        {
            MemoryMappedBinaryReaderWriter readerWriter = new MemoryMappedBinaryReaderWriter();
            System.Console.WriteLine("\nPress any key to continue...");
            System.Console.ReadLine();
        }
    }

}
