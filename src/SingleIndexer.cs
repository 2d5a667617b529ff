/*
 * Wraps a caller-supplied pointer as an indexable view of floats. It does not own or free the
 * memory and checks no bounds, so the caller must keep the block alive and index inside it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    public class SingleIndexer
    {
        unsafe private float* _dataPtr;
        int _count;

        public unsafe SingleIndexer(void* data, int count)
        {
            _dataPtr = (float*)data;
            _count = count;
        }

        public unsafe float this[int index]
        {
            get { return *(_dataPtr + index); }
            set { *(_dataPtr + index) = value; }
        }
    }
}
