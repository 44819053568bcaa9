<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigCredentialsList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Managed Accounts</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Managed Accounts</h2>
<SharePoint:InputFormControl ID="ifcSnapshotCredentials" runat="server" LabelText="Managed accounts">
  <Template_Control>
    <table><tr><th>User name</th></tr>
    <asp:Repeater ID="rptSnapshotCredentials" runat="server">
      <ItemTemplate><tr><td><asp:HyperLink ID="hlkUserName" runat="server" /></td></tr></ItemTemplate>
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
