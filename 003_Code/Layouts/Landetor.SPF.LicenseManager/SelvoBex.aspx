<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager.SelvoBex" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>SelvoBex Licenses</title></head>
<body>
    <form runat="server">
        <h1>SelvoBex Licenses</h1>
        <SharePoint:SPGridView ID="productsGrid" runat="server" AutoGenerateColumns="false" EmptyDataText="No SelvoBex products are registered.">
            <Columns>
                <asp:TemplateField HeaderText="Product"><ItemTemplate><asp:HyperLink ID="hlkDisplayName" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Version"><ItemTemplate><asp:Label ID="lblVersion" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Installed"><ItemTemplate><asp:Label ID="lblInstallDate" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="License State"><ItemTemplate><asp:Label ID="lblLicenseState" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Expires"><ItemTemplate><asp:Label ID="lblExpirationDate" runat="server" /></ItemTemplate></asp:TemplateField>
            </Columns>
        </SharePoint:SPGridView>
        <p><a href="/applications.aspx">Central Administration</a></p>
    </form>
</body>
</html>
