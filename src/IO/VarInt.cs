using System;
using System.IO;

namespace PeldaDex.Common.IO
{
    /// <summary>
    /// Reads in and writes out variable lengthed integers.
    /// </summary>
    /// 
    /// <remarks>
    /// Derived from the Java implementation of the same mechanism.
    /// </remarks>
    public class VarInt
    {
        /// <summary>
        /// Little-endian base-128: each byte adds 7 bits, and the high bit means another byte
        /// follows. Example: 0xAC 0x02 decodes to 300.
        /// </summary>
        public static int ReadVarInt(Stream src)
        {
            int result = 0;
            int shift = 0;
            int b;
            do
            {
                // Allows at most five bytes, which is 35 bits. Bits past 32 in the fifth byte are
                // lost in the shift.
                if (shift >= 32)
                {
                    throw new IndexOutOfRangeException("Varint too long");
                }

                // At end of stream ReadByte returns -1. Its high bit is set, so the loop keeps
                // reading until the length check throws.
                b = src.ReadByte();
                result |= (b & 0x7F) << shift;
                shift += 7;
            }
            // While the next byte marker is 1
            while ((b & 0x80) != 0);
            return result;
        }

        public static int WriteVarInt(Stream dest, int v)
        {
            int count = 0;
            do
            {
                int bits = v & 0x7F;
                // The unsigned shift makes negative values end after five bytes instead of looping
                // forever.
                v = (int)((uint)v >> 7);
                byte b = (byte) (bits + (v != 0 ? 0x80 : 0));
                dest.WriteByte(b);
                ++count;
            } while (v != 0);
            // Returns the number of bytes written, from 1 to 5.
            return count;
        }
    }
}
