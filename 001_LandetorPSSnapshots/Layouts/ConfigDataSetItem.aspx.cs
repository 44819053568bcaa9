/*
 * Edits one snapshot dataset record on a SharePoint layouts page. On the first request WritePage
 * reads the SnapshotDataSetUID query value, fills the data source list and the form, and stores
 * the UID in a hidden field. Later postbacks read that hidden field to save, delete, enable or
 * disable the record. The configuration connection loaded in the constructor is shared by every
 * SnapshotManager call. The save, delete, enable and disable handlers each pass failures to
 * ToErrorPage and then redirect to the previous page. An empty GUID marks a new dataset, which
 * turns off the enable, disable, delete and add-index actions.
 */
namespace Landetor.PS.Snapshots.Layouts
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Protected fields are bound by ID to the controls declared in the page markup.
    /// </summary>
    public class ConfigDataSetItem : LayoutsPageBase
    {
        #region "Controls"

        protected ButtonSection btnSection;
        protected Button btnSave;
        protected Button btnEnable;
        protected Button btnDisable;
        protected Button btnDelete;
        protected Button btnAddIndex;
        protected Button btnCancel;
        protected Label lblInProgressDisabled;
        /// <summary>
        /// Carries the dataset UID across postbacks. WritePage writes it on the first request.
        /// Saving, deleting, enabling, disabling and error handling parse it back with new Guid, so
        /// an empty or malformed value makes that constructor throw.
        /// </summary>
        protected HtmlInputHidden hdnSnapshotDataSetUID;
        protected UserControl ifsSnapshotDataSet;
        protected UserControl ifcName;
        protected InputFormTextBox txtName;
        protected InputFormRequiredFieldValidator vldNameRequired;
        protected UserControl ifcDescription;
        protected InputFormTextBox txtDescription;
        protected UserControl ifcDataSource;
        protected DropDownList ddlDataSource;
        protected InputFormRequiredFieldValidator vldDataSourceRequired;
        protected UserControl ifcSourceQueryString;
        protected InputFormTextBox txtSourceQueryString;
        protected InputFormRequiredFieldValidator vldSourceQueryStringRequired;
        protected UserControl ifcSourceQueryTimeoutMinutes;
        protected InputFormTextBox txtSourceQueryTimeoutMinutes;
        protected InputFormRequiredFieldValidator vldSourceQueryTimeoutMinutes;
        protected InputFormRangeValidator vldSourceQueryTimeoutMinutesTypeCheck;
        protected UserControl ifcTargetTableName;
        protected InputFormTextBox txtTargetTableName;
        protected InputFormRequiredFieldValidator vldTargetTableNameRequired;
        /// <summary>
        /// WritePage hides this box and its container, and SavePage sets EnableBlockInserts to true
        /// whatever the box holds.
        /// </summary>
        protected UserControl ifcEnableBlockInsert;
        protected CheckBox chkEnableBlockInsert;
        protected Repeater rptIndexes;

        #endregion

        #region "Constructors"

        public ConfigDataSetItem()
        {
            // The connection is loaded when the page object is built, so it is ready for first
            // requests and postbacks alike. SPContext.Current must therefore already exist at
            // construction.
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
            // Controls are filled only on the first request. On postback they keep their posted
            // values through view state, and calling WritePage again would overwrite the user's
            // edits before the click handlers read them.
            if (!IsPostBack)
            {
                // Hides the built-in cancel button, because btnCancel gets its own client-side
                // navigation in Page_PreRender.
                this.btnSection.ShowStandardCancelButton = false;
                this.WritePage();
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            // Runs on every request, including postbacks, so the SnapshotDataSetUID query
            // parameter must always be present and hold a valid GUID.
            Guid snapshotDataSetUID = new Guid(Request.QueryString["SnapshotDataSetUID"]);
            string previousPageUrl = Navigator.PreviousPageUrl(this);

            // The previous-page URL is encoded as a JavaScript string literal because it is placed
            // inside single quotes. The trailing return stops the postback script that ASP.NET
            // appends after OnClientClick.
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(previousPageUrl));

            // A new dataset has no stored row to delete or attach indexes to, so both buttons are
            // turned off.
            if (snapshotDataSetUID == Guid.Empty)
            {
                this.btnDelete.Enabled = false;
                this.btnAddIndex.Enabled = false;
            }
            else
            {
                // If the user cancels the confirm dialog, the script returns before the appended
                // postback code runs, so no delete is posted.
                this.btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";
            }

            // This is assigned even for an empty UID. In that case the button was disabled above,
            // so the script never runs.
            this.btnAddIndex.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigNewIndexPath(SPContext.Current.Site, snapshotDataSetUID, Request.RawUrl));
        }

        /// <summary>
        /// Fills one repeater row from a SnapshotIndex. The item template must contain controls
        /// with these IDs; if FindControl returns null, setting a property on it throws
        /// NullReferenceException.
        /// </summary>
        private void rptIndexes_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            string hlkName = "hlkName";
            string yes = "Yes";
            string no = "No";
            // Type is stored as an int, so it is compared with the enum's integer value, and any
            // other value shows as Target Index. FieldNames holds one name per line and is shown
            // comma-separated: for example, "Id" and "Code" on two lines become "Id, Code".
            SnapshotIndex snapshotIndex = (SnapshotIndex)e.Item.DataItem;

            ((HyperLink)e.Item.FindControl(hlkName)).Text = snapshotIndex.Name;
            ((HyperLink)e.Item.FindControl(hlkName)).NavigateUrl = Navigator.ConfigIndexPath(SPContext.Current.Site, snapshotIndex.SnapshotDataSetIndexUID, Request.RawUrl);

            ((Label)e.Item.FindControl("lblEnabled")).Text = snapshotIndex.Enabled ? yes : no;
            ((Label)e.Item.FindControl("lblType")).Text = snapshotIndex.Type == (int)SnapshotIndexType.SourcePrimaryKey ? "Source Primary Key" : "Target Index";
            ((Label)e.Item.FindControl("lblIsUnique")).Text = snapshotIndex.IsUnique ? yes : no;
            ((Label)e.Item.FindControl("lblFieldNames")).Text = snapshotIndex.FieldNames.Replace(System.Environment.NewLine, ", ");
        }

        public void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Any exception from validation, lookup or saving is caught below and passed to
                // ToErrorPage together with this page's generic message.
                this.SavePage();
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "An error occurred attempting to save a Dataset.");
            }

            // Redirecting with endResponse false and then calling CompleteRequest ends the request
            // without the ThreadAbortException that Response.Redirect(url) raises.
            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The UID comes from the hidden field, so the delete targets the record the form
                // was rendered for.
                Guid snapshotDataSetUID = new Guid(this.hdnSnapshotDataSetUID.Value);
                SnapshotManager.DeleteSnapshotDataSet(this.configConnectionItem, snapshotDataSetUID);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred when attempting to delete a Dataset.");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        // Click on Enable button
        public void btnEnable_Click(object sender, EventArgs e)
        {
            try
            {
                // Passing true turns the dataset on and creates its snapshot table if it was off.
                this.SetEnabledState(true);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "An error occurerd trying to enable this DataSet");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        // Click on Disable button
        public void btnDisable_Click(object sender, EventArgs e)
        {
            try
            {
                // Passing false turns the dataset off and drops its snapshot table if it was on.
                this.SetEnabledState(false);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "An error occurerd trying to disable this DataSet");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Loads the stored dataset, saves the new Enabled flag, and then acts on the table only
        /// when the flag really changes. For example, false to true saves and then calls
        /// CreateSnapshotTable; true to false saves and then calls DeleteSnapshotTable; an
        /// unchanged value only saves.
        /// </summary>
        private void SetEnabledState(bool enabled)
        {
            Guid snapshotDataSetUID = new Guid(this.hdnSnapshotDataSetUID.Value);
            SnapshotDataSet snapshotDataSet = SnapshotManager.GetSnapshotDataSet(this.configConnectionItem, snapshotDataSetUID);
            bool enabledStateOriginal = snapshotDataSet.Enabled;

            snapshotDataSet.Enabled = enabled;
            // The flag is saved before the table work. If creating or dropping the table throws,
            // the stored flag already shows the new state.
            SnapshotManager.SaveSnapshotDataSet(this.configConnectionItem, snapshotDataSet);

            if (enabled && !enabledStateOriginal)
            {
                SnapshotManager.CreateSnapshotTable(this.configConnectionItem, snapshotDataSet.SnapshotDataSetUID);
            }

            if (!enabled & enabledStateOriginal)
            {
                SnapshotManager.DeleteSnapshotTable(this.configConnectionItem, snapshotDataSet.SnapshotDataSetUID);
            }
        }

        #endregion

        #region "Support Routines"

        /// <summary>
        /// Asks SnapshotManager for a configuration-specific message for the exception text. If
        /// none comes back, it uses the generic message plus the raw exception message. The result
        /// is logged against the dataset UID and then shown on the SharePoint error page.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            Guid snapshotDataSetUID = new Guid(this.hdnSnapshotDataSetUID.Value);
            string message = SnapshotManager.GetSnapshotConfigurationErrorMessage(this.configConnectionItem, exception.Message);

            if (string.IsNullOrEmpty(message))
            {
                // For example, a generic message "X" and an exception message "Y" give "X", a
                // newline, then "Message : Y".
                message = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(this.configConnectionItem, SnapshotEntityType.DataSet, snapshotDataSetUID, exception, message);
            SPUtility.TransferToErrorPage(message);
        }

        /// <summary>
        /// Builds a new dataset when the hidden UID is empty, or loads the stored one otherwise. It
        /// then copies every form field over it and saves it. The asterisk check throws before
        /// anything is read or written.
        /// </summary>
        public void SavePage()
        {
            // Wildcards may result in fields being added to the source data,
            // which breaks Snapshot processing, so they are disallowed.
            if (this.txtSourceQueryString.Text.Contains("*"))
            {
                throw new ApplicationException(string.Format(
                    "The use of wildcards has been disabled for Snapshot query strings.{0}This is because Snapshot processing can too easily be broken by the addition of new fields to source data.",
                    Environment.NewLine));
            }
           

            Guid snapshotDataSetUID = new Guid(this.hdnSnapshotDataSetUID.Value);    
            SnapshotDataSet snapshotDataSet;

            if (snapshotDataSetUID == Guid.Empty)
            {
                snapshotDataSet = new SnapshotDataSet();
                // A new dataset belongs to the template named in the query string, so
                // SnapshotTemplateUID must be present and valid when creating.
                snapshotDataSet.SnapshotTemplateUID = new Guid(Request.QueryString["SnapshotTemplateUID"]);
                snapshotDataSet.CreatedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSet.CreatedDateTime = DateTime.Now;
                snapshotDataSet.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSet.ModifiedDateTime = DateTime.Now;
                // New datasets always start disabled. Enabling happens later through
                // SetEnabledState, which also creates the snapshot table.
                snapshotDataSet.Enabled = false;
            }
            else
            {
                snapshotDataSet = SnapshotManager.GetSnapshotDataSet(this.configConnectionItem, snapshotDataSetUID);
                snapshotDataSet.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotDataSet.ModifiedDateTime = DateTime.Now;
            }

            snapshotDataSet.Name = this.txtName.Text;
            snapshotDataSet.Description = this.txtDescription.Text;
            // The [None] option has an empty value, which the Guid constructor rejects, so a real
            // data source must be selected to save.
            snapshotDataSet.SnapshotDataSourceUID = new Guid(this.ddlDataSource.SelectedValue);
            // WritePage HTML-encodes the query into the text box, so it is decoded here before
            // storing. For example, "a &lt; b" is saved as "a < b".
            snapshotDataSet.SourceQueryString = HttpUtility.HtmlDecode(this.txtSourceQueryString.Text);
            // The 3 passed as the default matches the timeout WritePage shows for a new dataset.
            snapshotDataSet.SourceQueryTimeoutMinutes = Conversion.NullToInteger(this.txtSourceQueryTimeoutMinutes.Text, 3);
            snapshotDataSet.TargetTableName = this.txtTargetTableName.Text;
            snapshotDataSet.EnableBlockInserts = true;

            SnapshotManager.SaveSnapshotDataSet(this.configConnectionItem, snapshotDataSet);
        }

        /// <summary>
        /// Fills the form for the UID in the query string. It copies the UID into the hidden field,
        /// lists the data sources, and loads the dataset and its indexes or a blank default. It
        /// then sets field values and locks controls according to the dataset's Enabled flag and
        /// any in-progress snapshot.
        /// </summary>
        private void WritePage()
        {
            Guid snapshotDataSetUID = new Guid(Request.QueryString["SnapshotDataSetUID"]);

            // Stored so that postbacks act on this UID without reading the query string.
            this.hdnSnapshotDataSetUID.Value = snapshotDataSetUID.ToString();

            // List Datasources
            {
                List<SnapshotDataSource> snapshotDataSourceList = SnapshotManager.ListSnapshotDataSource(this.configConnectionItem);
                this.ddlDataSource.Items.Clear();
                // The placeholder's empty value is what the required-field validator and
                // SavePage's Guid parse reject.
                this.ddlDataSource.Items.Add(new ListItem("[None]", string.Empty));

                foreach (SnapshotDataSource ds in snapshotDataSourceList)
                {
                    this.ddlDataSource.Items.Add(new ListItem(ds.Name, ds.SnapshotDataSourceUID.ToString()));
                }
            }

            // Dataset
            SnapshotDataSet snapshotDataSet = null;
            List<SnapshotIndex> snapshotIndexList = null;

            if (snapshotDataSetUID != Guid.Empty)
            {
                snapshotDataSet = SnapshotManager.GetSnapshotDataSet(this.configConnectionItem, snapshotDataSetUID);
                snapshotIndexList = SnapshotManager.ListSnapshotIndexes(this.configConnectionItem, snapshotDataSetUID);

                // An enabled dataset is read-only. Only Disable is offered, and Save is off until
                // the dataset is disabled.
                this.btnEnable.Enabled = !snapshotDataSet.Enabled;
                this.btnDisable.Enabled = snapshotDataSet.Enabled;
                this.btnSave.Enabled = !snapshotDataSet.Enabled;

                {
                    // The call takes no dataset UID, so any snapshot in progress on this
                    // connection locks saving, deleting and adding indexes here.
                    List<SnapshotInstance> snapshotInstanceList = SnapshotManager.ListSnapshotInstanceThatAreInProgress(this.configConnectionItem);

                    if (snapshotInstanceList.Count > 0)
                    {
                        this.btnSave.Enabled = false;
                        this.btnDelete.Enabled = false;
                        this.btnAddIndex.Enabled = false;
                        this.lblInProgressDisabled.Visible = true;
                    }
                    else
                    {
                        this.lblInProgressDisabled.Visible = false;
                    }
                }
            }
            else
            {
                // Defaults for a new dataset are disabled, a timeout of 3 minutes, and an empty
                // index list so the repeater renders no rows.
                snapshotDataSet = new SnapshotDataSet();
                snapshotDataSet.SnapshotTemplateUID = new Guid(Request.QueryString["SnapshotTemplateUID"]);
                snapshotDataSet.Enabled = false;
                snapshotDataSet.SourceQueryTimeoutMinutes = 3;
                snapshotIndexList = new List<SnapshotIndex>();

                this.btnEnable.Enabled = false;
                this.btnDisable.Enabled = false;
                this.lblInProgressDisabled.Visible = false;
            }

            this.txtName.Text = snapshotDataSet.Name;
            this.txtDescription.Text = snapshotDataSet.Description;

            // Set DDL SelectedValue.
            Landetor.PS.Snapshots.WPUtility.SetDropDownSelectedValue(this.ddlDataSource, snapshotDataSet.SnapshotDataSourceUID.ToString());

            // Encoded for display; SavePage reverses this with HtmlDecode, so the stored query
            // round-trips unchanged.
            this.txtSourceQueryString.Text = HttpUtility.HtmlEncode(snapshotDataSet.SourceQueryString);
            this.txtSourceQueryTimeoutMinutes.Text = snapshotDataSet.SourceQueryTimeoutMinutes.ToString();
            this.txtTargetTableName.Text = snapshotDataSet.TargetTableName;

            this.chkEnableBlockInsert.Checked = snapshotDataSet.EnableBlockInserts;
            // The handler is attached just before DataBind. WritePage runs only on the first
            // request, so rows are bound once and rebuilt from view state on postback.
            this.rptIndexes.ItemDataBound += new RepeaterItemEventHandler(this.rptIndexes_ItemDataBound);
            this.rptIndexes.DataSource = snapshotIndexList;
            this.rptIndexes.DataBind();

            // Every editable field follows the Enabled flag, so an enabled dataset is shown
            // read-only.
            this.txtName.Enabled = !snapshotDataSet.Enabled;
            this.txtDescription.Enabled = !snapshotDataSet.Enabled;
            this.ddlDataSource.Enabled = !snapshotDataSet.Enabled;
            this.txtSourceQueryString.Enabled = !snapshotDataSet.Enabled;
            this.txtSourceQueryTimeoutMinutes.Enabled = !snapshotDataSet.Enabled;
            this.txtTargetTableName.Enabled = !snapshotDataSet.Enabled;
            this.chkEnableBlockInsert.Visible = false;
            this.ifcEnableBlockInsert.Visible = false;
            // Keeps any earlier disabling, such as from an in-progress snapshot, and also turns
            // Delete off for an enabled dataset.
            this.btnDelete.Enabled = this.btnDelete.Enabled && !snapshotDataSet.Enabled;
            // An enabled dataset cannot be edited, so the button reads Close instead of Cancel.
            this.btnCancel.Text = snapshotDataSet.Enabled ? "Close" : "Cancel";
        }

        #endregion
    } 
}
