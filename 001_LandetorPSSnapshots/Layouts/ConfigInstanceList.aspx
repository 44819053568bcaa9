<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigInstanceList, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Snapshot Instances</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Snapshot Instances</h2>
<SharePoint:InputFormSection ID="ifsFilter" runat="server" Title="Filter">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcFilter" runat="server" LabelText="Show">
      <Template_Control>
        <asp:CheckBox ID="chkIncludeCancelledAndDeleted" runat="server" Text="Include cancelled and deleted instances" />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<table><tr><th>Name</th><th>Template</th><th>Scheduled</th><th>Status</th><th>Status description</th><th>% complete</th><th>Started</th><th>Finished</th><th>Duration</th></tr>
<asp:Repeater ID="rptSnapshotInstanceList" runat="server">
  <ItemTemplate><tr>
    <td><asp:HyperLink ID="hlkName" runat="server" /></td>
    <td><asp:Label ID="lblTemplateName" runat="server" /></td>
    <td><asp:Label ID="lblScheduledDateTime" runat="server" /></td>
    <td><asp:Label ID="lblStatus" runat="server" /></td>
    <td><asp:Label ID="lblStatusDescription" runat="server" /></td>
    <td><asp:Label ID="lblPercentageComplete" runat="server" /></td>
    <td><asp:Label ID="lblStartDateTime" runat="server" /></td>
    <td><asp:Label ID="lblFinishDateTime" runat="server" /></td>
    <td><asp:Label ID="lblDuration" runat="server" /></td>
  </tr></ItemTemplate>
</asp:Repeater>
</table>
<asp:Label ID="lblRowsTruncated" runat="server" />
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="btnRefresh_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Close" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
