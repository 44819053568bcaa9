<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- Stand-in for SharePoint's new column page (FldNewEx.aspx) and column edit page (FldEditEx.aspx?Field=…, which
     transfers here) for the field types that have an editor control (FieldEditorUserControl in the web's field type
     definitions): the control is loaded into the page, InitializeWithField (the list's field, or none for a new column)
     on each load, and on OK the new field of the type gets the control's OnSaveChange before it is added to the list,
     or the existing field gets it before its Update. --%>
<script runat="server">
    SPList mList;
    SPField mField;
    IFieldEditor mEditor;

    /// <summary>The field types with an editor control (no LINQ here: the test run's bin holds netstandard libraries
    /// whose System.Linq extensions the page compiler would see).</summary>
    static List<SPFieldTypeDefinition> FieldTypes()
    {
        return SPContext.Current.Web.FieldTypeDefinitionCollection.FindAll(t => t.FieldEditorUserControl != null);
    }

    protected override void OnInit(EventArgs e)
    {
        mList = SPContext.Current.List;
        string strTypeName = Request.QueryString["FieldTypeParam"];
        if (Request.QueryString["Field"] != null)
        {
            mField = mList.Fields.GetFieldByInternalName(Request.QueryString["Field"]);
            strTypeName = mField.TypeAsString;
        }
        SPFieldTypeDefinition objType = FieldTypes().Find(t => t.TypeName == strTypeName);
        if (objType != null)
        {
            Control ctlEditor = LoadControl(objType.FieldEditorUserControl);
            plhEditor.Controls.Add(ctlEditor);
            mEditor = (IFieldEditor)ctlEditor;
        }
        btnOK.Visible = mEditor != null;
        base.OnInit(e);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (mEditor != null) mEditor.InitializeWithField(mField);
    }

    protected void btnOK_Click(object sender, EventArgs e)
    {
        if (mField != null)
        {
            mEditor.OnSaveChange(mField, false);
            mField.Update();
        }
        else
        {
            SPField objField = mList.Fields.CreateNewField(Request.QueryString["FieldTypeParam"], Request.Form["DisplayNameParam"]);
            mEditor.OnSaveChange(objField, true);
            mList.Fields.Add(objField);
        }
        Response.Redirect("/_layouts/15/ListItems.aspx?List=" + mList.ID);
    }
</script>
<html>
<head><title>Create Column</title></head>
<body>
    <form runat="server">
        <h1><%= mField == null ? "Create Column" : "Change Column" %>: <%= HttpUtility.HtmlEncode(mList.Title) %></h1>
        <% if (mField == null) { %>
        <p>Type:
        <% foreach (SPFieldTypeDefinition objType in FieldTypes()) { %>
            <a href="/_layouts/FldNewEx.aspx?List=<%= mList.ID %>&amp;FieldTypeParam=<%= HttpUtility.UrlEncode(objType.TypeName) %>"><%= HttpUtility.HtmlEncode(objType.TypeDisplayName) %></a>
        <% } %>
        </p>
        <p>Column name: <input type="text" name="DisplayNameParam" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["DisplayNameParam"] ?? Request.QueryString["DisplayNameParam"]) %>" /></p>
        <% } %>
        <input type="hidden" name="FieldTypeParam" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["FieldTypeParam"]) %>" />
        <asp:PlaceHolder ID="plhEditor" runat="server" />
        <asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" />
        <p><a href="/_layouts/15/ListItems.aspx?List=<%= mList.ID %>">Cancel</a></p>
    </form>
</body>
</html>
