<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigStorageList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Storage Databases</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Storage Databases</h2>
<SharePoint:InputFormControl ID="ifcSnapshotStorages" runat="server" LabelText="Storage databases">
  <Template_Control>
    <table><tr><th>Name</th><th>SQL Server</th><th>Database</th></tr>
    <asp:Repeater ID="rptSnapshotStorageList" runat="server">
      <ItemTemplate><tr>
        <td><asp:HyperLink ID="hlkName" runat="server" /></td>
        <td><asp:Label ID="lblServerName" runat="server" /></td>
        <td><asp:Label ID="lblDatabaseName" runat="server" /></td>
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
