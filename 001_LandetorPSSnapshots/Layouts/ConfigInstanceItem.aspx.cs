/*
 * Shows a single snapshot instance, read only. The constructor loads the site's connection
 * settings and wires the Load and PreRender handlers. On the first request, Page_Load checks the
 * licence and then WritePage fills the labels from the instance and its template and binds the
 * instance's log entries to a repeater. PreRender points the cancel button at the return address.
 * Text that comes from the database is HTML-encoded before it is put into labels.
 */
namespace Landetor.PS.Snapshots.Layouts
{
    using Landetor.PS.Snapshots.Class;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Shows a Snapshot Instance, read only, with the log entries written for it while it was processed.
    /// </summary>
    public class ConfigInstanceItem : LayoutsPageBase
    {
        #region "Controls"

        protected ButtonSection btnSection;
        protected Button btnCancel;
        protected Label lblName;
        protected Label lblTemplateName;
        protected Label lblStatus;
        protected Label lblStatusDescription;
        protected Label lblScheduledDateTime;
        protected Label lblStartDateTime;
        protected Label lblFinishDateTime;
        protected Repeater rptSnapshotLogList;

        #endregion

        #region "Constructors"

        public ConfigInstanceItem()
        {
            // The connection is loaded when the page object is constructed, before any event
            // handler runs, so it is ready when WritePage uses it.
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
            // On a postback the labels and repeater are not refilled and keep the content they had
            // from view state.
            if (!IsPostBack)
            {
                this.btnSection.ShowStandardCancelButton = false;

                // The licence check reads farm properties, so it runs elevated.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    Licensing.LicenseHelper licenseHelper = new Licensing.LicenseHelper();

                    // With an expired trial, a startup script shows an alert and moves the browser
                    // to the registration page in Central Administration. The page is still
                    // written on the server, and the redirect happens in the browser.
                    if (licenseHelper.GetLicenseState(SPContext.Current.Site) == Licensing.LicenseState.TrialExpired)
                    {
                        this.Page.ClientScript.RegisterStartupScript(typeof(string), "NoLicense", string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>", Navigator.ConfigNotLicened(SPContext.Current.Site)));
                    }
                });

                this.WritePage();
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            // This is set on every request, postbacks included. The address is escaped as a
            // JavaScript string literal, and PreviousPageUrl falls back to site settings when no
            // valid ReturnUrl is present.
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", SPHttpUtility.EcmaScriptStringLiteralEncode(Navigator.PreviousPageUrl(this)));
        }

        /// <summary>
        /// Runs once per repeater row. DataItem is a SnapshotLog because the data source is a
        /// List&lt;SnapshotLog&gt;. A severity number outside LogEntrySeverity is printed as
        /// digits.
        /// </summary>
        private void rptSnapshotLogList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotLog snapshotLog = (SnapshotLog)e.Item.DataItem;

            ((Label)e.Item.FindControl("lblEntryCreatedDateTime")).Text = snapshotLog.EntryCreatedDateTime.ToString();
            ((Label)e.Item.FindControl("lblSeverity")).Text = ((LogEntrySeverity)snapshotLog.Severity).ToString();
            ((Label)e.Item.FindControl("lblMessage")).Text = SPHttpUtility.HtmlEncode(snapshotLog.Message);
            ((Label)e.Item.FindControl("lblDetails")).Text = SPHttpUtility.HtmlEncode(snapshotLog.Details);
        }

        #endregion

        #region "Support Routines"

        private void WritePage()
        {
            // The Guid constructor throws when the query-string value is missing or not a valid
            // GUID, so the page fails without a valid instance id.
            Guid snapshotInstanceUID = new Guid(Request.QueryString[Constants.QUERYSTRING_SNAPSHOTINSTANCEUID]);
            SnapshotInstance snapshotInstance = SnapshotManager.GetSnapshotInstance(this.configConnectionItem, snapshotInstanceUID);
            SnapshotTemplate snapshotTemplate = SnapshotManager.GetSnapshotTemplate(this.configConnectionItem, snapshotInstance.SnapshotTemplateUID);

            this.lblName.Text = SPHttpUtility.HtmlEncode(snapshotInstance.Name);
            this.lblTemplateName.Text = SPHttpUtility.HtmlEncode(snapshotTemplate.Name);
            this.lblStatus.Text = ConvertEnum.ConvertScheduleInstanceStatusToString((ScheduleInstanceStatus)snapshotInstance.Status);
            this.lblStatusDescription.Text = SPHttpUtility.HtmlEncode(snapshotInstance.StatusDescription);
            // The scheduled time uses a fixed 12-hour format with AM/PM, while the start and
            // finish times use the current culture's default format.
            this.lblScheduledDateTime.Text = snapshotInstance.ScheduledDateTime.ToString("dd MMM, yyyy, hh:mm tt");
            this.lblStartDateTime.Text = snapshotInstance.ProcessingStartDateTime.ToString();
            this.lblFinishDateTime.Text = snapshotInstance.ProcessingFinishedDateTime.ToString();

            // Only this instance's log entries, in the order they are listed
            List<SnapshotLog> snapshotLogList = new List<SnapshotLog>();

            // Every log row is loaded and filtered here in memory. A row belongs to this instance
            // when its SnapshotEntityUID equals the instance UID.
            foreach (SnapshotLog snapshotLog in SnapshotManager.ListSnapshotLogs(this.configConnectionItem))
            {
                if (snapshotLog.SnapshotEntityUID == snapshotInstanceUID)
                {
                    snapshotLogList.Add(snapshotLog);
                }
            }

            // The handler is attached before DataBind so that it runs for each row. WritePage runs
            // only once per request, so it is attached only once.
            this.rptSnapshotLogList.ItemDataBound += new RepeaterItemEventHandler(this.rptSnapshotLogList_ItemDataBound);
            this.rptSnapshotLogList.DataSource = snapshotLogList;
            this.rptSnapshotLogList.DataBind();
        }

        #endregion
    }
}
