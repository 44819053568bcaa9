/*
 * Keeps the column names of the check-in/check-out list as string constants, so every field lookup
 * shares one spelling.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    internal static class CheckInCheckOutListFieldNames
    {
        public const string Who = "Who";
        public const string CheckedOut = "CheckedOut";
        public const string CheckOutDateUTC = "CheckOutDateUTC";
        public const string LastID = "LastID";
        public const string CheckOutKey = "CheckOutKey";
    }
}
