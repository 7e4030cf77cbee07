using System;
using MemoryMappedFileAPI.Readers;
using System.IO.MemoryMappedFiles;

namespace MemoryMappedFileAPI.Writers
{
    class ReportWriter
    {
        private MemoryMappedViewAccessor ContentFileView;

        private HeaderReader HeaderReader;
        public ReportWriter(MemoryMappedViewAccessor contentFileView)
        {
            ContentFileView = contentFileView;
            HeaderReader = new HeaderReader(ContentFileView);
        }

        public void WriteToMMF(string filter, string tag, ulong responseTime)
        {
            DateTime unixEpoch = new DateTime(1970,1,1);
            // Seconds since the Unix epoch, counted in UTC.
            var timestamp = (ulong)(DateTime.UtcNow.Ticks-unixEpoch.Ticks)/(ulong)TimeSpan.TicksPerSecond;
            // The header count is raised only once the slot is written, so a failed write adds no
            // item.
            var placement = HeaderReader.ReadItemCount() + 1;
            var MaxNumberOfPlacements = HeaderReader.ReadMaxCount();
            // The offset table has an entry for MaxCount items and no more.
            if (placement > MaxNumberOfPlacements)
            {
                throw new InvalidOperationException("The content pool is full");
            }
            int offset = 0;
            if(placement>1)
            {
                offset = HeaderReader.ReadOffset(placement - 1);
            }

            
            int i = 0;
            int size = 16;
            
            byte[] filterarray = new byte[size];
            byte curbyte;

            foreach(var letter in filter.ToCharArray())
            {
                curbyte = (byte)letter;
                // At most 15 characters are kept, so the 16-byte field always ends in NUL.
                // Characters above 255 are truncated to a single byte.
                if(i<size-1)
                {
                    filterarray[i++] = curbyte;
                }
            }

            ContentFileView.WriteArray(16 + MaxNumberOfPlacements * 4 + offset, filterarray, 0, filterarray.Length);
            ContentFileView.Write(16 + MaxNumberOfPlacements * 4 + 16 + offset, responseTime);

            i = 0;
            size = 64;
            byte[] tagarray = new byte[size];
            foreach (var letter in tag.ToCharArray())
            {
                curbyte = (byte)letter;
                // Tags longer than 63 characters keep 60 and then get "..." added, leaving the
                // final byte as NUL.
                if (i < size-4 || tag.Length < size)
                {
                    tagarray[i++] = curbyte;
                }
                else if (i < size-1)
                {
                    tagarray[i++] = (byte)'.'; 
                }
            }
            ContentFileView.WriteArray(16 + MaxNumberOfPlacements * 4 + 20 + offset, tagarray, 0, tagarray.Length);

            ContentFileView.Write(16 + MaxNumberOfPlacements * 4 + 84 + offset, timestamp);
            ContentFileView.Write(16 + MaxNumberOfPlacements * 4 + 88 + offset, 1111L);
            ContentFileView.Write(16 + MaxNumberOfPlacements * 4 + 92 + offset, (short)443);
            // 95 is the last byte of a record (the port ends at +93).
            int pos = 95 + offset;

            // The end position is written to table entry placement, which ReadOffset(placement)
            // reads when locating the next item.
            int offsetEntryPosition = 16 + (4 * (placement>1?(placement-1):0));
            //Каде писнуваш за офсет
            ContentFileView.Write(offsetEntryPosition, pos);
            UpdateItemCount();
        }

        private int UpdateItemCount()
        {
            int itemCount = HeaderReader.ReadItemCount() + 1;
            ContentFileView.Write(12, (short)itemCount);
            return itemCount;
        }

    }
}
