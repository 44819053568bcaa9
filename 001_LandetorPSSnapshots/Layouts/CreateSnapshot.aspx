<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.PS.Snapshots.Layouts.CreateSnapshot, Landetor.PS.Snapshots" %>
<html>
<head><title>Create Snapshot</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Create Snapshot</h2>
<input type="hidden" id="hdnProjectUID" runat="server" />
<asp:HyperLink ID="hlkUnlicensed" runat="server" />
<p><asp:Label ID="lblSnapshotPeriod" runat="server" Text="Snapshot period" /> <asp:DropDownList ID="ddlSnapshotPeriod" runat="server" /></p>
<p><asp:Button ID="btnCreateSnapshot" runat="server" Text="Create Snapshot" /></p>
<p><asp:Label ID="lblSnapshotAudit" runat="server" /></p>
</form>
</body>
</html>
