/*
 * Lists snapshot schedules on a SharePoint layouts page, with a link to edit each one and a button
 * to add one. On the first request Page_Load loads and tests the configuration connection and
 * checks the license under elevated privileges. It then binds the schedule repeater through
 * WritePage. On postbacks the connection is only loaded, not tested, and the list is not rebound.
 */
namespace Landetor.PS.Snapshots.Layouts
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using LicenseHelper = Landetor.PS.Snapshots.Licensing.LicenseHelper;
    using Landetor.PS.Snapshots.Licensing;

    public class ConfigScheduleList : LayoutsPageBase
    {
        #region "Controls"

        protected ButtonSection btnSection;
        protected Button btnAddNew;
        protected Button btnCancel;
        protected UserControl ifcSnapshotSchedules;
        protected Repeater rptSnapshotScheduleList;

        #endregion

        #region "Constructors"

        public ConfigScheduleList()
        {
            this.PreRender += new EventHandler(this.Page_PreRender);
            this.Load += new EventHandler(this.Page_Load);
        }

        #endregion

        #region "Variables"

        /// <summary>
        /// Set in Page_Load rather than the constructor. It comes from LoadAndTestConnection on the
        /// first request and from ConfigConnectionItem.Load on postback.
        /// </summary>
        private ConfigConnectionItem configConnectionItem;

        #endregion

        #region "Event Handlers"

        private void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                this.configConnectionItem = SnapshotManager.LoadAndTestConnection(SPContext.Current.Site);
                this.btnSection.ShowStandardCancelButton = false;

                // Even when the trial has expired, the page is still bound and rendered. Leaving
                // the page is left to the registered client script, which alerts and then
                // navigates to the not-licensed page.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    LicenseHelper lh = new LicenseHelper();

                    if (lh.GetLicenseState(SPContext.Current.Site) == LicenseState.TrialExpired)
                    {
                        Page.ClientScript.RegisterStartupScript(typeof(string),
                            "NoLicense",
                            string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>", Navigator.ConfigNotLicened(SPContext.Current.Site)));
                    }
                });

                this.WritePage();
            }
            else
            {
                this.configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            // The trailing return stops the postback script that ASP.NET appends after
            // OnClientClick, so these buttons only navigate.
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));
            this.btnAddNew.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigScheduleItemPath(SPContext.Current.Site, Guid.Empty, Request.RawUrl));
        }

        /// <summary>
        /// Fills one row per schedule. FrequencyUnit is stored as an int and is cast to
        /// ScheduleFrequencyUnit to get display text. The date format gives day, abbreviated month,
        /// year and a 12-hour time with AM/PM.
        /// </summary>
        private void rptSnapshotScheduleList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotSchedule snapshotSchedule = (SnapshotSchedule)e.Item.DataItem;
            string navigateUrl = Navigator.ConfigScheduleItemPath(SPContext.Current.Site, snapshotSchedule.SnapshotScheduleUID, Request.RawUrl);

            ((HyperLink)e.Item.FindControl("hlkName")).Text = snapshotSchedule.Name;
            ((HyperLink)e.Item.FindControl("hlkName")).NavigateUrl = navigateUrl;
            ((Label)e.Item.FindControl("lblDescription")).Text = snapshotSchedule.Description;
            ((Label)e.Item.FindControl("lblEnabled")).Text = snapshotSchedule.Enabled ? "Yes" : "No";
            ((Label)e.Item.FindControl("lblNextRunDateTime")).Text = snapshotSchedule.NextRunDateTime.ToString("dd MMM, yyyy, hh:mm tt");
            ((Label)e.Item.FindControl("lblFrequencyUnit")).Text = ConvertEnum.ConvertScheduleFrequencyUnitToString(((ScheduleFrequencyUnit)snapshotSchedule.FrequencyUnit));
            ((Label)e.Item.FindControl("lblFrequencyValue")).Text = snapshotSchedule.FrequencyValue.ToString();
        }

        private void WritePage()
        {
            List<SnapshotSchedule> snapshotScheduleList;

            snapshotScheduleList = SnapshotManager.ListSnapshotSchedule(this.configConnectionItem);

            // The handler must be attached before DataBind so each row is filled as it is created.
            this.rptSnapshotScheduleList.ItemDataBound += new RepeaterItemEventHandler(this.rptSnapshotScheduleList_ItemDataBound);
            this.rptSnapshotScheduleList.DataSource = snapshotScheduleList;
            this.rptSnapshotScheduleList.DataBind();
        }

        #endregion
    }
}
