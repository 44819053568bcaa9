<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigInstanceItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Snapshot Instance</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Snapshot Instance</h2>
<table>
  <tr><th>Name</th><td><asp:Label ID="lblName" runat="server" /></td></tr>
  <tr><th>Template</th><td><asp:Label ID="lblTemplateName" runat="server" /></td></tr>
  <tr><th>Status</th><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
  <tr><th>Status description</th><td><asp:Label ID="lblStatusDescription" runat="server" /></td></tr>
  <tr><th>Scheduled</th><td><asp:Label ID="lblScheduledDateTime" runat="server" /></td></tr>
  <tr><th>Started</th><td><asp:Label ID="lblStartDateTime" runat="server" /></td></tr>
  <tr><th>Finished</th><td><asp:Label ID="lblFinishDateTime" runat="server" /></td></tr>
</table>
<h3>Log</h3>
<table><tr><th>Created</th><th>Severity</th><th>Message</th><th>Details</th></tr>
<asp:Repeater ID="rptSnapshotLogList" runat="server">
  <ItemTemplate><tr>
    <td><asp:Label ID="lblEntryCreatedDateTime" runat="server" /></td>
    <td><asp:Label ID="lblSeverity" runat="server" /></td>
    <td><asp:Label ID="lblMessage" runat="server" /></td>
    <td><pre><asp:Label ID="lblDetails" runat="server" /></pre></td>
  </tr></ItemTemplate>
</asp:Repeater>
</table>
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnCancel" runat="server" Text="Close" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
