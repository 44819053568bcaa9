<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.SPF.Fields.Counter.Layouts.Landetor.SPF.Fields.Counter.SeedSettings, Landetor.SPF.Fields.Counter" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="wssuc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Counter Seeds</title></head>
<body>
<form id="frmSeedSettings" runat="server">
    <h2>Counter Seeds</h2>
    <p>The seeds of this list, its web and its site collection. Edit a seed's name, scope, next value, prefix and width, then save.</p>
    <asp:Label ID="lblValidationError" runat="server" ForeColor="Red" />
    <%-- Columns and row events are added in code (InitializeGrid, AttachGridEventHandlers). --%>
    <SharePoint:SPGridView ID="spgSeedsList" runat="server" AutoGenerateColumns="false" />
    <p>
        <asp:ImageButton ID="btnAddItem" runat="server" ImageUrl="/_layouts/images/newitem.gif" AlternateText="Add a seed" CausesValidation="false" />
        <asp:LinkButton ID="lnkAddNew" runat="server" Text="Add a seed" CausesValidation="false" />
    </p>
    <asp:TextBox ID="hdnGridMode" runat="server" Text="Safe" style="display:none" />
    <wssuc:ButtonSection ID="secButtonSection" runat="server" ShowStandardCancelButton="false">
        <Template_Buttons>
            <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </Template_Buttons>
    </wssuc:ButtonSection>
</form>
</body>
</html>
