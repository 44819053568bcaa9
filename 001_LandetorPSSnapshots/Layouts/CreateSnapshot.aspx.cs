/*
 * Shows the snapshot creation form. When the license is an expired trial, it disables the inputs
 * and shows a red link to the product registration page on Central Administration. GetProjectUID
 * reads a project UID from the referring page's query string.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Landetor.PS.Snapshots.Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots.Layouts
{
    public class CreateSnapshot : LayoutsPageBase
    {
        protected HtmlInputHidden hdnProjectUID;
        protected Label lblSnapshotPeriod;
        protected DropDownList ddlSnapshotPeriod;
        protected Button btnCreateSnapshot;
        protected Label lblSnapshotAudit;
        protected HyperLink hlkUnlicensed;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The license check runs before base.CreateChildControls, on every request.
        /// </summary>
        protected override void CreateChildControls()
        {
            // check license and warn user about trial expiration
            var licensing = new LicenseHelper();
            var licenseState = licensing.GetLicenseState(SPContext.Current.Site);

            if (licenseState == LicenseState.TrialExpired)
            {
                ddlSnapshotPeriod.Enabled = false;
                btnCreateSnapshot.Enabled = false;
                hlkUnlicensed.Text = "Trial Expired";
                hlkUnlicensed.ForeColor = System.Drawing.Color.Red;
                hlkUnlicensed.NavigateUrl = PathToCentralAdmin() + "/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx";
            }
            else
                hlkUnlicensed.Visible = false;

            base.CreateChildControls();
        }

        private string PathToCentralAdmin()
        {
            // The Central Administration URL is the IncomingUrl of the first alternate URL of the
            // local administration web application, and the registration path is appended to it.
            var webApp = (SPWebApplication)SPAdministrationWebApplication.Local;
            var caUrl = webApp.AlternateUrls[0].IncomingUrl;

            return caUrl;
        }

        private void ddlSnapshotPeriod_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void btnCreateSnapshot_Click(object sender, EventArgs e)
        {

        }

        private Guid GetProjectUID()
        {
            // The query is lowercased, so "projuid=" matches in any case. The value starts 8
            // characters past the match, the length of "projuid=", and is 36 characters long, a
            // hyphenated GUID. For "?ProjUID=aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee&x=1" it takes
            // only the GUID. Without the key an ApplicationException is thrown.
            if (Request.UrlReferrer.Query.ToLower().Contains("projuid="))
            {
                string sURL;
                sURL = Request.UrlReferrer.Query.ToLower();
                string sProjUID = sURL.Substring(sURL.IndexOf("projuid=") + 8, 36);

                return new Guid(sProjUID);
            }
            else
                throw new ApplicationException("projuid not found on url!");
        }
    }
}
