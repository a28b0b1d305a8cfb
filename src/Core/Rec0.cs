/*
 * Holds the fixed 14-byte header record and moves it to and from a stream; every field passes
 * through Swapper, so values are stored big-endian while BinaryReader and BinaryWriter work
 * little-endian. A new instance defaults to version 1 and record size 4096.
 */
using System.IO;

namespace PdbConvertor.Core
{
    class Rec0
    {
        public ushort version;
        ushort reserved1;
        public uint docSize;
        public ushort numrecs;
        public ushort recSize;
        ushort reserved2;

        public Rec0()
        {
            this.version = 1;
            reserved1 = 0;
            docSize = 0;
            numrecs = 0;
            recSize = 4096;
            reserved2 = 0;
        }

        public void readFromBr(BinaryReader br)
        {
            // Fields are read in the same order writeBw writes them; changing one order without
            // the other misaligns the stream.
            version = Swapper.sushort(br.ReadUInt16());
            reserved1 = Swapper.sushort(br.ReadUInt16());
            docSize = Swapper.suint(br.ReadUInt32());
            numrecs = Swapper.sushort(br.ReadUInt16());
            recSize = Swapper.sushort(br.ReadUInt16());
            reserved2 = Swapper.sushort(br.ReadUInt16());

        }

        public override string ToString()
        {
            return "=========== REC0\nversion: " + version
                + "\nreserved1: " + reserved1
                + "\ndocSize: " + docSize
                + "\nnumrecs: " + numrecs
                + "\nrecSize: " + recSize
                + "\nreserved2: " + reserved2 + "\n";
        }

        public static int size()
        {
            // Five 16-bit fields and one 32-bit field: 5×2 + 4 = 14 bytes.
            return 14;
        }

        public void writeBw(BinaryWriter bw)
        {
            bw.Write(Swapper.sushort(version));
            bw.Write(Swapper.sushort(reserved1));
            bw.Write(Swapper.suint(docSize));
            bw.Write(Swapper.sushort(numrecs));
            bw.Write(Swapper.sushort(recSize));
            bw.Write(Swapper.sushort(reserved2));
        }
    }
}
