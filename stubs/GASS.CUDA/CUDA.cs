// Stand-in for the CUDA.NET binding (namespaces GASS.CUDA and GASS.CUDA.Types) and an NVIDIA GPU.
// No registry serves the binding and no machine here has a GPU, so this runs the work of the
// program's kernel "precode" on the CPU; device memory is host memory found through the pointer.
// Only the members that PdbConvertor calls are here.
using System;
using System.Collections.Generic;

namespace GASS.CUDA.Types
{
    public struct CUfunction
    {
        internal uint Handle;
    }

    public struct CUdeviceptr
    {
        public uint Pointer;
    }
}

namespace GASS.CUDA
{
    using GASS.CUDA.Types;

    public enum cudaError
    {
        cudaSuccess = 0,
        cudaErrorNoDevice = 38
    }

    public static class CUDARuntime
    {
        /// <summary>
        /// Devices are the comma-separated entries of CUDA_VISIBLE_DEVICES up to the first that is
        /// no device index (such as -1); unset means one device, empty means none.
        /// </summary>
        public static cudaError cudaGetDeviceCount(ref int count)
        {
            string visible = Environment.GetEnvironmentVariable("CUDA_VISIBLE_DEVICES");
            count = visible == null ? 1 : 0;
            uint index;
            if (visible != null)
                foreach (string entry in visible.Split(','))
                {
                    if (!uint.TryParse(entry.Trim(), out index))
                        break;
                    count++;
                }
            return count > 0 ? cudaError.cudaSuccess : cudaError.cudaErrorNoDevice;
        }
    }

    public class CUDA
    {
        const string KernelName = "precode";
        // Bytes of src that one block of the grid covers.
        const int KernelBlock = 4096;
        const uint PrecodeHandle = 1;

        readonly Dictionary<uint, byte[]> memory = new Dictionary<uint, byte[]>();
        uint nextPointer = 1;
        byte[] module;
        readonly byte[] parameters = new byte[256];
        uint parameterSize;

        public CUDA(int device, bool initialize)
        {
            int count = 0;
            CUDARuntime.cudaGetDeviceCount(ref count);
            if (device < 0 || device >= count)
                throw new InvalidOperationException("CUDA_ERROR_INVALID_DEVICE");
        }

        public void LoadModule(byte[] image)
        {
            if (image == null || image.Length == 0)
                throw new InvalidOperationException("CUDA_ERROR_INVALID_IMAGE");
            module = image;
        }

        public CUfunction GetModuleFunction(string name)
        {
            if (module == null)
                throw new InvalidOperationException("CUDA_ERROR_INVALID_HANDLE");
            if (name != KernelName)
                throw new InvalidOperationException("CUDA_ERROR_NOT_FOUND");
            return new CUfunction { Handle = PrecodeHandle };
        }

        public CUdeviceptr Allocate(byte[] array)
        {
            CUdeviceptr ptr = new CUdeviceptr { Pointer = nextPointer++ };
            memory[ptr.Pointer] = new byte[array.Length];
            return ptr;
        }

        public CUdeviceptr CopyHostToDevice(byte[] data)
        {
            CUdeviceptr ptr = Allocate(data);
            Array.Copy(data, memory[ptr.Pointer], data.Length);
            return ptr;
        }

        public void CopyDeviceToHost(CUdeviceptr src, byte[] data)
        {
            Array.Copy(find(src.Pointer), data, data.Length);
        }

        public void Free(CUdeviceptr ptr)
        {
            if (!memory.Remove(ptr.Pointer))
                throw new InvalidOperationException("CUDA_ERROR_INVALID_VALUE");
        }

        public void SetFunctionBlockShape(CUfunction func, int x, int y, int z)
        {
            check(func);
        }

        public void SetParameter(CUfunction func, int offset, uint value)
        {
            check(func);
            BitConverter.GetBytes(value).CopyTo(parameters, offset);
        }

        public void SetParameterSize(CUfunction func, uint size)
        {
            check(func);
            parameterSize = size;
        }

        /// <summary>
        /// precode(char *co, const char *src, int srcsize), one grid block per 4096 bytes of src.
        /// </summary>
        public void Launch(CUfunction func, int gridWidth, int gridHeight)
        {
            check(func);
            if (parameterSize != 12)
                throw new InvalidOperationException("CUDA_ERROR_INVALID_VALUE");
            byte[] co = find(BitConverter.ToUInt32(parameters, 0));
            byte[] src = find(BitConverter.ToUInt32(parameters, 4));
            int srcsize = BitConverter.ToInt32(parameters, 8);
            for (int block = 0; block < gridWidth * gridHeight; block++)
                precode(co, src, srcsize, block);
        }

        /// <summary>
        /// For each position p of the block, co[p] and co[p + srcsize] get the two bytes of a
        /// back-reference to the longest earlier run of 3 to 10 equal bytes, at distance 1 to 2047,
        /// that starts in the block and ends inside it; both are 0 where there is none.
        /// </summary>
        static void precode(byte[] co, byte[] src, int srcsize, int block)
        {
            int start = block * KernelBlock;
            int end = Math.Min(start + KernelBlock, srcsize);
            for (int p = start; p < end; p++)
            {
                int maxLen = Math.Min(10, end - p);
                int bestLen = 0, bestDist = 0;
                for (int j = p - 1; j >= Math.Max(start, p - 2047) && bestLen < maxLen; j--)
                {
                    int len = 0;
                    while (len < maxLen && src[j + len] == src[p + len])
                        len++;
                    if (len > bestLen)
                    {
                        bestLen = len;
                        bestDist = p - j;
                    }
                }
                co[p] = co[p + srcsize] = 0;
                if (bestLen >= 3)
                {
                    co[p] = (byte)(0x80 | ((bestDist >> 5) & 0x3F));
                    co[p + srcsize] = (byte)(((bestDist << 3) & 0xF8) | (bestLen - 3));
                }
            }
        }

        void check(CUfunction func)
        {
            if (func.Handle != PrecodeHandle || module == null)
                throw new InvalidOperationException("CUDA_ERROR_INVALID_HANDLE");
        }

        byte[] find(uint pointer)
        {
            byte[] data;
            if (!memory.TryGetValue(pointer, out data))
                throw new InvalidOperationException("CUDA_ERROR_INVALID_VALUE");
            return data;
        }
    }
}
