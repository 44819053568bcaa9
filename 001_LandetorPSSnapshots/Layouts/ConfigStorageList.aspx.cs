/*
 * Lists snapshot storage databases on a SharePoint layouts page, with a link to edit each one and
 * a button to add one. On the first request Page_Load loads and tests the configuration connection
 * and checks the license under elevated privileges. It then binds the storage repeater through
 * WritePage. On postbacks the connection is only loaded and the list is not rebound.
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

    public class ConfigStorageList : LayoutsPageBase
    {
        #region "Controls"

        protected ButtonSection btnSection;
        protected Button btnAddNew;
        protected Button btnCancel;
        protected UserControl ifcSnapshotStorages;
        protected Repeater rptSnapshotStorageList;

        #endregion

        #region "Constructors"

        public ConfigStorageList()
        {
            this.PreRender += new EventHandler(this.Page_PreRender);
            this.Load += new EventHandler(this.Page_Load);
        }

        #endregion

        #region "Variables"

        /// <summary>
        /// Set in Page_Load. It comes from LoadAndTestConnection on the first request and from
        /// ConfigConnectionItem.Load on postback.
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

                // The page is still bound when the trial has expired. The registered script alerts
                // and then sends the browser to the not-licensed page.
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
            this.btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));
            // Guid.Empty and the current raw URL are embedded in the storage item link. The
            // trailing return stops the appended postback script.
            this.btnAddNew.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigStorageItemPath(SPContext.Current.Site, Guid.Empty, Request.RawUrl));
        }

        /// <summary>
        /// Fills one row per storage item with its name linked to its item page, its server and its
        /// database. The template must contain controls with these IDs.
        /// </summary>
        private void rptSnapshotStorageList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotStorage snapshotStorage = (SnapshotStorage)e.Item.DataItem;
            string navigateUrl = Navigator.ConfigStorageItemPath(SPContext.Current.Site, snapshotStorage.SnapshotStorageUID, Request.RawUrl);

            ((HyperLink)e.Item.FindControl("hlkName")).Text = snapshotStorage.Name;
            ((HyperLink)e.Item.FindControl("hlkName")).NavigateUrl = navigateUrl;
            ((Label)e.Item.FindControl("lblServerName")).Text = snapshotStorage.SQLServerName;
            ((Label)e.Item.FindControl("lblDatabaseName")).Text = snapshotStorage.SQLDatabaseName;
        }

        private void WritePage()
        {
            List<SnapshotStorage> snapshotStorageList;

            snapshotStorageList = SnapshotManager.ListSnapshotStorage(this.configConnectionItem);
            this.rptSnapshotStorageList.DataSource = snapshotStorageList;
            // The handler is attached after DataSource but before DataBind, which is all that row
            // filling needs.
            this.rptSnapshotStorageList.ItemDataBound += new RepeaterItemEventHandler(this.rptSnapshotStorageList_ItemDataBound);
            this.rptSnapshotStorageList.DataBind();
        }

        #endregion
    }
}
