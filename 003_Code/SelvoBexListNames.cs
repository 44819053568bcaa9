/*
 * Keeps the names of five lists as constants: products, servers, log, transactions and
 * check-in/check-out. Every lookup by list name can then share one spelling.
 */
namespace Landetor.SPF.LicenseManager
{
    internal static class SelvoBexListNames
    {
        public const string SelvoBexProductsListName = "SelvoBexProducts";
        public const string SelvoBexServersListName = "SelvoBexServers";
        public const string SelvoBexLogListName = "SelvoBexLog";
        public const string SelvoBexTransactionsListName = "SelvoBexTransactions";
        public const string SelvoBexCheckInCheckOutListName = "SelvoBexCheckInCheckOut";
    }
}
