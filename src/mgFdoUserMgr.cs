/*
 * Declares a contract for managing datastore users (adding, dropping, granting roles or
 * privileges, and listing users, datastores and roles), a factory that wraps a raw reader pointer,
 * and a partial implementation whose unmanaged handle is exposed as a typed pointer. Booleans
 * cross the native boundary as one-byte values through U1 marshalling.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Autodesk.Gis.Fdo.Utilities.UserMgr
{
    public interface IUserManager : System.IDisposable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool SupportsDatastoreGrants();

        [return: MarshalAs(UnmanagedType.U1)]
        bool SupportsWindowsAuthentication();

        void AddUser(string name, string password);
        void ApplyWindowsUser(string domain, string name);
        void DropUser(string name);

        void AssignRoleOrPrivilege(string name, string roleOrPrivilege);
        void RevokeRoleOrPrivilege(string name, string roleOrPrivilege);

        void GrantAccessToDatastore(string name, string dataStore,
                                    string roleOrPrivilege);
        void GrantAccessToDatastore(string name, string dataStore);

        void RevokeAccessToDatastore(string name,
                                    string dataStore,
                                    string roleOrPrivilege);

        DbUserReader GetDbUsers(string dataStore);
        DbUserReader GetDbUsers();

        Autodesk.Gis.Common.StringCollection GetDatastores(
                                    [MarshalAs(UnmanagedType.U1)] bool includeAllDataStores);

        Autodesk.Gis.Common.StringCollection GetRolesOrPrivileges();
    }

    public sealed class ObjectFactory
    {
        /// <summary>
        /// The private constructor blocks instances, so the factory is used only through its static
        /// method.
        /// </summary>
        private ObjectFactory() { }

        public static DbUserReader CreateDbUserReader(
                System.IntPtr ptr,
                [MarshalAs(UnmanagedType.U1)] bool autoDispose)
        {
            // A zero pointer yields null instead of a reader wrapping nothing, so callers must
            // check the result.
            if (ptr == System.IntPtr.Zero)
            {
                return null;
            }
            else
            {
                return new DbUserReader(ptr, autoDispose);
            }
        }
    }

    public partial class IUserManagerImp : Autodesk.Gis.Runtime.Disposable,
                                        IUserManager
    {
        internal unsafe FdoUserManager* GetImpObj()
        {
            // The cast assumes that the handle held by the base class points to an FdoUserManager.
            return (FdoUserManager*)UnmanagedObject.ToPointer();
        }

        public void Close()
        {
            System.GC.SuppressFinalize(this);
            // Finalize cannot be called directly from C#, so reflection invokes it; suppressing
            // finalization first keeps the garbage collector from running it again.
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}
