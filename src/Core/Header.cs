using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PdbConvertor.Core
{
    public class Header
    {
        public string name;
        public UInt16 attributes;
        public UInt16 version;
        public UInt32 creationDate;
        public UInt32 modificationDate;
        public UInt32 lastBackupDate;
        public UInt32 modificationNumber;
        public UInt32 appInfoId;
        public UInt32 sortInfoId;
        public UInt32 type;
        public UInt32 creator;
        public UInt32 uniqueIDSeed;

        private Encoding encoding;

        public Header(Encoding encoding)
        {
            this.encoding = encoding;
            this.attributes = 0;
            // Set through the properties so the current time is stored as seconds from the same
            // epoch used when reading.
            this.CreationDate = DateTime.Now;
            this.ModificationDate = DateTime.Now;
            this.LastBackupDate = DateTime.Now;
            this.modificationNumber = 0;
            this.appInfoId = 0;
            this.sortInfoId = 0;
            // These defaults mark a new header as a text document for the reader application
            // unless a file sets other codes.
            this.type = 0x54455874; // 'TEXt'
            this.creator = 0x52454164; // 'REAd'
            this.uniqueIDSeed = 0;

        }

        /// <summary>
        /// Reads exactly size() bytes in file order, and each multi-byte field is swapped from
        /// big-endian. The order of the reads must match writeBw.
        /// </summary>
        public void readFromBr(BinaryReader br)
        {
            // 32 byte
            byte[] nameBytes = br.ReadBytes(32);
            // The name is decoded with the encoding given to the constructor, as writeBw encodes it.
            name = FastAsciiBytesToString.AsciiBytesToString(nameBytes,0,32,encoding);
            // attributes: 2 byte,
            attributes = Swapper.sushort(br.ReadUInt16());
            // version: 2 byte
            version = Swapper.sushort(br.ReadUInt16());
            // creationDate: 4 byte
            creationDate = Swapper.suint(br.ReadUInt32());
            // modificationDate: 4 byte
            modificationDate = Swapper.suint(br.ReadUInt32());
            // lastBackupDate: 4 byte
            lastBackupDate = Swapper.suint(br.ReadUInt32());
            // modificationNumber: 4 byte
            modificationNumber = Swapper.suint(br.ReadUInt32());
            // appInfoId: 4 byte
            appInfoId = Swapper.suint(br.ReadUInt32());
            // sortInfoId: 4 byte                 
            sortInfoId = Swapper.suint(br.ReadUInt32());
            // type: 4 byte
            type = Swapper.suint(br.ReadUInt32());
            // creator: 4 byte
            creator = Swapper.suint(br.ReadUInt32());
            // uniqueIDSeed: 4 byte
            uniqueIDSeed = Swapper.suint(br.ReadUInt32());

        }

        public void writeBw(BinaryWriter bw)
        {
            // 32 byte
            byte[] nameField = new byte[32];
            for (int c = 0; c < 32; c++) nameField[c] = 0;
            var nameBytes = FastAsciiBytesToString.StringToBytes(name, encoding);
            // Only the first 31 name bytes are copied, so byte 31 always stays zero and the name
            // field is always terminated, even when the name is longer.
            for (int c = 0; c < Math.Min(nameBytes.Length, 31); c++) nameField[c] = nameBytes[c];
            bw.Write(nameField, 0, 32);
            // attributes: 2 byte
            bw.Write(Swapper.sushort(attributes));
            // version: 2 byte
            bw.Write(Swapper.sushort(version));
            // creationDate: 4 byte
            bw.Write(Swapper.suint(creationDate));
            // modificationDate: 4 byte
            bw.Write(Swapper.suint(modificationDate));
            // lastBackupDate: 4 byte
            bw.Write(Swapper.suint(lastBackupDate));
            // modificationNumber: 4 byte
            bw.Write(Swapper.suint(modificationNumber));
            // appInfoId: 4 byte
            bw.Write(Swapper.suint(appInfoId));
            // sortInfoId: 4 byte
            bw.Write(Swapper.suint(sortInfoId));
            // type: 4 byte
            bw.Write(Swapper.suint(type));
            // creator: 4 byte
            bw.Write(Swapper.suint(creator));
            // uniqueIDSeed: 4 byte
            bw.Write(Swapper.suint(uniqueIDSeed));
        }

        /// <summary>
        /// Dates are shown as calendar dates; type and creator are shown as plain numbers, not
        /// four-letter codes.
        /// </summary>
        public override string ToString()
        {
            return "Name: " + name + "\n" +
                "Attributes: " + attributes + "\n" +
                "Creation Date: " + CreationDate + "\n" +
                "Modification Date: " + ModificationDate + "\n" +
                "LastBackup Date: " + LastBackupDate + "\n" +
                "Modification Number: " + modificationNumber + "\n" +
                "AppInfoId: " + appInfoId + "\n" +
                "SortInfoId: " + sortInfoId + "\n" +
                "Type: " + type + "\n" +
                "Creator: " + creator + "\n" +
                "Unique id seed: " + uniqueIDSeed + "\n";
        }

        public DateTime CreationDate
        {
            get
            {
                return convertDate(creationDate);
            }
            set
            {
                creationDate = convertDate(value);
            }
        }

        public DateTime ModificationDate
        {
            get
            {
                return convertDate(modificationDate);
            }
            set
            {
                modificationDate = convertDate(value);
            }
        }

        public DateTime LastBackupDate
        {
            get
            {
                return convertDate(lastBackupDate);
            }
            set
            {
                lastBackupDate = convertDate(value);
            }
        }

        public DateTime convertDate(uint secs)
        {
            DateTime d = new DateTime(1904, 1, 1, 0, 0, 0);
            // Seconds are counted from midnight on 1 Jan 1904. A stored value of 86400 reads back
            // as midnight on 2 Jan 1904, and the full uint range reaches about 136 years past that.
            return d + new TimeSpan(TimeSpan.TicksPerSecond * secs);
        }

        public uint convertDate(DateTime d)
        {
            DateTime c0 = new DateTime(1904, 1, 1, 0, 0, 0);
            // A date before the epoch gives negative seconds, and the cast to uint does not
            // yield a meaningful count for it. Fractions of a second are dropped, so a round trip
            // can lose up to a second.
            return (uint)(d - c0).TotalSeconds;
        }

        /// <summary>
        /// 32 name bytes + two 2-byte fields + ten 4-byte fields = 72.
        /// </summary>
        public static int size()
        {
            // there should be 72 bytes of header...
            return 72;
        }

    }
}
