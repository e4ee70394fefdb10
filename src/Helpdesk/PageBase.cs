/*
 * Base page that sends the browser back to the address in the "ref" query value. It redirects
 * there only when IsLocalUrl accepts that value, and to default.aspx otherwise.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public class PageBase : System.Web.UI.Page
{
    public void BackToRefferer()
    {
        // The empty check is needed because IsLocalUrl returns true for "", which has no colon.
        if (Referrer!="" && IsLocalUrl(this.Referrer))
        {
            Response.Redirect(this.Referrer);
        }
        else
        {
            Response.Redirect("default.aspx");
        }
    }

    public string Referrer
    {
        get
        {
            if (Request.QueryString["ref"] != null)
            {
                return Request.QueryString["ref"];                
            }
            else
            {
                return "";
            }
        }
    }

    private bool IsLocalUrl(string Url)
    {
        foreach (char C in Url)
        {
            if (char.IsControl(C) || char.IsWhiteSpace(C))
                return false;
        }
        if (Url.StartsWith("//") || Url.StartsWith("/\\") || Url.StartsWith("\\"))
            return false;
        int Colon = Url.IndexOf(':');
        int Separator = Url.IndexOfAny(new char[] { '/', '\\', '?', '#' });
        // No colon, or a '/', '\', '?' or '#' before the first colon, counts as relative:
        // "edit.aspx?t=10:30" passes because '?' comes before ':'.
        if (Colon < 0 || (Separator >= 0 && Separator < Colon))
            return true;
        Uri Target;
        return Uri.TryCreate(Url, UriKind.Absolute, out Target)
            && (Target.Scheme == Uri.UriSchemeHttp || Target.Scheme == Uri.UriSchemeHttps)
            && string.Equals(Target.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase);
    }
}
