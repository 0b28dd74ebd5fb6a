/*
 * Manages PostgreSQL login roles, group roles and database grants over one libpq connection that
 * is opened at construction and finished on release. Every query goes through Execute, which sends
 * values as separate parameters and turns any connection error message into an
 * InvalidOperationException. Commands that need names in their text go through ExecuteCommand,
 * which first has the server build the statement with format and then runs it. Listing methods
 * either return the reader or drain it into a StringCollection through ReadNames.
 */
using System.Runtime.InteropServices;
using Autodesk.Gis.Common;

namespace Autodesk.Gis.Fdo.Utilities.UserMgr
{
    /// <summary>libpq's connection, PGconn.</summary>
    internal struct FdoUserManager { }

    public unsafe partial class IUserManagerImp
    {
        /// <summary>
        /// The connection handle is passed on with the owning flag set, so disposing this object
        /// finishes it.
        /// </summary>
        public IUserManagerImp(string connectionString) : base((System.IntPtr)PQconnectdb(connectionString), true) { }

        public bool SupportsDatastoreGrants() { return true; }
        public bool SupportsWindowsAuthentication() { return true; }

        public void AddUser(string name, string password) { ExecuteCommand("CREATE ROLE %I LOGIN PASSWORD %L", name, password); }
        /// <summary>
        /// Domain and name are joined as name@domain, for example tester@DOMAIN, and created as a
        /// login role with no password.
        /// </summary>
        public void ApplyWindowsUser(string domain, string name) { ExecuteCommand("CREATE ROLE %I LOGIN", name + "@" + domain); }
        public void DropUser(string name) { ExecuteCommand("DROP ROLE %I", name); }

        public void AssignRoleOrPrivilege(string name, string roleOrPrivilege) { ExecuteCommand("GRANT %I TO %I", roleOrPrivilege, name); }
        public void RevokeRoleOrPrivilege(string name, string roleOrPrivilege) { ExecuteCommand("REVOKE %I FROM %I", roleOrPrivilege, name); }

        /// <summary>
        /// The %s placeholder inserts the privilege as raw text, so keywords such as CONNECT stay
        /// keywords, while the database and user are quoted as identifiers.
        /// </summary>
        public void GrantAccessToDatastore(string name, string dataStore, string roleOrPrivilege) { ExecuteCommand("GRANT %s ON DATABASE %I TO %I", roleOrPrivilege, dataStore, name); }
        public void GrantAccessToDatastore(string name, string dataStore) { GrantAccessToDatastore(name, dataStore, "CONNECT"); }
        public void RevokeAccessToDatastore(string name, string dataStore, string roleOrPrivilege) { ExecuteCommand("REVOKE %s ON DATABASE %I FROM %I", roleOrPrivilege, dataStore, name); }

        /// <summary>
        /// Lists login roles that appear as a grantee in the database's access list, so users with
        /// an explicit grant on that database show up.
        /// </summary>
        public DbUserReader GetDbUsers(string dataStore) { return Execute("SELECT rolname FROM pg_roles WHERE rolcanlogin AND oid IN (SELECT (aclexplode(datacl)).grantee FROM pg_database WHERE datname = $1)", dataStore); }

        public DbUserReader GetDbUsers() { return Execute("SELECT rolname FROM pg_roles WHERE rolcanlogin"); }

        /// <summary>
        /// The flag is sent as True or False text, which the server reads as a boolean; True also
        /// lists template databases.
        /// </summary>
        public StringCollection GetDatastores(bool includeAllDataStores) { return ReadNames(Execute("SELECT datname FROM pg_database WHERE $1 OR NOT datistemplate", includeAllDataStores.ToString())); }

        public StringCollection GetRolesOrPrivileges() { return ReadNames(Execute("SELECT rolname FROM pg_roles WHERE NOT rolcanlogin")); }

        protected override void ReleaseUnmanagedObject() { PQfinish(GetImpObj()); }

        internal static StringCollection ReadNames(DbUserReader reader)
        {
            StringCollection names = new StringCollection();
            while (reader.ReadNext())
            {
                names.Add(reader.GetName());
            }
            reader.Dispose();
            return names;
        }

        /// <summary>Runs the statement that the server builds, quoting the values (%I, %L).</summary>
        private void ExecuteCommand(string template, string first, string second = null, string third = null)
        {
            // For AddUser("tester", "secret") the server returns CREATE ROLE tester LOGIN PASSWORD
            // 'secret' as the first row, which is then run; unused arguments are sent as NULL.
            Execute(ReadNames(Execute("SELECT format($1, $2::text, $3::text, $4::text)", template, first, second, third))[0]).Dispose();
        }

        private DbUserReader Execute(string sql, params string[] values)
        {
            FdoDbUserReader* result = PQexecParams(GetImpObj(), sql, values.Length, null, values, null, null, 0);
            // The error text is read after every call, and any non-empty message clears the result
            // before throwing.
            string error = Marshal.PtrToStringUTF8(PQerrorMessage(GetImpObj()));
            if (error.Length > 0)
            {
                DbUserReader.PQclear(result);
                throw new System.InvalidOperationException(error);
            }
            // The result is handed over with the owning flag set.
            return ObjectFactory.CreateDbUserReader((System.IntPtr)result, true);
        }

        [DllImport("libpq")] static extern FdoUserManager* PQconnectdb(string connectionInfo);
        [DllImport("libpq")] static extern void PQfinish(FdoUserManager* connection);
        [DllImport("libpq")] static extern System.IntPtr PQerrorMessage(FdoUserManager* connection);
        [DllImport("libpq")]
        static extern FdoDbUserReader* PQexecParams(FdoUserManager* connection, string command, int count, uint* types, string[] values, int* lengths, int* formats, int resultFormat);
    }
}
