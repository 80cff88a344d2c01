/*
 * Reads a diff stream that starts with a varint total length, followed by records. Each record's
 * varint header keeps the length in the upper bits and a pointer flag in the low bit; pointer
 * records add a varint offset. Record lengths add up in cursor until it reaches Length, which ends
 * HasMoreRecords.
 */
using PeldaDex.Common.IO;
using System.IO;
namespace PeldaDex.Common.Diff {
    public class BmDiffReader {
        private Stream stream;
        private int cursor;
        public int Length {
            get;
            private set;
        }
        public BmDiffReader(Stream stream) {
            this.stream = stream;
            this.Length = VarInt.ReadVarInt(stream);
        }
        public virtual bool HasMoreRecords
        {
            get
            {
                return cursor < Length;
            }
        }
        public virtual Record ReadRecord() {
            int header = VarInt.ReadVarInt(stream);
            bool type = (header & 1) != 0;
            // Example: header 11 gives a set flag and length 5.
            int length = header >> 1;
            // Cursor adds up record lengths, not bytes read from the stream, so it can be compared
            // with Length.
            cursor += length;
            if (!type) {
                return new Record {
                    Type = BmDiffRecordType.Raw,
                    Length = length
                };
            } else {
                int offset = VarInt.ReadVarInt(stream);
                return new Record {
                    Type = BmDiffRecordType.Pointer,
                    Length = length,
                    Offset = offset
                };
            }
        }
        public class Record {
            public BmDiffRecordType Type;
            public int Length;
            public int Offset;
        }
    }
}
