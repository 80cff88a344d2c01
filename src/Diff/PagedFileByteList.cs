using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PeldaDex.Common.Diff
{
    /// <summary>
    /// A class to define a List-like wrapper around a file stream to facilitate simple seek reads (of a max size) within a file.  The simple page approach
    /// improves performance without adding too much code complexity for decent performance.  The page size should be set between 10-1000x times the average string length being
    /// queried for best performance.  It may prove worth-while to track the number of seeks performed on the stream and how many were to buffer to determine a better page size
    /// (larger page_size at expense of network/memory use would be reasonable).
    ///
    /// Ideal sizes to achieve comparable performance to reading memory would be (size of string to read * 10).
    /// </summary>
    internal class PagedFileByteList : IReadOnlyList<byte>
    {
        /// <summary>
        /// Tracks the file stream to be paged.
        /// </summary>
        private FileStream stream;
        
        /// <summary>
        /// Contains the file stream reads.  This value should be set to 10-1000x times the size of the average string to read.
        /// </summary>
        private byte[] buf;

        /// <summary>
        /// The current starting offset
        /// </summary>
        private int startPosition = 0;

        /// <summary>
        /// The current buffered read length (usually the buffer size, but may be smaller for file end truncation 
        /// </summary>
        private int length = 0;

        /// <summary>
        /// Constructor to setup page size.
        /// </summary>
        /// <param name="stream">The file stream to page.</param>
        /// <param name="pageSize">The page size to read (size of string to read * 10.)</param>
        public PagedFileByteList(FileStream stream, int pageSize)
        {
            // The stream is not owned here: this class never closes or disposes it.
            this.stream = stream;
            this.buf = new byte[pageSize];
        }

        /// <summary>
        /// Returns the length of the file.
        /// </summary>
        public int Count
        {
            // Read from the stream every time. Files larger than int.MaxValue bytes overflow this
            // cast.
            get { return (int)stream.Length; }
        }

        /// <summary>
        /// Returns the indexed character in the file, expanding the buffer as necessary to obtain the character.
        /// </summary>
        /// <param name="index">The index to read.</param>
        public byte this[int index]
        {
            get
            {
                LoadPage(index);
                // An index past the end of the file leaves length smaller than needed, so this
                // returns stale buffer bytes or throws IndexOutOfRangeException.
                return buf[index - startPosition];
            }
        }

        /// <summary>
        /// Performs the seek function.<p/>
        ///
        /// HOT SPOT - This is performed frequently, should be optimized or refactored for high performance.
        /// </summary>
        /// <param name="start"></param>
        private void LoadPage(int start)
        {
            if (start < this.startPosition || start >= this.startPosition + this.length)
            {
                Log.Write(LogLevel.Trace, "PagedFileByteList Page Fault: {0}, {1}", start, this.startPosition);
                // The page is centred on the requested index, so reads going forwards or backwards
                // both hit it. Example: with an 8192-byte page and index 10000, the start is 10000
                // - 4096 = 5904, which is then aligned down.
                this.startPosition = start > this.buf.Length / 2 ? start - this.buf.Length / 2 : 0;
                // Aligns down to a multiple of half the page: 5904 becomes 4096. The requested
                // index still falls inside the page, because the start moves back by less than
                // half a page. Pages of one byte make buf.Length / 2 zero and divide by zero.
                this.startPosition -= this.startPosition % (this.buf.Length / 2); // For nicer page alignment (should slightly reduce dupe reads
                this.stream.Seek(this.startPosition, SeekOrigin.Begin);
                // Read can return fewer bytes than asked for, at the end of the file or otherwise.
                // length records the bytes that are really valid.
                this.length = this.stream.Read(this.buf, 0, this.buf.Length);

                Log.Write(LogLevel.Trace, "PagedFileByteList Seeking to {0}: {1}", this.startPosition, this.length);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<byte>)this).GetEnumerator();
        }

        IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
        {
            for (int i = 0, count = Count; i < count; i++)
            {
                yield return this[i];
            }
        }
    }
}
