using System;
using System.Runtime.InteropServices;

namespace Autodesk.Gis.Fdo.Utilities.UserMgr
{
	/// <summary>libpq's query result, PGresult.</summary>
	internal struct FdoDbUserReader { }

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

		private int row = -1;

		public unsafe bool ReadNext() { return ++row < PQntuples(GetImpObj()); }

		public unsafe string GetName() { return Marshal.PtrToStringUTF8(PQgetvalue(GetImpObj(), row, 0)); }

		protected override unsafe void ReleaseUnmanagedObject() { PQclear(GetImpObj()); }

		[DllImport("libpq")] static extern unsafe int PQntuples(FdoDbUserReader* result);
		[DllImport("libpq")] static extern unsafe System.IntPtr PQgetvalue(FdoDbUserReader* result, int row, int column);
		[DllImport("libpq")] internal static extern unsafe void PQclear(FdoDbUserReader* result);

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
