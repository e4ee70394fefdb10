/*
 * Holds one user's login name, full name, role flags and auth type, filled from a DataRow by
 * Parse. After parsing, only the full name can be changed.
 */
using System;
using System.Data;
using System.Web;

public class dsUser
{
    private string userLoginName;
    private string userFullName;
    private bool userHandler;
    private bool userDecisionMaker;
    private bool userAdministrator;
    private string userAuthType;

    /// <summary>
    /// The row must contain all six columns read below; a NULL login name or full name becomes ""
    /// through DBNull's ToString.
    /// </summary>
    public static dsUser Parse(DataRow UserRow)
    {
        dsUser U = new dsUser();
        U.userLoginName = UserRow["userloginname"].ToString();
        U.UserFullName = UserRow["userfullname"].ToString();

        // A NULL flag means false. Any other value goes through bool.Parse of its string form, so
        // a bit column's "True"/"False" works, while a value such as "1" throws FormatException.
        if (UserRow["userhandler"] == System.DBNull.Value)
        {
            U.userHandler = false;
        }
        else
        {
            U.userHandler = bool.Parse(UserRow["userhandler"].ToString());
        }

        if (UserRow["userdecisionmaker"] == System.DBNull.Value)
        {
            U.userDecisionMaker = false;
        }
        else
        {
            U.userDecisionMaker = bool.Parse(UserRow["userdecisionmaker"].ToString());
        }

        if (UserRow["useradministrator"] == System.DBNull.Value)
        {
            U.userAdministrator = false;
        }
        else
        {
            U.userAdministrator = bool.Parse(UserRow["useradministrator"].ToString());
        }

        // Uses mixed-case "userAuthType", unlike the lower-case names above; DataRow column
        // lookups fall back to a case-insensitive match.
        U.userAuthType = UserRow["userAuthType"].ToString();

        return U;
    }

    public string UserLoginName
    {
        get { return userLoginName; }
    }

    /// <summary>
    /// The only property with a setter; Parse also fills the full name through it.
    /// </summary>
    public string UserFullName
    {
        get { return userFullName; }
        set { userFullName = value; }
    }

    public bool UserHandler
    {
        get { return userHandler; }
    }

    public bool UserDecisionMaker
    {
        get { return userDecisionMaker; }
    }

    public bool UserAdministrator
    {
        get { return userAdministrator; }
    }

    public string UserAuthType
    {
        get { return userAuthType; }
    }
}
