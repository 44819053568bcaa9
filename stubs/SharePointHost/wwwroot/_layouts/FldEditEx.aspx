<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's column edit page (FldEditEx.aspx?List=…&Field=…): the new column page, which changes the
     list's Field when the query string names one. --%>
<script runat="server">
    protected override void OnPreInit(EventArgs e)
    {
        Server.Transfer("FldNewEx.aspx", true);
    }
</script>
