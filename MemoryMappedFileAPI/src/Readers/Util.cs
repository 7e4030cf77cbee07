/*
 * Reads a NUL-terminated byte string from a view by scanning the mapped memory through a raw
 * pointer.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace MemoryMappedFileAPI.Readers
{
    class Util
    {
        public unsafe string ReadString(MemoryMappedViewAccessor accessor, long offset)
        {
            long capacity = accessor.Capacity;
            if (offset < 0 || offset >= capacity)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            byte* accessorAddress = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref accessorAddress);
            try
            {
                sbyte* start = (sbyte*)accessorAddress + offset;
                // The scan stops at the first zero byte or the end of the view, capped at
                // int.MaxValue since string lengths are int; offset 28 in a 1000-byte view scans
                // at most 972 bytes.
                int maxLength = (int)Math.Min(capacity - offset, int.MaxValue);
                int length = 0;
                while (length < maxLength && start[length] != 0)
                {
                    length++;
                }
                return new string(start, 0, length);
            }
            finally
            {
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
    }
}
