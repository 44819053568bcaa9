/*
 * Edit page for one stored user name and password record (an UnSecuredCredential) in the site's
 * snapshot configuration. The constructor loads the site's ConfigConnectionItem, and every
 * SnapshotManager call on the page receives it. On the first request WritePage reads the record id
 * from the query string, keeps it in a hidden field for later postbacks and fills the form;
 * Guid.Empty means a new record. The Save and Delete postbacks read the id back from that hidden
 * field, call SnapshotManager and return to Navigator.PreviousPageUrl, and failures pass through
 * ToErrorPage, which logs the error and shows an error page.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots.Layouts
{
    public class ConfigCredentialItem : LayoutsPageBase
    {
        #region "Fields"

        protected ButtonSection btnSection;
        protected HtmlInputHidden hdnSnapshotCredentialUID;
        protected UserControl ifsSnapshotCredential;
        protected UserControl ifcName;
        protected InputFormTextBox txtUserName;
        protected InputFormRequiredFieldValidator vldUserNameRequired;
        protected UserControl ifcPassword;
        protected InputFormTextBox txtPassword;
        protected InputFormRequiredFieldValidator vldPassword;

        protected Button btnSave;
        protected Button btnDelete;
        protected Button btnCancel;
        protected Label lblInProgressDisabled;

        /// <summary>
        /// Set in the constructor on every request, so it already holds a value when Page_Load and
        /// the click handlers run.
        /// </summary>
        private ConfigConnectionItem configConnectionItem = null;

        #endregion

        #region Constructors and Validation

        public ConfigCredentialItem()
        {
            // This runs while the page object is built, so a current SharePoint site context must
            // already exist at that point.
            configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            this.PreRender += new EventHandler(Page_PreRender);
            this.Load += new System.EventHandler(Page_Load);
        }

        #endregion

        #region Event Handlers

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Only the first request fills the form from storage. On a postback the browser's
            // posted values must survive, so SavePage reads what the user typed.
            if (!IsPostBack)
            {
                btnSection.ShowStandardCancelButton = false;

                WritePage();

            }
        }

        void Page_PreRender(object sender, EventArgs e)
        {
            string previousPage = Navigator.PreviousPageUrl(this);

            // PreRender runs on every request, postbacks included. The URL is encoded as a
            // JavaScript string literal because it is embedded inside single quotes in the client
            // script.
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(previousPage));

            btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";

        }

        public void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                SavePage();
            }
            catch (Exception exception)
            {
                ToErrorPage(exception, "An error occurred attempting to save a Managed Account.");
            }
            // The redirect sits after the try/catch. Passing false and then calling
            // CompleteRequest ends the request without the ThreadAbortException that a plain
            // Response.Redirect(url) raises.
            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The id comes from the hidden field rather than the query string, because
                // WritePage stored it there on the first request.
                Guid snapshotCredentialUID = new Guid(hdnSnapshotCredentialUID.Value);

                SnapshotManager.DeleteSnapshotCredential(configConnectionItem, snapshotCredentialUID);

                Response.Redirect(Navigator.PreviousPageUrl(this), false);
                this.Context.ApplicationInstance.CompleteRequest();
            }
            catch (Exception exception)
            {
                ToErrorPage(exception, "A error occurred attempting to delete a Managed Account.");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Uses the configuration-specific message from SnapshotManager when one comes back
        /// non-empty. Otherwise it builds the generic text, a newline and "Message : " plus the
        /// exception text, for example "An error occurred attempting to save a Managed Account.",
        /// newline, "Message : Timeout". It logs that message against the Credential entity and the
        /// record id, then hands it to SharePoint's error page.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            // For a new record this is Guid.Empty, so the error is logged without a real record
            // id.
            Guid snapshotCredentialUID = new Guid(hdnSnapshotCredentialUID.Value);

            string message = SnapshotManager.GetSnapshotConfigurationErrorMessage(configConnectionItem, exception.Message);

            if (string.IsNullOrEmpty(message))
            {
                message = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(configConnectionItem, SnapshotEntityType.Credential, snapshotCredentialUID, exception, message);

            SPUtility.TransferToErrorPage(message);
        }

        /// <summary>
        /// Guid.Empty creates a new object and stamps both the created and the modified fields with
        /// the current user and local time. For any other id the stored record is loaded and only
        /// the modified fields change, so the creation stamp is kept.
        /// </summary>
        private void SavePage()
        {
            Guid snapshotCredentialUID = new Guid(hdnSnapshotCredentialUID.Value);

            UnSecuredCredential snapshotCredential;

            if (snapshotCredentialUID == Guid.Empty)
            {
                snapshotCredential = new UnSecuredCredential();

                snapshotCredential.CreatedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotCredential.CreatedDateTime = DateTime.Now;

                snapshotCredential.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotCredential.ModifiedDateTime = DateTime.Now;
            }
            else
            {
                snapshotCredential = SnapshotManager.GetSnapshotCredential(configConnectionItem, snapshotCredentialUID);

                snapshotCredential.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotCredential.ModifiedDateTime = DateTime.Now;
            }

            snapshotCredential.UserName = txtUserName.Text;
            // WritePage fills only the user name, so the password saved here is whatever was typed
            // on this form, including an empty string.
            snapshotCredential.Password = txtPassword.Text;

            SnapshotManager.SaveSnapshotCredential(configConnectionItem, snapshotCredential);

        }

        private void WritePage()
        {
            // The query string value must parse as a Guid. new Guid throws ArgumentNullException
            // when the value is absent and FormatException when it is malformed. The list pages
            // pass Guid.Empty for Add New.
            Guid snapshotCredentialUID = new Guid(Request.QueryString["SnapshotCredentialUID"]);

            hdnSnapshotCredentialUID.Value = snapshotCredentialUID.ToString();

            UnSecuredCredential snapshotCredential = null;

            if (snapshotCredentialUID != Guid.Empty)
            {
                snapshotCredential = SnapshotManager.GetSnapshotCredential(configConnectionItem, snapshotCredentialUID);
            }
            else
            {
                snapshotCredential = new UnSecuredCredential();
            }

            txtUserName.Text = snapshotCredential.UserName;

            // Existing records are locked while any snapshot instance is in progress. The check
            // counts every in-progress instance, not only those that use this credential.
            if (snapshotCredentialUID != Guid.Empty)
            {
                List<SnapshotInstance> snapshotInstancesInProgress = SnapshotManager.ListSnapshotInstanceThatAreInProgress(configConnectionItem);

                if (snapshotInstancesInProgress.Count > 0)
                {
                    btnSave.Enabled = false;
                    btnDelete.Enabled = false;
                    lblInProgressDisabled.Visible = true;
                }
                else
                {
                    lblInProgressDisabled.Visible = false;
                }

                btnCancel.Text = "Close";
            }
            else
            {
                // A new record has nothing to delete yet, so only Save stays usable.
                lblInProgressDisabled.Visible = false;

                btnDelete.Enabled = false;

                btnCancel.Text = "Cancel";
            }
        }

        #endregion
    }

}
