using System;

namespace PeldaDex.Common.IO
{
    /// <summary>
    /// 32-bit FNV-1a, the hash RecordIoWriter puts in each record header.
    /// </summary>
    public static class Hash
    {
        private const uint OffsetBasis = 2166136261;
        private const uint Prime = 16777619;

        /// <summary>
        /// Hashes the value's four little-endian bytes, the bytes RecordIoWriter writes for it.
        /// </summary>
        public static uint Hash32(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            return Hash32(bytes, 0, bytes.Length);
        }

        public static uint Hash32(byte[] data, int offset, int length)
        {
            uint hash = OffsetBasis;
            for (int i = offset; i < offset + length; i++)
            {
                hash = (hash ^ data[i]) * Prime;
            }
            return hash;
        }
    }
}
