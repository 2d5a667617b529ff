/*
 * Gives non-owning views over part of a native array: a slice points into its parent's block at a
 * start offset and reads and writes the same memory. Every size-changing list operation throws
 * NotSupportedException, and indexer access first checks that the parent still has a non-zero
 * Handle. A read-only variant also rejects writes through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Keysight.NativeMemory.Arrays
{
    public class NativeSlice<T> : NativeArray<T>, IList<T>, IList
    {
        /// <summary>
        /// The array whose memory is viewed; its Handle is checked on each access to detect a freed
        /// parent.
        /// </summary>
        protected NativeArray<T> _parent;

        protected NativeSlice(int count)
        {
        }

        // managed to unmanaged
        internal unsafe NativeSlice(NativeArray<T> parent, int start)
        {
            // Set first so that Resize and Dispose on the slice leave the parent's block alone.
            IsMemoryOwner = false;
            _parent = parent;
            // The protected base constructor has already set the element size, so the offset is
            // start * TypeSize bytes. For a double parent at address p, start 3 gives p + 24, and
            // 10 parent elements leave a Count of 7. A parent that is itself a slice contributes
            // its own start, so offsets add up.
            _unmanagedArray = IntPtr.Add(parent.Handle, TypeSize * start).ToPointer();
            _count = parent.Count - start;
            SetSliceHandle(_unmanagedArray);
        }

        internal unsafe NativeSlice(NativeArray<T> parent, int start, int length)
        {
            IsMemoryOwner = false;
            _parent = parent;
            _unmanagedArray = IntPtr.Add(parent.Handle, TypeSize * start).ToPointer();
            // The count is taken as given, so the caller must keep start + length within the
            // parent's Count.
            _count = length;
            SetSliceHandle(_unmanagedArray);
        }


        internal IntPtr ParentHandle
        {
            get { return _parent.Handle; }
        }

        public override T this[int index]
        {
            get
            {
                // Once the parent is disposed its Handle is zero, and reads give default(T)
                // instead of touching freed memory.
                if (_parent != null && ParentHandle != IntPtr.Zero)
                    return base[index];
                else
                    return default(T);
            }
            set
            {
                // Writing to a slice of a freed parent throws rather than being silently
                // discarded.
                if (_parent != null && ParentHandle != IntPtr.Zero)
                    base[index] = value;
                else
                    throw new InvalidOperationException();
            }
        }

        #region ICollection<T> Members
        /// <summary>
        /// A slice's length is tied to the parent's block, so every size-changing call throws.
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException("Cannot remove items from a slice");
        }
        #endregion

        #region IList<T> Members
        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException("Cannot insert items into a slice");
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException("Cannot remove items from a slice");
        }
        #endregion


        #region ICollection<T> Members
        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException("Cannot add items into a slice");
        }

        #endregion

        #region IList Members
        int IList.Add(object item)
        {
            throw new NotSupportedException("Cannot add items into a slice");
        }

        void IList.Remove(object item)
        {
            throw new NotSupportedException("Cannot remove items from a slice");
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException("Cannot remove items from a slice");
        }

        void IList.Insert(int index, object item)
        {
            throw new NotSupportedException("Cannot insert items into a slice");
        }

        /// <summary>
        /// Hides the base IsFixedSize. Accessed through a NativeArray reference, it also reports true,
        /// because a slice does not own its memory.
        /// </summary>
        public bool IsFixedSize
        {
            get { return true; }
        }

        public new NativeSlice<T> Slice(int start)
        {
            return null;
        }

        public new NativeSlice<T> Slice(int start, int length)
        {
            return null;
        }
        #endregion

    }

    /// <summary>
    /// A read-only view: reads follow the same freed-parent rule as a writable slice, and the
    /// indexer setter always throws.
    /// </summary>
    public class ReadOnlySlice<T> : NativeSlice<T>
    {
        #region Constructors

        internal ReadOnlySlice(NativeArray<T> parent, int start) : base(parent, start)
        {
            IsMemoryOwner = false;
            // IsReadOnly is the flag that list consumers see; the base constructor has already
            // cleared IsMemoryOwner.
            IsReadOnly = true;
        }
        internal ReadOnlySlice(NativeArray<T> parent, int start, int length) : base(parent, start, length)
        {
            IsMemoryOwner = false;
            IsReadOnly = true;
        }

        #endregion

        public override T this[int index]
        {
            get
            {
                if (_parent != null && ParentHandle != IntPtr.Zero)
                    return base[index];
                else
                    return default(T);
            }
            set
            {
                // read only
                throw new NotSupportedException("ReadOnly Array cannot be modified");
            }
        }

        public new NativeSlice<T> Slice(int start)
        {
            return null;
        }

        public new NativeSlice<T> Slice(int start, int length)
        {
            return null;
        }

    }
}
