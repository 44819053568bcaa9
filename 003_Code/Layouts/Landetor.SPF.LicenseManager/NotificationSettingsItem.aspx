<%@ Page Language="C#" AutoEventWireup="true" Inherits="Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager.NotificationSettingsItem" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><SharePoint:EncodedLiteral ID="PageTitleValue" runat="server" /></title></head>
<body>
    <form runat="server">
        <h1><SharePoint:EncodedLiteral ID="PageTitleAreaTitleValue" runat="server" /></h1>
        <p><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="Settings for the e-mails sent when SelvoBex licenses are due to expire." /></p>
        <asp:Label ID="LabelMessage" runat="server" />
        <asp:Label ID="LabelErrorMessage" runat="server" ForeColor="Red" />
        <asp:ValidationSummary ID="ValSummary" runat="server" />
        <SharePoint:InputFormSection ID="ifsNotificationSettings" runat="server" Title="Notification Settings">
            <Template_Description><asp:Literal ID="ifsNotificationSettingsDescription" runat="server" /></Template_Description>
            <Template_InputFormControls>
                <SharePoint:InputFormControl ID="ifcEnableNotifications" runat="server" LabelText="Send expiry notifications">
                    <Template_Control><asp:CheckBox ID="chkEnableExpiryNotifications" runat="server" AutoPostBack="true" /></Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcEnableSelvoBexNotify" runat="server" LabelText="Also notify SelvoBex">
                    <Template_Control><asp:CheckBox ID="chkEnableSelvoBexNotify" runat="server" /></Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcDaysBeforeNotification" runat="server" LabelText="Days before expiry">
                    <Template_Control>
                        <asp:TextBox ID="txtDaysBeforeNotification" runat="server" />
                        <asp:CompareValidator ID="vldDaysBeforeNotification" runat="server" ControlToValidate="txtDaysBeforeNotification" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Days before expiry must be a whole number." Text="*" />
                    </Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcSMTPServer" runat="server" LabelText="SMTP server">
                    <Template_Control>
                        <asp:TextBox ID="txtSMTPServer" runat="server" />
                        <asp:RequiredFieldValidator ID="vldSMTPServerRequired" runat="server" ControlToValidate="txtSMTPServer" ErrorMessage="Enter the SMTP server." Text="*" />
                    </Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcSMTPServerPort" runat="server" LabelText="SMTP port">
                    <Template_Control>
                        <asp:TextBox ID="txtSMTPServerPort" runat="server" />
                        <asp:RequiredFieldValidator ID="vldSMTPServerPortRequired" runat="server" ControlToValidate="txtSMTPServerPort" ErrorMessage="Enter the SMTP port." Text="*" />
                        <asp:CompareValidator ID="vldSMTPServerPortInteger" runat="server" ControlToValidate="txtSMTPServerPort" Operator="DataTypeCheck" Type="Integer" ErrorMessage="The SMTP port must be a whole number." Text="*" />
                    </Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcFromAddress" runat="server" LabelText="From address">
                    <Template_Control>
                        <asp:TextBox ID="txtFromAddress" runat="server" />
                        <asp:RequiredFieldValidator ID="vldFromAddress" runat="server" ControlToValidate="txtFromAddress" ErrorMessage="Enter the from address." Text="*" />
                    </Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcReplyToAddress" runat="server" LabelText="Reply-to address">
                    <Template_Control><asp:TextBox ID="txtReplyAddress" runat="server" /></Template_Control>
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="ifcToAddress" runat="server" LabelText="Recipients">
                    <Template_Control>
                        <asp:TextBox ID="txtToAddress" runat="server" />
                        <asp:RequiredFieldValidator ID="vldToAddress" runat="server" ControlToValidate="txtToAddress" ErrorMessage="Enter the recipients." Text="*" />
                    </Template_Control>
                </SharePoint:InputFormControl>
            </Template_InputFormControls>
        </SharePoint:InputFormSection>
        <div>
            <asp:Button ID="btnSave" runat="server" Text="OK" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BtnCancel_Click" CausesValidation="false" />
        </div>
    </form>
</body>
</html>
