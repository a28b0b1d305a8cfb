/*
 * Compresses text blocks on CUDA devices using one worker thread per device, all managed through a
 * single process-wide instance. The constructor counts the devices, loads the embedded kernel
 * image and starts one thread per device; each thread waits on its device's activation event. A
 * caller gives each device a ThrStrCuda through injectJob, then calls cekejNaDokonceni to wait for
 * every used device, and workerVyjimka reports the first failure stored. Each worker takes blocks
 * Step, Step+PouzitychZarizeni and so on, and splitTextCudaDo splits each block into 4096-byte
 * chunks. These are encoded in LzCodec's byte forms, with back-references read from the kernel's
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GASS.CUDA.Types;
using System.Threading;
using System.IO;
using PdbConvertor.Core;
using System.Reflection;

namespace PdbConvertor.Cuda
{
    /// <summary>
    /// Work item for one GPU worker: the shared input blocks, the device's own result list, the
    /// start index and the end bound.
    /// </summary>
    class ThrStrCuda
    {
        public List<byte[]> blocks;
        /// <summary>
        /// zakody gets one list for each block this device handles, and each list holds that
        /// block's compressed chunks in order.
        /// </summary>
        public List<List<byte[]>> zakody;
        /// <summary>
        /// Step is both the device slot that injectJob fills and the first block index that the
        /// worker takes.
        /// </summary>
        public int Step;
        /// <summary>
        /// max is the exclusive upper bound on block indices.
        /// </summary>
        public int max;
        public ThrStrCuda(List<byte[]> blocks, List<List<byte[]>> zakody, int krok, int max)
        {
            this.blocks = blocks;
            this.Step = krok;
            this.max = max;
            this.zakody = zakody;
        }
    }

    class CudaSplitter
    {
        /// <summary>
        /// Each block is split into chunks of this size, and each chunk gets one GPU thread block.
        /// </summary>
        public const int BlockSize = 4096;
        public const int MaxDataSize = 819200; //200*4096

        public string exePath;
        public byte[] kernel;

        static CudaSplitter sinstance;
        int m_zarizeni;
        public string statusNote;

        /// <summary>
        /// These arrays have one slot per device, indexed by device number. They stay null when no
        /// device was found or when setup failed.
        /// </summary>
        System.Threading.Thread[] workery;
        System.Threading.AutoResetEvent[] aktivace;
        System.Threading.AutoResetEvent[] dokonceni;
        ThrStrCuda[] struktury;
        Exception[] vyjimky;
        /// <summary>
        /// Set to the device count at construction. It is the stride between the block indices a
        /// worker takes, and the number of completion events that cekejNaDokonceni waits on.
        /// </summary>
        public int PouzitychZarizeni;

        public static void InitInstance(string exePath)
        {
            sinstance = new CudaSplitter(exePath);
        }

        public static void DestroyInstance()
        {
            sinstance.ukonciWorkery();
            sinstance = null;
        }

        public static CudaSplitter Instance
        {
            get
            {
                return sinstance;
            }
        }

        /// <summary>
        /// Returns the first stored failure in device order, or null if there is none.
        /// </summary>
        public Exception workerVyjimka()
        {
            for(int i = 0; i < vyjimky.Length; i++)
            {
                if (vyjimky[i] != null)
                    return vyjimky[i];
            }
            return null;
        }


        public int MaxZarizeni
        {
            get {return m_zarizeni; }
        }

        public void vycistiData()
        {
            // With no devices the arrays are null, so nothing is cleared.
            if (struktury != null)
            {
                for (int i = 0; i < struktury.Length; i++)
                {
                    struktury[i] = null;
                    vyjimky[i] = null;
                }
            }
        }

        public void injectJob(ThrStrCuda ts)
        {
            // The device's old failure is cleared before its job is stored and the worker woken,
            // so workerVyjimka reports only this round. ts.Step must be a valid device index.
            vyjimky[ts.Step] = null;
            struktury[ts.Step] = ts;
            aktivace[ts.Step].Set();
        }

        public void cekejNaDokonceni()
        {
            // Each wait consumes an AutoResetEvent signal, so this blocks until every one of the
            // first PouzitychZarizeni workers has finished a job injected since the last wait. A
            // device that was given no job keeps this call waiting.
            for (int i = 0; i < PouzitychZarizeni; i++)
                    dokonceni[i].WaitOne();
        }

        public void ukonciWorkery()
        {
            if (struktury != null)
            {
                // A null job makes each worker return, and Join waits for that thread to end
                // before moving on to the next device.
                for (int i = 0; i < struktury.Length; i++)
                {
                    struktury[i] = null;
                    aktivace[i].Set();
                    workery[i].Join();
                }
            }
        }

        private void cudaWorker(object data)
        {
            int device = (int)data;
            GASS.CUDA.CUDA cudad = null;
            CUfunction precode = new CUfunction();
            Exception chybaZarizeni = null;
            try
            {
                // Setup failures are stored instead of thrown, so the thread still answers jobs.
                // The CUDA context is created on this thread, and every later call for this device
                // is made from it.
                cudad = new GASS.CUDA.CUDA(device, true);
                cudad.LoadModule(kernel);
                precode = cudad.GetModuleFunction("precode"); //__attribute__((global, noinline)) void precode(char *co, const char *src, int srcsize)

            }
            catch (Exception ex) { chybaZarizeni = ex; }
            // Each signal runs one job and then sets dokonceni; a null job ends the thread.
            while (aktivace[device].WaitOne())
            {
                ThrStrCuda tstr = struktury[device];
                if (tstr == null)
                    return;
                // Blocks are handed out by stride: with 2 devices and max 5, device 0 takes blocks
                // 0, 2 and 4, and device 1 takes blocks 1 and 3.
                int i = tstr.Step;
                while (i < tstr.max)
                {
                    // The block is read while holding a lock on the shared list.
                    Monitor.Enter(tstr.blocks);
                    byte[] txt = tstr.blocks[i];
                    Monitor.Exit(tstr.blocks);
                    List<byte[]> spltext = new List<byte[]>();
                    // Each device appends only to its own list, one entry per batch in the order it
                    // takes them.
                    tstr.zakody.Add(spltext);
                    try
                    {
                        // A device that failed to start reports that failure for each job.
                        if (chybaZarizeni != null)
                            throw chybaZarizeni;
                        Instance.splitTextCudaDo(txt, spltext, tstr.Step, cudad, ref precode);
                    }
                    catch(Exception ex)
                    {
                        // A failure ends this job's remaining blocks, and dokonceni is still set
                        // below so the waiting caller wakes.
                        vyjimky[device] = ex;
                        break;
                    }
                    i += Instance.PouzitychZarizeni;
                    
                }
                dokonceni[device].Set();
            }
        }

        private CudaSplitter(string exePath)
        {
            this.exePath = exePath; 
            int devCount = 0;
            try
            {
                // If the device count query fails, m_zarizeni stays 0 and no workers start.
                var err = GASS.CUDA.CUDARuntime.cudaGetDeviceCount(ref devCount);
                if (err == GASS.CUDA.cudaError.cudaSuccess)
                {
                    m_zarizeni = devCount;
                }
                this.PouzitychZarizeni = m_zarizeni;

                // load kernel
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The kernel image is an embedded resource read into memory, and each worker loads
                // it into its own context.
                Stream stream = assembly.GetManifestResourceStream("PdbConvertor.kernel.cubin");
                kernel = new byte[stream.Length];
                stream.Read(kernel, 0, (int)stream.Length);
                stream.Close();
                
                if (m_zarizeni > 0)
                {
   
                    aktivace = new AutoResetEvent[m_zarizeni];
                    dokonceni = new AutoResetEvent[m_zarizeni];
                    workery = new Thread[m_zarizeni];
                    struktury = new ThrStrCuda[m_zarizeni];
                    vyjimky = new Exception[m_zarizeni];
                    for (int i = 0; i < m_zarizeni; i++)
                    {
                        aktivace[i] = new AutoResetEvent(false);
                        dokonceni[i] = new AutoResetEvent(false);
                        workery[i] = new Thread(cudaWorker);
                        workery[i].Start(i);
                    }
                }
            }
            catch (DllNotFoundException)
            {
                // Without the CUDA library the instance has no devices and a short note in
                // statusNote; any other setup failure stores its full text there.
                statusNote = "CUDA not found";
            }
            catch (Exception ex)
            {
                statusNote = ex.ToString();
            }
        }

        public void splitTextCudaDo(byte[] txt, List<byte[]> spltext, int device, GASS.CUDA.CUDA cuda, ref CUfunction precode)
        {
            int n = (txt.Length);
            // Rounds up to whole chunks: 10000 bytes gives 3 chunks of 4096, 4096 and 1808 bytes.
            int stepnum = (txt.Length + BlockSize - 1) / BlockSize;
            CUdeviceptr txtd = cuda.CopyHostToDevice(txt);
            // bytecode holds two planes of n bytes each, read here as the kernel's per-position
            // result. The entry at [cc] is the first byte of a back-reference, or 0 for none, and
            // the entry at [cc + n] is its second byte.
            byte[] bytecode = new byte[txt.Length * 2];
            CUdeviceptr bytecoded = cuda.Allocate(bytecode);
            // Uses 512 threads per GPU block and one block per chunk.
            cuda.SetFunctionBlockShape(precode, 512, 1, 1);
            // Parameters sit at byte offsets 0, 4 and 8, four bytes each, in the kernel's (co,
            // src, srcsize) order, for 12 bytes in all.
            cuda.SetParameter(precode, 0, bytecoded.Pointer);
            cuda.SetParameter(precode, 4, txtd.Pointer);
            cuda.SetParameter(precode, 8, (uint)n);
            cuda.SetParameterSize(precode, 12u);
            cuda.Launch(precode, stepnum, 1);
            cuda.CopyDeviceToHost(bytecoded, bytecode);
            // Each chunk is encoded on its own, starting at its own boundary, with the same byte
            // forms as LzCodec.encode. zakod is twice the chunk size, the most this encoding can
            // produce.
            for (uint i = 0; i < stepnum; i++)
            {
                //compress...
                byte[] zakod = new byte[BlockSize * 2];
                uint zakodlen = 0;
                uint maxpos = (i + 1) * BlockSize;
                uint cnt = 0;
                while (cnt < BlockSize)
                {
                    uint cc = (i * BlockSize) + cnt;
                    if (cc >= txt.Length)
                        break;
                    if (bytecode[cc] != 0)
                    {
                        byte cod = bytecode[cc];
                        byte len = bytecode[cc + n];
                        // A back-reference advances by its length, which is the low three bits of
                        // its second byte plus 3.
                        uint zlen = (uint)((len & 0x07) + 3);
                        zakod[zakodlen] = cod;
                        zakod[zakodlen + 1] = len;
                        zakodlen += 2;
                        cnt += zlen;
                    }
                    else if (txt[cc] == 0)
                    {
                        zakod[zakodlen] = 0;
                        cnt = cnt + 1;
                        zakodlen += 1;
                    }
                    else if ((txt[cc] >= 128 && txt[cc] <= 191) || (txt[cc] >= 1 && txt[cc] <= 8) || (txt[cc] >= 0xc0 && txt[cc] <= 0xff))
                    {
                        uint ccnt = cc;
                        // The run of command-range bytes stops at the chunk end, at eight bytes,
                        // or where the kernel found a match, except within the last three bytes of
                        // the text. The first byte never has a match, because that case goes to
                        // the first branch, so the run holds at least one byte.
                        while (ccnt < txt.Length && ccnt < maxpos && ((txt[ccnt] >= 128 && txt[ccnt] <= 191) || (txt[ccnt] >= 1 && txt[ccnt] <= 8) || (txt[ccnt] >= 0xc0 && txt[ccnt] <= 0xff)))
                        {
                            if (ccnt < (txt.Length - 3) && bytecode[ccnt] != 0)
                            {
                                break;
                            }
                            ccnt = ccnt + 1;
                            if ((ccnt - cc) > 7)
                                break;
                        }

                        ccnt = zakod[zakodlen] = (byte)((ccnt - cc));
                        zakodlen += 1;
                        for (int j = 0; j < ccnt; j++)
                        {
                            zakod[zakodlen] = txt[cc];
                            cc++;
                            zakodlen += 1;
                            cnt += 1;
                        }
                    }
                    else if (txt[cc] == 32 && cc < (txt.Length - 1) && cc < (maxpos - 1))
                    {
                        byte ttmp = (byte)(txt[cc + 1] ^ 0x80);
                        if (ttmp >= 0xc0 && ttmp <= 0xff)
                        {
                            zakod[zakodlen] = ttmp;
                            zakodlen += 1;
                            cnt += 2;
                        }
                        else
                        {
                            zakod[zakodlen] = txt[cc];
                            zakodlen += 1;
                            cnt += 1;

                        }
                    }
                    else
                    {
                        zakod[zakodlen] = txt[cc];
                        zakodlen += 1;
                        cnt++;
                    }
                }
                byte[] rzakod = new byte[zakodlen];
                Array.Copy(zakod, rzakod, zakodlen);
                spltext.Add(rzakod);
            }
            // The device buffers are freed after each block.
            cuda.Free(txtd);
            cuda.Free(bytecoded);
        }
    }
}
