<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager.SelvoBexItem" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><SharePoint:EncodedLiteral ID="PageTitleValue" runat="server" /></title></head>
<body>
    <form runat="server" enctype="multipart/form-data">
        <h1><SharePoint:EncodedLiteral ID="PageTitleAreaTitleValue" runat="server" /></h1>
        <p><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="The license of this SelvoBex product in this farm." /></p>
        <asp:Label ID="LabelMessage" runat="server" />
        <asp:Label ID="LabelErrorMessage" runat="server" ForeColor="Red" />
        <asp:ValidationSummary ID="ValSummary" runat="server" />
        <SharePoint:InputFormSection ID="ifsVersionDetails" runat="server" Title="Version">
            <Template_Description><asp:Literal ID="VersionDescription" runat="server" /></Template_Description>
            <Template_InputFormControls><SharePoint:InputFormTextBox ID="txtVersionNumber" runat="server" ReadOnly="true" /></Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsRegistrationDetails" runat="server" Title="Subscription">
            <Template_Description><asp:Literal ID="ifsRegistrationDetailsDescription" runat="server" /></Template_Description>
            <Template_InputFormControls>
                <div>Expires <SharePoint:InputFormTextBox ID="txtActivationExpiryDate" runat="server" ReadOnly="true" /></div>
                <div>Servers <SharePoint:InputFormTextBox ID="txtServerCount" runat="server" ReadOnly="true" /></div>
                <div>Logical CPUs <SharePoint:InputFormTextBox ID="txtLogicalCPUCount" runat="server" ReadOnly="true" /></div>
            </Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsTrialRegistrationDetails" runat="server" Title="Trial">
            <Template_Description><asp:Literal ID="ifsTrialRegistrationDetailsDescription" runat="server" /></Template_Description>
            <Template_InputFormControls>Days remaining <SharePoint:InputFormTextBox ID="txtTrialDaysRemaining" runat="server" ReadOnly="true" /></Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsNotRegistered" runat="server" Title="Disabled">
            <Template_Description><asp:Literal ID="ifsNotRegisteredDescription" runat="server" /></Template_Description>
            <Template_InputFormControls>State <SharePoint:InputFormTextBox ID="txtExpiredStatus" runat="server" ReadOnly="true" /></Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsRequestLicense" runat="server" Title="Activation Request">
            <Template_Description><asp:Literal ID="ifsRequestLicenseDescription" runat="server" /></Template_Description>
            <Template_InputFormControls><asp:TextBox ID="txtLicenseRequestBlob" runat="server" TextMode="MultiLine" Rows="8" Columns="80" ReadOnly="true" /></Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsInstallLicense" runat="server" Title="Install License">
            <Template_Description><asp:Literal ID="ifsInstallLicenseDescription" runat="server" /></Template_Description>
            <Template_InputFormControls><asp:FileUpload ID="filLicense" runat="server" /></Template_InputFormControls>
        </SharePoint:InputFormSection>
        <SharePoint:InputFormSection ID="ifsActivation" runat="server" Title="Online Activation">
            <Template_Description><asp:Literal ID="ifsActivationDescription" runat="server" /></Template_Description>
            <Template_InputFormControls>
                <SharePoint:InputFormControl ID="ifcActivation" runat="server" LabelText="Activation key">
                    <Template_Control>
                        <asp:TextBox ID="txtActivationKey" runat="server" />
                        <asp:RequiredFieldValidator ID="vldActivationKeyRequired" runat="server" ControlToValidate="txtActivationKey" ValidationGroup="Activation" ErrorMessage="Enter the activation key." Text="*" />
                        <div>Activation host <asp:Label ID="lblActivationHost" runat="server" /></div>
                    </Template_Control>
                </SharePoint:InputFormControl>
            </Template_InputFormControls>
        </SharePoint:InputFormSection>
        <div>
            <asp:Button ID="btnRequestLicense" runat="server" Text="Request" OnClick="btnRequestLicense_Click" CausesValidation="false" />
            <asp:Button ID="btnUploadLicense" runat="server" Text="Upload License" OnClick="btnUploadLicense_Click" CausesValidation="false" />
            <asp:Button ID="btnInstallLicense" runat="server" Text="Install" OnClick="btnInstallLicense_Click" CausesValidation="false" />
            <asp:Button ID="btnActivateLicense" runat="server" Text="Online Activation" OnClick="btnActivateLicense_Click" CausesValidation="false" />
            <asp:Button ID="btnActivate" runat="server" Text="Activate" OnClick="btnActivate_Click" ValidationGroup="Activation" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BtnCancel_Click" CausesValidation="false" />
        </div>
    </form>
</body>
</html>
