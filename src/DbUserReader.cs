using System;
using System.Runtime.InteropServices;

namespace Autodesk.Gis.Fdo.Utilities.UserMgr
{
	using System;

	/// \brief
	/// The DbUserReader is a read only forward only reader for user info.
	public class DbUserReader : Runtime.Disposable
	{
		/// <summary>Constructor that takes an unmanaged FdoDbUserReader* as its argument.</summary>
		internal DbUserReader(System.IntPtr unmanaged, [MarshalAs(UnmanagedType.U1)] bool autoDelete) : base(unmanaged, autoDelete)
		{
		}

		unsafe internal FdoDbUserReader* GetImpObj()
		{
			// The pointer given to the constructor is cast back here, so it must point to an
			// FdoDbUserReader.
			return (FdoDbUserReader*)(this.UnmanagedObject.ToPointer());
		}

        /// <summary>
        /// Method to explicitly dispose of the object which in this case is a simple wrapper around a C++ pointer.
        /// Normally a Finalizer would be used but it is inefficient to have one on a simple wrapper and may actually
        /// cause performance problems.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before releasing, so the garbage collector will not
            // finalize this wrapper again after Dispose.
            GC.SuppressFinalize(this);
            Finalize();
        }
	}
}
