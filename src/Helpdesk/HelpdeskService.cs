/*
 * Exposes one session-enabled, script-callable web method that looks up device names in the
 * Inventory table by name prefix. GetDeviceList chooses one of two SQL texts and runs it with the
 * prefix and login name as parameters. It joins the returned names with ';' in a StringBuilder,
 * then splits that string back into the array it returns.
 */
using System;
using System.Web;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

/// <summary>
/// Summary description for Webservices (Interfaces for Javascript callbacks)
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[ScriptService]
public class HelpdeskService : System.Web.Services.WebService {

    [WebMethod(EnableSession=true)]
    public string[] GetDeviceList(string prefixText,int count)
    {
        string[] DeviceList;
        string SQLText, LoginName, DeviceName;
        SqlConnection Conn;
        SqlCommand Cmd;
        SqlDataReader SqlRdr;
        StringBuilder SB = new StringBuilder();
        string MyConnStr = ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString;

        
        LoginName = Session["NewCaseSelectedLoginName"].ToString();
        LoginName = "";
        if (LoginName != "")
        {
            // Puts names held by the given login first (_STATUS_ 0, newest InventoryInvDate first)
            // and all other matching devices after them (_STATUS_ 1). count is an int, so only its
            // digits enter the TOP clause.
            SQLText = @"SELECT TOP " + count.ToString() + @" InventoryName
FROM (SELECT TOP 100 PERCENT InventoryName, 0 AS _STATUS_, InventoryInvDate AS _INVDATE_
FROM Inventory
WHERE (NOT (InventoryInvDate IS NULL)) AND (InventoryUserName = @LoginName) AND (InventoryType >= 1000) AND (InventoryType < 2000)
UNION
SELECT TOP 100 PERCENT InventoryName, 1 AS _STATUS_, 0 AS _INVDATE_
FROM Inventory
WHERE (NOT (InventoryInvDate IS NULL)) AND (InventoryUserName <> @LoginName) AND (InventoryType >= 1000) AND (InventoryType < 2000)) _DATA_
WHERE (InventoryName LIKE @Prefix + '%')
ORDER BY _STATUS_, _INVDATE_ DESC";

        }
        else
        {
            // Takes at most count devices that have an inventory date and an InventoryType from
            // 1000 to 1999 and whose name starts with the prefix, newest inventory date first.
            SQLText = @"SELECT TOP " + count.ToString() + @" InventoryName
FROM Inventory
WHERE (NOT (InventoryInvDate IS NULL)) AND (InventoryType >= 1000) AND (InventoryType < 2000)
AND (InventoryName LIKE @Prefix + '%')
ORDER BY InventoryInvDate DESC";
        }

        Conn = new SqlConnection(MyConnStr);
        Cmd = new SqlCommand(SQLText, Conn);
        // A null prefix becomes an empty string, so the pattern is just '%' and matches every
        // name; '%' or '_' in the prefix act as LIKE wildcards.
        Cmd.Parameters.AddWithValue("@Prefix", prefixText ?? "");
        Cmd.Parameters.AddWithValue("@LoginName", LoginName);
        Conn.Open();
        SqlRdr = Cmd.ExecuteReader();
        try
        {
            bool First = true;
            while (SqlRdr.Read())
            {
                DeviceName = SqlRdr["InventoryName"].ToString();
                if (First)
                {
                    First = false;
                }
                else
                {
                    SB.Append(';');
                }
                SB.Append(DeviceName);				             
            }

            // Example: rows PC01 and PC02 give "PC01;PC02" and then {"PC01","PC02"}. With no rows
            // the result is a one-element array holding an empty string.
            DeviceList = SB.ToString().Split(';');
        }
        finally
        {
            // Closes the reader before the connection that it reads from.
            SqlRdr.Close();
            Conn.Close();
        }
        return DeviceList;
    }

}
