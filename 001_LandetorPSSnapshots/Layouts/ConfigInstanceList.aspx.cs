/*
 * Lists recent snapshot instances in a repeater. A checkbox adds cancelled and deleted instances,
 * and a Refresh button rebinds the list. On the first request it loads and tests the store
 * connection, runs a license check that can alert and navigate away when the trial has expired,
 * and binds the list. Postbacks reload the connection without testing it. The ItemDataBound
 * handler fills each row, looking up the instance's template name and working out the run
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Landetor.PS.Snapshots;
using Landetor.PS.Snapshots.Layouts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Landetor.PS.Snapshots.Layouts
{
    public class ConfigInstanceList : LayoutsPageBase
    {
        protected ButtonSection btnSection;
        /// <summary>
        /// Set in Page_Load on every request, before WritePage or the row handler use it.
        /// </summary>
        ConfigConnectionItem configConnectionItem;

        #region UI Elements
        protected Button btnRefresh;
        protected Button btnCancel;
        protected UserControl ifsFilter;
        protected UserControl ifcFilter;
        protected CheckBox chkIncludeCancelledAndDeleted;
        protected System.Web.UI.WebControls.Label lblRowsTruncated;
        protected Repeater rptSnapshotInstanceList;
        #endregion

        public ConfigInstanceList()
        {
            PreRender += new EventHandler(Page_PreRender);
            Load += new System.EventHandler(Page_Load);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // Only the first request tests the connection while loading it; postbacks use the
                // plain Load in the else branch.
                configConnectionItem = SnapshotManager.LoadAndTestConnection(SPContext.Current.Site);
                btnSection.ShowStandardCancelButton = false;

                // The license check runs with elevated privileges. When the trial has expired, a
                // startup script shows an alert and navigates to the not-licensed page in the
                // browser, while the list below is still bound on the server.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    Licensing.LicenseHelper licenseHelper = new Licensing.LicenseHelper();

                    if (licenseHelper.GetLicenseState(SPContext.Current.Site) == Licensing.LicenseState.TrialExpired)
                    {
                        this.Page.ClientScript.RegisterStartupScript(typeof(string), "NoLicense", string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>", Navigator.ConfigNotLicened(SPContext.Current.Site)));
                    }
                });

                WritePage();
            }
            else
            {
                // A Refresh postback reaches btnRefresh_Click after Page_Load, so the connection
                // must be loaded here as well.
                configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            }

           
        }

        private void Page_PreRender(object sender, System.EventArgs e)
        {
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));
        }

        /// <summary>
        /// Fills one row per instance, and each row costs one template lookup through
        /// SnapshotManager. Names and status text are HTML-encoded before they are placed in the
        /// link and labels.
        /// </summary>
        void rptSnapshotInstanceList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotInstance snapshotInstance = (SnapshotInstance)e.Item.DataItem;

            //Lookup the template of this instance
            SnapshotTemplate snapshotTemplate = SnapshotManager.GetSnapshotTemplate(configConnectionItem, snapshotInstance.SnapshotTemplateUID);

            string viewLogURL = Navigator.ConfigInstanceItemPath(SPContext.Current.Site, snapshotInstance.SnapshotInstanceUID, Request.RawUrl);

            ((HyperLink)e.Item.FindControl("hlkName")).Text = SPHttpUtility.HtmlEncode(snapshotInstance.Name);
            ((HyperLink)e.Item.FindControl("hlkName")).NavigateUrl = viewLogURL;
            ((Label)e.Item.FindControl("lblTemplateName")).Text = SPHttpUtility.HtmlEncode(snapshotTemplate.Name);
            ((Label)e.Item.FindControl("lblScheduledDateTime")).Text = snapshotInstance.ScheduledDateTime.ToString("dd MMM, yyyy, hh:mm tt");
            ((Label)e.Item.FindControl("lblStatus")).Text = Landetor.PS.Snapshots.ConvertEnum.ConvertScheduleInstanceStatusToString((ScheduleInstanceStatus)snapshotInstance.Status);
            ((Label)e.Item.FindControl("lblStatusDescription")).Text = SPHttpUtility.HtmlEncode(snapshotInstance.StatusDescription);
            ((Label)e.Item.FindControl("lblPercentageComplete")).Text = snapshotInstance.OperationPercentageComplete.ToString();

            // The start and finish times may be null. A run that has not finished shows its
            // duration so far against DateTime.Now. For example, a start at 10:00 viewed at
            // 10:45:30 shows 00:45:30 in the constant "c" TimeSpan format.
            if (snapshotInstance.ProcessingStartDateTime != null)
            {
                ((Label)e.Item.FindControl("lblStartDateTime")).Text = snapshotInstance.ProcessingStartDateTime.ToString();

                if (snapshotInstance.ProcessingFinishedDateTime != null)
                {
                    ((Label)e.Item.FindControl("lblFinishDateTime")).Text = snapshotInstance.ProcessingFinishedDateTime.ToString();
                    ((Label)e.Item.FindControl("lblDuration")).Text = (snapshotInstance.ProcessingFinishedDateTime - snapshotInstance.ProcessingStartDateTime).Value.ToString("c");
                }
                else
                {
                    ((Label)e.Item.FindControl("lblDuration")).Text = (DateTime.Now - snapshotInstance.ProcessingStartDateTime).Value.ToString("c");
                }
            }
        }

        /// <summary>
        /// Rebinds with the current state of the include-cancelled checkbox.
        /// </summary>
        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            WritePage();
        }

        /// <summary>
        /// Requests at most maxRows instances, with the checkbox deciding whether cancelled and
        /// deleted ones count.
        /// </summary>
        private void WritePage()
        {
            //Bind Data
            int maxRows = 30;
            List<SnapshotInstance> snapshotInstanceList = SnapshotManager.ListSnapshotInstanceLastX(configConnectionItem, maxRows, chkIncludeCancelledAndDeleted.Checked);

            // The row handler is attached before DataBind because the repeater raises
            // ItemDataBound during binding. WritePage runs once per request, on either the first
            // load or a refresh.
            rptSnapshotInstanceList.ItemDataBound += new RepeaterItemEventHandler(rptSnapshotInstanceList_ItemDataBound);
            rptSnapshotInstanceList.DataSource = snapshotInstanceList;
            rptSnapshotInstanceList.DataBind();

            //Display a message if the last X rows feature has been triggered
            if (snapshotInstanceList.Count >= maxRows)
            {
                lblRowsTruncated.Text = string.Format("This list has been limited to the last {0} rows.", maxRows);
                lblRowsTruncated.Visible = true;
            }
            else
            {
                lblRowsTruncated.Visible = false;
            }
        }
    }

}
