<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- Stand-in for SharePoint's new column page (FldNewEx.aspx) for the field types that have an editor control
     (FieldEditorUserControl in TEMPLATE\XML\fldtypes*.xml beside Microsoft.SharePoint.dll): the control is loaded into the page, InitializeWithField
     on each load, and on OK the new field of the type gets the control's OnSaveChange before it is added to the list. --%>
<script runat="server">
    SPList mList;
    IFieldEditor mEditor;

    /// <summary>The field types with an editor control: { TypeName, TypeDisplayName, FieldEditorUserControl }
    /// (no LINQ here: the test run's bin holds netstandard libraries whose System.Linq extensions the page compiler would see).</summary>
    static List<string[]> FieldTypes()
    {
        List<string[]> lstTypes = new List<string[]>();
        foreach (string strFile in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPField).Assembly.CodeBase).LocalPath), "TEMPLATE", "XML"), "fldtypes*.xml"))
        {
            XmlDocument xmlTypes = new XmlDocument();
            xmlTypes.Load(strFile);
            foreach (XmlNode xmlType in xmlTypes.SelectNodes("/FieldTypes/FieldType"))
            {
                XmlNode xmlEditor = xmlType.SelectSingleNode("Field[@Name='FieldEditorUserControl']");
                if (xmlEditor != null) lstTypes.Add(new[] { xmlType.SelectSingleNode("Field[@Name='TypeName']").InnerText.Trim(), xmlType.SelectSingleNode("Field[@Name='TypeDisplayName']").InnerText.Trim(), xmlEditor.InnerText.Trim() });
            }
        }
        return lstTypes;
    }

    protected override void OnInit(EventArgs e)
    {
        mList = SPContext.Current.List;
        string[] arrType = FieldTypes().Find(t => t[0] == Request.QueryString["FieldTypeParam"]);
        if (arrType != null)
        {
            Control ctlEditor = LoadControl(arrType[2]);
            plhEditor.Controls.Add(ctlEditor);
            mEditor = (IFieldEditor)ctlEditor;
        }
        btnOK.Visible = mEditor != null;
        base.OnInit(e);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (mEditor != null) mEditor.InitializeWithField(null);
    }

    protected void btnOK_Click(object sender, EventArgs e)
    {
        SPField objField = mList.Fields.CreateNewField(Request.QueryString["FieldTypeParam"], Request.Form["DisplayNameParam"]);
        mEditor.OnSaveChange(objField, true);
        mList.Fields.Add(objField);
        Response.Redirect("/_layouts/15/ListItems.aspx?List=" + mList.ID);
    }
</script>
<html>
<head><title>Create Column</title></head>
<body>
    <form runat="server">
        <h1>Create Column: <%= HttpUtility.HtmlEncode(mList.Title) %></h1>
        <p>Type:
        <% foreach (string[] arrType in FieldTypes()) { %>
            <a href="/_layouts/FldNewEx.aspx?List=<%= mList.ID %>&amp;FieldTypeParam=<%= HttpUtility.UrlEncode(arrType[0]) %>"><%= HttpUtility.HtmlEncode(arrType[1]) %></a>
        <% } %>
        </p>
        <p>Column name: <input type="text" name="DisplayNameParam" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["DisplayNameParam"] ?? Request.QueryString["DisplayNameParam"]) %>" /></p>
        <input type="hidden" name="FieldTypeParam" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["FieldTypeParam"]) %>" />
        <asp:PlaceHolder ID="plhEditor" runat="server" />
        <asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_Click" />
        <p><a href="/_layouts/15/ListItems.aspx?List=<%= mList.ID %>">Cancel</a></p>
    </form>
</body>
</html>
