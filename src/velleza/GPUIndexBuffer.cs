using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.ES20;

namespace velleza
{
    public class GPUIndexBuffer
    {
        internal IntPtr BufferHandle;
        internal unsafe short* Buffer;
        internal int Count;
        internal int GPUHandle=-1;
        public bool IsDynamic;

        public unsafe GPUIndexBuffer(int count, bool isDynamic)
        {
            BufferHandle=Marshal.AllocHGlobal(sizeof(short) * count);
            Buffer=(short*)BufferHandle.ToPointer();
            Count=count;
            IsDynamic=isDynamic;
        }
        ~GPUIndexBuffer()
        {
            Marshal.FreeHGlobal(BufferHandle);
            if (GPUHandle != -1)
            {
                int bufferHandle=GPUHandle;
                Velleza.Threading.RunOnGameThread(() => GL.DeleteBuffers(1, ref bufferHandle));
            }
        }

        public short this[int index]
        {
            set
            {
                unsafe{
                    Buffer[index]=value;
                }
            }
        }

        public void Upload(bool isStatic)
        {
            if (GPUHandle == -1)
            {
                int bufferHandle;
                GL.GenBuffers(1, out bufferHandle);
                GPUHandle=bufferHandle;
            }
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, GPUHandle);
            GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(Count * sizeof(short)), BufferHandle, isStatic ? BufferUsage.StaticDraw : BufferUsage.DynamicDraw);
        }
    }
}
