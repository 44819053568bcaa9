<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigStorageItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Storage Database</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Storage Database</h2>
<input type="hidden" id="hdnSnapshotStorageUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotStorage" runat="server" Title="Storage Database" Description="The SQL Server database the snapshot tables are written to. It is created when it does not exist.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcName" runat="server" LabelText="Name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldNameRequired" runat="server" ControlToValidate="txtName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSQLServerName" runat="server" LabelText="SQL Server name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtServerName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldServerNameRequired" runat="server" ControlToValidate="txtServerName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSQLDatabaseName" runat="server" LabelText="Database name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDatabaseName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldDatabaseNameRequired" runat="server" ControlToValidate="txtDatabaseName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSQLAuthenticationType" runat="server" LabelText="Authentication">
      <Template_Control>
        <asp:DropDownList ID="ddlCredentialType" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcCredential" runat="server" LabelText="Managed account">
      <Template_Control>
        <asp:DropDownList ID="ddlCredentials" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldCredentialRequired" runat="server" ControlToValidate="ddlCredentials" ErrorMessage="You must specify a value for this required field." />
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
