/*
 * Wraps a Win32 heap handle as a SafeHandle and offers zero-filled allocation and freeing on that
 * heap. A zero handle counts as invalid; in that case Malloc returns null and leaves it to the
 * caller to report the failure.
 */
using System;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    sealed class HeapMemoryHandle : SafeHandle
    {
        /// <summary>
        /// ownsHandle is false, because the handle is the process heap, which must never be passed
        /// to HeapDestroy.
        /// </summary>
        public HeapMemoryHandle(IntPtr handle) : base(handle, false)
        {
        }

        /// <summary>
        /// The runtime calls this only for handles that own their value, so it does not run for the
        /// process heap wrapper.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.HeapDestroy(handle);
        }

        public unsafe void* Malloc(int size)
        {
            if (IsInvalid)
            {
                return null;
            }
            return NativeMethods.HeapAlloc(this, NativeMethods.HeapAllocFlags.HEAP_ZERO_MEMORY, size);
        }

        /// <summary>
        /// A null pointer returns false without calling HeapFree.
        /// </summary>
        public unsafe bool Free(void* lpMem)
        {
            if (lpMem == null)
            {
                return false;
            }
            return NativeMethods.HeapFree(this, NativeMethods.HeapFreeFlags.Empty, lpMem);
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

    }
}
