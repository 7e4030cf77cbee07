/*
 * Read-only snapshot of the content file's four header values. It is set once through the
 * constructor and built by HeaderReader.ReadHeader from bytes 0, 4, 8 and 12.
 */
namespace MemoryMappedFileAPI
{
    public class ContentHeader
    {
        public int TotalPoolSize { get; }
        public int MaxCount { get; }
        public int AvgItemSize { get; }
        public int ItemCount { get; }

        public ContentHeader(int totalPoolSize, int maxCount, int avgItemSize, int itemCount)
        {
            TotalPoolSize = totalPoolSize;
            MaxCount = maxCount;
            AvgItemSize = avgItemSize;
            ItemCount = itemCount;
        }
    }
}
