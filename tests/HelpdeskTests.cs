// The Helpdesk's tests, run by `make test` against the site that it starts (the stand-in loaded with
// tests/DuoSTATION-data.sql); the direct calls read the site's web.config as their configuration.
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// Runs seven tests in a fixed order, some against the running site over HTTP and some calling Util
/// and dsUser directly, and tallies each outcome in shared static counters. Each test goes through
/// Run, which turns an exception into a single failed check named after the test method. A test
/// that throws therefore stops at that point, while later tests still run. The HTTP tests keep a
/// CookieContainer across requests so that session state and remembered choices carry over from one
/// request to the next. Send does not follow redirects, so a test can check where the site sends
/// the browser.
/// </summary>
public class HelpdeskTests
{
    /// <summary>
    /// Base address that Send puts in front of every relative URL; the logo test also expects image
    /// sources to be absolute under it.
    /// </summary>
    const string Site = "http://127.0.0.1:8080/";
    /// <summary>
    /// Three non-breaking spaces, the indent added per tree level to category option texts, so a
    /// third-level category carries six.
    /// </summary>
    const string Nbsp3 = "\u00A0\u00A0\u00A0";
    /// <summary>
    /// Updated only through Check and read once at the end of Main.
    /// </summary>
    static int Passed, Failed;

    public static int Main()
    {
        Run(DeviceList);
        Run(StartPage);
        Run(ReturnToReferrer);
        Run(RememberedChoices);
        Run(Translations);
        Run(ConfiguredLocations);
        Run(UserRecord);
        Console.WriteLine(Passed + " passed, " + Failed + " failed");
        // A nonzero exit code lets the caller see that at least one check failed.
        return Failed == 0 ? 0 : 1;
    }

    static void Run(Action Test)
    {
        try
        {
            Test();
        }
        catch (Exception E)
        {
            // The whole exception text becomes the "got" value; checks made before the throw are
            // already counted and the rest of that test is skipped.
            Check(Test.Method.Name, "no exception", E.ToString());
        }
    }

    static void Check(string Name, object Expected, object Actual)
    {
        // Static object.Equals compares strings by value and handles null, but an int against a
        // string never matches, so tests compare strings.
        if (Equals(Expected, Actual))
        {
            Passed++;
            return;
        }
        Failed++;
        Console.WriteLine("FAIL " + Name + ": expected [" + Expected + "], got [" + Actual + "]");
    }

