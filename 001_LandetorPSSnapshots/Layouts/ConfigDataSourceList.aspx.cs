/*
 * Lists the data sources for the current site, with each row linking to the ConfigDataSourceItem
 * editor. It shows the description, the readable type names and the linked credential's user name.
 * On the first request Page_Load loads and tests the connection, checks the licence state with
 * elevated privileges and binds the repeater. A postback only reloads the connection item. Add New
 * and Cancel are browser-side navigations set in PreRender.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Landetor.PS.Snapshots.Licensing;

namespace Landetor.PS.Snapshots.Layouts
{
    public class ConfigDataSourceList : LayoutsPageBase
    {
        #region Fields

        protected ButtonSection btnSection;
        protected UserControl ifcSnapshotDataSources;
        protected Repeater rptSnapshotDataSourceList;
        /// <summary>
        /// Assigned in Page_Load: LoadAndTestConnection on the first request, and a plain Load on
        /// postbacks.
        /// </summary>
        private ConfigConnectionItem configConnectionItem;

        protected Button btnAddNew;
        protected Button btnCancel;

        #endregion

        #region Constructors and Validation

        public ConfigDataSourceList()
        {
            this.PreRender += new EventHandler(Page_PreRender);
            this.Load += new System.EventHandler(Page_Load);
        }

        #endregion

        #region Event Handlers

        private void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                configConnectionItem = SnapshotManager.LoadAndTestConnection(SPContext.Current.Site);

                btnSection.ShowStandardCancelButton = false;

                // On an expired trial only an alert-and-navigate script is registered. The server
                // still binds the list afterwards.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    LicenseHelper LH = new LicenseHelper();

                    if (LH.GetLicenseState(SPContext.Current.Site) == LicenseState.TrialExpired)
                    {
                        Page.ClientScript.RegisterStartupScript(typeof(string), "NoLicense", string.Format("<script>alert('Trial period has expired!'); window.navigate('{0}');</script>", Navigator.ConfigNotLicened(SPContext.Current.Site)));
                    }

                });

                WritePage();
            }
            else
            {
                configConnectionItem = ConfigConnectionItem.Load(SPContext.Current.Site);
            }
        }

        void Page_PreRender(object sender, EventArgs e)
        {
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));

            // Guid.Empty opens the item page in create mode, and this page's raw URL is passed as
            // the return address.
            btnAddNew.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigDataSourceItemPath(SPContext.Current.Site, Guid.Empty,  Request.RawUrl));

        }

        #region Data Binding

        /// <summary>
        /// Binds one SnapshotDataSource row. The stored int type values are cast back to their
        /// enums, so that ConvertEnum can produce the display names shown in the labels.
        /// </summary>
        private void rptSnapshotDataSourceList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotDataSource snapshotDataSource = (SnapshotDataSource)e.Item.DataItem;

            string snapshotDataSourcePage = Navigator.ConfigDataSourceItemPath(SPContext.Current.Site, snapshotDataSource.SnapshotDataSourceUID, Request.RawUrl);

            // Makes one credential lookup per row, so a list of 10 data sources makes 10
            // GetSnapshotCredential calls during binding.
            UnSecuredCredential credential = SnapshotManager.GetSnapshotCredential(configConnectionItem, snapshotDataSource.SnapshotCredentialUID);

            string name = "hlkName";

            ((HyperLink)e.Item.FindControl(name)).Text = snapshotDataSource.Name;
            ((HyperLink)e.Item.FindControl(name)).NavigateUrl = snapshotDataSourcePage;
            ((Label)e.Item.FindControl("lblDescription")).Text = snapshotDataSource.Description;
            ((Label)e.Item.FindControl("lblDataSourceType")).Text = ConvertEnum.ConvertDataSourceTypeToString((DataSourceType)snapshotDataSource.DataSourceType);
            ((Label)e.Item.FindControl("lblSnapshotCredential")).Text = credential.UserName;
            ((Label)e.Item.FindControl("lblCredentialType")).Text = ConvertEnum.ConvertDataSourceAuthenticationTypeToString((DataSourceAuthenticationType)snapshotDataSource.CredentialType);
        }

        #endregion

        #endregion

        #region Private methods

        private void WritePage()
        {
            List<SnapshotDataSource> snapshotDataSources = SnapshotManager.ListSnapshotDataSource(configConnectionItem);

            // The handler is attached just before DataBind, and both run only on the first
            // request, so each row is bound once.
            rptSnapshotDataSourceList.ItemDataBound += new RepeaterItemEventHandler(rptSnapshotDataSourceList_ItemDataBound);
            rptSnapshotDataSourceList.DataSource = snapshotDataSources;
            rptSnapshotDataSourceList.DataBind();
        }

        #endregion
    }
}
