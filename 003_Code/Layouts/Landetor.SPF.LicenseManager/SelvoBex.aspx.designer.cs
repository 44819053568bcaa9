namespace Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager
{
    public partial class SelvoBex
    {
        protected global::Microsoft.SharePoint.WebControls.SPGridView productsGrid;
    }
}
