/*
 * Stores elements of one type (double, float or int) in unmanaged process-heap memory and exposes
 * them through the generic and non-generic list interfaces. An owning array allocates in Resize,
 * grows or shrinks for Add, Insert and Remove, and frees in Dispose or the finalizer. A non-owning
 * array wraps a caller's pointer or part of another array, has a fixed size and never frees. The
 * element type is resolved once into TypeOfArray and _typeSize, which every indexer and size
 * calculation reads. Handle drops to zero after Free, and slices test for this.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace Keysight.NativeMemory.Arrays
{
    [Serializable]
    public class NativeArray<T> : IList<T>, IList, ISerializable, IDisposable
    {
        /// <summary>
        /// Labels which side of a copy a range check refers to; it is used only to build error
        /// messages.
        /// </summary>
        internal enum ArrayDestination
        {
            Source,
            Destination
        }

        /// <summary>
        /// Resolved from T by InitTypeSize, so the indexers switch on it instead of comparing types
        /// on every access.
        /// </summary>
        internal enum ArrayType
        {
            DoubleType,
            FloatType,
            IntegerType
        }

        /// <summary>
        /// Address of element 0. For an owner this is the heap block itself; for a slice it is an
        /// interior pointer into the parent's block. It is null before allocation and after Free.
        /// </summary>
        protected unsafe void* _unmanagedArray = null;

        /// <summary>
        /// Bytes per element. A value of 0 means it has not been computed yet; Initialize and
        /// TypeSize check for this and compute it on demand.
        /// </summary>
        protected int _typeSize = 0;

        protected int _count = 0;

        /// <summary>
        /// The same address as _unmanagedArray in IntPtr form, exposed through Handle. Free sets it
        /// to zero.
        /// </summary>
        private IntPtr _arrayHandle;

        internal ArrayType TypeOfArray { get; private set; }

        protected object _syncRoot = new object();
        /// <summary>
        /// True when this object allocated its own block. It is false for wrapped pointers and
        /// slices, which makes Resize a no-op, makes IsFixedSize true and makes Dispose skip
        /// freeing.
        /// </summary>
        protected bool IsMemoryOwner { get; set; } = true;

        // managed to unmanaged
        public NativeArray(int count)
        {
            // Allocates count zero-filled elements through Resize.
            InitTypeSize();
            Initialize(count);
        }

        // unmanaged to unmanaged
        public unsafe NativeArray(IntPtr dataPtr, int count)
        {
            // Wraps existing memory without copying it. The array never resizes or frees it, so
            // the caller must keep the memory alive for as long as the array is used.
            IsMemoryOwner = false;
            InitTypeSize();
            _count = count;
            _unmanagedArray = dataPtr.ToPointer();
            _arrayHandle = dataPtr;
        }

        // Needed so derived classes can do serialization
        protected NativeArray()
        {
            // Leaves the pointer null so the derived constructor can fill it in, either by
            // allocating or by pointing into a parent array.
            InitTypeSize();
        }

        #region Serialization/Deserialization Methods
        /// <summary>
        /// Stores the elements as a managed T[] under the key SerializedArray, which the
        /// deserialization constructor reads back. The native address itself is not serialized.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            
            // The array is exactly Count long, so the clamp in CopyTo keeps every element:
            // min(Count, Count - 0) = Count.
            T[] serializedArray = new T[_count];
            ((ICollection<T>)this).CopyTo(serializedArray, 0);
            info.AddValue("SerializedArray", serializedArray);
        }

        protected NativeArray(SerializationInfo info, StreamingContext streamContext)
        {
            InitTypeSize();
            T[] deserializedArray;
            GetDeserializedObject(info, out deserializedArray);
            // The pointer starts null, so Resize allocates a fresh block before the values are
            // copied in. IsMemoryOwner defaults to true, so the rebuilt array owns that block.
            Resize(deserializedArray.Length);
            CopyFrom(deserializedArray);
        }

        private void GetDeserializedObject(SerializationInfo info, out T[] serializedArray)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            serializedArray = (T[])info.GetValue("SerializedArray", typeof(T[]));
        }
        #endregion

        /// <summary> Find the Size of T, or throw if unsupported type </summary>
        private void InitTypeSize()
        {
            // Any T other than double, float or int throws here, so every constructor rejects an
            // unsupported type before it allocates.
            Type tType = typeof(T);

            if (tType == typeof(double))
            {
                this.TypeOfArray = ArrayType.DoubleType;
            }
            else if (tType == typeof(float))
            {
                this.TypeOfArray = ArrayType.FloatType;
            }
            else if (tType == typeof(int))
            {
                this.TypeOfArray = ArrayType.IntegerType;
            }
            else
            {
                throw new NotSupportedException("NativeArray<" + tType.Name + "> is not a supported native array");
            }

            // Marshal.SizeOf gives 8 for double and 4 for float and int.
            _typeSize = Marshal.SizeOf(tType);
        }

        public NativeArray(NativeArray<T> sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            // Allocates the source's length before copying so the copy has room. The element size
            // is computed inside Initialize, because this constructor calls InitTypeSize nowhere
            // else.
            Initialize(sourceArray.Length);
            CopyFrom(sourceArray);
        }


        /// <summary>
        /// Allocate specified number of elements and initialized memory to zero
        /// </summary>
        /// <param name="count"></param>
        protected void Initialize(int count)
        {
            // Constructors that skip InitTypeSize, such as the copy constructor, get the element
            // size here before Resize multiplies by it.
            if (_typeSize == 0)
            {
                InitTypeSize();
            }
            Resize(count);
        }


        public virtual unsafe T this[int index]
        {
            get
            {
                // There is no bounds check. The raw value is boxed by Convert.ChangeType and then
                // unboxed to T, which succeeds because TypeOfArray was set from T. For example,
                // with T = double, 2.5 is read, boxed and returned as 2.5.
                switch (TypeOfArray)
                {
                    case ArrayType.DoubleType: return (T)Convert.ChangeType(*(((double*)_unmanagedArray) + index), typeof(double));
                    case ArrayType.FloatType: return (T)Convert.ChangeType(*(((float*)_unmanagedArray) + index), typeof(float));
                    case ArrayType.IntegerType: return (T)Convert.ChangeType(*(((int*)_unmanagedArray) + index), typeof(int));
                    default: throw new NotSupportedException(ToString() + " is not a supported generic array");
                }
            }
            set
            {
                switch (TypeOfArray)
                {
                    case ArrayType.DoubleType:
                        {
                            *((double*)_unmanagedArray + index) = Convert.ToDouble(value);
                            break;
                        }
                    case ArrayType.FloatType:
                        {
                            *((float*)_unmanagedArray + index) = Convert.ToSingle(value);
                            break;
                        }
                    case ArrayType.IntegerType:
                        {
                            *((int*)_unmanagedArray + index) = Convert.ToInt32(value);
                            break;
                        }
                    default: throw new NotSupportedException(ToString() + " is not a supported generic array");
                }
            }
        }

        public int TypeSize
        {
            get
            {
                // Computed on first use if it is still 0, so Resize and SizeInBytes work even when
                // a constructor did not set it.
                if (_typeSize == 0)
                {
                    InitTypeSize();
                }
                return _typeSize;
            }
        }

        #region ICollection<T> implementation
        void ICollection<T>.CopyTo(T[] destinationArray, int destinationIndex)
        {
            if (destinationArray == null)
            {
                throw new ArgumentNullException("destinationArray is null");
            }

            // Clamps to the room left in the destination and never goes below 0. With Count 5,
            // destination length 8 and destinationIndex 6, copyLength is min(5, 2) = 2; with
            // destinationIndex 10 it is max(0, -2) = 0.
            int copyLength = Math.Max(0, Math.Min(this._count, (destinationArray.Length - destinationIndex)));

            // a manual way to get around boxing issues for value types
            if (typeof(T) == typeof(double))
            {
                // Each as-cast succeeds because its branch matches T, and the typed value selects
                // the matching NativeArray.CopyTo overload.
                NativeArray<double> nativeArray = this as NativeArray<double>;
                double[] destination = destinationArray as double[];
                NativeArray.CopyTo(nativeArray, destination, 0, destinationIndex, copyLength);
            }
            else if (typeof(T) == typeof(float))
            {
                NativeArray<float> nativeArray = this as NativeArray<float>;
                float[] destination = destinationArray as float[];
                NativeArray.CopyTo(nativeArray, destination, 0, destinationIndex, copyLength);
            }
            else if (typeof(T) == typeof(int))
            {
                NativeArray<int> nativeArray = this as NativeArray<int>;
                int[] destination = destinationArray as int[];
                NativeArray.CopyTo(nativeArray, destination, 0, destinationIndex, copyLength);
            }
        }
        #endregion


        #region IList Members
        unsafe object IList.this[int index]
        {
            get
            {
                // Returns the element boxed as its actual type, without conversion. Index must be
                // in 0..Count-1, as with the typed indexer.
                switch (TypeOfArray)
                {
                    case ArrayType.DoubleType: return *(((double*)_unmanagedArray) + index);
                    case ArrayType.FloatType: return *(((float*)_unmanagedArray) + index);
                    case ArrayType.IntegerType: return *(((int*)_unmanagedArray) + index);
                    default: throw new NotSupportedException("Type " + TypeOfArray.ToString() + " is not suported");
                }
            }
            set
            {
                // Accepts any value that Convert can turn into the element type; for example, an
                // int 3 is stored into a double array as 3.0.
                switch (TypeOfArray)
                {
                    case ArrayType.DoubleType: *(((double*)_unmanagedArray) + index) = Convert.ToDouble(value); break;
                    case ArrayType.FloatType: *(((float*)_unmanagedArray) + index) = Convert.ToSingle(value); break;
                    case ArrayType.IntegerType: *(((int*)_unmanagedArray) + index) = Convert.ToInt32(value); break;
                    default: throw new NotSupportedException("Type " + TypeOfArray.ToString() + " is not suported");
                }
            }
        }
        #endregion


        public unsafe void Resize(int newSize)
        {
            // A non-owning array ignores the request and keeps its count, so any caller that needs
            // the size to change must check IsFixedSize first.
            if (IsMemoryOwner == false)
            {
                return;
            }
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            // The equal-size shortcut needs a non-null pointer, so Resize(0) on an array with no
            // block still asks the heap for one.
            if (newSize == this._count && _unmanagedArray != null)
            {
                return;
            }
            if (newSize < 0)
            {
                throw new ArgumentOutOfRangeException(String.Format("newSize({0}) must be > 0", newSize));
            }

            // The byte size newSize * TypeSize must fit in an int, so a double array can hold at
            // most 268,435,455 elements. The lock is re-entrant, which lets Add, Insert and Remove
            // call this while already holding it.
            lock (_syncRoot)
            {
                // The count is set only after the allocation succeeds, so a failed one leaves the
                // array as it was. Both allocation calls zero-fill, so new elements start at 0.
                if (_unmanagedArray == null)
                {
                    _unmanagedArray = HeapMemory.AllocateMemory(newSize * TypeSize);
                }
                else
                {
                    // Keeps the existing elements up to the smaller of the old and new sizes; for
                    // example, shrinking from 5 to 4 keeps elements 0 to 3.
                    _unmanagedArray = HeapMemory.ReallocateMemory(_unmanagedArray, newSize * TypeSize);
                }
                this._count = newSize;
            }
            if (_unmanagedArray == null)
            {
                throw new OutOfMemoryException("failed to allocate native memory. SizeInBytes=" + SizeInBytes);
            }
            // Refreshed after every successful allocation, because the block's address can change.
            _arrayHandle = new IntPtr(_unmanagedArray);
        }

        private unsafe void Free()
        {
            // Resetting the count and handle along with the pointer makes NullPtrCheck fail
            // afterwards and makes slices read default values. A second call does nothing.
            lock (_syncRoot)
            {
                if (_unmanagedArray != null)
                {
                    HeapMemory.Free(_unmanagedArray);
                    _unmanagedArray = null;
                    _count = 0;
                    _arrayHandle = IntPtr.Zero;
                }
            }
        }

        #region ICollection<T> Members
        public int IndexOf(T item)
        {
            NullPtrCheck();
            lock (_syncRoot)
            {
                // Goes through the virtual indexer, so typed subclasses read without conversion.
                // Equals treats NaN as equal to NaN, so a NaN item is found. Returns the first
                // matching index, or -1.
                for (int index = 0; index < this._count; index++)
                {
                    if (this[index].Equals(item))
                    {
                        return index;
                    }
                }
                return -1;
            }
        }

        public bool Contains(T item)
        {
            NullPtrCheck();
            return IndexOf(item) >= 0;
        }

        public int Count
        {
            get { return _count; }
        }

        public int Length
        {
            get { return _count; }
        }

        /// <summary>
        /// Only ReadOnlySlice sets this to true; otherwise it stays false.
        /// </summary>
        public bool IsReadOnly { get; protected set; }

        bool ICollection<T>.Remove(T item)
        {
            NullPtrCheck();
            // Checked before anything changes, because Resize would do nothing on a non-owning
            // array while the shift still ran.
            if (IsFixedSize)
            {
                throw new NotSupportedException("Cannot remove items from a fixed-size array");
            }
            lock (_syncRoot)
            {
                int index = IndexOf(item);
                if (index >= 0)
                {
                    // Shifts later elements left over the match, then shrinks by one. For [1, 2,
                    // 3, 2], removing 2 finds index 1, gives [1, 3, 2, 2], and Resize(3) leaves
                    // [1, 3, 2]. Only the first match is removed.
                    for (int i = index; i < this._count - 1; i++)
                    {
                        this[i] = this[i + 1];
                    }
                    this.Resize(this._count - 1);
                    return true;
                }
                return false;
            }
        }
        #endregion


        #region IList<T> Members
        void IList<T>.Insert(int index, T item)
        {
            NullPtrCheck();
            if (IsFixedSize)
            {
                throw new NotSupportedException("Cannot insert items into a fixed-size array");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index(" + index + ") must be >= 0");
            }
            lock (_syncRoot)
            {
                // An index equal to Count is rejected, so Insert cannot append; Add does that.
                if (index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index(" + index + ") must be < array length(" + _count + ")");
                }

                // Grows first, then shifts right from the end so no element is overwritten before
                // it moves. With Count 4 and index 1, the array becomes Count 5 and copies slot 3
                // to 4, 2 to 3 and 1 to 2, then the item goes into slot 1.
                this.Resize(_count + 1);

                for (int i = _count - 1; i > index; i--)
                {
                    this[i] = this[i - 1];
                }
                this[index] = item;
            }
        }

        void IList<T>.RemoveAt(int index)
        {
            NullPtrCheck();
            if (IsFixedSize)
            {
                throw new NotSupportedException("Cannot remove items from a fixed-size array");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index(" + index + ") must be >= 0");
            }
            lock (_syncRoot)
            {
                if (index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index(" + index + ") must be < array length(" + _count + ")");
                }

                // Shifts left starting at index, then drops the duplicated last element. With
                // Count 3 and index 0, slot 1 is copied to 0 and slot 2 to 1, then Resize(2) runs.
                for (int i = index; i < this._count - 1; i++)
                {
                    this[i] = this[i + 1];
                }

                this.Resize(_count - 1);
            }
        }
        #endregion


        #region ICollection<T> Members
        void ICollection<T>.Add(T item)
        {
            if (IsFixedSize)
            {
                throw new NotSupportedException("Cannot add items into a fixed-size array");
            }
            // There is no NullPtrCheck here; a disposed owning array fails inside Resize with
            // ObjectDisposedException instead. The new slot is zero-filled by the heap before the
            // item overwrites it.
            lock (_syncRoot)
            {
                this.Resize(_count + 1);
                this[_count - 1] = item;
            }
        }

        public unsafe void Clear()
        {
            // Zeroes this array's own elements only, since a slice or wrapped pointer is not the
            // start of a heap block. The count is not changed.
            NullPtrCheck();
            HeapMemory.InitializeMemoryToZero(_unmanagedArray, SizeInBytes);
        }

        public IEnumerator<T> GetEnumerator()
        {
            NullPtrCheck();
            // The iterator body runs lazily, so NullPtrCheck fires on the first MoveNext rather
            // than when GetEnumerator is called. Only a change in Count is detected; element
            // writes during enumeration are not.
            int originalCount = _count;
            for (int i = 0; i < _count; i++)
            {
                if (_count != originalCount)
                {
                    throw new InvalidOperationException("Collection was modified; enumeration operation may not execute");
                }
                yield return this[i];
            }
        }
        #endregion


        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }
        #endregion


        #region IList Members
        int IList.Add(object item)
        {
            int count;
            lock (_syncRoot)
            {
                ((ICollection<T>)this).Add((T)item);
                // Returns the index of the appended element, which is the new Count minus 1.
                // Holding the lock stops another Add from changing Count between the add and the
                // read.
                count = _count - 1;
            }
            return count;
        }

        /// <summary>
        /// The (T) casts in these IList methods unbox, so the object must be a boxed T; any other
        /// numeric type throws InvalidCastException.
        /// </summary>
        void IList.Remove(object item)
        {
            ((ICollection<T>)this).Remove((T)item);
        }

        void IList.RemoveAt(int index)
        {
            ((IList<T>)this).RemoveAt(index);
        }

        bool IList.Contains(object item)
        {
            return Contains((T)item);
        }

        int IList.IndexOf(object item)
        {
            return IndexOf((T)item);
        }

        void IList.Insert(int index, object item)
        {
            ((IList<T>)this).Insert(index, (T)item);
        }

        /// <summary>
        /// Non-owning arrays report a fixed size. Add, Insert and both Remove methods throw for
        /// them, because Resize would ignore the change.
        /// </summary>
        public bool IsFixedSize
        {
            get { return !IsMemoryOwner; }
        }
        #endregion

        #region ICollection Members
        void ICollection.CopyTo(Array destinationArray, int destinationIndex)
        {
            if (destinationArray == null)
            {
                throw new ArgumentNullException("destinationArray is null");
            }
            if (destinationIndex < 0)
            {
                throw new ArgumentOutOfRangeException("destinationIndex(" + destinationIndex + ") must be >= 0");
            }

            lock (destinationArray.SyncRoot)
            {
                // Clamped as in the generic CopyTo, but the checks below still reject a
                // destinationIndex past the end. For length 3 and index 5, copyLength is 0, and 5
                // + 0 > 3 throws.
                int copyLength = Math.Max(0, Math.Min(this._count, (destinationArray.Length - destinationIndex)));

                // Resolves to the generic overload, which also runs NullPtrCheck on this array.
                SanityCheckArray(ArrayDestination.Source, this, this._count, 0 /* start index */, copyLength);
                SanityCheckArray(ArrayDestination.Destination, destinationArray, destinationArray.Length, destinationIndex, copyLength);

                int destinationEndIndex = destinationIndex + copyLength;
                int currentElementIndex = 0;

                for (int destinationStartIndex = destinationIndex; destinationStartIndex < destinationEndIndex; destinationStartIndex++)
                {
                    // SetValue boxes each element and throws if the destination's element type
                    // cannot hold it.
                    destinationArray.SetValue(this[currentElementIndex], destinationStartIndex);
                    currentElementIndex++;
                }
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }
        #endregion


        #region Array<T> Members
        /// <summary>
        /// Only Dispose(bool) sets this; Resize and NullPtrCheck read it.
        /// </summary>
        public bool IsDisposed { get; private set; }
        #endregion


        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            // Owned memory is freed for both Dispose and finalizer calls, because the heap block
            // is not tracked by the garbage collector. Non-owners only mark themselves disposed,
            // and a repeated call returns early.
            if (IsMemoryOwner == true)
            {
                Free();
            }

            IsDisposed = true;
        }

        /// <summary>
        /// Frees an owner's block if Dispose was never called.
        /// </summary>
        ~NativeArray()
        {
            Dispose(false);
        }
        #endregion

        #region Array Extras
        /// <summary>
        /// Throws an Index out of bounds exception
        /// </summary>
        /// <param name="index">index that caused exception</param>
        /// <param name="elementCount">total number of elements</param>
        [Conditional("DEBUG")]
        protected void ThrowIndexOutOfRangeException(int index, int elementCount)
        {
            // Because of the Conditional attribute, calls to this method are removed from builds
            // without DEBUG.
            throw new IndexOutOfRangeException(string.Format("index({0}) must be in the range of 0 <= index < {1}", index, elementCount));
        }

        /// <summary>
        /// Throws a object disposed exception if the data pointer is null
        /// </summary>
        internal unsafe void NullPtrCheck()
        {
            // Disposal is checked first, so a disposed array gets ObjectDisposedException rather
            // than the null-pointer error. The null case covers a pointer that was never set.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            else if (_unmanagedArray == null)
            {
                throw new NullReferenceException("Unmanaged array data pointer is null. Array not disposed correctly or being used after it is disposed.");
            }
        }

        internal static void SanityCheckArray<TArray>(ArrayDestination srcOrDest, NativeArray<TArray> array, int arrayLength, int startIndex, int copyLength)
        {
            // Runs the range checks through the IList overload, then rejects a disposed or
            // unallocated array.
            NativeArray<T>.SanityCheckArray(srcOrDest, (IList)array, arrayLength, startIndex, copyLength);
            array.NullPtrCheck();
        }

        internal static void SanityCheckArray(ArrayDestination srcOrDest, IList array, int arrayLength, int startIndex, int copyLength)
        {
            // Checks in this order: null array, negative start, negative length, then start +
            // length past arrayLength. The caller supplies arrayLength, and for a native array it
            // is Count.
            if (array == null)
            {
                throw new ArgumentNullException(DestinationName(srcOrDest) + " is null");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(DestinationName(srcOrDest) + " startIndex(" + startIndex + ") must be >= 0");
            }
            if (copyLength < 0)
            {
                throw new ArgumentOutOfRangeException(DestinationName(srcOrDest) + " copyLength(" + copyLength + ") must be >= 0");
            }
            if ((startIndex + copyLength) > arrayLength)
            {
                throw new ArgumentOutOfRangeException(DestinationName(srcOrDest) + " startIndex(" + startIndex + ") + copyLength(" + copyLength + ") must be <= " +
                DestinationName(srcOrDest) + "'s length(" + arrayLength + ")");
            }
        }

        private static string DestinationName(ArrayDestination destination)
        {
            return destination == ArrayDestination.Source ? "Source Array" : "Target Array";
        }

        /// <summary>
        /// This is used by copy-constructor and is very efficient
        /// </summary>
        /// <param name="srcArray"></param>
        private void CopyFrom(NativeArray<T> srcArray)
        {
            // manual way for value types to get around boxing issues
            if (typeof(T) == typeof(double))
            {
                // Each branch casts to the concrete element type so the typed NativeArray.CopyFrom
                // overload is chosen; the casts succeed because the branch matches T.
                NativeArray<double> targetArray = this as NativeArray<double>;
                NativeArray<double> sourceArray = srcArray as NativeArray<double>;
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
            else if (typeof(T) == typeof(float))
            {
                NativeArray<float> targetArray = this as NativeArray<float>;
                NativeArray<float> sourceArray = srcArray as NativeArray<float>;
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
            else if (typeof(T) == typeof(int))
            {
                NativeArray<int> targetArray = this as NativeArray<int>;
                NativeArray<int> sourceArray = srcArray as NativeArray<int>;
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
        }

        /// <summary>
        /// This is used by the deserialization constructor
        /// </summary>
        /// <param name="srcArray"></param>
        private void CopyFrom(T[] srcArray)
        {
            // manual way for value types to get around boxing issues
            if (typeof(T) == typeof(double))
            {
                // Same dispatch as the other CopyFrom, but with a managed array as the source.
                NativeArray<double> targetArray = this as NativeArray<double>;
                double[] sourceArray = srcArray as double[];
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
            else if (typeof(T) == typeof(float))
            {
                NativeArray<float> targetArray = this as NativeArray<float>;
                float[] sourceArray = srcArray as float[];
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
            else if (typeof(T) == typeof(int))
            {
                NativeArray<int> targetArray = this as NativeArray<int>;
                int[] sourceArray = srcArray as int[];
                NativeArray.CopyFrom(targetArray, sourceArray);
            }
        }
        #endregion

        /// <summary> Return the size of the array's contents in bytes without meta-data </summary>
        public int SizeInBytes
        {
            // For example, 10 doubles give 10 * 8 = 80 bytes; for a slice, only the slice's own
            // elements count.
            get { return _count * TypeSize; }
        }

        // report the array data location as an handle
        public IntPtr Handle
        {
            // The block start for an owner, the slice's first element for a slice, and zero after
            // Free.
            get { return _arrayHandle; }
        }

        /// <summary>
        /// Lets slice constructors point Handle at their own first element rather than the
        /// parent's.
        /// </summary>
        protected unsafe void SetSliceHandle(void* slicePtr)
        {
            _arrayHandle = new IntPtr(slicePtr);
        }

        public NativeSlice<T> Slice(int start)
        {
            // The view shares this array's memory instead of copying it. The slice constructors do
            // not check start or length, so both must keep the view within 0..Count.
            return new NativeSlice<T>(this, start);
        }

        public ReadOnlySlice<T> ReadOnlySlice(int start)
        {
            // Same shared view, but writes through its indexer throw.
            return new ReadOnlySlice<T>(this, start);
        }

        public NativeSlice<T> Slice(int start, int length)
        {
            return new NativeSlice<T>(this, start, length);
        }

        public ReadOnlySlice<T> ReadOnlySlice(int start, int length)
        {
            return new ReadOnlySlice<T>(this, start, length);
        }
    }
}
