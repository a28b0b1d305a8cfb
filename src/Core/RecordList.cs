/*
 * Reads and writes the record list header: a 32-bit next-list id and a 16-bit record count, both
 * byte-swapped to big-endian. When the count is zero, two pad bytes follow, so size() gives 8
 * instead of 6.
 */
using System.IO;

namespace PdbConvertor.Core
{
    public class RecordList
    {
        uint nextRecordListId;
        public ushort numrecords;

        public RecordList()
        {
            nextRecordListId = 0;
            numrecords = 0;
        }

        public void readFromBr(BinaryReader br)
        {
            nextRecordListId = Swapper.suint(br.ReadUInt32());
            numrecords = Swapper.sushort(br.ReadUInt16());
            // The pad bytes are skipped here so the reader stays aligned with what writeBw
            // produces.
            if (numrecords == 0) br.ReadUInt16();
        }

        public override string ToString()
        {
            return "nextRecordListId: " + nextRecordListId + "\n"
                + "Number of records: " + numrecords + "\n";
        }

        public int size()
        {
            if (numrecords == 0) return 8;
            else return 6;
        }

        public void writeBw(BinaryWriter bw)
        {
            bw.Write(Swapper.suint(nextRecordListId));
            bw.Write(Swapper.sushort(numrecords));
            if (numrecords == 0)
            {
                ushort pad = 0; 
                bw.Write(pad);
            }
        }
    }
}
