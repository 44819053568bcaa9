/*
 * Lists the snapshot templates of the current site collection, each linking to its edit page. The
 * first request loads and tests the connection, runs the license check and binds the list.
 * Postbacks only reload the connection item. Each bound row looks up its template's schedule and
 * storage by UID through that connection item.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Landetor.PS.Snapshots.Licensing;

namespace Landetor.PS.Snapshots.Layouts
{
    public class ConfigTemplatesList : LayoutsPageBase
    {
        protected ButtonSection btnSection;
        protected Button btnAddNew;
        protected Button btnExport;
        protected Button btnImport;
        protected Button btnCancel;
        protected HtmlInputHidden hdnDatabaseID;
        protected UserControl ifcSnapshotTemplates;
        protected Repeater rptSnapshotTemplates;

        /// <summary>
        /// Assigned in Page_Load and read by the row handler, so binding must come after the
        /// assignment, as it does when Page_Load calls WritePage.
        /// </summary>
        private ConfigConnectionItem configConnectionItem = null;

        public ConfigTemplatesList()
        {
            this.PreRender += new EventHandler(this.Page_PreRender);
            this.Load += new EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // Only the first request tests the connection; postbacks use a plain Load in the
                // else branch.
                configConnectionItem = SnapshotManager.LoadAndTestConnection(SPContext.Current.Site);

                this.btnSection.ShowStandardCancelButton = false;

                // An expired trial queues an alert and navigation to the not-licensed page, but
                // the list is still bound below.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    var licensing = new LicenseHelper();

                    var licenseState = licensing.GetLicenseState(SPContext.Current.Site);

                    if (licenseState == LicenseState.TrialExpired)
                        this.Page.ClientScript.RegisterStartupScript(typeof(string), "NoLicense", string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>",
                            Navigator.ConfigNotLicened(SPContext.Current.Site)));
                });

                this.WritePage();
            }
            else
            {
                configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));
            // New templates are made by opening the template page with Guid.Empty, which that page
            // treats as unsaved, passing the raw URL as the page to return to.
            this.btnAddNew.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigTemplatePath(SPContext.Current.Site, Guid.Empty, this.Request.RawUrl));

            // Export and import are hidden on every request.
            this.btnExport.Visible = false;
            this.btnImport.Visible = false;
        }

        /// <summary>
        /// Each row makes two extra lookups for its schedule and storage names. The template name
        /// and description are HTML-encoded before display, while the schedule and storage names
        /// are assigned as returned.
        /// </summary>
        private void rptSnapshotTemplates_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotTemplate snapshotTemplate = (SnapshotTemplate)e.Item.DataItem;
            string snapshotTemplatePath = Navigator.ConfigTemplatePath(SPContext.Current.Site, snapshotTemplate.SnapshotTemplateUID, this.Request.RawUrl);

            SnapshotSchedule snapshotSchedule = SnapshotManager.GetSnapshotSchedule(configConnectionItem, snapshotTemplate.SnapshotScheduleUID);
            SnapshotStorage snapshotStorage = SnapshotManager.GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);

            string snapshotTemplateName = snapshotTemplate.Name;

            // Set the values in the repeater item. 
            ((HyperLink)e.Item.FindControl("hlkSnapshotTemplate")).Text = SPHttpUtility.HtmlEncode(snapshotTemplateName);
            ((HyperLink)e.Item.FindControl("hlkSnapshotTemplate")).NavigateUrl = snapshotTemplatePath;
            ((Label)e.Item.FindControl("lblDescription")).Text = SPHttpUtility.HtmlEncode(snapshotTemplate.Description);
            ((Label)e.Item.FindControl("lblEnabled")).Text = snapshotTemplate.Enabled ? "Yes" : "No";
            ((Label)e.Item.FindControl("lblSchedule")).Text = snapshotSchedule.Name;
            ((Label)e.Item.FindControl("lblStorageDatabase")).Text = snapshotStorage.Name;
        }

        private void WritePage()
        {
            var snapshotTemplateCollection = SnapshotManager.ListSnapshotTemplates(configConnectionItem);

            // Bind list to repeater
            this.rptSnapshotTemplates.DataSource = snapshotTemplateCollection;
            // The handler is attached before DataBind so that it fires for each row.
            this.rptSnapshotTemplates.ItemDataBound += new RepeaterItemEventHandler(this.rptSnapshotTemplates_ItemDataBound);
            this.rptSnapshotTemplates.DataBind();
        }
    }
}
