/*
 * Wraps a native pointer and, on Dispose, asks the subclass to release it only when this object
 * owns it and the pointer is still set.
 */
namespace Autodesk.Gis.Runtime
{
    public abstract class Disposable : System.IDisposable
    {
        private bool autoDelete;

        protected Disposable(System.IntPtr unmanaged, bool autoDelete)
        {
            UnmanagedObject = unmanaged;
            this.autoDelete = autoDelete;
        }

        public System.IntPtr UnmanagedObject { get; private set; }

        public void Dispose() { Finalize(); }

        protected void Finalize()
        {
            if (autoDelete && UnmanagedObject != System.IntPtr.Zero)
            {
                ReleaseUnmanagedObject();
            }
            // Zeroing the pointer makes a repeated Dispose skip the release.
            UnmanagedObject = System.IntPtr.Zero;
        }

        protected abstract void ReleaseUnmanagedObject();
    }
}
