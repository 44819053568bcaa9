<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%-- Stand-in for Central Administration's job definitions page, with its "Run now" button. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack) BindJobs();
    }

    protected void RunNow(object sender, CommandEventArgs e)
    {
        foreach (var job in SPFarm.Local.JobDefinitions)
        {
            if (job.Id.ToString() == (string)e.CommandArgument) job.RunNow();
        }
        BindJobs();
    }

    void BindJobs()
    {
        rptJobs.DataSource = SPFarm.Local.JobDefinitions;
        rptJobs.DataBind();
    }
</script>
<html>
<head><title>Job Definitions</title></head>
<body>
    <form runat="server">
        <h1>Job Definitions</h1>
        <table>
            <tr><th>Title</th><th>Schedule</th><th>Last run</th><th></th></tr>
            <asp:Repeater ID="rptJobs" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# HttpUtility.HtmlEncode(Eval("Title")) %></td>
                        <td><%# Eval("Schedule").GetType().Name %></td>
                        <td><%# (DateTime)Eval("LastRunTime") == DateTime.MinValue ? "" : Eval("LastRunTime") %></td>
                        <td><asp:Button ID="btnRunNow" runat="server" Text="Run now" OnCommand="RunNow" CommandArgument='<%# Eval("Id") %>' /></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
        <p><a href="/applications.aspx">Central Administration</a></p>
    </form>
</body>
</html>
