/*
 * Edits one snapshot template, chosen by the SnapshotTemplateUID query value, where Guid.Empty
 * stands for a new template. The first request stores that UID in a hidden field, fills the
 * dropdowns from SnapshotManager, loads or defaults the template, binds its data sets and sets
 * which buttons and inputs are usable. Postback handlers read the UID back from the hidden field.
 * They save, delete, enable or disable the template through SnapshotManager, send failures to
 * ToErrorPage and otherwise redirect to the previous page. Every SnapshotManager call shares the
 * connection item loaded in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Landetor.PS.Snapshots.Licensing;

namespace Landetor.PS.Snapshots.Layouts
{

	public class ConfigTemplateItem : Microsoft.SharePoint.WebControls.LayoutsPageBase
	{

        protected ButtonSection btnSection;
        protected Button btnSave;
        protected Button btnEnable;
        protected Button btnDisable;
        protected Button btnDelete;
        protected Button btnAddDataSet;
        protected Button btnCancel;
        protected Label lblInProgressDisabled;
		protected HtmlInputHidden hdnSnapshotTemplateUID;
		protected UserControl ifsSnapshotTemplate;
		protected UserControl ifcName;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtName;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldNameRequired;
		protected UserControl ifcDescription;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtDescription;
		protected UserControl ifcStorageDatabase;
		protected DropDownList ddlSnapshotStorage;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldSnapshotStorageRequired;
		protected UserControl ifcSnapshotSchedule;
		protected DropDownList ddlSnapshotSchedule;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldSnapshotScheduleRequired;
		protected UserControl ifcNumberOfSnapshotsToKeep;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtNumberOfSnapshotsToKeep;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldNumberOfSnapshotsToKeepRequired;
        protected Microsoft.SharePoint.WebControls.InputFormRangeValidator vldNumberOfSnapshotsToKeepTypeCheck;
		protected UserControl ifcRemoveOldSnapshotsBeforeProcessing;
		protected DropDownList ddlRemoveOldSnapshotsBeforeProcessing;
		protected UserControl ifcInstancesToScheduleIntoTheFuture;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtInstancesToScheduleIntoTheFuture;
        protected Microsoft.SharePoint.WebControls.InputFormRequiredFieldValidator vldInstancesToScheduleIntoTheFutureRequired;
        protected Microsoft.SharePoint.WebControls.InputFormRangeValidator vldInstancesToScheduleIntoTheFutureTypeCheck;
		protected UserControl ifcAllowPartialUpdates;
		protected CheckBox chkAllowPartialUpdates;
		protected UserControl ifcAllowReRunAndOverWriteLastSnapshot;
		protected CheckBox chkAllowReRunAndOverWriteLastSnapshot;
		protected UserControl ifcAllowrenamingInstance;
		protected CheckBox chkAllowRenamingInstances;
		protected UserControl ifcAllowReschedulingInstance;
		protected CheckBox chkAllowReschedulingInstance;
		protected UserControl ifcInstanceDeletionType;
		protected DropDownList ddlInstanceDeletionType;
        protected Repeater rptDatasets;

        /// <summary>
        /// Passed to every SnapshotManager call on this page, including the ones in the row handler
        /// and ToErrorPage.
        /// </summary>
        private ConfigConnectionItem configConnectionItem = null;

        public ConfigTemplateItem()
		{
            // Loading in the constructor makes the connection available on every request,
            // postbacks included, before any event handler runs.
            this.configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);

            this.PreRender += new EventHandler(this.Page_PreRender);
            this.Load += new EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!this.IsPostBack)
			{
				this.btnSection.ShowStandardCancelButton = false;

				this.WritePage();
			}
		}

		private void Page_PreRender(object sender, EventArgs e)
		{
			// The query value is parsed on every request, so the URL must carry
			// SnapshotTemplateUID even on postbacks; new Guid throws on a missing or malformed
			// value.
			Guid snapshotTemplateUID = new Guid(this.Request.QueryString["SnapshotTemplateUID"]);

			// The previous page URL is encoded as a JavaScript string literal because it is placed
			// inside a quoted click script.
			this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(Navigator.PreviousPageUrl(this)));

			// An empty UID means the template is not saved yet, so the actions that need a stored
			// template are switched off while Save stays available.
			if (snapshotTemplateUID == Guid.Empty)
			{
				this.btnDelete.Enabled = false;
				this.btnAddDataSet.Enabled = false;
				this.btnEnable.Enabled = false;
				this.btnDisable.Enabled = false;
			}
			else
			{
                // Delete asks for confirmation in the browser before the postback that runs
                // btnDelete_Click.
                this.btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";
                // Add data set opens the new data set page for this template and passes the raw
                // URL so that page can return here.
                this.btnAddDataSet.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigNewDataSetPath(SPContext.Current.Site, snapshotTemplateUID, this.Request.RawUrl));
			}
		}

		/// <summary>
		/// Runs once per data set row and looks up that row's data source, so each row costs one
		/// extra SnapshotManager call. The control IDs used here must match the repeater's item
		/// template.
		/// </summary>
		private void rptDatasets_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
            SnapshotDataSet snapshotDataSet = (SnapshotDataSet)e.Item.DataItem;
			SnapshotDataSource snapshotDataSource = SnapshotManager.GetSnapshotDataSource(this.configConnectionItem, snapshotDataSet.SnapshotDataSourceUID);

			string controlID = "hlkName";
			((HyperLink)e.Item.FindControl(controlID)).Text = snapshotDataSet.Name;
			((HyperLink)e.Item.FindControl(controlID)).NavigateUrl = Navigator.ConfigDataSetPath(SPContext.Current.Site, snapshotDataSet.SnapshotDataSetUID, this.Request.RawUrl);
			((Label)e.Item.FindControl("lblEnabled")).Text = snapshotDataSet.Enabled ? "Yes" : "No";
			((Label)e.Item.FindControl("lblDescription")).Text = snapshotDataSet.Description;
			((Label)e.Item.FindControl("lblDataSource")).Text = snapshotDataSource.Name;
			((Label)e.Item.FindControl("lblTargetTableName")).Text = snapshotDataSet.TargetTableName;
		}

		public void btnSave_Click(object sender, EventArgs e)
		{
            try
            {
                this.SavePage();
            }
            catch (Exception ex)
            {
                // On failure ToErrorPage logs the error against this template and transfers to the
                // error page with the most specific message available.
                this.ToErrorPage(ex, "A error occurred attempting to save a Template.");
            }

            // Passing false plus CompleteRequest ends the request without a thread abort; the
            // target is the page that opened this one.
            this.Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
		}

		public void btnDelete_Click(object sender, EventArgs e)
		{
            try
            {
                // The UID comes from the hidden field written by WritePage, not from the query
                // string.
                Guid snapshotTemplateUID = new Guid(this.hdnSnapshotTemplateUID.Value);
                SnapshotManager.DeleteSnapshotTemplate(this.configConnectionItem, snapshotTemplateUID);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred when attempting to delete a Template.");
            }

            this.Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
		}

        public void btnEnable_Click(object sender, EventArgs e)
        {
            try
            {
                this.SetEnabledState(true);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred when attempting to enable the Template.");
            }

            this.Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDisable_Click(object sender, EventArgs e)
        {
            try
            {
                this.SetEnabledState(false);
            }
            catch (Exception ex)
            {
                this.ToErrorPage(ex, "A error occurred when attempting to disable the Template.");
            }

            this.Response.Redirect(Navigator.PreviousPageUrl(this), false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// The whole template is loaded, one field is changed and the template is saved back, so
        /// every other stored value is kept.
        /// </summary>
        private void SetEnabledState(bool enabled)
        {
            Guid snapshotTemplateUID = new Guid(this.hdnSnapshotTemplateUID.Value);
            SnapshotTemplate snapshotTemplate = SnapshotManager.GetSnapshotTemplate(this.configConnectionItem, snapshotTemplateUID);
            snapshotTemplate.Enabled = enabled;

            SnapshotManager.SaveSnapshotTemplate(this.configConnectionItem, snapshotTemplate);
        }

        /// <summary>
        /// For a new template the hidden field holds Guid.Empty, so the error is logged against
        /// that UID.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            Guid snapshotTemplateUID = new Guid(this.hdnSnapshotTemplateUID.Value);

            // SnapshotManager may map the raw exception text to a configuration message; a null or
            // empty result falls back to the generic text. For example, "A error occurred
            // attempting to save a Template." with exception message "Timeout" gives that
            // sentence, a line break, then "Message : Timeout".
            string message = SnapshotManager.GetSnapshotConfigurationErrorMessage(this.configConnectionItem, exception.Message);
            if (string.IsNullOrEmpty(message))
                message = string.Format("{0}{1}Message : {2}", genericErrorMessage, System.Environment.NewLine, exception.Message);

            // The error is written through the same connection item before the transfer to the
            // error page.
            SnapshotManager.WriteSnapshotError(this.configConnectionItem, SnapshotEntityType.Template, snapshotTemplateUID, exception, message);
            SPUtility.TransferToErrorPage(message);
        }

		private void SavePage()
		{
			Guid snapshotTemplateUID = new Guid(this.hdnSnapshotTemplateUID.Value);

            SnapshotTemplate snapshotTemplate;
			// Guid.Empty marks a new template. It gets the current thread principal's name as
			// creator and modifier and the current local time for both dates. It starts disabled,
			// so it must be enabled separately, and its UID is still Guid.Empty when it is passed
			// to SaveSnapshotTemplate.
			if (snapshotTemplateUID == Guid.Empty)
			{
                snapshotTemplate = new SnapshotTemplate();
                snapshotTemplate.SnapshotTemplateUID = snapshotTemplateUID;
                snapshotTemplate.CreatedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotTemplate.CreatedDateTime = System.DateTime.Now;
                snapshotTemplate.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotTemplate.ModifiedDateTime = System.DateTime.Now;

                snapshotTemplate.Enabled = false;
			}
			else
			{
                // An existing template is reloaded so that fields this form does not edit keep
                // their stored values; apart from the form fields, only the modifier name and time
                // change.
                snapshotTemplate = SnapshotManager.GetSnapshotTemplate(this.configConnectionItem, snapshotTemplateUID);
                snapshotTemplate.ModifiedByUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                snapshotTemplate.ModifiedDateTime = System.DateTime.Now;
			}

            snapshotTemplate.Name = this.txtName.Text;
            snapshotTemplate.Description = this.txtDescription.Text;
            // The "[None]" entries have an empty value, and new Guid throws a FormatException on
            // it; that exception reaches btnSave_Click's handler.
            snapshotTemplate.SnapshotStorageUID = new Guid(this.ddlSnapshotStorage.SelectedValue);
            snapshotTemplate.SnapshotScheduleUID = new Guid(this.ddlSnapshotSchedule.SelectedValue);
            snapshotTemplate.NumberOfSnapshotsToKeep = Conversion.NullToInteger(this.txtNumberOfSnapshotsToKeep.Text, 0);
            // The dropdown posts "before" or "after"; only "before" sets the flag.
            snapshotTemplate.RemoveOldSnapshotsBeforeProcessing = this.ddlRemoveOldSnapshotsBeforeProcessing.SelectedValue == "before";
            snapshotTemplate.AllowReschedulingInstance = this.chkAllowReschedulingInstance.Checked;
            snapshotTemplate.AllowRenamingInstance = this.chkAllowRenamingInstances.Checked;
            // The 3 here matches the default WritePage shows for a new template.
            snapshotTemplate.InstancesToScheduleIntoTheFuture = Conversion.NullToInteger(this.txtInstancesToScheduleIntoTheFuture.Text, 3);
            // These two options are always saved as false, whatever their hidden checkboxes hold.
            snapshotTemplate.AllowPartialUpdates = false;
            snapshotTemplate.AllowReRunAndOverWriteLastSnapshot = false;
            // The dropdown values are the integer values of InstanceDeletionType, as written by
            // WritePage.
            snapshotTemplate.InstanceDeletionType = Conversion.NullToInteger(this.ddlInstanceDeletionType.SelectedValue, 0);

            SnapshotManager.SaveSnapshotTemplate(this.configConnectionItem, snapshotTemplate);
		}

		private void WritePage()
		{
			Guid snapshotTemplateUID = new Guid(this.Request.QueryString["SnapshotTemplateUID"]);
			// Storing the UID here lets the postback handlers and ToErrorPage read it without
			// going back to the query string.
			this.hdnSnapshotTemplateUID.Value = snapshotTemplateUID.ToString();

            var snapshotStorageCollection = SnapshotManager.ListSnapshotStorage(this.configConnectionItem);
			this.ddlSnapshotStorage.Items.Clear();
			// "[None]" carries an empty value and is listed first, ahead of the stored entries,
			// each keyed by its UID string.
			this.ddlSnapshotStorage.Items.Add(new ListItem("[None]", string.Empty));
            foreach (SnapshotStorage snapshotStorage in snapshotStorageCollection)
			{
				this.ddlSnapshotStorage.Items.Add(new ListItem(snapshotStorage.Name, snapshotStorage.SnapshotStorageUID.ToString()));
			}

            var snapshotScheduleCollection = SnapshotManager.ListSnapshotSchedule(this.configConnectionItem);
			this.ddlSnapshotSchedule.Items.Clear();
			this.ddlSnapshotSchedule.Items.Add(new ListItem("[None]", string.Empty));
            foreach (SnapshotSchedule snapshotSchedule in snapshotScheduleCollection)
			{
				this.ddlSnapshotSchedule.Items.Add(new ListItem(snapshotSchedule.Name, snapshotSchedule.SnapshotScheduleUID.ToString()));
			}

			// Each value is the enum's integer as text, which SavePage parses back and which
			// InstanceDeletionType.ToString() below is matched against.
			this.ddlInstanceDeletionType.Items.Clear();
			this.ddlInstanceDeletionType.Items.Add(new ListItem(ConvertEnum.ConvertInstanceDeletionTypeToString(InstanceDeletionType.None), ((int)InstanceDeletionType.None).ToString()));
			this.ddlInstanceDeletionType.Items.Add(new ListItem(ConvertEnum.ConvertInstanceDeletionTypeToString(InstanceDeletionType.Any), ((int)InstanceDeletionType.Any).ToString()));

			this.ddlRemoveOldSnapshotsBeforeProcessing.Items.Clear();
			this.ddlRemoveOldSnapshotsBeforeProcessing.Items.Add(new ListItem("Before", "before"));
			this.ddlRemoveOldSnapshotsBeforeProcessing.Items.Add(new ListItem("After", "after"));

            SnapshotTemplate snapshotTemplate = null;

			if (snapshotTemplateUID != Guid.Empty)
			{
                snapshotTemplate = SnapshotManager.GetSnapshotTemplate(this.configConnectionItem, snapshotTemplateUID);

                // An enabled template is read-only here, with only Disable offered; a disabled one
                // can be saved, enabled or deleted.
                this.btnSave.Enabled = !snapshotTemplate.Enabled;
                this.btnEnable.Enabled = !snapshotTemplate.Enabled;
                this.btnDisable.Enabled = snapshotTemplate.Enabled;
                this.btnDelete.Enabled = !snapshotTemplate.Enabled;
			}
			else
			{
                // A new template is shown disabled with 3 instances to schedule. When exactly one
                // storage exists it is preselected; with zero or several, the user picks.
                snapshotTemplate = new SnapshotTemplate();
                snapshotTemplate.Enabled = false;
                snapshotTemplate.InstancesToScheduleIntoTheFuture = 3;

				if (snapshotStorageCollection.Count == 1)
                    snapshotTemplate.SnapshotStorageUID = snapshotStorageCollection[0].SnapshotStorageUID;
			}

            this.txtName.Text = snapshotTemplate.Name;
            this.txtDescription.Text = snapshotTemplate.Description;
			this.ddlSnapshotStorage.SelectedValue = snapshotTemplate.SnapshotStorageUID.ToString();
			this.ddlSnapshotSchedule.SelectedValue = snapshotTemplate.SnapshotScheduleUID.ToString();
			this.txtNumberOfSnapshotsToKeep.Text = snapshotTemplate.NumberOfSnapshotsToKeep.ToString();
			this.ddlRemoveOldSnapshotsBeforeProcessing.SelectedValue = snapshotTemplate.RemoveOldSnapshotsBeforeProcessing ? "before" : "after";
			this.chkAllowRenamingInstances.Checked = snapshotTemplate.AllowRenamingInstance;
            this.chkAllowReschedulingInstance.Checked = snapshotTemplate.AllowReschedulingInstance;
            this.txtInstancesToScheduleIntoTheFuture.Text = snapshotTemplate.InstancesToScheduleIntoTheFuture.ToString();
            // Both the checkboxes and their form-control wrappers are hidden, in line with
            // SavePage always storing false for these options.
            this.chkAllowPartialUpdates.Visible = false;
            this.ifcAllowPartialUpdates.Visible = false;
            this.chkAllowReRunAndOverWriteLastSnapshot.Visible = false;
            this.ifcAllowReRunAndOverWriteLastSnapshot.Visible = false;
			this.ddlInstanceDeletionType.SelectedValue = snapshotTemplate.InstanceDeletionType.ToString();

            List<SnapshotDataSet> snapshotDataSetCollection = null;

			if (snapshotTemplateUID != Guid.Empty)
			{
                snapshotDataSetCollection = SnapshotManager.ListSnapshotTemplateDataSets(this.configConnectionItem, snapshotTemplateUID);

                // This check covers every in-progress instance on the connection, not only this
                // template's, and any one of them locks save, delete and add data set and shows
                // the notice. Because it runs after the Enabled-based settings, it can only switch
                // buttons off.
                List<SnapshotInstance> snapshotInstanceCollection = SnapshotManager.ListSnapshotInstanceThatAreInProgress(this.configConnectionItem);
                if (snapshotInstanceCollection.Count > 0)
				{
					this.btnSave.Enabled = false;
					this.btnDelete.Enabled = false;
					this.btnAddDataSet.Enabled = false;
                    this.lblInProgressDisabled.Visible = true;
				}
				else
				{
                    this.lblInProgressDisabled.Visible = false;
				}

                this.btnCancel.Text = "Close";
			}
			else
			{
                // A new template has no data sets, so an empty list is bound and the repeater
                // renders no rows.
                snapshotDataSetCollection = new System.Collections.Generic.List<SnapshotDataSet>();
                this.lblInProgressDisabled.Visible = false;
				this.btnCancel.Text = "Cancel";
			}

            // The row handler is attached just before DataBind; WritePage runs only on the first
            // request, so it is attached once.
            this.rptDatasets.ItemDataBound += new RepeaterItemEventHandler(this.rptDatasets_ItemDataBound);
            this.rptDatasets.DataSource = snapshotDataSetCollection;
            this.rptDatasets.DataBind();

            // Every editing input follows the template's Enabled flag, so an enabled template's
            // settings can't be changed until it is disabled.
            this.txtName.Enabled = !snapshotTemplate.Enabled;
            this.txtDescription.Enabled = !snapshotTemplate.Enabled;
            this.ddlSnapshotStorage.Enabled = !snapshotTemplate.Enabled;
            this.ddlSnapshotSchedule.Enabled = !snapshotTemplate.Enabled;
            this.txtNumberOfSnapshotsToKeep.Enabled = !snapshotTemplate.Enabled;
            this.ddlRemoveOldSnapshotsBeforeProcessing.Enabled = !snapshotTemplate.Enabled;
            this.chkAllowRenamingInstances.Enabled = !snapshotTemplate.Enabled;
            this.chkAllowReschedulingInstance.Enabled = !snapshotTemplate.Enabled;
            this.txtInstancesToScheduleIntoTheFuture.Enabled = !snapshotTemplate.Enabled;
            this.chkAllowPartialUpdates.Enabled = !snapshotTemplate.Enabled;
            this.chkAllowReRunAndOverWriteLastSnapshot.Enabled = !snapshotTemplate.Enabled;
            this.ddlInstanceDeletionType.Enabled = !snapshotTemplate.Enabled;
		}
	}
}
