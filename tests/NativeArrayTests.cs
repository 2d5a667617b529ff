/*
 * Exercises the native array types through xUnit facts, mostly comparing them with managed arrays
 * so that xUnit enumerates the native memory. Each fact builds its own arrays, so no state is
 * shared between facts. The facts cover allocation, copying in, indexers, list edits and resizing,
 * searching, clearing, enumeration, copying out, binary serialization, wrapping memory the test
 * owns, slices, disposal and the raw pointer indexers. Several facts also reach the memory through
 * Handle, LocalArray or Marshal to show that managed calls and direct reads see the same bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using Keysight.NativeMemory.Arrays;
using Xunit;

namespace NativeMemory.Arrays.Tests
{
    public class NativeArrayTests
    {
        [Fact]
        public void AllocatesZeros()
        {
            // Comparison with a default managed array of the same length proves that new storage
            // reads back as all zeros.
            Assert.Equal(new double[3], new DoubleArray(3));
            Assert.Equal(new float[2], new SingleArray(2));
            Assert.Equal(new int[4], new IntArray(4));
            Assert.Equal(new float[2], new NativeArray<float>(2));
        }

        [Fact]
        public void RefusesOtherTypesAndNegativeSizes()
        {
            // Only double, float and int are accepted as element types, and long is refused at
            // construction; a negative length is an out-of-range argument.
            Assert.Throws<NotSupportedException>(() => new NativeArray<long>(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DoubleArray(-1));
        }

        [Fact]
        public void CopiesInFromManagedAndNativeArrays()
        {
            var doubles = new DoubleArray(new[] { 1.5, -2, 3 });
            Assert.Equal(new[] { 1.5, -2, 3 }, doubles);
            Assert.Equal(new[] { 1.5, -2, 3 }, new NativeArray<double>(doubles));
            // A copy of Slice(1) holds only the elements from index 1 on, here -2 and 3.
            Assert.Equal(new[] { -2, 3.0 }, new NativeArray<double>(doubles.Slice(1)));
            Assert.Equal(new[] { 0.5f, 2 }, new SingleArray(new SingleArray(new[] { 0.5f, 2 })));
            Assert.Equal(new[] { 7, 8 }, new IntArray(new IntArray(new[] { 7, 8 })));
            // The casts pick the overload under test, so a null source is refused for both a
            // managed and a native argument.
            Assert.Throws<ArgumentNullException>(() => new DoubleArray((double[])null));
            Assert.Throws<ArgumentNullException>(() => new IntArray((IntArray)null));
            Assert.Throws<ArgumentNullException>(() => new NativeArray<float>((NativeArray<float>)null));
        }

        [Fact]
        public unsafe void ReadsAndWritesElements()
        {
            var doubles = new DoubleArray(2);
            var floats = new SingleArray(2);
            var ints = new IntArray(2);
            CheckIndexers(doubles, 2.5);
            CheckIndexers(floats, -1.5f);
            CheckIndexers(ints, 9);
            CheckIndexers(new NativeArray<double>(2), 2.5);
            CheckIndexers(new NativeArray<float>(2), -1.5f);
            CheckIndexers(new NativeArray<int>(2), 9);

            // LocalArray points at element 0, so writing through it changes what the indexer
            // reads, and its address equals Handle.
            doubles.LocalArray[0] = 4;
            floats.LocalArray[0] = 4;
            ints.LocalArray[0] = 4;
            Assert.Equal(4, doubles[0]);
            Assert.Equal(4, floats[0]);
            Assert.Equal(4, ints[0]);
            Assert.Equal((IntPtr)doubles.LocalArray, doubles.Handle);
            Assert.Equal((IntPtr)floats.LocalArray, floats.Handle);
            // Byte offset 4 is index 1 of an int array, where CheckIndexers wrote 9, so elements
            // are packed sizeof(int) apart.
            Assert.Equal(9, Marshal.ReadInt32(ints.Handle, sizeof(int)));
            // SizeInBytes is Count times the element size: 2 × 8 for doubles, 2 × 4 for floats.
            Assert.Equal(16, doubles.SizeInBytes);
            Assert.Equal(8, floats.SizeInBytes);
        }

        /// <summary>
        /// Writes through the generic indexer and through the non-generic IList indexer, which
        /// boxes the value, then checks both slots of a two-element array.
        /// </summary>
        static void CheckIndexers<T>(NativeArray<T> array, T value)
        {
            array[1] = value;
            Assert.Equal(value, array[1]);
            IList list = array;
            list[0] = value;
            Assert.Equal(value, list[0]);
            Assert.Equal(new[] { value, value }, array);
        }

        [Fact]
        public unsafe void EditsLikeAList()
        {
            var ints = new IntArray(new[] { 1, 2, 3 });
            IList<int> list = ints;
            // Trace: {1,2,3}, then Add 4 gives {1,2,3,4}, Insert 0 at 0 gives {0,1,2,3,4},
            // RemoveAt 2 gives {0,1,3,4}, Remove 3 gives {0,1,4}; Remove 9 finds nothing and
            // returns false, and IList.Add returns the new index 3, leaving {0,1,4,5}.
            list.Add(4);
            list.Insert(0, 0);
            list.RemoveAt(2);
            Assert.True(list.Remove(3));
            Assert.False(list.Remove(9));
            Assert.Equal(3, ((IList)ints).Add(5));
            Assert.Equal(new[] { 0, 1, 4, 5 }, ints);

            // Growing back to 4 reads zeros, not the old 4 and 5, so grown space is zero-filled.
            ints.Resize(2);
            ints.Resize(4);
            Assert.Equal(new[] { 0, 1, 0, 0 }, ints);
            // A large growth checks the zero-fill over all 99,998 new elements and that LocalArray
            // still equals Handle afterwards.
            ints.Resize(100000);
            Assert.Equal(new[] { 0, 1 }.Concat(new int[99998]), ints);
            Assert.Equal((IntPtr)ints.LocalArray, ints.Handle);
        }

        [Fact]
        public void ShrinksToEmptyAndGrowsAgain()
        {
            // Removing every element must leave an empty array that still accepts Add.
            ICollection<double> doubles = new DoubleArray(0);
            doubles.Add(0.5);
            doubles.Add(1);
            Assert.True(doubles.Remove(0.5));
            Assert.True(doubles.Remove(1));
            Assert.Empty(doubles);
            doubles.Add(7);
            Assert.Equal(new[] { 7.0 }, doubles);
        }

        [Fact]
        public void RefusesBadIndexes()
        {
            IList<int> list = new IntArray(2);
            // On a two-element array both Insert and RemoveAt refuse index 2 as well as -1, and
            // the refused calls leave the contents unchanged.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.Insert(-1, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.Insert(2, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveAt(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveAt(2));
            Assert.Equal(new[] { 0, 0 }, list);
        }

        [Fact]
        public void Searches()
        {
            // IndexOf returns the first match, so 1f is found at 0, not 2; NaN is found at 1 even
            // though the == operator is false for NaN.
            var floats = new SingleArray(new[] { 1f, float.NaN, 1f });
            Assert.Equal(0, floats.IndexOf(1f));
            Assert.Equal(1, floats.IndexOf(float.NaN));
            Assert.Equal(-1, floats.IndexOf(2f));
            Assert.True(floats.Contains(float.NaN));
            Assert.False(((IList)floats).Contains(2f));
        }

        [Fact]
        public void ClearZeroesAndKeepsTheCount()
        {
            var doubles = new DoubleArray(new[] { 1.0, 2, 3 });
            // Clear zeroes the elements but keeps Count at 3; on a slice it zeroes only the
            // window, here parent indexes 1 and 2.
            doubles.Clear();
            Assert.Equal(new double[3], doubles);
            var parent = new DoubleArray(new[] { 1.0, 2, 3, 4 });
            parent.Slice(1, 2).Clear();
            Assert.Equal(new[] { 1.0, 0, 0, 4 }, parent);
        }

        [Fact]
        public void EnumeratesInOrderAndRefusesResizing()
        {
            var ints = new IntArray(new[] { 3, 1, 2 });
            var seen = new List<object>();
            foreach (object value in (IEnumerable)ints)
            {
                seen.Add(value);
            }
            Assert.Equal(new object[] { 3, 1, 2 }, seen);
            // Resizing while enumerating must end the loop with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() =>
            {
                foreach (int value in ints)
                {
                    ints.Resize(4);
                }
            });
        }

        [Fact]
        public void CopiesOutClampedAndChecked()
        {
            var ints = new IntArray(Enumerable.Range(1, 10).ToArray());
            // Ten elements copied into six slots from index 2 do not throw: only 1 to 4 fit, and
            // slots 0 and 1 stay untouched.
            var clamped = new int[6];
            ((ICollection<int>)ints).CopyTo(clamped, 2);
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 4 }, clamped);
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ICollection<int>)ints).CopyTo(clamped, -1));

            // The non-generic CopyTo is clamped the same way, boxing 1 and 2 into slots 1 and 2;
            // an index of 4 on a length-3 array is refused, as are -1 and a null array.
            var boxed = new object[3];
            ((ICollection)ints).CopyTo(boxed, 1);
            Assert.Equal(new object[] { null, 1, 2 }, boxed);
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ICollection)ints).CopyTo(boxed, -1));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ICollection)ints).CopyTo(boxed, 4));
            Assert.Throws<ArgumentNullException>(() => ((ICollection)ints).CopyTo(null, 0));
        }

        [Fact]
        public void SurvivesSerialization()
        {
            // Each type must come back from BinaryFormatter with the same element values,
            // including the generic type with float elements.
            var floats = new NativeArray<float>(2);
            floats[1] = 0.25f;
            Assert.Equal(new[] { 0f, 0.25f }, RoundTrip(floats));
            Assert.Equal(new[] { 1.5, -2 }, RoundTrip(new DoubleArray(new[] { 1.5, -2 })));
            Assert.Equal(new[] { 2.5f }, RoundTrip(new SingleArray(new[] { 2.5f })));
            Assert.Equal(new[] { 4, 5 }, RoundTrip(new IntArray(new[] { 4, 5 })));
        }

        /// <summary>
        /// The stream is rewound to position 0 so that Deserialize reads from the start of what was
        /// written.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void WrapsOutsideMemory()
        {
            // The test allocates and frees this memory itself, so the wrapper must not free it.
            IntPtr memory = Marshal.AllocHGlobal(2 * sizeof(int));
            try
            {
                Marshal.WriteInt32(memory, 0, 5);
                Marshal.WriteInt32(memory, sizeof(int), 6);
                // Wrapping makes the array read and write those bytes in place, as the read at
                // byte offset 4 after the write shows.
                var wrapped = new NativeArray<int>(memory, 2);
                Assert.Equal(new[] { 5, 6 }, wrapped);
                wrapped[1] = 7;
                Assert.Equal(7, Marshal.ReadInt32(memory, sizeof(int)));
                // Resize leaves the wrapped array at two elements, and every list edit that would
                // change Count throws NotSupportedException.
                wrapped.Resize(10);
                IList<int> list = wrapped;
                Assert.True(wrapped.IsFixedSize);
                Assert.Throws<NotSupportedException>(() => list.Add(8));
                Assert.Throws<NotSupportedException>(() => list.Insert(0, 8));
                Assert.Throws<NotSupportedException>(() => list.Remove(5));
                Assert.Throws<NotSupportedException>(() => list.RemoveAt(0));
                Assert.Equal(new[] { 5, 7 }, wrapped);
                // Reading 5 after Dispose shows that disposing the wrapper leaves memory it did
                // not allocate in place.
                wrapped.Dispose();
                Assert.Equal(5, Marshal.ReadInt32(memory));
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        [Fact]
        public void SlicesAreWindowsOntoTheParent()
        {
            // Slice(2) views from index 2 to the end; Slice(1, 2) views two elements from index 1,
            // and writes through it land in the parent.
            var parent = new DoubleArray(new[] { 1.0, 2, 3, 4 });
            Assert.Equal(new[] { 3.0, 4 }, parent.Slice(2));
            var middle = parent.Slice(1, 2);
            middle[0] = 20;
            Assert.Equal(new[] { 1.0, 20, 3, 4 }, parent);
            Assert.Equal(new[] { 20.0, 3 }, parent.ReadOnlySlice(1, 2));
            var copied = new double[2];
            ((ICollection<double>)parent.ReadOnlySlice(2)).CopyTo(copied, 0);
            Assert.Equal(new[] { 3.0, 4 }, copied);
            // Disposing a slice leaves the parent's memory intact.
            middle.Dispose();
            Assert.Equal(20, parent[1]);

            var last = parent.Slice(3);
            var lastReadOnly = parent.ReadOnlySlice(3);
            // After the parent is disposed, reads through either slice return 0, while a write
            // through the writable slice throws InvalidOperationException.
            parent.Dispose();
            Assert.Equal(0, last[0]);
            Assert.Equal(0, lastReadOnly[0]);
            Assert.Throws<InvalidOperationException>(() => last[0] = 1);
        }

        [Fact]
        public void SlicesRefuseEditing()
        {
            var parent = new IntArray(4);
            // Slices keep a fixed Count, so every edit that would change it is refused through
            // both list interfaces; a read-only slice refuses indexer writes as well, and the
            // parent stays all zeros.
            IList<int> slice = parent.Slice(1);
            Assert.Throws<NotSupportedException>(() => slice.Add(1));
            Assert.Throws<NotSupportedException>(() => slice.Insert(0, 1));
            Assert.Throws<NotSupportedException>(() => slice.Remove(0));
            Assert.Throws<NotSupportedException>(() => slice.RemoveAt(0));
            Assert.Throws<NotSupportedException>(() => ((IList)slice).Add(1));
            var readOnly = parent.ReadOnlySlice(0, 2);
            Assert.True(readOnly.IsReadOnly);
            Assert.Throws<NotSupportedException>(() => readOnly[0] = 1);
            Assert.Equal(new int[4], parent);
        }

        [Fact]
        public void DisposeFreesOnceAndRefusesLaterUse()
        {
            // After Dispose, Handle is zero and members that read or change the elements throw
            // ObjectDisposedException; a second Dispose must not throw.
            var ints = new IntArray(new[] { 1, 2 });
            ints.Dispose();
            Assert.True(ints.IsDisposed);
            Assert.Equal(IntPtr.Zero, ints.Handle);
            Assert.Throws<ObjectDisposedException>(() => ((ICollection<int>)ints).Add(3));
            Assert.Throws<ObjectDisposedException>(() => ints.IndexOf(1));
            Assert.Throws<ObjectDisposedException>(() => ints.GetEnumerator().MoveNext());
            Assert.Throws<ObjectDisposedException>(() => ((ICollection<int>)ints).CopyTo(new int[2], 0));
            Assert.Throws<ObjectDisposedException>(() => ints.Clear());
            ints.Dispose();
        }

        [Fact]
        public unsafe void RawIndexersReadAndWriteThroughAPointer()
        {
            var doubles = new DoubleArray(new[] { 1.0, 2 });
            // Each raw indexer takes a pointer and a count and works on the array's memory in
            // place, so its writes show in the owning array.
            var doubleIndexer = new DoubleIndexer(doubles.LocalArray, doubles.Count);
            doubleIndexer[0] = 5;
            Assert.Equal(new[] { 5.0, 2 }, doubles);
            Assert.Equal(2, doubleIndexer[1]);

            var floats = new SingleArray(new[] { 1f, 2 });
            var singleIndexer = new SingleIndexer(floats.LocalArray, floats.Count);
            singleIndexer[1] = 6;
            Assert.Equal(new[] { 1f, 6 }, floats);
            Assert.Equal(1, singleIndexer[0]);
        }
    }
}
