/*
 * Static helpers for the helpdesk pages: paths and URLs built from appSettings, Swedish display
 * text for the case enums, and user settings and user name kept in cookies. GetCaseCategories
 * reads three category tables into one flat list of codes and indented names. Indent supplies the
 * leading spaces for that list.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;

/// <summary>
/// Values run from 0 (NEW) to 12 (NOTAPPROVED) in declared order, so inserting a member renumbers
/// every later one; GetEnumTranslation has a case for each member.
/// </summary>
public enum CaseStatus
{
    DS_CASE_STATUS_NEW = 0,
    DS_CASE_STATUS_RECEIVED,
    DS_CASE_STATUS_ASSIGNED,
    DS_CASE_STATUS_WORKING,
    DS_CASE_STATUS_TESTING,
    DS_CASE_STATUS_WAITING,
    DS_CASE_STATUS_PAUSED,
    DS_CASE_STATUS_POSTPONED,
    DS_CASE_STATUS_CANCELLED,
    DS_CASE_STATUS_DONE,
    DS_CASE_STATUS_STOPPED,
    DS_CASE_STATUS_APPROVED,
    DS_CASE_STATUS_NOTAPPROVED
};

public enum CasePriority
{
    /// <summary>
    /// Low is -1, so priorities compare numerically as low &lt; normal &lt; high.
    /// </summary>
    DS_CASE_PRIO_LOW = -1,
    DS_CASE_PRIO_NORMAL = 0,
    DS_CASE_PRIO_HIGH = 1
};

public enum CaseContactRole
{
    /// <summary>
    /// Roles are numbered 0 to 5 in declared order.
    /// </summary>
    DS_CASE_CONTACT_NORMAL = 0,
    DS_CASE_CONTACT_HANDLER,
    DS_CASE_CONTACT_OWNER,
    DS_CASE_CONTACT_ORDERER,
    DS_CASE_CONTACT_TESTER,
    DS_CASE_CONTACT_DECISIONMAKER
}

public class Util
{
    public Util()
    {
    }

    public static string GetImageUrl(string ImageId, System.Web.UI.Page Page)
    {
        string PageURL = Page.Request.Url.GetLeftPart(UriPartial.Path);
        return PageURL.Substring(0, PageURL.LastIndexOf("/") + 1) + GetImageUrl(ImageId);
    }
    
    public static string GetImageUrl(string ImageId)
    {
        // The image id is the appSettings key itself; a missing key yields null.
        return ConfigurationManager.AppSettings[ImageId];
    }

    public static string GetFileUploadPath()
    {
        // Requires a non-empty setting, because the last-character check calls
        // Substring(Length-1).
        string FilePath = ConfigurationManager.AppSettings["FileUploadPath"];
        // Adds a trailing backslash only when one is missing: "D:\Uploads" becomes "D:\Uploads\",
        // and "D:\Uploads\" is returned unchanged.
        if (FilePath.Substring(FilePath.Length-1,1) != "\\")
        {
            return FilePath+"\\";
        }
        return FilePath;
    }

    public static bool UseLoginCookies()
    {
        string Setting = ConfigurationManager.AppSettings["UseLoginCookies"];
        // Only the exact string "1" turns cookies on; a missing key, "true" or " 1" count as off.
        return (Setting=="1");
    }

    /// <summary>
    /// Chooses the switch by the runtime type of the boxed value, which must be non-null for
    /// GetType. Any other type, or a number with no matching member, falls through to "".
    /// </summary>
    public static string GetEnumTranslation(object EnumValue)
    {
        Type T = EnumValue.GetType();

        if (T == typeof(  CaseStatus ))
        {
            switch ((CaseStatus)EnumValue)
            {
                case CaseStatus.DS_CASE_STATUS_NEW:
                    return "Nytt";
                case CaseStatus.DS_CASE_STATUS_RECEIVED:
                    return "Mottaget";
                case CaseStatus.DS_CASE_STATUS_ASSIGNED:
                    return "Tilldelat";
                case CaseStatus.DS_CASE_STATUS_WORKING:
                    return "Arbetar";
                case CaseStatus.DS_CASE_STATUS_TESTING:
                    return "Testar";
                case CaseStatus.DS_CASE_STATUS_WAITING:
                    return "Väntar";
                case CaseStatus.DS_CASE_STATUS_PAUSED:
                    return "Pausat";
                case CaseStatus.DS_CASE_STATUS_POSTPONED:
                    return "Uppskjutet";
                case CaseStatus.DS_CASE_STATUS_CANCELLED:
                    return "Avbrutet";
                case CaseStatus.DS_CASE_STATUS_DONE:
                    return "Klart";
                case CaseStatus.DS_CASE_STATUS_STOPPED:
                    return "Stoppat";
                case CaseStatus.DS_CASE_STATUS_APPROVED:
                    return "Godkänt";
                case CaseStatus.DS_CASE_STATUS_NOTAPPROVED:
                    return "Ej Godkänt";
            }
        }

        if (T == typeof(CasePriority))
        {
            switch ((CasePriority)EnumValue)
            {
                case CasePriority.DS_CASE_PRIO_LOW:
                    return "Låg";
                case CasePriority.DS_CASE_PRIO_NORMAL:
                   return "Normal";
                case CasePriority.DS_CASE_PRIO_HIGH:
                   return "Hög";
            }
        }

        if (T == typeof(CaseContactRole))
        {
            switch ((CaseContactRole)EnumValue)
            {
                case CaseContactRole.DS_CASE_CONTACT_NORMAL:
                    return "Kontaktperson";
                case CaseContactRole.DS_CASE_CONTACT_HANDLER:
                   return "Handläggare";
                case CaseContactRole.DS_CASE_CONTACT_OWNER:
                   return "Ägare";
                case CaseContactRole.DS_CASE_CONTACT_ORDERER:
                   return "Beställare";
                case CaseContactRole.DS_CASE_CONTACT_TESTER:
                   return "Testare";
                case CaseContactRole.DS_CASE_CONTACT_DECISIONMAKER:
                   return "Beslutsfattare";
            }
        }
        
        return "";
    }

    public static string GetDocumentsURL()
    {
        string BaseURL = ConfigurationManager.AppSettings["DocumentsURL"];
        // Same rule as GetFileUploadPath, but with '/': the setting must be non-empty, and a slash
        // is appended only when missing.
        if (BaseURL.Substring(BaseURL.Length - 1, 1) != "/")
        {
            return BaseURL + "/";
        }
        return BaseURL;
    }

    public static string GetDocumentURL(string Document)
    {
        if (	Document.Contains("/")
                || Document.Contains("\\")
                || Document.Contains(":")
            )
        {
            return Document;
        }
        return GetDocumentsURL()+Document;
    }

    /// <summary>
    /// Returns null when the UserSettings cookie is absent; otherwise the cookie value is parsed as
    /// key=value pairs joined by '&amp;'.
    /// </summary>
    public static NameValueCollection  LoadSettingsFromCookie(System.Web.UI.Page P)
    {
        HttpCookie SettingsCookie;
        SettingsCookie = P.Request.Cookies["UserSettings"];
        if (SettingsCookie != null)
        {
            return HttpUtility.ParseQueryString(SettingsCookie.Value);
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Writes every key from Coll into a UserSettings cookie that expires one year from now.
    /// LoadSettingsFromCookie reads it back.
    /// </summary>
    public static void SaveSettingsToCookie(System.Web.UI.Page P, NameValueCollection Coll)
    {
        HttpCookie SettingsCookie;
        SettingsCookie = new HttpCookie("UserSettings");
        SettingsCookie.Expires = DateTime.Now.AddYears(1);
        foreach (string Key in Coll)
        {
            // Each value is URL-encoded so that an '&' or '=' inside it cannot split the key=value
            // pairs that LoadSettingsFromCookie parses.
            SettingsCookie.Values.Add(Key, HttpUtility.UrlEncode(Coll[Key]));
        }
        P.Response.Cookies.Add(SettingsCookie);  
    }

    public static string LoadUserNameFromCookie(System.Web.UI.Page P)
    {
        HttpCookie UserInfoCook;
        // Starts as "" so that callers get an empty string, never null, when the cookie or its
        // UserName subkey is missing.
        string UserName = "";
        UserInfoCook = P.Request.Cookies["UserInfo"];
        if ((UserInfoCook != null) && (UserInfoCook["UserName"] != null))
        {
            UserName = UserInfoCook["UserName"];            
        }
        return UserName;
    }

    public static void SaveUserNameToCookie(System.Web.UI.Page P, string UserName)
    {
        HttpCookie UserInfoCook;
        UserInfoCook = new HttpCookie("UserInfo");
        UserInfoCook["UserName"] = UserName;
        // The name is kept for only five minutes after this response.
        UserInfoCook.Expires = DateTime.Now.AddMinutes(5);
        P.Response.Cookies.Add(UserInfoCook);
    }

    /// <summary>
    /// Builds Blanks copies of "&amp;nbsp;" and HTML-decodes them, so the result holds real
    /// non-breaking space characters, not entity text. For example, 3 gives three U+00A0
    /// characters.
    /// </summary>
    static private string Indent(System.Web.UI.Page P, int Blanks)
    {
        StringBuilder SB = new StringBuilder();
        for (int i = 0; i < Blanks; i++) 
            SB.Append("&nbsp;");
        return P.Server.HtmlDecode(SB.ToString());
    }

    /// <summary>
    /// Returns a DataView of Code/Name rows in tree order. Each level-1 row is followed by its
    /// level-2 children, and each of those by its level-3 children. Child codes are joined to their
    /// parent's code with ';' (A, A;B, A;B;C), and child names are indented by 3 and 6 spaces.
    /// </summary>
    public static System.Collections.ICollection GetCaseCategories(System.Web.UI.Page P)
    {
        DataTable DT;
        DataRow Row;

        string MyConnStr = ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString;
        SqlConnection MySqlConn = new SqlConnection(MyConnStr);
        SqlCommand MyCmd = new SqlCommand();
        SqlDataReader Rdr;

        DT = new System.Data.DataTable();
        DT.Columns.Add(new DataColumn("Code", typeof(string)));
        DT.Columns.Add(new DataColumn("Name", typeof(string)));
        MyCmd.Connection = MySqlConn;
        MyCmd.CommandText = "SELECT * FROM CategoriesLevel1 ORDER BY Code";
        MySqlConn.Open();
        Rdr = MyCmd.ExecuteReader();

        string Code, Name;
        while (Rdr.Read())
        {
            Row = DT.NewRow();
            Code = Rdr["Code"].ToString();
            Name = Rdr["Name"].ToString();
            Row[0] = Code;
            Row[1] = Name;
            DT.Rows.Add(Row);
        }
        // The reader is closed before the next ExecuteReader, because the same command and
        // connection are reused and a connection allows only one open reader unless multiple
        // active result sets are enabled.
        Rdr.Close();

        string Code2,Name2,Parent2;
        int i;
        // Children are read in descending code order and each is inserted directly after its
        // parent, so they end up ascending. Example: A2 then A1 under A gives A, A2 and then A,
        // A1, A2.
        MyCmd.CommandText = "SELECT * FROM CategoriesLevel2 ORDER BY Category1 DESC, Code DESC";
        Rdr = MyCmd.ExecuteReader();
        while (Rdr.Read())
        {
            Parent2 = Rdr["Category1"].ToString();
            Code2 = Rdr["Code"].ToString();
            Name2 = Indent(P, 3) + Rdr["Name"].ToString();
            for (i = 0; i < DT.Rows.Count; i++)
            {
                // Codes must match exactly (ordinal string equality). A child whose parent code is
                // not found is left out of the list.
                if ((string)DT.Rows[i][0] == Parent2)
                {
                    Row = DT.NewRow();
                    Row[0] = DT.Rows[i][0] + ";" + Code2;
                    Row[1] = Name2;                    
                    // The loop then reaches the new row, but its composite code "A;x" never equals
                    // the bare parent code, so the same child is not inserted twice.
                    DT.Rows.InsertAt(Row, i + 1);
                }
            }
        }
        Rdr.Close();

        
        string Code3, Name3;        
        MyCmd.CommandText = "SELECT * FROM CategoriesLevel3 ORDER BY Category1 DESC, Category2 DESC, Code DESC";
        Rdr = MyCmd.ExecuteReader();
        while (Rdr.Read())
        {
            Parent2 = Rdr["Category1"].ToString();
            string Parent3 = Rdr["Category2"].ToString();
            Code3 = Rdr["Code"].ToString();
            Name3 = Indent(P, 6) + Rdr["Name"].ToString();
            for (i = 0; i < DT.Rows.Count; i++)
            {
                // Level-3 rows are matched on their composite parent key Category1;Category2,
                // which is the code built for level-2 rows. Descending order keeps siblings
                // ascending, as at level 2.
                if ((string)DT.Rows[i][0] == Parent2+";"+Parent3)
                {
                    Row = DT.NewRow();
                    Row[0] = DT.Rows[i][0] + ";" + Code3;
                    Row[1] = Name3;
                    DT.Rows.InsertAt(Row, i + 1);
                }
            }
        }
        MySqlConn.Close();
        return new DataView(DT);
    }
}
