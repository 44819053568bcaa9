/*
 * Keeps the servers list column names as constants: date added, logical CPU core count, role as
 * name and as enum integer, active flag and checksum.
 */
using System.Web;

namespace Landetor.SPF.LicenseManager
{
    internal static class ServersListFieldNames
    {
        public const string AdditionDateUTC = "AdditionDateUTC";
        public const string LogicalCPUCoreCount = "LogicalCPUCoreCount";
        public const string ServerRoleName = "ServerRoleName";
        public const string ServerRoleEnumInt = "ServerRoleEnumInt";
        public const string ServerIsActive = "ServerIsActive";
        public const string CheckSum = "CheckSum";
    }
}
