<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigScheduleList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Schedules</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Schedules</h2>
<SharePoint:InputFormControl ID="ifcSnapshotSchedules" runat="server" LabelText="Schedules">
  <Template_Control>
    <table><tr><th>Name</th><th>Description</th><th>Enabled</th><th>Next run</th><th>Frequency</th><th>Every</th></tr>
    <asp:Repeater ID="rptSnapshotScheduleList" runat="server">
      <ItemTemplate><tr>
        <td><asp:HyperLink ID="hlkName" runat="server" /></td>
        <td><asp:Label ID="lblDescription" runat="server" /></td>
        <td><asp:Label ID="lblEnabled" runat="server" /></td>
        <td><asp:Label ID="lblNextRunDateTime" runat="server" /></td>
        <td><asp:Label ID="lblFrequencyUnit" runat="server" /></td>
        <td><asp:Label ID="lblFrequencyValue" runat="server" /></td>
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
