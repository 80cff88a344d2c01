/*
 * Writes the format BmDiffReader reads: the constructor writes the size first, then each call
 * writes one record header, adding the offset for reference records.
 */
using PeldaDex.Common.IO;
using System.IO;
namespace PeldaDex.Common.Diff {
    public class BmDiffWriter {
        private Stream stream;
        public BmDiffWriter(Stream stream, int size) {
            this.stream = stream;
            VarInt.WriteVarInt(stream, size);
        }
        public virtual int WriteRawRecord(int length) {
            return VarInt.WriteVarInt(stream, length << 1);
        }
        public virtual int WriteReferenceRecord(int length, int offset) {
            // Example: length 5 gives header 11, then the offset follows.
            return VarInt.WriteVarInt(stream, length << 1 | 1) +
                VarInt.WriteVarInt(stream, offset);
        }
    }
}
