<%@ Page Language="C#" Inherits="PageBase" %>
<%@ Import Namespace="System.Collections.Specialized" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            if (Util.UseLoginCookies())
            {
                UserName.Text = Util.LoadUserNameFromCookie(this);
            }
            Category.DataSource = Util.GetCaseCategories(this);
            Category.DataBind();
            for (int P = (int)CasePriority.DS_CASE_PRIO_LOW; P <= (int)CasePriority.DS_CASE_PRIO_HIGH; P++)
            {
                Priority.Items.Add(new ListItem(Util.GetEnumTranslation((CasePriority)P), P.ToString()));
            }
            NameValueCollection Settings = Util.LoadSettingsFromCookie(this);
            if (Settings != null)
            {
                Select(Category, Settings["Category"]);
                Select(Priority, Settings["Priority"]);
            }
        }
        Session["NewCaseSelectedLoginName"] = UserName.Text;
    }

    private void Select(DropDownList List, string Value)
    {
        if (List.Items.FindByValue(Value ?? "") != null)
        {
            List.SelectedValue = Value;
        }
    }

    protected void Save_Click(object sender, EventArgs e)
    {
        NameValueCollection Settings = new NameValueCollection();
        Settings.Add("Category", Category.SelectedValue);
        Settings.Add("Priority", Priority.SelectedValue);
        Util.SaveSettingsToCookie(this, Settings);
        if (Util.UseLoginCookies())
        {
            Util.SaveUserNameToCookie(this, UserName.Text);
        }
        BackToRefferer();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>DuoSTATION Helpdesk</title>
</head>
<body>
    <form id="MainForm" runat="server">
        <img id="Logo" src="<%= Util.GetImageUrl("LogoImage", this) %>" alt="DuoSTATION Helpdesk" />
        <p>Användare: <asp:TextBox ID="UserName" runat="server" /></p>
        <p>Kategori: <asp:DropDownList ID="Category" runat="server" DataTextField="Name" DataValueField="Code" /></p>
        <p>Prioritet: <asp:DropDownList ID="Priority" runat="server" /></p>
        <p>Enhet: <input id="Device" name="Device" list="DeviceList" autocomplete="off" /><datalist id="DeviceList"></datalist></p>
        <p><asp:Button ID="Save" runat="server" Text="Spara" OnClick="Save_Click" /></p>
    </form>
    <script>
        document.getElementById("Device").oninput = function () {
            var Request = new XMLHttpRequest();
            Request.open("POST", "HelpdeskService.asmx/GetDeviceList");
            Request.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            Request.onload = function () {
                var List = document.getElementById("DeviceList");
                List.innerHTML = "";
                JSON.parse(Request.responseText).d.forEach(function (Name) {
                    List.appendChild(new Option(Name));
                });
            };
            Request.send(JSON.stringify({ prefixText: this.value, count: 10 }));
        };
    </script>
</body>
</html>
