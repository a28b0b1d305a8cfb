/*
 * Converts text to and from a record file and back. convertText encodes the text with the chosen
 * encoding and cuts it into chunks, either plain, compressed on worker threads, or grouped per
 * CUDA device. It then writes a header, a record list, a table of 8-byte RecordEntry items, record
 * 0 and the chunks, in that order, with each entry holding the absolute byte offset of its record.
 * readFromFile walks the same layout back, sizing each record by the gap to the next entry's
 * offset and decoding it as compressed when record 0's version is 2. Progress and status go to an
 * optional Form1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace PdbConvertor.Core
{
    /// <summary>
    /// One row of the record table: where a record starts in the file, its attribute byte and a
    /// 24-bit id, stored in exactly 8 bytes.
    /// </summary>
    public class RecordEntry
    {
        public uint localChunkId;
        public byte attributes;
        /// <summary>
        /// Only the low 24 bits survive writeBw, so ids above 0xFFFFFF lose their top byte.
        /// </summary>
        public UInt32 uniqueId; // only 3 bytes used!

        /// <summary>
        /// Reads the 8 bytes in the same order writeBw emits them; the id is assembled most
        /// significant byte first, so bytes 01 23 45 give 0x012345.
        /// </summary>
        public void readFromBr(BinaryReader br)
        {
            localChunkId = Swapper.suint(br.ReadUInt32()); //0
            attributes = br.ReadByte(); //4
            uniqueId = ((UInt32)br.ReadByte()) << 16; //5
            uniqueId |= (((UInt32)br.ReadByte()) << 8);
            uniqueId |= br.ReadByte();
        }

        public override string ToString()
        {
            return "localChunkId: " + localChunkId + "\nattributes: " + attributes + "\nuniqueId: " + uniqueId + "\n";
        }

        /// <summary>
        /// Must match writeBw: 4 bytes of offset, 1 attribute byte and 3 id bytes; convertText uses
        /// it to compute where data begins.
        /// </summary>
        public static int size()
        {
            return 8;
        }

        public void writeBw(BinaryWriter bw)
        {
            bw.Write(Swapper.suint(localChunkId)); //4
            bw.Write(attributes);// 1
            byte a;
            a = (byte)((uniqueId >> 16) & 0xff);
            bw.Write(a);
            a = (byte)((uniqueId >> 8) & 0xff);
            bw.Write(a);
            a = (byte)((uniqueId) & 0xff);
            bw.Write(a);
        }
    }

    /// <summary>
    /// Carries no message; readFromFile throws it when the user declines to continue with an
    /// unknown file version.
    /// </summary>
    public class SilentException : Exception
    {
        public SilentException() :base() { }
    }

    public class PdbDoc
    {
        /// <summary>
        /// Batch length for the CUDA path; 600000 bytes gives (600000+245759)/245760 = 3 batches,
        /// the last of 600000-491520 = 108480 bytes.
        /// </summary>
        private const int BatchSize = 245760;
        private static int MaxProcessorCount=System.Environment.ProcessorCount;
        /// <summary>
        /// Number of worker threads splitText starts and also the stride each worker uses to step
        /// through the chunk list.
        /// </summary>
        public int ProcessorCount = System.Environment.ProcessorCount;
        private Form1 feedBackForm;
        private Header h;
        private RecordList rlist;
        private Rec0 r0;

        private string fname;
        /// <summary>
        /// Filled by convertText or readFromFile; index 0 is always the entry for record 0.
        /// </summary>
        List<RecordEntry> elist = new List<RecordEntry>();
        private Encoding encoding;

        public PdbDoc(Form1 feedBack, int processorCount, Encoding encoding)
        {
            this.encoding = encoding;
            h            = new Header(encoding);
            rlist        = new RecordList();
            r0           = new Rec0();
            feedBackForm = feedBack;
            // A positive processorCount overrides the detected core count; zero or negative keeps
            // the machine's count.
            ProcessorCount = MaxProcessorCount;
            if (processorCount>0)
                ProcessorCount = processorCount;

        }
        /// <summary>
        /// Static, so splitting is serialized across every PdbDoc; the static progress counter and
        /// the CUDA singleton would otherwise be shared by overlapping runs.
        /// </summary>
        private static object compressionLock = new object();

        private static Mutex cntrMutex = new Mutex();
        private static int cntr = 0;
        /// <summary>
        /// Work item for one compression thread: the shared chunk list, the first index it handles
        /// and the total chunk count.
        /// </summary>
        private struct ThrStr
        {
            public List<byte[]> spltext;
            public int krok;
            public int max;
            public ThrStr(List<byte[]> spltext,int krok,int max)
            {
                this.spltext = spltext;
                this.krok = krok;
                this.max = max;
            }

        }
        /// <summary>
        /// Worker body: the thread starting at index c compresses chunks c, c+P, c+2P and so on,
        /// where P is ProcessorCount, so no two threads touch the same slot. The list is locked
        /// only for the read and the write-back, letting LzCodec.encode run in parallel, and cntr
        /// counts finished chunks for the progress text.
        /// </summary>
        public void kodujParalelne(object data)
        {
            ThrStr td= (ThrStr)data;
            int krok = td.krok;
            while (krok < td.max)
            {
                byte[] r;
                Monitor.Enter(td.spltext);
                byte[] a = td.spltext[krok];
                Monitor.Exit(td.spltext);
                
                r = LzCodec.encode(a);
                Monitor.Enter(td.spltext);
                td.spltext[krok] = r;
                Monitor.Exit(td.spltext);
                cntrMutex.WaitOne();
                cntr++;
                cntrMutex.ReleaseMutex();
                krok += ProcessorCount;

            }
        }

        private void splitTextCuda(byte[] txt, List<byte[]> spltext)
        {
            int txtLen = txt.Length;
            int txtCnt;
            // With a single device and input below the splitter's size limit the whole text goes
            // as one batch; otherwise it is cut into BatchSize pieces.
            if (PdbConvertor.Cuda.CudaSplitter.Instance.PouzitychZarizeni == 1 && txt.Length < PdbConvertor.Cuda.CudaSplitter.MaxDataSize)
                txtCnt = 1;
            else
                txtCnt = (txtLen + BatchSize - 1) / BatchSize;
            List<byte[]> vsechnytexty = new List<byte[]>(txtCnt);
            if (txtCnt == 1)
                vsechnytexty.Add(txt);
            else
            {
                for (int i = 0; i < txtCnt; i++)
                {
                    int delka = (i == txtCnt - 1) ? (txtLen - (i * BatchSize)) : BatchSize;
                    byte[] zkopirujOdsud = new byte[delka];
                    Array.Copy(txt, i * BatchSize, zkopirujOdsud, 0, delka);
                    vsechnytexty.Add(zkopirujOdsud);
                }

            }
            // One result list per device; each device job fills its own list with groups of output
            // chunks.
            List<List<List<byte[]>>> seskupenyByChunkyPodleZarizeni = new List<List<List<byte[]>>>(PdbConvertor.Cuda.CudaSplitter.Instance.PouzitychZarizeni);
            int max = vsechnytexty.Count;
            for (int j = 0; j < PdbConvertor.Cuda.CudaSplitter.Instance.PouzitychZarizeni; j++)
            {
                List<List<byte[]>> obsahuje = new List<List<byte[]>>();
                seskupenyByChunkyPodleZarizeni.Add(obsahuje);
            }
            for (int j = 0; j < PdbConvertor.Cuda.CudaSplitter.Instance.PouzitychZarizeni; j++)
            {
                PdbConvertor.Cuda.CudaSplitter.Instance.injectJob(new PdbConvertor.Cuda.ThrStrCuda(vsechnytexty, seskupenyByChunkyPodleZarizeni[j], j, max));
            }
            // Blocks until every device job ends, so the result lists are complete before they are
            // merged.
            PdbConvertor.Cuda.CudaSplitter.Instance.cekejNaDokonceni();
            // Merges group by group, taking group i from device 0, then device 1 and so on, so the
            // output order follows the group index first and the device second; a device with
            // fewer groups is skipped once it runs out.
            for (int i = 0; i < seskupenyByChunkyPodleZarizeni[0].Count; i++)
            {
                for (int j = 0; j < PdbConvertor.Cuda.CudaSplitter.Instance.PouzitychZarizeni; j++)
                {
                    if (i < seskupenyByChunkyPodleZarizeni[j].Count)
                    {
                        for (int k = 0; k < seskupenyByChunkyPodleZarizeni[j][i].Count; k++)
                        {
                            spltext.Add(seskupenyByChunkyPodleZarizeni[j][i][k]);
                        }
                    }
                }
            }
            // The worker exception is fetched and the splitter's data cleared before rethrowing,
            // so a failure still leaves the shared splitter emptied.
            Exception vyjimka = PdbConvertor.Cuda.CudaSplitter.Instance.workerVyjimka();
            PdbConvertor.Cuda.CudaSplitter.Instance.vycistiData();
            if (vyjimka != null) throw vyjimka;
        }
        /// <summary>
        /// Cuts the text into 2048-byte chunks, or 4096-byte chunks when compressing, and
        /// compresses them in line on one processor or afterwards on worker threads otherwise.
        /// </summary>
        private void splitText(byte[] txt, List<byte[]> spltext, bool compressed)
        {
            bool compressInline = compressed && (ProcessorCount <2);
            int N = 2048;
            if (compressed)
                N = 4096;
            // Empty text yields no chunks at all, so the file gets only record 0.
            if (txt.Length == 0)
                return;
            int textLen = txt.Length / N;
            int from = 0;

            int length;


            // textLen counts whole chunks and the extra pass takes the remainder; 5000 bytes at
            // 2048 gives chunks of 2048, 2048 and 904.
            for (int i = 0; i <= textLen; i++)
            {
                if (i == textLen)
                    length = txt.Length-from;
                else
                    length = N;

                byte[] fromtxt = new byte[length];
                Array.Copy(txt, from, fromtxt, 0, length);

                if (compressInline)
                {
                    fromtxt = LzCodec.encode(fromtxt);
                    doProgress();
                    setFbText("Busy - operation " + i + " of " + textLen);

                }
                spltext.Add(fromtxt);
                from += N;
            }
            // All chunks are in the list as raw bytes here; the workers replace each slot with its
            // compressed form in place.
            if (compressed && ProcessorCount > 1)
            {
                cntr = 0;
                List<Thread> threads = new List<Thread>(ProcessorCount);
                int max = spltext.Count;
                for (int c = 0; c < ProcessorCount; c++)
                {
                    Thread t = new Thread(kodujParalelne);
                    threads.Add(t);
                    t.Start(new ThrStr(spltext, c, max));
                }
                // Each thread is joined with a 500 ms timeout so the status text can show the
                // finished-chunk count while waiting.
                for (int t = 0; t < ProcessorCount; t++)
                    while (!threads[t].Join(500))
                    {
                        cntrMutex.WaitOne();
                        int a = cntr;
                        cntrMutex.ReleaseMutex();

                        setFbText("Busy - operation " + a + " of " + max);
                       
                    }
            }
        }


        /// <summary>
        /// Both feedback helpers do nothing without a form, so a PdbDoc can run with no form.
        /// </summary>
        public void doProgress()
        {
            if (feedBackForm != null)
                feedBackForm.doProgress();
        }
        public void setFbText(string s)
        {
            if (feedBackForm != null)
                feedBackForm.setText(s);
        }

        public void convertText(string s, string fileName, bool compressed, bool useCuda)
        {
            doProgress();
            h.name = Path.GetFileNameWithoutExtension(fileName);

            // Version 2 marks compressed records; readFromFile decodes with LzCodec only for that
            // value.
            r0.version = (ushort)(compressed ? 2 : 1);

            byte[] b = FastAsciiBytesToString.StringToBytes(s, encoding);
            r0.docSize = (UInt32)b.Length;

            List<byte[]> lb = new List<byte[]>();

            lock (compressionLock)
            {
                if (useCuda)
                    splitTextCuda(b, lb);
                else
                    splitText(b, lb, compressed);
            }
            // One record more than the chunk count, because record 0 holds the Rec0 data.
            rlist.numrecords = (ushort)(lb.Count + 1);
            r0.numrecs = (ushort)lb.Count;

            // Data starts right after the header, the record list and the whole table, so record
            // 0's offset is Header.size() + rlist.size() + numrecords * 8.
            uint localChunkId= (uint)(Header.size()+rlist.size()+(rlist.numrecords) * RecordEntry.size());
            RecordEntry reH = new RecordEntry();
            reH.uniqueId = 0;
            reH.attributes = 0; //0
            reH.localChunkId = localChunkId;
            elist.Add(reH);

            // Chunk offsets run on from the end of record 0; each chunk's offset is the previous
            // one plus that chunk's length, so the write order below must match exactly.
            localChunkId += (uint)Rec0.size();

            for (int i = 0; i < lb.Count; i++)
            {
                RecordEntry re = new RecordEntry();
                // Ids run 1..n for the chunks, with 0 kept for record 0.
                re.uniqueId = (UInt32)(i+1);
                re.attributes = 0;
                re.localChunkId =localChunkId; // use local chunk id
                localChunkId += (uint)lb[i].Length;
                elist.Add(re);
            }

            doProgress();
         

            FileStream stream =null;
            // With a null file name the record table is still built but nothing is written.
            if (fileName != null)
            {
                try
                {
                    stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    BinaryWriter bw = new BinaryWriter(stream);

                    h.writeBw(bw);
                    rlist.writeBw(bw);

                    for (int i = 0; i < elist.Count; i++)
                    {
                        elist[i].writeBw(bw);
                        doProgress();
                    }

                    r0.writeBw(bw);

                    for (int i = 0; i < lb.Count; i++)
                    {
                        bw.Write(lb[i]);
                        doProgress();
                    }

                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
        }

        /// <summary>
        /// Reading constructor; h, rlist and r0 stay unset until readFromFile creates them.
        /// </summary>
        public PdbDoc(string fileName,Encoding encoding,Form1 feed)
        {
            fname = fileName;
            this.encoding = encoding;
            feedBackForm = feed;
        }

        public string readFromFile()
        {
            FileStream stream=null;
            StringBuilder sb = new StringBuilder();
            
            doProgress();
            try
            {
                stream = new FileStream(fname, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(stream);

                h = new Header(encoding);
                h.readFromBr(br);
                doProgress();

                rlist = new RecordList();
                rlist.readFromBr(br);
                doProgress();


                for (int i = 0; i < rlist.numrecords; i++)
                {
                    RecordEntry re = new RecordEntry();
                    re.readFromBr(br);
                    this.elist.Add(re);
                    doProgress();
                }

                // Record 0 is read at its table offset rather than where the stream happens to be
                // after the table.
                stream.Seek(elist[0].localChunkId, SeekOrigin.Begin);

                r0 = new Rec0();
                r0.readFromBr(br);
                doProgress();

                // With a form the user may go on. Answering Yes then Yes forces version 2, so
                // records are decompressed, while Yes then No keeps the unknown version, so
                // records are read as plain text. Without a form an unknown version is an error.
                if (r0.version > 2)
                {

                    if (this.feedBackForm != null)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Unknown file version, continue?", "Warning",
                            System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                        {
                            if (System.Windows.Forms.MessageBox.Show("Assume compressed text (press Yes)?", "Warning",
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                            {
                                r0.version = 2;
                            }
                        }
                        else
                        {
                            throw new SilentException();
                        }
                    }
                    else
                    {
                        throw new System.Exception("Unsupported format");
                    }
                }

                // We read from i=1 because record 0 content is in r0.

                
                for (int i = 1; i < elist.Count; i++)
                {
                    stream.Seek(elist[i].localChunkId, SeekOrigin.Begin);

                    byte[] bytes;
                    // Clamped at zero so a record offset past the end of the file reads nothing
                    // instead of a negative count.
                    long remaining = Math.Max(stream.Length - stream.Position, 0);


                    if (i != elist.Count - 1)
                    {
                        // A record runs up to the next record's offset; entries at 1000 and 5100
                        // give 4100 bytes, capped by what remains in the file.
                        long l = (long)elist[i + 1].localChunkId - (long)elist[i].localChunkId;
                        if (l < 0)
                            throw new InvalidDataException("Invalid record offset");
                        bytes = br.ReadBytes((int)Math.Min(l, remaining));
                    }
                    else
                    {
                        // The last record has no following offset, so its length comes from
                        // r0.recSize, again capped by the remaining bytes.
                        bytes = br.ReadBytes((int)Math.Min((long)r0.recSize, remaining));
                    }

                    string loaded;

                    // we decompress, if needed
                    if (r0.version == 2)
                    {
                        loaded = LzCodec.decode(bytes, encoding);
                    }
                    else
                        loaded = FastAsciiBytesToString.AsciiBytesToString(bytes, 0, bytes.Length, encoding);

                    sb.Append(loaded);
                    doProgress();
                }
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return sb.ToString();

        }

        /// <summary>
        /// Dumps the header, the record list, every table entry and record 0 in file order.
        /// </summary>
        public override string ToString()
        {
            string s = h.ToString()+rlist.ToString();
            foreach (RecordEntry re in elist)
            {
                s += re.ToString();
            }
            s +=  r0.ToString() ;
            return s;
        }
    }
}
