/*
 * Keeps the transactions list column names as constants: entry date, server name, CPU and
 * transaction quantities, license state and description, plus a cumulative unit count, a
 * cumulative checksum and a tampered flag.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    internal static class TransactionListFieldNames
    {
        public const string TransactionDateUTC = "TransactionDateUTC";
        public const string ServerName = "ServerName";
        public const string LogicalCPUQuantity = "LogicalCPUQuantity";
        public const string TransactionQuantity = "TransactionQuantity";
        /// <summary>
        /// Inside this class the name LicenseState means this string constant, not the LicenseState
        /// enum, because the member hides the type.
        /// </summary>
        public const string LicenseState = "LicenseState";
        public const string Description = "Description";
        public const string CumulativeUnitCount = "CumulativeUnitCount";
        public const string CumulativeCheckSum = "CumulativeCheckSum";
        public const string TamperedWith = "TamperedWith";

    }
}
