/*
 * Declares the P/Invoke entry points for the Windows process heap, memory zeroing and byte
 * copying, with flag enums so that callers pass named values. HeapAlloc, HeapReAlloc, HeapFree and
 * HeapSize take a HeapMemoryHandle, while GetProcessHeap returns a plain IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    /// <summary>
    /// The Windows heap API from kernel32.dll and memcpy from msvcrt.dll.
    /// </summary>
    static class NativeMethods
    {
        internal enum HeapAllocFlags : uint
        {
            /// <summary>
            /// Asks for zero-filled memory; given to HeapReAlloc, it zero-fills only the bytes
            /// added by growing the block.
            /// </summary>
            HEAP_ZERO_MEMORY = 0x00000008
        }

        internal enum HeapFreeFlags : uint
        {
            Empty = 0
        }

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetProcessHeap();

        [DllImport("kernel32.dll")]
        internal static extern bool HeapDestroy(IntPtr hHeap);

        [DllImport("kernel32.dll")]
        internal static extern unsafe void* HeapAlloc(HeapMemoryHandle hHeap, HeapAllocFlags dwFlags, int dwBytes);

        [DllImport("kernel32.dll")]
        internal static extern unsafe void* HeapReAlloc(HeapMemoryHandle hHeap, HeapAllocFlags dwFlags, void* lpMem, int dwBytes);

        [DllImport("kernel32.dll")]
        internal static extern unsafe bool HeapFree(HeapMemoryHandle hHeap, HeapFreeFlags dwFlags, void* lpMem);

        [DllImport("kernel32.dll")]
        internal static extern unsafe int HeapSize(HeapMemoryHandle hHeap, uint dwFlags, void* lpMem);

        /// <summary>
        /// Binds the name ZeroMemory to the RtlZeroMemory export; the length is an IntPtr, so it is
        /// pointer-sized.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        internal static extern void ZeroMemory(IntPtr destination, IntPtr length);

        /// <summary>
        /// memcpy uses the C calling convention, in which the caller pops the arguments.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr memcpy(IntPtr destination, IntPtr source, int count);
    }
}
