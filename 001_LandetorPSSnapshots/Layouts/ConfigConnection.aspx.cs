/*
 * Edits the SQL Server connection settings stored for the current site collection. On the first
 * request the page checks the license, queuing a browser alert and redirect when the trial has
 * expired, and then fills the form from the saved settings. Saving copies the form into a
 * connection item and asks DBManager to create or attach the database with those values. Only
 * after that does it store the item on the site and send the browser back to site settings.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Landetor.PS.Snapshots.Licensing;

namespace Landetor.PS.Snapshots.Layouts
{
	public class ConfigConnection : Microsoft.SharePoint.WebControls.LayoutsPageBase
	{

		protected ButtonSection btnSection;
		protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
		protected Button btnSave;
		protected HtmlInputHidden hdnDatabaseID;
		protected UserControl ifsSQLConnection;
		protected UserControl ifcSQLServerName;
		protected Microsoft.SharePoint.WebControls.InputFormTextBox txtSQLServerName;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldSQLServerNameRequired;
		protected UserControl ifcSQLDatabaseName;
		protected Microsoft.SharePoint.WebControls.InputFormTextBox txtSQLDatabaseName;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldSQLDatabaseNameRequired;
		protected UserControl ifcSQLAuthenticationType;
		protected DropDownList ddlSQLAuthenticationType;
		protected UserControl ifcDatabaseUserName;
		protected Microsoft.SharePoint.WebControls.InputFormTextBox txtDatabaseUserName;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldDatabaseUserNameRequired;
		protected UserControl ifcDatabasePassword;
		protected Microsoft.SharePoint.WebControls.InputFormTextBox txtDatabasePassword;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vlDatabasePasswordRequired;
		protected Button btnCancel;
		protected System.Web.UI.WebControls.Literal ltlPageTitle;
		protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral3;

        public ConfigConnection()
		{
            this.PreRender += new EventHandler(this.ConfigConnection_PreRender);
            this.Load += new EventHandler(this.ConfigConnection_Load);
		}

		private void ConfigConnection_Load(object sender, EventArgs e)
		{
			// Postbacks skip both the license check and WritePage, so the values the user typed
			// are not overwritten from the stored item.
			if (!this.IsPostBack)
			{
				this.btnSection.ShowStandardCancelButton = false;

                // The license lookup runs under elevated privileges. On an expired trial the
                // registered script alerts and navigates to the not-licensed page, but the rest of
                // the page still renders.
                Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    var licensing = new LicenseHelper();

                    var licenseState = licensing.GetLicenseState(Microsoft.SharePoint.SPContext.Current.Site);

                    if (licenseState == LicenseState.TrialExpired)
                        this.Page.ClientScript.RegisterStartupScript(typeof(string), "NoLicense", string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>",
                            Navigator.ConfigNotLicened(Microsoft.SharePoint.SPContext.Current.Site)));
                });

				this.WritePage();
			}
		}

		private void ConfigConnection_PreRender(object sender, EventArgs e)
		{
            // Cancel is handled in the browser: its click script sets window.location to the site
            // settings page.
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(Microsoft.SharePoint.SPContext.Current.Site));
		}

		public void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				this.SavePage();
			}
			catch (Exception ex)
			{
				// A failure is rethrown wrapped, with the original as InnerException, so the
				// redirect below is not reached.
				throw new Exception("Error saving page", ex);
			}

            string siteSettingsPath = Navigator.SiteSettingsPath(Microsoft.SharePoint.SPContext.Current.Site);
            // Passing false and then calling CompleteRequest ends the request without the thread
            // abort that a plain Response.Redirect raises.
            this.Response.Redirect(siteSettingsPath, false);
            this.Context.ApplicationInstance.CompleteRequest();
		}

		private void SavePage()
		{
            Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string databaseID = hdnDatabaseID.Value;

                ConfigConnectionItem configConnectionItem;
                // A value in the hidden database field makes the stored item be reloaded and
                // updated; without one a fresh item is built.
                if (!string.IsNullOrEmpty(databaseID))
                {
                    configConnectionItem = ConfigConnectionItem.Load(Microsoft.SharePoint.SPContext.Current.Site);
                }
                else
                {
                    configConnectionItem = new ConfigConnectionItem();
                }

                configConnectionItem.SQLServerName = this.txtSQLServerName.Text;
                configConnectionItem.SQLDatabaseName = this.txtSQLDatabaseName.Text;
                // The dropdown posts the enum's integer value, so Windows authentication is chosen
                // only when that number equals (int)SQLAuthenticationType.Windows; the SQL entry
                // turns integrated security off.
                configConnectionItem.WindowsIntegratedSecurity = (Convert.ToInt32(this.ddlSQLAuthenticationType.SelectedValue) == (int)SQLAuthenticationType.Windows);
                configConnectionItem.UserName = this.txtDatabaseUserName.Text;
                configConnectionItem.Password = this.txtDatabasePassword.Text;

                // The database is created or attached before Save, so if DBManager throws, the new
                // settings are never stored on the site.
                DBManager.CreateOrAttachToDatabase(true, configConnectionItem.SQLServerName, configConnectionItem.SQLDatabaseName, configConnectionItem.WindowsIntegratedSecurity, configConnectionItem.UserName, configConnectionItem.Password);
                configConnectionItem.Save(Microsoft.SharePoint.SPContext.Current.Site);
            });
		}

		private void WritePage()
		{
			this.ddlSQLAuthenticationType.Items.Clear();
			// Each entry shows the enum name and carries its integer value as text, the form
			// SavePage converts back with Convert.ToInt32.
			this.ddlSQLAuthenticationType.Items.Add(new ListItem(SQLAuthenticationType.Windows.ToString(), ((int)SQLAuthenticationType.Windows).ToString()));
			this.ddlSQLAuthenticationType.Items.Add(new ListItem(SQLAuthenticationType.SQL.ToString(), ((int)SQLAuthenticationType.SQL).ToString()));

            var configConnectionItem = ConfigConnectionItem.Load(Microsoft.SharePoint.SPContext.Current.Site);

			// With no stored item the fields stay blank; the password box is not filled from the
			// stored item.
			if (configConnectionItem != null)
			{
				this.txtSQLServerName.Text = configConnectionItem.SQLServerName;
				this.txtSQLDatabaseName.Text = configConnectionItem.SQLDatabaseName;
                this.ddlSQLAuthenticationType.SelectedValue = (configConnectionItem.WindowsIntegratedSecurity ? (int)SQLAuthenticationType.Windows : (int)SQLAuthenticationType.SQL).ToString();
                this.txtDatabaseUserName.Text = configConnectionItem.UserName;
			}
		}
	}
}
