/*
 * Edit page for one data source record, which stores a name, description, type, linked credential,
 * authentication type and connection string. The constructor loads the site's ConfigConnectionItem
 * for all SnapshotManager calls. On the first request WritePage parses the id from the query
 * string, stores it in a hidden field and fills three drop-downs: the stored credentials after a
 * "[None]" entry, two authentication types and two data source types. It then selects the record's
 * values. SavePage turns those selections back into ints and a Guid. Save and Delete redirect to
 * the previous page after their try/catch, and errors pass through ToErrorPage with the DataSource
 * entity type.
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
    public class ConfigDataSourceItem : LayoutsPageBase
    {
        #region "Fields"

        protected ButtonSection btnSection;
        protected HtmlInputHidden hdnSnapshotDataSourceUID;
        protected UserControl ifsSnapshotDataSource;
        protected UserControl ifcName;
        protected InputFormTextBox txtName;
        protected InputFormRequiredFieldValidator vldNameRequired;
        protected UserControl ifcDescription;
        protected InputFormTextBox txtDescription;
        protected UserControl ifcDataSourceType;
        protected DropDownList ddlDataSourceType;
        protected InputFormRequiredFieldValidator vldDataSourceTypeRequired;
        protected UserControl ifcSnapshotCredential;
        protected DropDownList ddlSnapshotCredential;
        protected InputFormRequiredFieldValidator vldSnapshotCredentialRequired;
        protected UserControl ifcCredentialType;
        protected DropDownList ddlCredentialType;
        protected UserControl ifcDataSourceConnectionString;
        protected InputFormTextBox txtDataSourceConnectionString;
        protected InputFormRequiredFieldValidator vldDataSourceConnectionStringRequired;

        protected Button btnSave;
        protected Button btnDelete;
        protected Button btnCancel;
        protected Label lblInProgressDisabled;

        /// <summary>
        /// Loaded in the constructor on every request, before any page event runs.
        /// </summary>
        private ConfigConnectionItem configConnectionItem = null;

        #endregion

        #region Constructors and Validation

        public ConfigDataSourceItem()
        {
            configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            this.PreRender += new EventHandler(Page_PreRender);
            this.Load += new System.EventHandler(Page_Load);
        }

        #endregion

        #region Event Handlers

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Fills the controls only on the first request, so that posted values reach SavePage
            // unchanged.
            if (!IsPostBack)
            {
                btnSection.ShowStandardCancelButton = false;

                WritePage();

            }
        }

        void Page_PreRender(object sender, EventArgs e)
        {
            string previousPage = Navigator.PreviousPageUrl(this);

            // Rebuilt on each request. The previous-page URL is encoded as a JavaScript string
            // literal because it sits inside single quotes.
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
                ToErrorPage(exception, "A error occurred attempting to save a Data Source.");
            }

            // Reached after a successful save. Passing false together with CompleteRequest ends
            // the request without a ThreadAbortException.
            string returnUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(returnUrl, false);

            this.Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The id comes from the hidden field that WritePage set on the first request.
                Guid snapshotDataSourceUID = new Guid(hdnSnapshotDataSourceUID.Value);

                SnapshotManager.DeleteSnapshotDataSource(configConnectionItem, snapshotDataSourceUID);

            }
            catch (Exception exception)
            {
                ToErrorPage(exception, "A error occurred when attempting to delete a Data Source.");
            }

            // The redirect sits outside the try block, after the catch.
            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Prefers the configuration-specific message when it is non-empty. Otherwise it builds
        /// "generic text, newline, Message : exception text". It logs under the DataSource entity
        /// type with the hidden-field id, which is Guid.Empty for a new record, then shows
        /// SharePoint's error page.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            Guid snapshotDataSourceUID = new Guid(hdnSnapshotDataSourceUID.Value);

            string message = SnapshotManager.GetSnapshotConfigurationErrorMessage(configConnectionItem, exception.Message);

            if (string.IsNullOrEmpty(message))
            {
                message = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(configConnectionItem, SnapshotEntityType.DataSource, snapshotDataSourceUID, exception, message);

            SPUtility.TransferToErrorPage(message);
        }

        /// <summary>
        /// A new record gets created and modified stamps set to the current user and local time. An
        /// existing record is loaded and only its modified stamps change. The form values are then
        /// copied over in either case.
        /// </summary>
        private void SavePage()
        {
            Guid snapshotDataSourceUID = new Guid(hdnSnapshotDataSourceUID.Value);

            SnapshotDataSource snapshotDataSource;

            if (snapshotDataSourceUID == Guid.Empty)
            {
                snapshotDataSource = new SnapshotDataSource();

                // In this branch the parsed id is Guid.Empty, so the new object is given
                // Guid.Empty explicitly.
                snapshotDataSource.SnapshotDataSourceUID = snapshotDataSourceUID;
                snapshotDataSource.CreatedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSource.CreatedDateTime = DateTime.Now;

                snapshotDataSource.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSource.ModifiedDateTime = DateTime.Now;
            }
            else
            {
                snapshotDataSource = SnapshotManager.GetSnapshotDataSource(configConnectionItem, snapshotDataSourceUID);

                snapshotDataSource.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSource.ModifiedDateTime = DateTime.Now;
            }


            snapshotDataSource.Name = txtName.Text;
            snapshotDataSource.Description = txtDescription.Text;
            // The drop-down values are the enum members' int values written as strings by
            // WritePage. They are converted back to ints here, with 0 passed as NullToInteger's
            // second argument.
            snapshotDataSource.DataSourceType = Conversion.NullToInteger(ddlDataSourceType.SelectedValue, 0);
            // The "[None]" entry's value is an empty string, and new Guid(string.Empty) throws
            // FormatException. A save made with "[None]" selected therefore ends in
            // btnSave_Click's catch block.
            snapshotDataSource.SnapshotCredentialUID = new Guid(ddlSnapshotCredential.SelectedValue);
            snapshotDataSource.CredentialType = Conversion.NullToInteger(ddlCredentialType.SelectedValue, 0);
            snapshotDataSource.DataSourceConnectionString = txtDataSourceConnectionString.Text;

            SnapshotManager.SaveSnapshotDataSource(configConnectionItem, snapshotDataSource);

        }

        private void WritePage()
        {

            Guid snapshotDataSourceUID = new Guid(Request.QueryString["SnapshotDataSourceUID"]);

            hdnSnapshotDataSourceUID.Value = snapshotDataSourceUID.ToString();

            List<SnapshotCredential> snapshotCredentials = SnapshotManager.ListSnapshotCredentials(configConnectionItem);

            // The list is cleared before the entries are added. "[None]" goes first with an empty
            // value, followed by one entry per credential that uses its Guid string as the value.
            ddlSnapshotCredential.Items.Clear();
            ddlSnapshotCredential.Items.Add(new ListItem("[None]", string.Empty));

            foreach (SnapshotCredential snapshotCredential in snapshotCredentials)
            {
                ddlSnapshotCredential.Items.Add(new ListItem(snapshotCredential.UserName, snapshotCredential.SnapshotCredentialUID.ToString()));
            }

            ddlCredentialType.Items.Clear();
            // Each entry's text comes from ConvertEnum, and its value is the enum member cast to
            // int and written as a string. SavePage parses that value back.
            ddlCredentialType.Items.Add(new ListItem(ConvertEnum.ConvertDataSourceAuthenticationTypeToString(DataSourceAuthenticationType.Windows), ((int)DataSourceAuthenticationType.Windows).ToString()));
            ddlCredentialType.Items.Add(new ListItem(ConvertEnum.ConvertDataSourceAuthenticationTypeToString(DataSourceAuthenticationType.SQL), ((int)DataSourceAuthenticationType.SQL).ToString()));

            ddlDataSourceType.Items.Clear();
            ddlDataSourceType.Items.Add(new ListItem(ConvertEnum.ConvertDataSourceTypeToString(DataSourceType.SQL), ((int)DataSourceType.SQL).ToString()));
            ddlDataSourceType.Items.Add(new ListItem(ConvertEnum.ConvertDataSourceTypeToString(DataSourceType.OleDB), ((int)DataSourceType.OleDB).ToString()));

            SnapshotDataSource snapshotDataSource = null;

            // For an existing record, any snapshot instance in progress disables Save and Delete
            // and shows the notice. The check is not limited to this data source.
            if (snapshotDataSourceUID != Guid.Empty)
            {
                snapshotDataSource = SnapshotManager.GetSnapshotDataSource(configConnectionItem, snapshotDataSourceUID);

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



            }
            else
            {
                // A new record starts from a freshly constructed object and cannot be deleted yet.
                snapshotDataSource = new SnapshotDataSource();

                lblInProgressDisabled.Visible = false;

                btnDelete.Enabled = false;
            }

            txtName.Text = snapshotDataSource.Name;
            txtDescription.Text = snapshotDataSource.Description;

            // ASP.NET throws when SelectedValue names a value that is not among the items. The
            // stored CredentialType and DataSourceType must therefore equal one of the two ints
            // added above.
            ddlCredentialType.SelectedValue = snapshotDataSource.CredentialType.ToString();
            ddlDataSourceType.SelectedValue = snapshotDataSource.DataSourceType.ToString();
            // Both this value and the item values come from Guid.ToString(), so an existing
            // credential's id matches its entry text for text.
            ddlSnapshotCredential.SelectedValue = snapshotDataSource.SnapshotCredentialUID.ToString();
            txtDataSourceConnectionString.Text = snapshotDataSource.DataSourceConnectionString;
        }

        #endregion
    }

}
