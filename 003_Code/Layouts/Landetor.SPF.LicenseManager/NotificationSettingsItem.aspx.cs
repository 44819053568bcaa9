/*
 * Shows and saves the license expiry email notification settings held by SelvoBexSettings. The
 * settings object is loaded when the page instance is created, so each request works on a fresh
 * copy, including the postback that saves. On the first request Page_Load fills the form, falling
 * back to fixed sample values when no SMTP server name is stored. btnSave_Click copies the form
 * back into the same object, saves it and returns to the apps page. SetControlState ties every
 * input and validator to the expiry checkbox on each rendered response.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager
{
    public partial class NotificationSettingsItem : LayoutsPageBase
    {
        /// <summary>
        /// Loaded in the field initializer, so it runs once per request before Page_Load, and both
        /// the display path and the save path use this instance.
        /// </summary>
        private SelvoBexSettings mSettingsData = SelvoBexSettings.Load();
               
        /// <summary>
        /// Leaves without saving, so any edits on the form are discarded.
        /// </summary>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(Navigator.AppsPath());
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request fills the controls. On postbacks the posted values and view
            // state are kept, and filling again would overwrite what the user typed.
            if (!IsPostBack)
            {
                // The settings were already loaded by the field initializer outside this block;
                // only the filling of the controls runs with elevated privileges.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    InitPage();
                });
            }
        }

        /// <summary>
        /// Runs after postback events such as a checkbox change, so the enabled state matches the
        /// checkbox as it stands when the page is rendered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SetControlState();
        }
        private void InitPage()
        {
            WriteControls();
        }

        private void WriteControls()
        {
            PageTitleValue.Text = "Page Title Value";
            PageTitleAreaTitleValue.Text = "SelvoBex Licenses - Notification Settings";

            ifsNotificationSettingsDescription.Text = "Enable sending email notifications when license periods are due to expire.";
            
            chkEnableExpiryNotifications.Checked = mSettingsData.SendExpiryNotifications;
            // A null or empty SMTP server name is treated as settings never saved. The form then
            // gets sample values, the SelvoBex copy ticked, notifications unticked and a 14 day
            // lead time, overriding the stored SendExpiryNotifications set just above.
            if (string.IsNullOrEmpty(mSettingsData.SMTPServerName))
            {
                txtSMTPServer.Text = "smtpserver.com";
                txtSMTPServerPort.Text = "25";
                txtFromAddress.Text = "info@business.com";
                txtReplyAddress.Text = "noreply@business.com";
                txtToAddress.Text = "johnsmith@example.com";
                chkEnableSelvoBexNotify.Checked = true;
                chkEnableExpiryNotifications.Checked = false;
                txtDaysBeforeNotification.Text = "14";
            }
            else
            {
                chkEnableSelvoBexNotify.Checked = mSettingsData.SendSelvoBexExpiryNotification;
                txtSMTPServer.Text = mSettingsData.SMTPServerName;
                txtSMTPServerPort.Text = mSettingsData.SMTPServerPort;
                txtFromAddress.Text = mSettingsData.NotificationFromAddress;
                txtReplyAddress.Text = mSettingsData.ReplyAddress;
                txtDaysBeforeNotification.Text = mSettingsData.DaysBeforeExpiryToNotify.ToString();
                txtToAddress.Text = mSettingsData.ExpiryNotificationRecipients;
            }

            SetControlState();
        }
        /// <summary>
        /// Enables or disables each input together with its validators, so while notifications are
        /// off the disabled validators cannot block saving. The reply address has no validator and
        /// is only toggled.
        /// </summary>
        private void SetControlState()
        {
            var enableNotifications = chkEnableExpiryNotifications.Checked;
            txtSMTPServer.Enabled = enableNotifications;
            vldSMTPServerRequired.Enabled = enableNotifications;
            vldSMTPServerPortInteger.Enabled = enableNotifications;
            txtSMTPServerPort.Enabled = enableNotifications;
            vldSMTPServerPortRequired.Enabled = enableNotifications;
            txtFromAddress.Enabled = enableNotifications;
            vldFromAddress.Enabled = enableNotifications;
            txtToAddress.Enabled = enableNotifications;
            vldToAddress.Enabled = enableNotifications;
            txtReplyAddress.Enabled = enableNotifications;
            txtDaysBeforeNotification.Enabled = enableNotifications;
            vldDaysBeforeNotification.Enabled = enableNotifications;
            chkEnableSelvoBexNotify.Enabled = enableNotifications;
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Disabled validators count as valid, so with notifications off only the enabled
            // checks can stop the save.
            if (!Page.IsValid)
            {
                return;
            }

            mSettingsData.SendSelvoBexExpiryNotification = chkEnableSelvoBexNotify.Checked;
            mSettingsData.SendExpiryNotifications = chkEnableExpiryNotifications.Checked;
            mSettingsData.SMTPServerName = txtSMTPServer.Text;
            mSettingsData.SMTPServerPort = txtSMTPServerPort.Text;
            mSettingsData.NotificationFromAddress = txtFromAddress.Text;
            mSettingsData.ReplyAddress = txtReplyAddress.Text;
            // The text is parsed as an integer count of days, e.g. "14" stores 14.
            mSettingsData.DaysBeforeExpiryToNotify = int.Parse(txtDaysBeforeNotification.Text);
            mSettingsData.ExpiryNotificationRecipients = txtToAddress.Text;
            // All fields are persisted in one call, and the redirect follows only once it returns.
            mSettingsData.Save();

            Response.Redirect(Navigator.AppsPath());
        }

        
    }
}
