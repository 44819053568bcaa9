<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.PS.Snapshots.ProductRegistration, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Project Server Snapshots - Product Registration</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<h2>Project Server Snapshots - Product Registration</h2>
<SharePoint:InputFormSection ID="ifsVersionDetails" runat="server" Title="Version">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Version number">
      <Template_Control><SharePoint:InputFormTextBox ID="txtVersionNumber" runat="server" ReadOnly="true" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="ifsDatabaseDetails" runat="server" Title="Configuration database">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Database version">
      <Template_Control><SharePoint:InputFormTextBox ID="txtDatabaseVersion" runat="server" ReadOnly="true" /> <asp:Literal ID="literalSchemaUpdate" runat="server" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="ifsRegistrationDetails" runat="server" Title="Registration" Description="This product is licensed." />
<SharePoint:InputFormSection ID="ifsTrialRegistrationDetails" runat="server" Title="Trial" Description="This product runs as a trial.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Trial days remaining">
      <Template_Control><SharePoint:InputFormTextBox ID="txtTrialDaysRemaining" runat="server" ReadOnly="true" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="ifsNotRegistered" runat="server" Title="Not registered" Description="The trial has ended and no licence is installed." />
<SharePoint:InputFormSection ID="ifsRequestLicense" runat="server" Title="Licence request" Description="Send this request to the vendor to receive a licence file.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Request">
      <Template_Control><asp:TextBox ID="txtLicenseRequestBlob" runat="server" TextMode="MultiLine" Rows="8" Columns="80" ReadOnly="true" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="ifsInstallLicense" runat="server" Title="Install licence" Description="Choose the licence file received from the vendor.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Licence file">
      <Template_Control><asp:FileUpload ID="filLicense" runat="server" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="ifsActivation" runat="server" Title="Online activation" Description="Enter the product key to activate online.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl runat="server" LabelText="Product key">
      <Template_Control><asp:TextBox ID="txtProductKey" runat="server" /></Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<p>
  <asp:Button ID="btnRequestLicense" runat="server" Text="Request Licence" OnClick="btnRequestLicense_Click" />
  <asp:Button ID="btnUploadLicense" runat="server" Text="Upload Licence" OnClick="btnUploadLicense_Click" />
  <asp:Button ID="btnInstallLicense" runat="server" Text="Install Licence" OnClick="btnInstallLicense_Click" />
  <asp:Button ID="btnActivateLicense" runat="server" Text="Activate Licence" OnClick="btnActivateLicense_Click" />
  <asp:Button ID="btnActivate" runat="server" Text="Activate" OnClick="btnActivate_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BtnCancel_Click" />
</p>
</form>
</body>
</html>
