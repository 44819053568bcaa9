/*
 * Sets up the five hidden SharePoint lists that the license manager stores its data in, inside the
 * web opened from the given central administration site, and can remove the transactions list
 * again. EnsureLicenseManagerLists is the entry point. It runs one private Ensure method per list
 * in a fixed order. Each of those gets the list from the inherited EnsureCustomListExists by name
 * and description, hides it, and adds its columns through EnsureFieldOnList with a name, a flag
 * and a field type. Versioning is turned on for every list except the check-in/check-out list.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace Landetor.SPF.LicenseManager
{
    internal class ActivationHelper : SchemaHelper
    {
        /// <summary>
        /// Runs the five list steps one after another and then saves the web once. The web opened
        /// here is disposed when the using block ends, but the site passed in is not, so the caller
        /// still owns and disposes it.
        /// </summary>
        internal static void EnsureLicenseManagerLists(SPSite centralAdminSite)
        {

            using (SPWeb web = centralAdminSite.OpenWeb())
            {
                EnsureTransactionList(web);
                EnsureProductsList(web);
                EnsureServersList(web);
                EnsureCheckInCheckOutList(web);
                EnsureLogList(web);

                // A single Update after all lists are in place, rather than one per list.
                web.Update();
            }
        }

        /// <summary>
        /// Deletes only the transactions list through the inherited DeleteList; the products,
        /// servers, check-in/check-out and log lists stay in place.
        /// </summary>
        internal static void DeleteTransactionList(SPSite centralAdminSite)
        {
            using (SPWeb web = centralAdminSite.OpenWeb())
            {
                DeleteList(web, "SelvoBexTransactions");
            }
        }

        /// <summary>
        /// The columns with the flag set to true are TransactionDateUTC, the two quantities, the
        /// two cumulative columns and TamperedWith. ServerName, LicenseState and Description are
        /// added with false.
        /// </summary>
        private static void EnsureTransactionList(SPWeb web)
        {
            SPList transactionList = EnsureCustomListExists(web, "SelvoBexTransactions",
                "Contains a record of SelvoBex License credit purchases and consumption");

            EnsureListIsHidden(transactionList);
            EnsureVersioningIsEnabled(transactionList);

            EnsureFieldOnList(transactionList, "TransactionDateUTC", true, SPFieldType.DateTime);
            EnsureFieldOnList(transactionList, "ServerName", false, SPFieldType.Text);
            EnsureFieldOnList(transactionList, "LogicalCPUQuantity", true, SPFieldType.Number);
            EnsureFieldOnList(transactionList, "TransactionQuantity", true, SPFieldType.Number);
            EnsureFieldOnList(transactionList, "LicenseState", false, SPFieldType.Text);
            EnsureFieldOnList(transactionList, "Description", false, SPFieldType.Note);
            EnsureFieldOnList(transactionList, "CumulativeUnitCount", true, SPFieldType.Number);
            EnsureFieldOnList(transactionList, "CumulativeCheckSum", true, SPFieldType.Text);
            EnsureFieldOnList(transactionList, "TamperedWith", true, SPFieldType.Boolean);
        }

        private static void EnsureProductsList(SPWeb web)
        {
            SPList productsList = EnsureCustomListExists(web, "SelvoBexProducts",
                "The SelvoBex products that have been installed into this farm at some point or another.");

            EnsureListIsHidden(productsList);
            EnsureVersioningIsEnabled(productsList);

            EnsureFieldOnList(productsList, "Description", false, SPFieldType.Note);
            EnsureFieldOnList(productsList, "InstallDateUTC", true, SPFieldType.DateTime);
            EnsureFieldOnList(productsList, "SelvoBexAppVersion", false, SPFieldType.Text);
            EnsureFieldOnList(productsList, "TamperedTransactionID", false, SPFieldType.Number);
        }

        /// <summary>
        /// These columns are the ones SelvoBexServer reads and writes. Its CheckSum covers Title,
        /// LogicalCPUCoreCount, AdditionDateUTC, ServerIsActive and ServerRoleEnumInt, but not
        /// ServerRoleName. Renaming or retyping a covered column therefore also has to be matched
        /// in SelvoBexServer.EncryptCheckSum.
        /// </summary>
        private static void EnsureServersList(SPWeb web)
        {
            SPList serverList = EnsureCustomListExists(web, "SelvoBexServers",
                "The list of Servers in this farm.");

            EnsureListIsHidden(serverList);
            EnsureVersioningIsEnabled(serverList);

            EnsureFieldOnList(serverList, "AdditionDateUTC", true, SPFieldType.DateTime);
            EnsureFieldOnList(serverList, "LogicalCPUCoreCount", false, SPFieldType.Number);
            EnsureFieldOnList(serverList, "ServerRoleName", false, SPFieldType.Text);
            EnsureFieldOnList(serverList, "ServerRoleEnumInt", false, SPFieldType.Number);
            EnsureFieldOnList(serverList, "ServerIsActive", false, SPFieldType.Boolean);
            EnsureFieldOnList(serverList, "CheckSum", true, SPFieldType.Text);
        }

        private static void EnsureLogList(SPWeb web)
        {
            SPList logList = EnsureCustomListExists(web, "SelvoBexLog", "The list of log entries for debug purposes.");

            EnsureListIsHidden(logList);
            EnsureVersioningIsEnabled(logList);

            EnsureFieldOnList(logList, "SessionID", true, SPFieldType.Text);
            EnsureFieldOnList(logList, "EntryDateTimeUTC", true, SPFieldType.DateTime);
            EnsureFieldOnList(logList, "ActionDescription", true, SPFieldType.Text);
            EnsureFieldOnList(logList, "HasErrorInformation", true, SPFieldType.Boolean);
            EnsureFieldOnList(logList, "ErrorInformation", false, SPFieldType.Note);
        }

        /// <summary>
        /// This is the only one of the five lists that is hidden but not given versioning.
        /// </summary>
        private static void EnsureCheckInCheckOutList(SPWeb web)
        {
            SPList checkInCheckOutList = EnsureCustomListExists(web, "SelvoBexCheckInCheckOut",
                "Manage synchronicity of actions with Check Ins and Outs.");

            EnsureListIsHidden(checkInCheckOutList);

            EnsureFieldOnList(checkInCheckOutList, "Who", false, SPFieldType.Text);
            EnsureFieldOnList(checkInCheckOutList, "CheckedOut", false, SPFieldType.Boolean);
            EnsureFieldOnList(checkInCheckOutList, "CheckOutDateUTC", true, SPFieldType.DateTime);
            EnsureFieldOnList(checkInCheckOutList, "LastID", true, SPFieldType.Number);
            EnsureFieldOnList(checkInCheckOutList, "CheckOutKey", true, SPFieldType.Text);
        }

        /// <summary>
        /// Calls Update only when the flag actually changes, so running activation again leaves an
        /// already hidden list untouched.
        /// </summary>
        private static void EnsureListIsHidden(SPList list)
        {
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }
        }

        /// <summary>
        /// Same pattern as EnsureListIsHidden: the list is written only when versioning is still
        /// off.
        /// </summary>
        private static void EnsureVersioningIsEnabled(SPList list)
        {
            if (!list.EnableVersioning)
            {
                list.EnableVersioning = true;
                list.Update();
            }
        }
    }
}
