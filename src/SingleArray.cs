/*
 * Specializes the native array for float elements, accessing memory through a float pointer so
 * reads and writes skip the base class's type switch and Convert boxing. Constructors either
 * allocate a zero-filled block of a given count, or size a block to the source's length and copy
 * the source into it. Deserialization is handled by the base class.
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
    public sealed class SingleArray : NativeArray<float>, IList, ICollection, IEnumerable
    {
        #region Constructors

        public SingleArray(int count) : base(count) { }

        /// <summary>
        /// The implicit base constructor sets the element size, so Initialize can allocate
        /// sourceArray.Length floats before the copy fills them.
        /// </summary>
        public SingleArray(SingleArray sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            Initialize(sourceArray.Length);
            NativeArray.CopyFrom(this, sourceArray);    // this avoids boxing
        }

        public SingleArray(float[] sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            Initialize(sourceArray.Length);
            NativeArray.CopyFrom(this, sourceArray);    // this avoids boxing
        }


        // this is used by the deserialization ctor
        private SingleArray(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
            // Do nothing. The deserialization is performed by NativeArray
        }

        #endregion Constructors

        /// <summary>
        /// The pointer is dereferenced without a bounds check, so index must stay in 0..Count-1 and
        /// the array must not be disposed.
        /// </summary>
        public unsafe override float this[int index]
        {
            get
            {
                return *(((float*)_unmanagedArray) + index);
            }
            set
            {
                *(((float*)_unmanagedArray) + index) = value;
            }
        }

        /// <summary>
        /// Pointer to the first float. It is invalidated by Resize, which can move the block, and
        /// by Dispose, which frees it.
        /// </summary>
        public unsafe float* LocalArray
        {
            get
            {
                return ((float*)_unmanagedArray);
            }
        }


        #region IList Members
        /// <summary>
        /// The setter unboxes with a cast, so a boxed double throws InvalidCastException here,
        /// whereas the base class would convert it.
        /// </summary>
        unsafe object IList.this[int index]
        {
            get
            {
                return *(((float*)_unmanagedArray) + index);
            }
            set
            {
                *(((float*)_unmanagedArray) + index) = (float)value;
            }
        }
        #endregion // IList Members
    }
}
