/*
 * Exercises the user manager against the local postgres database, creating and then dropping the
 * roles tester and tester@DOMAIN.
 */
using System;
using Autodesk.Gis.Fdo.Utilities.UserMgr;
using Xunit;

public class UserManagerTests : IDisposable
{
    private readonly IUserManagerImp manager = new IUserManagerImp("dbname=postgres");

    public void Dispose() { manager.Close(); }

    /// <summary>
    /// Looks for a name among all login roles, or among those with grants on the given database.
    /// </summary>
    private bool Lists(string name, string dataStore = null)
    {
        return IUserManagerImp.ReadNames(dataStore == null ? manager.GetDbUsers() : manager.GetDbUsers(dataStore)).Contains(name);
    }

    [Fact]
    public void UsersHoldGrantsAndRolesUntilDropped()
    {
        manager.AddUser("tester", "secret");
        manager.ApplyWindowsUser("DOMAIN", "tester");
        manager.GrantAccessToDatastore("tester", "postgres");
        manager.AssignRoleOrPrivilege("tester", "tester@DOMAIN");
        Assert.True(Lists("tester") && Lists("tester@DOMAIN") && Lists("tester", "postgres"));
        // A role cannot join its own member.
        Assert.Throws<InvalidOperationException>(() => manager.AssignRoleOrPrivilege("tester@DOMAIN", "tester"));
        manager.RevokeAccessToDatastore("tester", "postgres", "CONNECT");
        // Revoking this membership first lets tester@DOMAIN take tester as a member afterwards
        // without forming a cycle.
        manager.RevokeRoleOrPrivilege("tester", "tester@DOMAIN");
        Assert.False(Lists("tester", "postgres"));
        manager.AssignRoleOrPrivilege("tester@DOMAIN", "tester");
        manager.DropUser("tester");
        manager.DropUser("tester@DOMAIN");
        Assert.False(Lists("tester") || Lists("tester@DOMAIN"));
    }

    [Fact]
    public void DatastoresAndRolesAreListed()
    {
        // template1 is a template database, so it is listed only when templates are included;
        // pg_monitor is a built-in role that cannot log in.
        Assert.False(manager.GetDatastores(false).Contains("template1"));
        Assert.True(manager.GetDatastores(true).Contains("template1"));
        Assert.True(manager.GetRolesOrPrivileges().Contains("pg_monitor"));
    }
}
