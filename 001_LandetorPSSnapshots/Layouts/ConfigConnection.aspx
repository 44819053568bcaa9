<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigConnection, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Configuration Database Connection</title></head>
<body>
<form id="form1" runat="server">
<h2><asp:Literal ID="ltlPageTitle" runat="server" Text="Project Server Snapshots - Configuration Database Connection" /></h2>
<input type="hidden" id="hdnDatabaseID" runat="server" />
<SharePoint:InputFormSection ID="ifsSQLConnection" runat="server" Title="Configuration Database">
  <Template_Description>
    <SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="The SQL Server database that holds the Snapshots configuration. It is created when it does not exist." />
  </Template_Description>
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcSQLServerName" runat="server" LabelText="SQL Server name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtSQLServerName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSQLServerNameRequired" runat="server" ControlToValidate="txtSQLServerName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSQLDatabaseName" runat="server" LabelText="Database name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtSQLDatabaseName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSQLDatabaseNameRequired" runat="server" ControlToValidate="txtSQLDatabaseName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSQLAuthenticationType" runat="server" LabelText="Authentication">
      <Template_Control>
        <asp:DropDownList ID="ddlSQLAuthenticationType" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDatabaseUserName" runat="server" LabelText="User name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDatabaseUserName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldDatabaseUserNameRequired" runat="server" ControlToValidate="txtDatabaseUserName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDatabasePassword" runat="server" LabelText="Password">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDatabasePassword" runat="server" TextMode="Password" />
        <SharePoint:InputFormRequiredFieldValidator ID="vlDatabasePasswordRequired" runat="server" ControlToValidate="txtDatabasePassword" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<p><SharePoint:EncodedLiteral ID="EncodedLiteral3" runat="server" Text="Saving checks the connection and creates or attaches to the database." /></p>
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
