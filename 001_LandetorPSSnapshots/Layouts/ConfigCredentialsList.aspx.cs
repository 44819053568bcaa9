/*
 * Lists the stored credentials for the current site, and each row links to the
 * ConfigCredentialItem editor. On the first request Page_Load loads and tests the connection,
 * checks the licence state with elevated privileges and binds the repeater. A postback only
 * reloads the connection item. Add New and Cancel are browser-side navigations set up in
 * PreRender.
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
    public class ConfigCredentialsList : LayoutsPageBase
    {
        #region Fields

        protected ButtonSection btnSection;
        protected UserControl ifcSnapshotCredentials;
        protected Repeater rptSnapshotCredentials;
        /// <summary>
        /// Assigned in Page_Load rather than in the constructor. The first request uses
        /// LoadAndTestConnection and postbacks use a plain Load.
        /// </summary>
        private ConfigConnectionItem configConnectionItem;

        protected Button btnAddNew;
        protected Button btnCancel;

        #endregion

        #region Constructors and Validation

        public ConfigCredentialsList()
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

                // When the trial has expired, only a startup script is registered. The server
                // still binds the list below, and the alert and navigation happen when the browser
                // runs the script.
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

        private void Page_PreRender(object sender, EventArgs e)
        {
            btnCancel.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.SiteSettingsPath(SPContext.Current.Site));

            // Guid.Empty opens the item page in create mode. The raw URL of this list is passed as
            // the address to return to.
            btnAddNew.OnClientClick = string.Format("window.location.href = '{0}'; return;", Navigator.ConfigCredentialItemPath(SPContext.Current.Site, Guid.Empty, Request.RawUrl));

        }

        #region Data Binding

        /// <summary>
        /// DataItem is the SnapshotCredential for the row being bound. The link carries this page's
        /// raw URL so that the item page can come back here.
        /// </summary>
        private void rptSnapshotCredentials_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            SnapshotCredential snapshotCredential = (SnapshotCredential)e.Item.DataItem;

            string snapshotCredentialPage = Navigator.ConfigCredentialItemPath(SPContext.Current.Site, snapshotCredential.SnapshotCredentialUID, Request.RawUrl);

            ((HyperLink)e.Item.FindControl("hlkUserName")).Text = snapshotCredential.UserName;
            ((HyperLink)e.Item.FindControl("hlkUserName")).NavigateUrl = snapshotCredentialPage;
        }

        #endregion

        #endregion

        #region Private methods

        private void WritePage()
        {
            List<SnapshotCredential> snapshotCredentials = SnapshotManager.ListSnapshotCredentials(configConnectionItem);

            // The handler is attached just before DataBind, and both happen only on the first
            // request, so it runs once per bound row and is not attached twice.
            rptSnapshotCredentials.ItemDataBound += new RepeaterItemEventHandler(rptSnapshotCredentials_ItemDataBound);
            rptSnapshotCredentials.DataSource = snapshotCredentials;
            rptSnapshotCredentials.DataBind();
        }

        #endregion
    }
}
