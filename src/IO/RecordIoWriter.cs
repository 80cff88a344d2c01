using System;
using System.IO;

namespace PeldaDex.Common.IO
{
    /// <summary>
    /// An adaptation of the RecordWriter used in RecordIO in the CRJ framework.
    /// </summary>
    /// 
    /// <remarks>
    /// This writer doesn't support any of the encoding and compression options available in the
    /// CRJ RecordIO implementation.  The goal, here, is just to write out the self-describing
    /// header for reading the file back in via the companion RecordIoReader in the Sharpto project.
    /// </remarks>
    public class RecordIoWriter
    {
        /// <summary>
        /// The type tag takes the low 2 bits of the length tag, so values must stay within 0..3.
        /// </summary>
        private enum RecordTypeTag
        {
            Singleton = 0
        }

        private readonly Stream stream;

        public RecordIoWriter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Writes out the complete stream of data for the provided buffer, with the header values
        /// serialized inline to ensure that the data can be read back from the stream at a later point,
        /// if needed.
        /// </summary>
        /// 
        /// <param name="record">A buffer of bytes.</param>
        /// <param name="offset">The zero-based index within buffer at which the copying of bytes should begin.</param>
        /// <param name="length">The number of bytes to write from the buffer.</param>
        public void Write(byte[] record, int offset, int length)
        {
            // A length of 2^30 or more loses its top bits in the shift.
            uint lengthTag = ComputeHeaderLengthTag((uint)length, RecordTypeTag.Singleton);
            uint lengthTagHash = Hash.Hash32(lengthTag);
            uint hash = Hash.Hash32(record, offset, length);

            // BitConverter uses the machine's byte order, which is little-endian on the usual
            // Windows platforms. The reader must use the same order.
            stream.Write(BitConverter.GetBytes(lengthTag), 0, 4);
            // A separate hash of the header lets a reader check the length before it trusts it.
            stream.Write(BitConverter.GetBytes(lengthTagHash), 0, 4);
            stream.Write(BitConverter.GetBytes(hash), 0, 4);

            stream.Write(record, offset, length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Close();
        }

        private static uint ComputeHeaderLengthTag(uint length, RecordTypeTag tag)
        {
            // Example: length 5 with tag 0 gives 20 (0x14).
            return length << 2 | (uint)tag;
        }
    }
}
