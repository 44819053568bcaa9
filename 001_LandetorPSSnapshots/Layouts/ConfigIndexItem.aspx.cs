/*
 * Edits one snapshot index record on a SharePoint layouts page. On the first request it reads
 * SnapshotIndexUID from the query string, keeps it in a hidden field, and fills the form either
 * from SnapshotManager or with defaults for a new index. On postback, the Save, Enable, Disable
 * and Delete handlers read that hidden GUID back, act through SnapshotManager with the connection
 * loaded in the constructor, and then redirect to Navigator.PreviousPageUrl. Enabling or disabling
 * also creates or drops the physical table index when the owning dataset is enabled, and rolls the
 * flag back if creation fails. Failures go through ToErrorPage, which logs them against the index
 * and transfers to the SharePoint error page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Landetor.PS.Snapshots;
using Microsoft.SharePoint;

namespace Landetor.PS.Snapshots.Layouts
{
    public class ConfigIndexItem : LayoutsPageBase
    {
        #region UI Elements
        protected ButtonSection btnSection;
        protected Button btnSave;
        protected Button btnEnable;
        protected Button btnDisable;
        protected Button btnDelete;
        protected Button btnCancel;
        protected System.Web.UI.WebControls.Label lblInProgressDisabled;
        protected HtmlInputHidden hdnSnapshotIndexUID;
        protected UserControl ifsSnapshotIndex;
        protected UserControl ifcName;
        protected InputFormTextBox txtName;
        protected InputFormRequiredFieldValidator vldNameRequired;
        protected UserControl ifcType;
        protected DropDownList ddlType;
        protected UserControl ifcIsUnique;
        protected CheckBox chkIsUnique;
        protected UserControl ifcFieldNames;
        protected InputFormTextBox txtFieldNames;
        protected InputFormRequiredFieldValidator vldFieldNamesRequired;      
        protected UserControl ifcViolationErrorMessage;
        protected InputFormTextBox txtViolationErrormessage;
        protected InputFormRequiredFieldValidator vldViolationErrormessageRequired;
        #endregion

        /// <summary>
        /// Connection to the snapshot store, shared by every SnapshotManager call on this page; it
        /// is loaded once per request.
        /// </summary>
        private ConfigConnectionItem configConnectionItem = null;

        public ConfigIndexItem()
        {
            // Loading in the constructor makes the connection ready before Page_Load and before
            // any button click handler runs on a postback.
            configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);

            PreRender += new EventHandler(Page_PreRender);
            Load += new System.EventHandler(Page_Load);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The form is filled only on the first request. On postbacks the controls keep the
            // user's input through view state, and refilling them here would overwrite the edits
            // before SavePage reads them.
            if (!this.IsPostBack)
            {
                // The page supplies its own btnCancel, so the section's built-in cancel button is
                // hidden.
                btnSection.ShowStandardCancelButton = false;
                WritePage();            
            }
        }

        private void Page_PreRender(object sender, System.EventArgs e)
        {
            string previousPageUrl = Navigator.PreviousPageUrl(this);

            // Cancel navigates in the browser without a postback. The previous URL is encoded as a
            // script string literal so that quotes or backslashes in it cannot break the inline
            // JavaScript.
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(previousPageUrl));
            // Adds a browser confirmation prompt to the Delete button.
            btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";
        }

        /// <summary>
        /// Saves and then returns to the previous page. Passing false to Redirect avoids aborting
        /// the thread, and CompleteRequest then skips the rest of the ASP.NET pipeline for this
        /// request.
        /// </summary>
        public void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                SavePage();
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "A error occurred attempting to save an Index.");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Turns the index on through SetEnabledState, which may also build its table index. Any
        /// failure is reported through ToErrorPage.
        /// </summary>
        public void btnEnable_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetEnabledState(true);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when trying to enable an Index");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Turns the index off through SetEnabledState, which drops its table index when the
        /// dataset is enabled.
        /// </summary>
        public void btnDisable_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetEnabledState(false);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when trying to disable an Index");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The GUID is the one WritePage stored in the hidden field, so the delete acts on
                // the index the form was opened for.
                Guid snapshotIndexUID = new Guid(hdnSnapshotIndexUID.Value);
                SnapshotManager.DeleteSnapshotIndex(configConnectionItem, snapshotIndexUID);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when attempting to delete an Index.");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Builds the message shown to the user. SnapshotManager may map the raw exception text to
        /// a configuration-specific message. When it returns null or empty, the generic text and
        /// the raw message are joined on two lines, for example "An error occurred when attempting
        /// to delete an Index." followed by "Message : " and the exception text.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            // For a new index the hidden field holds the empty GUID, so the error is recorded
            // against Guid.Empty.
            Guid snapshotIndexUID = new Guid(hdnSnapshotIndexUID.Value);

            string exceptionMessage = SnapshotManager.GetSnapshotConfigurationErrorMessage(configConnectionItem, exception.Message);

            if (string.IsNullOrEmpty(exceptionMessage))
            {
                exceptionMessage = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(configConnectionItem, SnapshotEntityType.Index, snapshotIndexUID, exception, exceptionMessage);

            SPUtility.TransferToErrorPage(exceptionMessage);
        }

        /// <summary>
        /// Persists the Enabled flag first, then brings the target table index in line, but only
        /// when the owning dataset is enabled. When the dataset is disabled, only the flag changes.
        /// Going from off to on creates the table index, going from on to off deletes it, and
        /// setting the same value again touches no table index.
        /// </summary>
        private void SetEnabledState(bool enabled)
        {
            Guid snapshotIndexUID = new Guid(hdnSnapshotIndexUID.Value);

            //Update Index Settings
            SnapshotIndex snapshotIndex = SnapshotManager.GetSnapshotIndex(configConnectionItem, snapshotIndexUID);

            // The stored value before the change decides whether a table index must be created,
            // dropped or left alone.
            bool previousEnabledValue = snapshotIndex.Enabled;

            snapshotIndex.Enabled = enabled;
            SnapshotManager.SaveSnapshotIndex(configConnectionItem, snapshotIndex);

            //Update Target Table Index
            SnapshotDataSet snapshotDataSet = SnapshotManager.GetSnapshotDataSet(configConnectionItem, snapshotIndex.SnapshotDataSetUID);

            if (snapshotDataSet.Enabled)
            {
                if (enabled && !previousEnabledValue)
                {
                    //Only add the index if it was off and is now on; if it cannot be added, it stays off
                    try
                    {
                        SnapshotManager.CreateSnapshotTableIndex(configConnectionItem, snapshotIndex.SnapshotDataSetIndexUID);
                    }
                    catch
                    {
                        // At this point previousEnabledValue is false, so the saved flag goes back
                        // to off. The original exception is then rethrown for the click handler to
                        // pass to ToErrorPage.
                        snapshotIndex.Enabled = previousEnabledValue;
                        SnapshotManager.SaveSnapshotIndex(configConnectionItem, snapshotIndex);
                        throw;
                    }
                }

                // Going from on to off drops the table index. No rollback applies here, so if the
                // delete throws, the flag is already saved as off.
                if (!enabled & previousEnabledValue)
                {
                    SnapshotManager.DeleteSnapshotTableIndex(configConnectionItem, snapshotIndex.SnapshotDataSetIndexUID);
                }
            }

        }

        /// <summary>
        /// An empty GUID in the hidden field means a new index. It gets created and modified audit
        /// fields from the current principal, starts disabled, and takes its dataset from the
        /// SnapshotDataSetUID query parameter, which must therefore be present on the postback
        /// request. An existing index is reloaded so that stored fields not shown on the form keep
        /// their values.
        /// </summary>
        private void SavePage()
        {
            Guid snapshotIndexUID = new Guid(hdnSnapshotIndexUID.Value);

            SnapshotIndex snapshotIndex;

            if (snapshotIndexUID == System.Guid.Empty)
            {
                snapshotIndex = new SnapshotIndex();

                snapshotIndex.CreatedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotIndex.CreatedDateTime = DateTime.Now;
                snapshotIndex.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotIndex.ModifiedDateTime = DateTime.Now;
                snapshotIndex.Enabled = false;

                //New objects get the dataset UID assigned from the query string.
                Guid snapshotDataSetUID = new Guid(Request.QueryString["SnapshotDataSetUID"]);
                snapshotIndex.SnapshotDataSetUID = snapshotDataSetUID;
            }
            else
            {
                snapshotIndex = SnapshotManager.GetSnapshotIndex(configConnectionItem, snapshotIndexUID);
                snapshotIndex.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotIndex.ModifiedDateTime = DateTime.Now;
            }

            snapshotIndex.Name = this.txtName.Text;
            // The drop-down values are the integer enum values written by WritePage, so the
            // selected value converts straight back to the stored Type.
            snapshotIndex.Type = Conversion.NullToInteger(this.ddlType.SelectedValue, 0);
            snapshotIndex.IsUnique = this.chkIsUnique.Checked;
            snapshotIndex.FieldNames = this.txtFieldNames.Text;
            snapshotIndex.ViolationUserMessage = this.txtViolationErrormessage.Text;
            
            SnapshotManager.SaveSnapshotIndex(configConnectionItem, snapshotIndex);
        }

       
        /// <summary>
        /// Runs only on the first request. The SnapshotIndexUID query parameter must parse as a
        /// GUID, and the empty GUID means create. Copying it to the hidden field is how later
        /// postbacks know which record to act on.
        /// </summary>
        private void WritePage()
        {
            Guid snapshotIndexUID = new Guid(Request.QueryString["SnapshotIndexUID"]);

            hdnSnapshotIndexUID.Value = snapshotIndexUID.ToString();

            //Set the index type drop down options
            ddlType.Items.Clear();
            // The items are built on every first load with the enum integers as their values,
            // matching how SavePage converts SelectedValue and how the stored Type is selected
            // below.
            ddlType.Items.Add(new ListItem("Source Primary key", ((int)SnapshotIndexType.SourcePrimaryKey).ToString()));
            ddlType.Items.Add(new ListItem("Target Index", ((int)SnapshotIndexType.Target).ToString()));


            //Create as blank or load the details from the store
            SnapshotIndex snapshotIndexData = null;

            if (snapshotIndexUID != System.Guid.Empty)
            {
                snapshotIndexData = SnapshotManager.GetSnapshotIndex(configConnectionItem, snapshotIndexUID);

                btnCancel.Text = "Close";
                // An enabled index is locked: only Disable is available, and Save, Enable and
                // Delete stay off until it is disabled.
                btnSave.Enabled = !snapshotIndexData.Enabled;
                btnEnable.Enabled = !snapshotIndexData.Enabled;
                btnDisable.Enabled = snapshotIndexData.Enabled;
                btnDelete.Enabled = !snapshotIndexData.Enabled;

                //Disable buttons if a snapshot is in progress.
                List<SnapshotInstance> snapshotInstances = SnapshotManager.ListSnapshotInstanceThatAreInProgress(configConnectionItem);

                if (snapshotInstances.Count > 0)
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
                // A blank index is named after the dataset's target table plus "_New", so table
                // Projects gives "Projects_New". Enable, Disable and Delete are off because
                // nothing is stored yet, while Save stays available.
                snapshotIndexData = new SnapshotIndex();

                //New objects get the dataset UID assigned from the query string.
                Guid snapshotDataSetUID = new Guid(Request.QueryString["SnapshotDataSetUID"]);
                snapshotIndexData.SnapshotDataSetUID = snapshotDataSetUID;

                SnapshotDataSet snapshotDataSetData = SnapshotManager.GetSnapshotDataSet(configConnectionItem, snapshotIndexData.SnapshotDataSetUID);

                //Standard Defaults
                snapshotIndexData.Name = string.Format("{0}_New", snapshotDataSetData.TargetTableName);
                snapshotIndexData.Enabled = false;

                lblInProgressDisabled.Visible = false;
                btnCancel.Text = "Cancel";
                btnDelete.Enabled = false;
                btnEnable.Enabled = false;
                btnDisable.Enabled = false;
            }

            txtName.Text = snapshotIndexData.Name;
            // Type is held as the enum's integer, so its string form selects the matching
            // drop-down item.
            ddlType.SelectedValue = snapshotIndexData.Type.ToString();
            chkIsUnique.Checked = snapshotIndexData.IsUnique;
            txtFieldNames.Text = snapshotIndexData.FieldNames;
            txtViolationErrormessage.Text = snapshotIndexData.ViolationUserMessage;

            //Disable controls if enabled
            txtName.Enabled = !snapshotIndexData.Enabled;
            ddlType.Enabled = !snapshotIndexData.Enabled;
            txtFieldNames.Enabled = !snapshotIndexData.Enabled;
            chkIsUnique.Enabled = !snapshotIndexData.Enabled;
            txtViolationErrormessage.Enabled = !snapshotIndexData.Enabled;
        }


    }
}
