<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigDataSourceList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Data Sources</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Data Sources</h2>
<SharePoint:InputFormControl ID="ifcSnapshotDataSources" runat="server" LabelText="Data sources">
  <Template_Control>
    <table><tr><th>Name</th><th>Description</th><th>Type</th><th>Managed account</th><th>Authentication</th></tr>
    <asp:Repeater ID="rptSnapshotDataSourceList" runat="server">
      <ItemTemplate><tr>
        <td><asp:HyperLink ID="hlkName" runat="server" /></td>
        <td><asp:Label ID="lblDescription" runat="server" /></td>
        <td><asp:Label ID="lblDataSourceType" runat="server" /></td>
        <td><asp:Label ID="lblSnapshotCredential" runat="server" /></td>
        <td><asp:Label ID="lblCredentialType" runat="server" /></td>
      </tr></ItemTemplate>
    </asp:Repeater>
    </table>
  </Template_Control>
</SharePoint:InputFormControl>
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnAddNew" runat="server" Text="Add New" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Close" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
