/*
 * Lists the registered SelvoBex products in a paged SharePoint grid, showing each one's version,
 * install date, license state and expiry date. Page_Load wires the row and paging handlers on
 * every request, but binds the grid through WriteProductsList only on the first request or when
 * the page index changes. For each data row the row handler builds a SelvoBexLicense from the
 * item's Title and fills the row's template controls from the list item and from that license.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager
{
    public partial class SelvoBex : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Handlers are attached on every request, postbacks included, because event
            // subscriptions are not kept between requests.
            this.productsGrid.RowDataBound += new System.Web.UI.WebControls.GridViewRowEventHandler(this.productsGrid_RowDataBound);
            this.productsGrid.PageIndexChanging += new System.Web.UI.WebControls.GridViewPageEventHandler(productsGrid_PageIndexChanging);
            // With no pager template the grid renders its default pager.
            productsGrid.PagerTemplate = null;

            if (!IsPostBack)
            {
                WriteProductsList();
            }
        }

        /// <summary>
        /// Setting PageIndex and then rebinding the full product list makes the grid show the
        /// requested page.
        /// </summary>
        private void productsGrid_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            productsGrid.PageIndex = e.NewPageIndex;
            WriteProductsList();
        }

        private void productsGrid_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            // Header, footer and pager rows carry no list item, so only data rows are filled.
            if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
            {
                // Each data item is an SPListItem from ListProducts. Its Title is passed both to
                // SelvoBexLicense and to the registration link path.
                var data = (SPListItem)e.Row.DataItem;
                var license = new SelvoBexLicense(System.Convert.ToString(data[SPBuiltInFieldId.Title]));
                ((System.Web.UI.WebControls.HyperLink)e.Row.FindControl("hlkDisplayName")).Text = System.Convert.ToString(data["Description"]);
                ((System.Web.UI.WebControls.HyperLink)e.Row.FindControl("hlkDisplayName")).NavigateUrl =
                    Navigator.ProductRegistrationPath(System.Convert.ToString(data[SPBuiltInFieldId.Title]));
                ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblVersion")).Text = System.Convert.ToString(data["SelvoBexAppVersion"]);
                ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblInstallDate")).Text = System.Convert.ToDateTime(data["InstallDateUTC"]).Date.ToShortDateString();

                // The state is read once and reused for the state label and for choosing the
                // expiry text.
                var licenseState = license.GetLicenseState();
                ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblLicenseState")).Text = Conversions.ConvertLicenseStateToText(licenseState);
                // Expired trials show N/A, and active trials show today plus the remaining trial
                // days, e.g. 10 days left shows the date ten days from now. Any other state shows
                // the estimated subscription expiry.
                if (licenseState == LicenseState.TrialExpired)
                {
                    ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblExpirationDate")).Text = "N/A";
                }
                else if (licenseState == LicenseState.TrialLicense)
                {
                    ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblExpirationDate")).Text = DateTime.Now.AddDays(license.TrialDaysRemaining()).Date.ToShortDateString();
                }
                else
                {
                    ((System.Web.UI.WebControls.Label)e.Row.FindControl("lblExpirationDate")).Text = license.EstimateSubscriptionExpiryDate().Date.ToShortDateString();    
                }
            }
        }

        /// <summary>
        /// Fetches the whole product list and binds it; the grid applies its own paging to that
        /// list.
        /// </summary>
        private void WriteProductsList()
        {
            this.productsGrid.RowDataBound += new System.Web.UI.WebControls.GridViewRowEventHandler(this.productsGrid_RowDataBound);
            productsGrid.DataSource = SelvoBexProduct.ListProducts();
            productsGrid.DataBind();
        }
    }
}
