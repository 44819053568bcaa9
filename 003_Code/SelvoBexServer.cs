/*
 * Keeps one row per farm server in the SelvoBexServers list of the central administration web and
 * protects each row with a checksum. A server object is built either from a name, a core count and
 * a role, or from an existing row. It can register itself as active or mark itself inactive, and
 * creates its row when no row with its name exists. Both paths recompute the CheckSum column from
 * the row's own values before saving. ListServers and ListActiveServers query the list and then
 * call ValidateServerItems, which rebuilds each checksum and throws on a mismatch. Since each
 * encryption uses a new random key, checksums are only ever compared after decryption.
 */
using System;
using System.IO;
using System.Security;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace Landetor.SPF.LicenseManager
{
    internal class SelvoBexServer : SelvoBexBase
    {
        private string mServerName;
        private int mLogicalCPUCores;
        private SPServerRole mServerRole;

        internal SelvoBexServer(string serverName, int logicalCPUCores, SPServerRole serverRole)
        {
            this.mServerName = serverName;
            this.mLogicalCPUCores = logicalCPUCores;
            this.mServerRole = serverRole;
        }

        /// <summary>
        /// Reads back the values that EnsureServerRegistration stores. Empty number fields convert
        /// to 0, and the role is taken from the stored integer, not from ServerRoleName.
        /// </summary>
        internal SelvoBexServer(SPListItem serverItem)
        {
            this.mServerName = Convert.ToString(serverItem[SPBuiltInFieldId.Title]);
            this.mLogicalCPUCores = Convert.ToInt32(serverItem["LogicalCPUCoreCount"]);
            this.mServerRole = (SPServerRole)Convert.ToInt32(serverItem["ServerRoleEnumInt"]);
        }

        /// <summary>
        /// Writes the covered fields in a fixed order and with fixed types: a string title, an
        /// Int32 core count, an Int64 from DateTime.ToBinary, a Decimal for the active flag (true
        /// is 1, false is 0) and an Int32 role. The stream is then passed to CalcCheckSum. Changing
        /// the order or any type changes the checksum of every existing row. Only the item's values
        /// are used, not the instance fields.
        /// </summary>
        private string EncryptCheckSum(SPListItem serverItem)
        {
            using (var stream = new MemoryStream())
            {
                using (var bwriter = new BinaryWriter(stream))
                {
                    // Build up checksum using the the ServerName/CpuCores/AdditionDateUTC/ServerRole 

                    stream.Position = stream.Length;
                    bwriter.Write(Convert.ToString(serverItem[SPBuiltInFieldId.Title]));

                    bwriter.Write(Convert.ToInt32(serverItem["LogicalCPUCoreCount"]));
                    // ToBinary stores the DateTimeKind together with the ticks, so the same
                    // instant read back with a different kind produces a different checksum.
                    bwriter.Write(Convert.ToDateTime(serverItem["AdditionDateUTC"]).ToBinary());
                    bwriter.Write(Convert.ToDecimal(serverItem["ServerIsActive"]));
                    bwriter.Write(Convert.ToInt32(serverItem["ServerRoleEnumInt"]));

                    bwriter.Flush();

                    return Crypto.EncryptStringNotSecure(CalcCheckSum(stream));
                }
            }
        }

        /// <summary>
        /// Looks up the row by title. More than one match throws before anything is written. A
        /// single match keeps its decrypted stored checksum for the comparison below. No match
        /// creates a new row stamped with the current UTC time.
        /// </summary>
        internal void EnsureServerRegistration()
        {
            using (SPSite site = SelvoBexBase.GetCentralAdminSite())
            using (SPWeb web = site.OpenWeb())
            {
                SPList serversList = web.Lists["SelvoBexServers"];

                // SecurityElement.Escape turns XML special characters in the name into entities so
                // the CAML query stays well formed. Scope='RecursiveAll' also finds rows stored
                // inside folders.
                SPQuery findServerNameQuery = new SPQuery()
                {
                    ViewXml = string.Format(@"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>", SecurityElement.Escape(this.mServerName)),
                    ViewAttributes = "Scope='RecursiveAll'",
                };
                SPListItemCollection itemsFound = serversList.GetItems(findServerNameQuery);

                SPListItem workItem = null;
                string savedCheckSum = string.Empty;

                if (itemsFound.Count > 1)
                {
                    throw new ApplicationException(String.Format("Duplicate Server Name '{0}' found!", this.mServerName));
                }
                else if (itemsFound.Count == 1)
                {
                    workItem = itemsFound[0];
                    savedCheckSum = Crypto.DecryptStringNotSecure(Convert.ToString(workItem["CheckSum"]));
                }
                else
                {
                    // addition
                    //
                    workItem = serversList.AddItem();
                    workItem[SPBuiltInFieldId.Title] = this.mServerName;
                    workItem["AdditionDateUTC"] = DateTime.UtcNow;
                    workItem["LogicalCPUCoreCount"] = 0;     // needs to be different to ensure updated
                }

                // set fields...
                //
                if (this.mLogicalCPUCores != Convert.ToInt32(workItem["LogicalCPUCoreCount"]))
                {
                    workItem["LogicalCPUCoreCount"] = this.mLogicalCPUCores;
                }
                // The role and active flag are set on every call, even when unchanged. Whether
                // they are saved is decided by the checksum comparison below.
                workItem["ServerRoleEnumInt"] = (int)this.mServerRole;
                workItem["ServerRoleName"] = this.mServerRole.ToString();
                workItem["ServerIsActive"] = true;

                // The encrypted value goes into the row, while a decrypted copy is kept for the
                // comparison, because two encryptions of the same checksum never match as text.
                string newCheckSum = EncryptCheckSum(workItem);
                workItem["CheckSum"] = newCheckSum;
                newCheckSum = Crypto.DecryptStringNotSecure(newCheckSum);

                // A new row has no saved checksum and is always saved. An existing row is saved
                // only when a covered field differs. For example, an unchanged core count and role
                // with ServerIsActive already true leave the list untouched.
                if (string.IsNullOrEmpty(savedCheckSum)
                    || newCheckSum != savedCheckSum)    // only updates if needed
                {
                    workItem.Update();
                }
            }
        }

        /// <summary>
        /// Unlike registration, this always saves. A missing row is created directly as inactive
        /// with no core count or role, so those values read back as 0.
        /// </summary>
        internal void EnsureServerUnRegistered()
        {
            using (SPSite site = SelvoBexBase.GetCentralAdminSite())
            using (SPWeb web = site.OpenWeb())
            {
                SPList serversList = web.Lists["SelvoBexServers"];

                SPQuery findServerNameQuery = new SPQuery()
                {
                    ViewXml = string.Format(@"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>", SecurityElement.Escape(this.mServerName)),
                    ViewAttributes = "Scope='RecursiveAll'",
                };
                SPListItemCollection itemsFound = serversList.GetItems(findServerNameQuery);
                SPListItem workItem = null;

                if (itemsFound.Count > 1)
                {
                    throw new ApplicationException(String.Format("Duplicate Server Name '{0}' found!", this.mServerName));
                }
                else if (itemsFound.Count == 1)
                {
                    workItem = itemsFound[0];
                }
                else
                {
                    // addition
                    //
                    workItem = serversList.AddItem();
                    workItem[SPBuiltInFieldId.Title] = this.mServerName;
                    workItem["AdditionDateUTC"] = DateTime.UtcNow;
                }

                // set fields...
                //
                workItem["ServerIsActive"] = false;

                // The checksum is rebuilt after ServerIsActive is set to false, so the stored
                // value matches what ValidateServerItems will compute.
                workItem["CheckSum"] = this.EncryptCheckSum(workItem);
                workItem.Update();
            }
        }

        /// <summary>
        /// Returns every row, but only after validation. A single altered row makes the whole call
        /// throw instead of returning a partial result.
        /// </summary>
        internal static SPListItemCollection ListServers()
        {
            using (SPSite site = SelvoBexBase.GetCentralAdminSite())
            using (SPWeb web = site.OpenWeb())
            {
                SPList serversList = web.Lists["SelvoBexServers"];

                // make sure the server list isn't corrupted
                //
                SPQuery serverItems = new SPQuery()
                {
                    ViewAttributes = "Scope='RecursiveAll'"
                };
                SPListItemCollection items = serversList.GetItems(serverItems);
                SelvoBexServer.ValidateServerItems(items);

                return items;
            }
        }

        /// <summary>
        /// Selects only rows whose ServerIsActive is true, matched as the integer 1, and validates
        /// them the same way ListServers does.
        /// </summary>
        internal static SPListItemCollection ListActiveServers()
        {
            using (SPSite site = SelvoBexBase.GetCentralAdminSite())
            using (SPWeb web = site.OpenWeb())
            {
                SPList serversList = web.Lists["SelvoBexServers"];

                // make sure the server list isn't corrupted
                //
                SPQuery activeServerItems = new SPQuery()
                {
                    ViewAttributes = "Scope='RecursiveAll'",
                    ViewXml = string.Format(@"<View><Query><Where><Eq><FieldRef Name=""{0}""/><Value Type=""Integer"">{1}</Value></Eq></Where></Query></View>",
                        "ServerIsActive", 1)
                };
                SPListItemCollection items = serversList.GetItems(activeServerItems);
                SelvoBexServer.ValidateServerItems(items);

                return items;
            }
        }

        /// <summary>
        /// Rebuilds each row's checksum from its current values and compares it with the decrypted
        /// CheckSum column. The first mismatch throws an exception naming that row's title, and
        /// later rows are not checked. An empty collection passes without error.
        /// </summary>
        private static void ValidateServerItems(SPListItemCollection items)
        {
            SelvoBexServer server = null;
            string checkSum1 = string.Empty;
            string checkSum2 = string.Empty;

            foreach (SPListItem serverItem in items)
            {
                server = new SelvoBexServer(serverItem);
                checkSum1 = Crypto.DecryptStringNotSecure(server.EncryptCheckSum(serverItem));
                checkSum2 = Crypto.DecryptStringNotSecure(Convert.ToString(serverItem["CheckSum"]));

                if (checkSum2 != checkSum1)
                {
                    throw new ApplicationException(String.Format("Server list item '{0}' has been tampered with.",
                        Convert.ToString(serverItem[SPBuiltInFieldId.Title])));
                }
            }

        }
    }
}
