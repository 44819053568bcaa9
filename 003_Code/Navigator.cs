/*
 * Builds the relative addresses of the License Manager's Central Administration pages as plain
 * strings; only the product page adds a query, with the app code URL-encoded so that spaces or "&"
 * stay inside the AppCode value.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    /// <summary>
    /// The Central Administration addresses of the License Manager's pages.
    /// </summary>
    internal static class Navigator
    {
        private const string mstrLAYOUTS_PATH = "/_layouts/15/Landetor.SPF.LicenseManager/";

        public static string AppsPath()
        {
            return "/applications.aspx";
        }

        public static string SelvoBexAppsPath()
        {
            return mstrLAYOUTS_PATH + "SelvoBex.aspx";
        }

        public static string ProductRegistrationPath(string vstrAppCode)
        {
            return mstrLAYOUTS_PATH + "SelvoBexItem.aspx?AppCode=" + HttpUtility.UrlEncode(vstrAppCode);
        }
    }
}
