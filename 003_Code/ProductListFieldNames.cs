/*
 * Keeps the product list column names; the item page reads the Description and SelvoBexAppVersion
 * fields by the same literal strings.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    internal static class ProductListFieldNames
    {
        public const string Description = "Description";
        public const string InstallDateUTC = "InstallDateUTC";
        public const string SelvoBexAppVersion = "SelvoBexAppVersion";
        public const string TamperedTransactionID = "TamperedTransactionID";
    }
}
