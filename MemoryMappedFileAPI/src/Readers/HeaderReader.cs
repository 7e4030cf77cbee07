/*
 * Reads the content file header: 32-bit values at bytes 0 and 8, 16-bit values at 4 and 12, and
 * the offset table from byte 16.
 */
using System.IO.MemoryMappedFiles;

namespace MemoryMappedFileAPI.Readers
{
    class HeaderReader
    {
        private MemoryMappedViewAccessor ContentFileView;
        public HeaderReader(MemoryMappedViewAccessor contentFileView)
        {
            ContentFileView = contentFileView;
        }

        public int ReadOffset(int placement)
        {
            // The entry for a placement holds the last byte that record used, so +1 gives the next
            // record's start; an entry of 95 returns 96.
            return ContentFileView.ReadInt32(16 + (4 * (placement - 1))) + 1;
        }

        public ContentHeader ReadHeader()
        {
            return new ContentHeader(
            ReadTotalPoolSize(),
            ReadMaxCount(),      
            ReadAvgItemSize(),
            ReadItemCount());
        }

        public int ReadItemCount()
        {
            return ContentFileView.ReadInt16(12);
        }

        public int ReadAvgItemSize()
        {
            return ContentFileView.ReadInt32(8);
        }

        public int ReadMaxCount()
        {
            return ContentFileView.ReadInt16(4);
        }

        public int ReadTotalPoolSize()
        {
            return ContentFileView.ReadInt32(0);
        }
    }
}
