/*
 * Wraps a caller-supplied pointer as an indexable view of doubles. It neither owns nor frees the
 * memory and checks no bounds, so the caller must keep the block alive and index within it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    public class DoubleIndexer
    {
        unsafe private double* _dataPtr;
        int _count;

        public unsafe DoubleIndexer(void* data, int count)
        {
            _dataPtr = (double*)data;
            _count = count;
        }

        public unsafe double this[int index]
        {
            get { return *(_dataPtr + index); }
            set { *(_dataPtr + index) = value; }
        }
    }
}
