<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Stand-in for a list's view and new item form (AllItems.aspx, NewForm.aspx): the items with every column, and a
     new item by its title, saved as SharePoint saves it (the list's event receivers run). --%>
<script runat="server">
    SPList mList;

    protected override void OnInit(EventArgs e)
    {
        mList = SPContext.Current.List;
        base.OnInit(e);
    }

    /// <summary>Whether the field's type has an editor control: its column is changed on FldEditEx.aspx.</summary>
    static bool HasEditor(SPField objField)
    {
        return SPContext.Current.Web.FieldTypeDefinitionCollection.Exists(t => t.TypeName == objField.TypeAsString && t.FieldEditorUserControl != null);
    }

    protected void btnAddItem_Click(object sender, EventArgs e)
    {
        SPListItem objItem = mList.AddItem();
        objItem["Title"] = txtTitle.Text;
        objItem.Update();
    }
</script>
<html>
<head><title><%= HttpUtility.HtmlEncode(mList.Title) %></title></head>
<body>
    <form runat="server">
        <h1><%= HttpUtility.HtmlEncode(mList.Title) %></h1>
        <table border="1">
            <tr><% foreach (SPField objField in mList.Fields) { %><th title="<%= objField.Id %>"><%= HttpUtility.HtmlEncode(objField.Title) %><% if (HasEditor(objField)) { %><br /><a href="/_layouts/FldEditEx.aspx?List=<%= mList.ID %>&amp;Field=<%= HttpUtility.UrlEncode(objField.InternalName) %>">Edit</a><% } %></th><% } %></tr>
            <% foreach (SPListItem objItem in mList.Items) { %>
            <tr><% foreach (SPField objField in mList.Fields) { %><td><%= HttpUtility.HtmlEncode(Convert.ToString(objItem[objField.InternalName])) %></td><% } %></tr>
            <% } %>
        </table>
        <h2>New item</h2>
        Title: <asp:TextBox ID="txtTitle" runat="server" />
        <asp:Button ID="btnAddItem" runat="server" Text="Save" OnClick="btnAddItem_Click" />
        <p><a href="/_layouts/FldNewEx.aspx?List=<%= mList.ID %>">Create column</a> | <a href="/">Site</a></p>
    </form>
</body>
</html>
