<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigCredentialItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Managed Account</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Managed Account</h2>
<input type="hidden" id="hdnSnapshotCredentialUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotCredential" runat="server" Title="Managed Account" Description="An account used to connect to data sources and storage databases.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcName" runat="server" LabelText="User name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtUserName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldUserNameRequired" runat="server" ControlToValidate="txtUserName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcPassword" runat="server" LabelText="Password">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtPassword" runat="server" TextMode="Password" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<asp:Label ID="lblInProgressDisabled" runat="server" Text="A snapshot is in progress: changes are disabled until it ends." />
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
