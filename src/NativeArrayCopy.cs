using System;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    /// <summary>
    /// Copies into and out of native arrays. The managed-array copies have one overload for each
    /// element type, so that no value is boxed. Callers size the target before they copy into it.
    /// </summary>
    static class NativeArray
    {
        /// <summary>
        /// One body serves every element type, because a native-to-native copy moves bytes only.
        /// </summary>
        public static unsafe void CopyFrom<T>(NativeArray<T> target, NativeArray<T> source)
        {
            HeapMemory.Copy(source.Handle.ToPointer(), target.Handle.ToPointer(), source.SizeInBytes);
        }

        public static void CopyFrom(NativeArray<double> target, double[] source)
        {
            Marshal.Copy(source, 0, target.Handle, source.Length);
        }

        public static void CopyFrom(NativeArray<float> target, float[] source)
        {
            Marshal.Copy(source, 0, target.Handle, source.Length);
        }

        public static void CopyFrom(NativeArray<int> target, int[] source)
        {
            Marshal.Copy(source, 0, target.Handle, source.Length);
        }

        public static void CopyTo(NativeArray<double> source, double[] destination, int sourceIndex, int destinationIndex, int length)
        {
            Marshal.Copy(CheckedStart(source, destination, sourceIndex, destinationIndex, length), destination, destinationIndex, length);
        }

        public static void CopyTo(NativeArray<float> source, float[] destination, int sourceIndex, int destinationIndex, int length)
        {
            Marshal.Copy(CheckedStart(source, destination, sourceIndex, destinationIndex, length), destination, destinationIndex, length);
        }

        public static void CopyTo(NativeArray<int> source, int[] destination, int sourceIndex, int destinationIndex, int length)
        {
            Marshal.Copy(CheckedStart(source, destination, sourceIndex, destinationIndex, length), destination, destinationIndex, length);
        }

        /// <summary>
        /// Checks both ranges and returns the address of the source's element at sourceIndex.
        /// </summary>
        private static IntPtr CheckedStart<T>(NativeArray<T> source, Array destination, int sourceIndex, int destinationIndex, int length)
        {
            NativeArray<T>.SanityCheckArray(NativeArray<T>.ArrayDestination.Source, source, source.Length, sourceIndex, length);
            NativeArray<T>.SanityCheckArray(NativeArray<T>.ArrayDestination.Destination, destination, destination.Length, destinationIndex, length);
            return IntPtr.Add(source.Handle, sourceIndex * source.TypeSize);
        }
    }
}
