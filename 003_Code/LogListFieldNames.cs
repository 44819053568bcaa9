/*
 * Keeps the column names of the log list as string constants, so code that reads or writes log
 * entries spells each field the same way.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    internal static class LogListFieldNames
    {
        public const string SessionID = "SessionID";
        public const string EntryDateTimeUTC = "EntryDateTimeUTC";
        public const string ActionDescription = "ActionDescription";
        public const string ErrorInformation = "ErrorInformation";
        public const string HasErrorInformation = "HasErrorInformation";
    }
}
