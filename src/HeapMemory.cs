/*
 * Gives the native arrays static allocation, reallocation, copying, zeroing, sizing and freeing of
 * blocks on the process heap, all through one shared handle. A null result from the allocating
 * calls becomes an OutOfMemoryException, so callers of those methods get either a block or an
 * exception.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Keysight.NativeMemory.Arrays
{
    sealed class HeapMemory
    {
        /// <summary>
        /// Wraps the process heap and is created once, when the class is first used. Every
        /// allocation, resize and free here goes through it, so a block from AllocateMemory must be
        /// resized and freed only through this class.
        /// </summary>
        static HeapMemoryHandle HeapHandle = new HeapMemoryHandle(NativeMethods.GetProcessHeap());

        private HeapMemory()
        {
        }

        public static unsafe void* AllocateMemory(int sizeInBytes)
        {
            // Malloc returns null both for an invalid handle and for a failed HeapAlloc, and both
            // cases end in the exception below.
            void* block = HeapHandle.Malloc(sizeInBytes);
            if (block == null)
            {
                throw new OutOfMemoryException("Failed to allocate memory");
            }
            return block;
        }

        /// <summary>
        /// Takes the source first and the destination second, and swaps them into memcpy's
        /// destination-first order.
        /// </summary>
        public static unsafe void Copy(void* sourceBlock, void* destinationBlock, int byteCount)
        {
            NativeMethods.memcpy((IntPtr)destinationBlock, (IntPtr)sourceBlock, byteCount);
        }

        public static unsafe void Free(void* block)
        {
            HeapHandle.Free(block);
        }

        public static unsafe void* ReallocateMemory(void* block, int sizeInBytes)
        {
            // HEAP_ZERO_MEMORY zeroes the bytes added beyond the old size. The block may move, so
            // the returned pointer replaces the old one.
            var newBlock = NativeMethods.HeapReAlloc(HeapHandle, NativeMethods.HeapAllocFlags.HEAP_ZERO_MEMORY, block, sizeInBytes);
            if (newBlock == null)
                throw new OutOfMemoryException("Failed to reallocate memory. sizeInBytes=" + sizeInBytes);
            return newBlock;
        }

        public static unsafe void InitializeMemoryToZero(void* block, int sizeInBytes)
        {
            // Clears the given size, so the block can also be a slice or memory owned elsewhere.
            NativeMethods.ZeroMemory(new IntPtr(block), new IntPtr(sizeInBytes));
        }

        public static unsafe int SizeOf(void* block)
        {
            // HeapSize reports failure as -1, which is turned into an exception here rather than
            // returned as a size.
            int blockSize = NativeMethods.HeapSize(HeapHandle, 0, block);
            if (blockSize == -1)
                throw new InvalidOperationException();
            return blockSize;
        }

        public static unsafe void AddToHT(void* block, long size, bool reallocated)
        {
        }

        public static unsafe void RemoveFromHT(void* block)
        {
        }

        public static unsafe void VerifyBlockInHT(void* block, long size, bool allocate = false)
        {
        }
    }
}
