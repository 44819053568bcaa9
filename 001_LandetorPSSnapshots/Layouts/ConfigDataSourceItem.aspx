<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigDataSourceItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Data Source</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Data Source</h2>
<input type="hidden" id="hdnSnapshotDataSourceUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotDataSource" runat="server" Title="Data Source" Description="A database the snapshots read their data from.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcName" runat="server" LabelText="Name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldNameRequired" runat="server" ControlToValidate="txtName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDescription" runat="server" LabelText="Description">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="3" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDataSourceType" runat="server" LabelText="Type">
      <Template_Control>
        <asp:DropDownList ID="ddlDataSourceType" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldDataSourceTypeRequired" runat="server" ControlToValidate="ddlDataSourceType" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSnapshotCredential" runat="server" LabelText="Managed account">
      <Template_Control>
        <asp:DropDownList ID="ddlSnapshotCredential" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSnapshotCredentialRequired" runat="server" ControlToValidate="ddlSnapshotCredential" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcCredentialType" runat="server" LabelText="Authentication">
      <Template_Control>
        <asp:DropDownList ID="ddlCredentialType" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDataSourceConnectionString" runat="server" LabelText="Connection string">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDataSourceConnectionString" runat="server" TextMode="MultiLine" Rows="3" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldDataSourceConnectionStringRequired" runat="server" ControlToValidate="txtDataSourceConnectionString" ErrorMessage="You must specify a value for this required field." />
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
