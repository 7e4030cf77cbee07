/*
 * Reads every record counted in the content header into ReportContent objects. Records follow the
 * 16-byte header and a table of MaxCount 4-byte end positions. Item i is located through the table
 * entry of item i - 1.
 */
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace MemoryMappedFileAPI.Readers
{
    class ContentReader
    {
        private HeaderReader HeaderReader;
        private MemoryMappedViewAccessor ContentFileView;

        private Util ReaderUtil = new Util();

        public ContentReader(MemoryMappedViewAccessor contentFileView)
        {
            ContentFileView = contentFileView;
            HeaderReader = new HeaderReader(ContentFileView);
        }

        public List<ReportContent> ReadContent()
        {

            int MaxNumberOfPlacements = HeaderReader.ReadMaxCount();
            int itemsInContent = HeaderReader.ReadItemCount();
            List<ReportContent> reportContents = new List<ReportContent>();

            // Index-базиранитe неща 1 начало 
            for (int i = 1; i <= itemsInContent; i++)
            {
                int offset = 0;

                // Item 1 starts at the records base; with MaxCount 10 the base is 16 + 40 = 56,
                // and if item 1's stored end is 95, item 2 starts 96 bytes past it.
                if (i > 1)
                {
                    offset = HeaderReader.ReadOffset(i - 1);
                }

                // Record layout: 16-byte filter name, 32-bit response time at +16, 64-byte tag
                // name at +20, timestamp at +84, IP at +88 and 16-bit port at +92.
                ReportContent reportContent = new ReportContent(
                ReaderUtil.ReadString(ContentFileView, 16 + MaxNumberOfPlacements * 4 + offset),
                ContentFileView.ReadUInt32(16 + MaxNumberOfPlacements * 4 + 16 + offset),
                ReaderUtil.ReadString(ContentFileView, 16 + MaxNumberOfPlacements * 4 + 20 + offset),
                ContentFileView.ReadUInt32(16 + MaxNumberOfPlacements * 4 + 84 + offset),
                ContentFileView.ReadUInt32(16 + MaxNumberOfPlacements * 4 + 88 + offset),
                ContentFileView.ReadUInt16(16 + MaxNumberOfPlacements * 4 + 92 + offset)
                );

                reportContents.Add(reportContent);
            }
            return reportContents;
        }
    }
}
