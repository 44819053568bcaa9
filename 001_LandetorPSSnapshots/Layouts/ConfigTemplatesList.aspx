<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigTemplatesList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Templates</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Templates</h2>
<input type="hidden" id="hdnDatabaseID" runat="server" />
<SharePoint:InputFormControl ID="ifcSnapshotTemplates" runat="server" LabelText="Templates">
  <Template_Control>
    <table><tr><th>Name</th><th>Description</th><th>Enabled</th><th>Schedule</th><th>Storage database</th></tr>
    <asp:Repeater ID="rptSnapshotTemplates" runat="server">
      <ItemTemplate><tr>
        <td><asp:HyperLink ID="hlkSnapshotTemplate" runat="server" /></td>
        <td><asp:Label ID="lblDescription" runat="server" /></td>
        <td><asp:Label ID="lblEnabled" runat="server" /></td>
        <td><asp:Label ID="lblSchedule" runat="server" /></td>
        <td><asp:Label ID="lblStorageDatabase" runat="server" /></td>
      </tr></ItemTemplate>
    </asp:Repeater>
    </table>
  </Template_Control>
</SharePoint:InputFormControl>
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnAddNew" runat="server" Text="Add New" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnExport" runat="server" Text="Export" CausesValidation="false" />
    <asp:Button ID="btnImport" runat="server" Text="Import" CausesValidation="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Close" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
