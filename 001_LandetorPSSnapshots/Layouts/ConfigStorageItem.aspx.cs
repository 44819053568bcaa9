/*
 * Creates or edits one snapshot storage database definition: name, SQL server, database,
 * credential and authentication type. On the first request WritePage fills the credential and
 * authentication lists and the form from the SnapshotStorageUID query value, and keeps that UID in
 * a hidden field. Save and delete postbacks read the hidden field, pass failures to ToErrorPage
 * and then redirect to the previous page. Saving first calls DBManager.CreateOrAttachToDatabase
 * with the chosen credential. The record is stored only if that call returns.
 */
namespace Landetor.PS.Snapshots.Layouts
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using LicenseHelper = Landetor.PS.Snapshots.Licensing.LicenseHelper;
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class ConfigStorageItem : LayoutsPageBase
    {
        #region "Controls"

        protected ButtonSection btnSection;
        protected Button btnSave;
        protected Button btnDelete;
        protected Button btnCancel;
        protected Label lblInProgressDisabled;
        /// <summary>
        /// Carries the storage UID across postbacks. Save, delete and error handling parse it with
        /// new Guid, so an empty or malformed value makes that constructor throw.
        /// </summary>
        protected HtmlInputHidden hdnSnapshotStorageUID;
        protected UserControl ifsSnapshotStorage;
        protected UserControl ifcName;
        protected InputFormTextBox txtName;
        protected InputFormRequiredFieldValidator vldNameRequired;
        protected UserControl ifcSQLServerName;
        protected InputFormTextBox txtServerName;
        protected InputFormRequiredFieldValidator vldServerNameRequired;
        protected UserControl ifcSQLDatabaseName;
        protected InputFormTextBox txtDatabaseName;
        protected InputFormRequiredFieldValidator vldDatabaseNameRequired;
        protected UserControl ifcSQLAuthenticationType;
        protected DropDownList ddlCredentialType;
        protected UserControl ifcCredential;
        protected DropDownList ddlCredentials;
        protected InputFormRequiredFieldValidator vldCredentialRequired;

        #endregion

        #region "Constructors"

        public ConfigStorageItem()
        {
            // Loaded at construction so the connection is ready on the first request and on
            // postbacks. SPContext.Current must already exist at this point.
            this.configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            this.PreRender += new EventHandler(this.Page_PreRender);
            this.Load += new EventHandler(this.Page_Load);
        }

        #endregion

        #region "Variables"

        private ConfigConnectionItem configConnectionItem = null;

        #endregion

        #region "Event Handlers"

        private void Page_Load(object sender, EventArgs e)
        {
            // Filling only on the first request keeps the values the user posted, which the click
            // handlers then read.
            if (!IsPostBack)
            {
                this.btnSection.ShowStandardCancelButton = false;
                this.WritePage();
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            string previousPageUrl = Navigator.PreviousPageUrl(this);

            // The URL is encoded as a JavaScript string literal because it goes inside single
            // quotes. The trailing return stops the appended postback script.
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(previousPageUrl));
            // Set even for a new item, but WritePage turns Delete off in that case, so the confirm
            // never appears.
            this.btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";
        }

        public void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                this.SavePage();
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred attempting to save a Storage Database.");
            }

            // endResponse false plus CompleteRequest ends the request without Response.Redirect's
            // ThreadAbortException.
            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                Guid snapshotStorageUID = new Guid(this.hdnSnapshotStorageUID.Value);
                SnapshotManager.DeleteSnapshotStorage(this.configConnectionItem, snapshotStorageUID);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred when attempting to delete a Storage Database.");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        #endregion

        #region "Support Routines"

        /// <summary>
        /// Same message choice as the other item pages. The error is logged under
        /// SnapshotEntityType.Storage with the hidden UID before transferring to the SharePoint
        /// error page.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            Guid snapshotStorageUID = new Guid(this.hdnSnapshotStorageUID.Value);
            string message = SnapshotManager.GetSnapshotConfigurationErrorMessage(this.configConnectionItem, exception.Message);

            if (string.IsNullOrEmpty(message))
            {
                message = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(this.configConnectionItem, SnapshotEntityType.Storage, snapshotStorageUID, exception, message);
            SPUtility.TransferToErrorPage(message);
        }

        /// <summary>
        /// The database is created or attached before the record is saved. If the server, database
        /// or credential fails, the exception reaches btnSave_Click and nothing is stored.
        /// </summary>
        private void SavePage()
        {
            Guid snapshotStorageUID = new Guid(this.hdnSnapshotStorageUID.Value);
            SnapshotStorage snapshotStorage;

            if (snapshotStorageUID == Guid.Empty)
            {
                snapshotStorage = new SnapshotStorage();
                // For a new record, the empty GUID read from the hidden field is copied into
                // SnapshotStorageUID before saving.
                snapshotStorage.SnapshotStorageUID = snapshotStorageUID;
                snapshotStorage.CreatedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotStorage.CreatedDateTime = DateTime.Now;
                snapshotStorage.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotStorage.ModifiedDateTime = DateTime.Now;
            }
            else
            {
                snapshotStorage = SnapshotManager.GetSnapshotStorage(this.configConnectionItem, snapshotStorageUID);
                snapshotStorage.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotStorage.ModifiedDateTime = DateTime.Now;
            }

            snapshotStorage.Name = this.txtName.Text;
            snapshotStorage.SQLServerName = this.txtServerName.Text;
            snapshotStorage.SQLDatabaseName = this.txtDatabaseName.Text;
            // SQLVersion is always stored as 0.
            snapshotStorage.SQLVersion = 0;
            // The [None] option has an empty value, which the Guid constructor rejects, so a
            // credential must be selected even for Windows authentication. Its user name and
            // password are passed to DBManager either way.
            snapshotStorage.SnapshotCredentialUID = new Guid(this.ddlCredentials.SelectedValue);
            // The list values are the enum's integer values as text, and 0 is the default passed
            // to Conversion.NullToInteger. Windows authentication is chosen when the result equals
            // SQLAuthenticationType.Windows.
            snapshotStorage.CredentialType = Conversion.NullToInteger(this.ddlCredentialType.SelectedValue, 0);

            {
                // Credentials
                UnSecuredCredential unSecureCredential = SnapshotManager.GetSnapshotCredential(this.configConnectionItem, snapshotStorage.SnapshotCredentialUID);

                // Attempt to create or attach to database.
                DBManager.CreateOrAttachToDatabase(false,
                    snapshotStorage.SQLServerName,
                    snapshotStorage.SQLDatabaseName,
                    (snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows),
                    unSecureCredential.UserName,
                    unSecureCredential.Password);
            }

            // Save the item.
            SnapshotManager.SaveSnapshotStorage(this.configConnectionItem, snapshotStorage);
        }

        /// <summary>
        /// Fills the form for the UID in the query string. It stores the UID in the hidden field
        /// and lists the credentials and authentication types. It then loads the stored record, or
        /// a blank one for an empty UID, and sets button states.
        /// </summary>
        private void WritePage()
        {
            Guid snapshotStorageUID = new Guid(Request.QueryString["SnapshotStorageUID"]);
            SnapshotStorage snapshotStorage;

            this.hdnSnapshotStorageUID.Value = snapshotStorageUID.ToString();

            // List credentials
            {
                List<SnapshotCredential> snapshotCredentialList = SnapshotManager.ListSnapshotCredentials(this.configConnectionItem);
                this.ddlCredentials.Items.Clear();
                // The placeholder's empty value is what the required-field validator and
                // SavePage's Guid parse reject.
                this.ddlCredentials.Items.Add(new ListItem("[None]", string.Empty));

                foreach (SnapshotCredential c in snapshotCredentialList)
                {
                    this.ddlCredentials.Items.Add(new ListItem(c.UserName, c.SnapshotCredentialUID.ToString()));
                }
            }

            // Credential type
            this.ddlCredentialType.Items.Clear();
            // Each option shows the enum name and carries its integer value, which is the form
            // SavePage parses back.
            this.ddlCredentialType.Items.Add(new ListItem(SQLAuthenticationType.Windows.ToString(), ((int)SQLAuthenticationType.Windows).ToString()));
            this.ddlCredentialType.Items.Add(new ListItem(SQLAuthenticationType.SQL.ToString(), ((int)SQLAuthenticationType.SQL).ToString()));

            // The item.
            snapshotStorage = null;

            if (snapshotStorageUID != Guid.Empty)
            {
                snapshotStorage = SnapshotManager.GetSnapshotStorage(this.configConnectionItem, snapshotStorageUID);

                {
                    // The call takes no storage UID, so any snapshot in progress on this
                    // connection locks saving and deleting here.
                    List<SnapshotInstance> snapshotInstanceList = SnapshotManager.ListSnapshotInstanceThatAreInProgress(this.configConnectionItem);

                    if (snapshotInstanceList.Count > 0)
                    {
                        this.btnSave.Enabled = false;
                        this.btnDelete.Enabled = false;
                        this.lblInProgressDisabled.Visible = true;
                    }
                    else
                    {
                        this.lblInProgressDisabled.Visible = false;
                    }
                }

                // An existing record reads Close, and a new one reads Cancel.
                this.btnCancel.Text = "Close";
            }
            else
            {
                // A fresh SnapshotStorage supplies the shown defaults. Delete is off because
                // nothing is stored yet.
                snapshotStorage = new SnapshotStorage();
                this.lblInProgressDisabled.Visible = false;
                this.btnDelete.Enabled = false;
                this.btnCancel.Text = "Cancel";
            }

            this.txtName.Text = snapshotStorage.Name;
            this.txtServerName.Text = snapshotStorage.SQLServerName;
            this.txtDatabaseName.Text = snapshotStorage.SQLDatabaseName;
            // The stored credential UID and type must match the values of items added above for
            // these selections to apply.
            this.ddlCredentials.SelectedValue = snapshotStorage.SnapshotCredentialUID.ToString();
            this.ddlCredentialType.SelectedValue = snapshotStorage.CredentialType.ToString();
        }

        #endregion
    }
}
