/*
 * Specializes the native array for double elements, reading and writing through a typed pointer so
 * element access skips the base class's type switch and Convert boxing. Constructors either
 * allocate a zero-filled block of a given count, or allocate a block of the source's length and
 * then copy the source into it. Deserialization is left entirely to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Keysight.NativeMemory.Arrays
{
    [Serializable]
    public sealed class DoubleArray : NativeArray<double>, IList, ICollection, IEnumerable
    {

        #region Constructors

        public DoubleArray(int count) : base(count) { }

        /// <summary>
        /// Chains implicitly to the protected parameterless base constructor, which sets the
        /// element size, so Initialize can size a block of sourceArray.Length elements before the
        /// copy fills it.
        /// </summary>
        public DoubleArray(DoubleArray sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            Initialize(sourceArray.Length);
            NativeArray.CopyFrom(this, sourceArray);    // this avoids boxing
        }

        public DoubleArray(double[] sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            Initialize(sourceArray.Length);
            NativeArray.CopyFrom(this, sourceArray);    // this avoids boxing
        }


        // this is used by the deserialization ctor
        private DoubleArray(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
            // Do nothing. The deserialization is performed by NativeArray
        }

        #endregion Constructors


        /// <summary>
        /// There is no bounds check, so index must lie in 0..Count-1 and the array must not be
        /// disposed, because the pointer is dereferenced directly.
        /// </summary>
        public unsafe override double this[int index]
        {
            get
            {
                return *(((double*)_unmanagedArray) + index);
            }
            set
            {
                *(((double*)_unmanagedArray) + index) = value;
            }
        }

        /// <summary>
        /// Raw pointer to element 0. It stays valid only until a Resize, which may move the block,
        /// or a Dispose, which frees it.
        /// </summary>
        public unsafe double* LocalArray
        {
            get
            {
                return ((double*)_unmanagedArray);
            }
        }


        #region IList Members
        /// <summary>
        /// Re-implemented because the class re-declares IList. The setter unboxes with a cast, so
        /// the object must be a boxed double; a boxed int throws InvalidCastException, whereas the
        /// base class converts it.
        /// </summary>
        unsafe object IList.this[int index]
        {
            get
            {
                return *(((double*)_unmanagedArray) + index);
            }
            set
            {
                *(((double*)_unmanagedArray) + index) = (double)value;
            }
        }
        #endregion // IList Members
    }
}
