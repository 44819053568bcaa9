/*
 * Edits one snapshot schedule record. On the first load it reads SnapshotScheduleUID from the
 * query string into a hidden field and fills name, description, next run time and frequency,
 * either from SnapshotManager or from a blank schedule. On postback, the Save, Enable, Disable and
 * Delete handlers read that hidden GUID, act through SnapshotManager using the connection loaded
 * in the constructor, and redirect to Navigator.PreviousPageUrl. Enabling a schedule also
 * schedules new snapshot instances for it, and disabling cancels its scheduled snapshots. Failures
 * are logged against the schedule and shown on the SharePoint error page.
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
    public class ConfigScheduleItem : LayoutsPageBase
    {
        #region UI Elements
        protected ButtonSection btnSection;
        protected Button btnSave;
        protected Button btnEnable;
        protected Button btnDisable;
        protected Button btnDelete;
        protected Button btnCancel;
        protected System.Web.UI.WebControls.Label lblInProgressDisabled;
        protected HtmlInputHidden hdnSnapshotScheduleUID;
        protected UserControl ifsSnapshotSchedule;
        protected UserControl ifcName;
        protected InputFormTextBox txtName;
        protected InputFormRequiredFieldValidator vldNameRequired;
        protected UserControl ifcDescription;
        protected InputFormTextBox txtDescription;
        protected UserControl ifcNextRunDateTime;
        protected DateTimeControl dtmNextRunDateTime;
        protected CompareValidator vldNextRunDateTime;
        protected UserControl ifcFrequencyUnit;
        protected DropDownList ddlFrequencyUnit;
        protected UserControl ifcFrequencyValue;
        protected InputFormTextBox txtFrequencyValue;
        protected InputFormRequiredFieldValidator vldFrequencyValue;
        protected InputFormRangeValidator vldFrequencyValueTypeCheck;


        #endregion

        /// <summary>
        /// Store connection loaded in the constructor and passed to every SnapshotManager call on
        /// this page.
        /// </summary>
        private ConfigConnectionItem connectionItem = null;

        public ConfigScheduleItem()
        {
            connectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);

            PreRender += new EventHandler(Page_PreRender);
            Load += new System.EventHandler(Page_Load);
        }


        private void Page_Load(object sender, System.EventArgs e)
        {
            // The locale is set on every request, postbacks included, so the date control uses the
            // site's regional settings both when the form is filled and when SavePage reads
            // SelectedDate.
            dtmNextRunDateTime.LocaleId = Convert.ToInt32(SPContext.Current.RegionalSettings.LocaleId);

            // The form is filled only on the first request, so postbacks keep the user's edits
            // through view state.
            if (!this.IsPostBack)
            {
                btnSection.ShowStandardCancelButton = false;
                WritePage();
            }
        }

        private void Page_PreRender(object sender, System.EventArgs e)
        {
            string previousPageUrl = Navigator.PreviousPageUrl(this);

            // Cancel returns to the previous page in the browser. The URL is encoded so that it
            // stays a valid JavaScript string literal.
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(previousPageUrl));
            btnDelete.OnClientClick = "if (!confirm('Are you sure?')) return;";
        }

        /// <summary>
        /// Saves and then returns to the previous page. Passing false to Redirect avoids a thread
        /// abort, and CompleteRequest ends the pipeline for this request.
        /// </summary>
        public void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                SavePage();
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "A error occurred attempting to save a Schedule.");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The GUID comes from the hidden field that WritePage filled, so the delete acts
                // on the schedule the form was opened for.
                Guid snapshotScheduleUID = new Guid(hdnSnapshotScheduleUID.Value);
                SnapshotManager.DeleteSnapshotSchedule(connectionItem, snapshotScheduleUID);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when attempting to delete a Schedule.");
            }

            Response.Redirect(Navigator.PreviousPageUrl(this), false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Enables the schedule and schedules its next snapshot instances through SetEnabledState.
        /// </summary>
        public void btnEnable_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetEnabledState(true);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when attempting to enable a schedule");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Disables the schedule and cancels its scheduled snapshots through SetEnabledState.
        /// </summary>
        public void btnDisable_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetEnabledState(false);
            }
            catch (Exception ex)
            {
                ToErrorPage(ex, "An error occurred when attempting to disable the schedule");
            }

            string previousPageUrl = Navigator.PreviousPageUrl(this);

            Response.Redirect(previousPageUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// The flag is saved first, and then the follow-up step runs. The value is not compared
        /// with the stored one, so pressing Enable on an enabled schedule still calls the
        /// scheduling step. Nothing is rolled back here, so if the follow-up call throws, the saved
        /// flag stays changed.
        /// </summary>
        private void SetEnabledState(bool enabled)
        {
            Guid snapshotScheduleUID = new Guid(hdnSnapshotScheduleUID.Value);

            SnapshotSchedule snapshotSchedule = SnapshotManager.GetSnapshotSchedule(connectionItem, snapshotScheduleUID);

            snapshotSchedule.Enabled = enabled;

            SnapshotManager.SaveSnapshotSchedule(connectionItem, snapshotSchedule);

            if (enabled)
            {
                //Need to schedule a snapshot instance if this one is now enabled
                SnapshotManager.ScheduleNewSnapshotInstancesToProcess(connectionItem, snapshotSchedule.SnapshotScheduleUID);
            }
            else
            {
                SnapshotManager.CancelScheduledSnapshots(connectionItem, snapshotSchedule.SnapshotScheduleUID);
            }
        }

        /// <summary>
        /// If SnapshotManager gives no configuration-specific text for the exception, the message
        /// becomes the generic text, a newline, and "Message : " plus the raw exception message. It
        /// is logged under SnapshotEntityType.Schedule with the hidden-field GUID, which is
        /// Guid.Empty for a new schedule.
        /// </summary>
        private void ToErrorPage(Exception exception, string genericErrorMessage)
        {
            Guid snapshotScheduleUID = new Guid(hdnSnapshotScheduleUID.Value);

            string exceptionMessage = SnapshotManager.GetSnapshotConfigurationErrorMessage(connectionItem, exception.Message);

            if (string.IsNullOrEmpty(exceptionMessage))
            {
                exceptionMessage = string.Format("{0}{1}Message : {2}", genericErrorMessage, Environment.NewLine, exception.Message);
            }

            SnapshotManager.WriteSnapshotError(connectionItem, SnapshotEntityType.Schedule, snapshotScheduleUID, exception, exceptionMessage);

            SPUtility.TransferToErrorPage(exceptionMessage);
        }

        /// <summary>
        /// An empty hidden GUID creates a disabled schedule with audit fields from the current
        /// principal. Otherwise the stored schedule is reloaded so that fields not shown on the
        /// form keep their values, and only the modified audit fields and the edited fields change.
        /// </summary>
        private void SavePage()
        {
            Guid snapshotScheduleUID = new Guid(hdnSnapshotScheduleUID.Value);


            SnapshotSchedule snapshotSchedule;

            if (snapshotScheduleUID == System.Guid.Empty)
            {
                snapshotSchedule = new SnapshotSchedule();
                snapshotSchedule.Enabled = false;
                snapshotSchedule.SnapshotScheduleUID = snapshotScheduleUID;

                snapshotSchedule.CreatedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotSchedule.CreatedDateTime = DateTime.Now;
                snapshotSchedule.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotSchedule.ModifiedDateTime = DateTime.Now;
            }
            else
            {
                snapshotSchedule = SnapshotManager.GetSnapshotSchedule(connectionItem, snapshotScheduleUID);

                snapshotSchedule.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotSchedule.ModifiedDateTime = DateTime.Now;
            }

            snapshotSchedule.Name = txtName.Text;
            snapshotSchedule.Description = txtDescription.Text;
            // The next run time comes from the date control, whose locale Page_Load set on this
            // postback.
            snapshotSchedule.NextRunDateTime = dtmNextRunDateTime.SelectedDate;
            // The unit drop-down values are the enum integers written by WritePage, and the
            // frequency value is converted from the text box.
            snapshotSchedule.FrequencyUnit = Conversion.NullToInteger(ddlFrequencyUnit.SelectedValue, 0);
            snapshotSchedule.FrequencyValue = Conversion.NullToInteger(txtFrequencyValue.Text, 0);


            SnapshotManager.SaveSnapshotSchedule(connectionItem, snapshotSchedule);
        }

        /// <summary>
        /// Runs only on the first request. The SnapshotScheduleUID query parameter must parse as a
        /// GUID, and the empty GUID means create. It is copied to the hidden field for later
        /// postbacks.
        /// </summary>
        private void WritePage()
        {
            Guid snapshotScheduleUID = new Guid(Request.QueryString["SnapshotScheduleUID"]);

            hdnSnapshotScheduleUID.Value = snapshotScheduleUID.ToString();

            //Get the frequency unit drop down options
            ddlFrequencyUnit.Items.Clear();
            // Adds six frequency units, labelled through ConvertEnum and valued by their enum
            // integers, so the stored FrequencyUnit can select its item below.
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.RunOnce), ((int)ScheduleFrequencyUnit.RunOnce).ToString()));
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.Hours), ((int)ScheduleFrequencyUnit.Hours).ToString()));
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.Days), ((int)ScheduleFrequencyUnit.Days).ToString()));
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.Weeks), ((int)ScheduleFrequencyUnit.Weeks).ToString()));
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.Months), ((int)ScheduleFrequencyUnit.Months).ToString()));
            ddlFrequencyUnit.Items.Add(new ListItem(ConvertEnum.ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit.Years), ((int)ScheduleFrequencyUnit.Years).ToString()));

            //Create as blank or load the details from the store
            SnapshotSchedule snapshotScheduleData = null;

            if (snapshotScheduleUID != System.Guid.Empty)
            {
                snapshotScheduleData = SnapshotManager.GetSnapshotSchedule(connectionItem, snapshotScheduleUID);

                // An enabled schedule is locked: only Disable is available, and editing, saving
                // and deleting wait until it is disabled.
                btnEnable.Enabled = !snapshotScheduleData.Enabled;
                btnDisable.Enabled = snapshotScheduleData.Enabled;
                btnSave.Enabled = !snapshotScheduleData.Enabled;
                btnDelete.Enabled = !snapshotScheduleData.Enabled;
                btnCancel.Text = "Close";

                //Disable buttons if a snapshot is in progress.
                List<SnapshotInstance> snapshotInstances = SnapshotManager.ListSnapshotInstanceThatAreInProgress(connectionItem);

                if (snapshotInstances.Count > 0)
                {
                    btnSave.Enabled = false;
                    btnDelete.Enabled = false;
                    btnEnable.Enabled = false;
                    btnDisable.Enabled = false;
                    lblInProgressDisabled.Visible = true;
                }
                else
                {
                    lblInProgressDisabled.Visible = false;
                }
            }
            else
            {
                // A blank schedule keeps Save available. Enable, Disable and Delete stay off until
                // it has been saved once.
                snapshotScheduleData = new SnapshotSchedule();
                btnDelete.Enabled = false;
                btnEnable.Enabled = false;
                btnDisable.Enabled = false;
                lblInProgressDisabled.Visible = false;
                btnCancel.Text = "Cancel";
            }


            txtName.Text = snapshotScheduleData.Name;
            txtDescription.Text = snapshotScheduleData.Description;
            dtmNextRunDateTime.SelectedDate = snapshotScheduleData.NextRunDateTime;
            // FrequencyUnit is stored as the enum's integer, so its string form selects the
            // matching drop-down item.
            ddlFrequencyUnit.SelectedValue = snapshotScheduleData.FrequencyUnit.ToString();
            txtFrequencyValue.Text = snapshotScheduleData.FrequencyValue.ToString();

            //Disable controls if enabled
            txtName.Enabled = !snapshotScheduleData.Enabled;
            txtDescription.Enabled = !snapshotScheduleData.Enabled;
            dtmNextRunDateTime.Enabled = !snapshotScheduleData.Enabled;
            ddlFrequencyUnit.Enabled = !snapshotScheduleData.Enabled;
            txtFrequencyValue.Enabled = !snapshotScheduleData.Enabled;


        }
    }
}
