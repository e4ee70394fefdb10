/*
 * Base user control that holds a referrer string, which it stores and returns through AsRefferer
 * without any checks.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class PagePartBase : System.Web.UI.UserControl
{
    protected string asRefferer;

    public string AsRefferer
    {
        get { return asRefferer; }
        set { asRefferer = value; }
    }

}
