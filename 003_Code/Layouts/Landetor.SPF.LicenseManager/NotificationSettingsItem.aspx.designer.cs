namespace Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager
{
    public partial class NotificationSettingsItem
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral PageTitleValue;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral PageTitleAreaTitleValue;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected global::System.Web.UI.WebControls.Label LabelMessage;
        protected global::System.Web.UI.WebControls.Label LabelErrorMessage;
        protected global::System.Web.UI.WebControls.ValidationSummary ValSummary;
        protected global::System.Web.UI.UserControl ifsNotificationSettings;
        protected global::System.Web.UI.WebControls.Literal ifsNotificationSettingsDescription;
        protected global::System.Web.UI.UserControl ifcEnableNotifications;
        protected global::System.Web.UI.WebControls.CheckBox chkEnableExpiryNotifications;
        protected global::System.Web.UI.UserControl ifcEnableSelvoBexNotify;
        protected global::System.Web.UI.WebControls.CheckBox chkEnableSelvoBexNotify;
        protected global::System.Web.UI.UserControl ifcDaysBeforeNotification;
        protected global::System.Web.UI.WebControls.TextBox txtDaysBeforeNotification;
        protected global::System.Web.UI.WebControls.CompareValidator vldDaysBeforeNotification;
        protected global::System.Web.UI.UserControl ifcSMTPServer;
        protected global::System.Web.UI.WebControls.TextBox txtSMTPServer;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vldSMTPServerRequired;
        protected global::System.Web.UI.UserControl ifcSMTPServerPort;
        protected global::System.Web.UI.WebControls.TextBox txtSMTPServerPort;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vldSMTPServerPortRequired;
        protected global::System.Web.UI.WebControls.CompareValidator vldSMTPServerPortInteger;
        protected global::System.Web.UI.UserControl ifcFromAddress;
        protected global::System.Web.UI.WebControls.TextBox txtFromAddress;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vldFromAddress;
        protected global::System.Web.UI.UserControl ifcReplyToAddress;
        protected global::System.Web.UI.WebControls.TextBox txtReplyAddress;
        protected global::System.Web.UI.UserControl ifcToAddress;
        protected global::System.Web.UI.WebControls.TextBox txtToAddress;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vldToAddress;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