    // One request to the site; gives the body, or the Location of a redirect.
    static string Send(CookieContainer Jar, string Url, string ContentType, string Body)
    {
        HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(Site + Url);
        Request.CookieContainer = Jar;
        // With redirects not followed, the Location header comes back exactly as the site wrote
        // it.
        Request.AllowAutoRedirect = false;
        if (Body != null)
        {
            Request.Method = "POST";
            Request.ContentType = ContentType;
            byte[] Data = Encoding.UTF8.GetBytes(Body);
            Request.GetRequestStream().Write(Data, 0, Data.Length);
        }
        using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse())
        {
            // Any response with a Location header yields that header instead of the body; a 4xx or
            // 5xx status makes GetResponse throw, which Run reports as a failure.
            if (Response.Headers["Location"] != null)
            {
                return Response.Headers["Location"];
            }
            return new StreamReader(Response.GetResponseStream()).ReadToEnd();
        }
    }

    static string GetDeviceList(CookieContainer Jar, string Prefix, int Count)
    {
        // Prefix is spliced into the JSON unquoted, so callers pass a JSON literal such as
        // "\"PC\"" or null.
        return Send(Jar, "HelpdeskService.asmx/GetDeviceList", "application/json",
            "{\"prefixText\":" + Prefix + ",\"count\":" + Count + "}");
    }

    // The options of a drop-down list as value=text, joined by |.
    static string Options(string Page, string List)
    {
        // Matches lazily up to the first closing tag; if no list has that name the result is an
        // empty string.
        string Select = Regex.Match(Page, "<select name=\"" + List + "\".*?</select>", RegexOptions.Singleline).Value;
        StringBuilder SB = new StringBuilder();
        foreach (Match M in Regex.Matches(Select, "value=\"([^\"]*)\">([^<]*)</option>"))
        {
            // Decoding turns &nbsp; into U+00A0, which is why the expected texts use Nbsp3.
            SB.Append((SB.Length > 0 ? "|" : "") + HttpUtility.HtmlDecode(M.Groups[1].Value) + "=" + HttpUtility.HtmlDecode(M.Groups[2].Value));
        }
        return SB.ToString();
    }

    // Spara on the start page, opened with ?ref=Ref; gives where it redirects.
    static string Save(CookieContainer Jar, string Ref, string UserName, string Category, string Priority)
    {
        // The page is fetched first so that its hidden __ fields can be posted back with the form,
        // as a browser would.
        string Page = Send(Jar, "default.aspx", null, null);
        string Form = "Save=Spara&UserName=" + HttpUtility.UrlEncode(UserName)
            + "&Category=" + HttpUtility.UrlEncode(Category) + "&Priority=" + Priority;
        // Expects the name, id and value attributes in that order on each hidden input.
        foreach (Match M in Regex.Matches(Page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
        {
            Form += "&" + M.Groups[1].Value + "=" + HttpUtility.UrlEncode(M.Groups[2].Value);
        }
        return Send(Jar, "default.aspx?ref=" + HttpUtility.UrlEncode(Ref), "application/x-www-form-urlencoded", Form);
    }

    static void DeviceList()
    {
        CookieContainer Jar = new CookieContainer();
        // The page is loaded first so the jar holds the site's cookies before the service call.
        Send(Jar, "default.aspx", null, null);
        Check("PC devices, newest first, count 2", "{\"d\":[\"PC-Reception\",\"PC-Lager-02\"]}", GetDeviceList(Jar, "\"PC\"", 2));
        // With prefix null and count 10, all four dated devices come back, which is fewer than the
        // count.
        Check("every dated device of type 1000-1999", "{\"d\":[\"PC-Reception\",\"Skrivare-Plan2\",\"PC-Lager-02\",\"PC-Ekonomi-01\"]}",
            GetDeviceList(Jar, "null", 10));
    }

    static void StartPage()
    {
        string Page = Send(new CookieContainer(), "default.aspx?ref=/arenden/lista.aspx", null, null);
        // Each value is the path of ids joined by ';' and each text is indented once per level
        // below the top, so "1;10;100" gets two indents.
        Check("categories in tree order", "1=Hårdvara|1;10=" + Nbsp3 + "Dator|1;10;100=" + Nbsp3 + Nbsp3 + "Bildskärm|1;10;101="
            + Nbsp3 + Nbsp3 + "Tangentbord|1;11=" + Nbsp3 + "Skrivare|2=Programvara|2;20=" + Nbsp3 + "E-post|2;20;200="
            + Nbsp3 + Nbsp3 + "Utkorg", Options(Page, "Category"));
        Check("logo", Site + "Images/Logo.gif", Regex.Match(Page, "<img id=\"Logo\" src=\"([^\"]*)\"").Groups[1].Value);
        Check("priorities", "-1=Låg|0=Normal|1=Hög", Options(Page, "Priority"));
    }

    static void ReturnToReferrer()
    {
        CookieContainer Jar = new CookieContainer();
        // A relative ref comes back with a leading slash added. Each of the refs below, whether
        // absolute, protocol-relative, slash-backslash or containing a space, falls back to the
        // start page.
        Check("local page", "/arenden/lista.aspx", Save(Jar, "arenden/lista.aspx", "anna", "1", "0"));
        foreach (string Ref in new string[] { "http://elsewhere.example/", "//elsewhere.example/", "/\\elsewhere.example/", "lista.aspx x" })
        {
            Check("ref " + Ref, "/default.aspx", Save(Jar, Ref, "anna", "1", "0"));
        }
    }

    static void RememberedChoices()
    {
        CookieContainer Jar = new CookieContainer();
        // The redirect is not checked; only the choices that the jar carries into the next request
        // matter here.
        Save(Jar, "", "erik", "1;10", "1");
        string Page = Send(Jar, "default.aspx", null, null);
        Check("user name", "erik", Regex.Match(Page, "value=\"([^\"]*)\" name=\"UserName\"").Groups[1].Value);
        MatchCollection Selected = Regex.Matches(Page, "<option selected=\"selected\" value=\"([^\"]*)\"");
        // Exactly two selected options are expected in page order, category before priority; any
        // other count yields "" and fails.
        Check("category and priority", "1;10 1", Selected.Count == 2 ? Selected[0].Groups[1].Value + " " + Selected[1].Groups[1].Value : "");
    }

    static void Translations()
    {
        Check("status", "Väntar", Util.GetEnumTranslation(CaseStatus.DS_CASE_STATUS_WAITING));
        Check("priority", "Hög", Util.GetEnumTranslation(CasePriority.DS_CASE_PRIO_HIGH));
        Check("contact role", "Ägare", Util.GetEnumTranslation(CaseContactRole.DS_CASE_CONTACT_OWNER));
        // A plain int rather than one of the enum values translates to an empty string.
        Check("other type", "", Util.GetEnumTranslation(2));
    }

    static void ConfiguredLocations()
    {
        Check("upload path", "App_Data\\Upload\\", Util.GetFileUploadPath());
        // A bare file name is placed under /Dokument/. An absolute URL, a path with a backslash
        // and a drive-qualified name all come back unchanged.
        Check("bare document", "/Dokument/Handbok.pdf", Util.GetDocumentURL("Handbok.pdf"));
        foreach (string Document in new string[] { "http://elsewhere.example/a.pdf", "arkiv\\a.pdf", "c:a.pdf" })
        {
            Check("document " + Document, Document, Util.GetDocumentURL(Document));
        }
    }

    static void UserRecord()
    {
        // Columns are added without a type, so every cell holds a string or DBNull. A DBNull role
        // reads as False and "True" reads as True.
        DataTable Users = new DataTable();
        foreach (string Column in new string[] { "userloginname", "userfullname", "userhandler", "userdecisionmaker", "useradministrator", "userAuthType" })
        {
            Users.Columns.Add(Column);
        }
        Users.Rows.Add("anna", "Anna Berg", DBNull.Value, DBNull.Value, DBNull.Value, "Forms");
        Users.Rows.Add("erik", "Erik Lund", "True", "True", "True", "Windows");
        string[] Expected = { "anna,Anna Berg,False,False,False,Forms", "erik,Erik Lund,True,True,True,Windows" };
        for (int i = 0; i < Expected.Length; i++)
        {
            dsUser U = dsUser.Parse(Users.Rows[i]);
            // string.Join formats the bool properties as True and False.
            Check("user record", Expected[i], string.Join(",", U.UserLoginName, U.UserFullName, U.UserHandler,
                U.UserDecisionMaker, U.UserAdministrator, U.UserAuthType));
        }
    }
}
